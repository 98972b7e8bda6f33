/*
 * Telemetry processor that runs ahead of sampling. It sets SamplingPercentage to 100 on items that
 * support sampling and match a configured filter, then hands every item to the next processor. An
 * item matches when it is a trace at or above the minimum severity, or when its CategoryName
 * property starts with a configured prefix, ignoring case.
 */
using System;
using System.Linq;
using Oblatix.ManicTime.Shared;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Oblatix.ManicTime.Server.AppInsights;

public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
{
    private readonly ITelemetryProcessor _next;
    private readonly string[]? _excludedCategories;
    private readonly SeverityLevel? _excludedMinSeverityLevel;

    public ExtendedSamplingTelemetryProcessor(ITelemetryProcessor next, string[]? excludedCategories, SeverityLevel? excludedMinSeverityLevel)
    {
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _excludedCategories = excludedCategories;
        _excludedMinSeverityLevel = excludedMinSeverityLevel;
    }

    public void Process(ITelemetry telemetry)
    {
        // Items that do not support sampling are never marked; they are only forwarded.
        if (telemetry is ISupportSampling sample)
        {
            if (IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry))
                sample.SamplingPercentage = 100;
        }
        
        _next.Process(telemetry);
    }

    private bool IsExcludedSeverityLevel(ITelemetry telemetry)
    {
        if (_excludedMinSeverityLevel != null && telemetry is TraceTelemetry trace)
        {
            // With a minimum of Warning, Warning, Error and Critical traces match, but Information
            // does not. A trace with no severity never matches, because the lifted comparison with
            // null is false.
            return trace.SeverityLevel >= _excludedMinSeverityLevel;
        }

        return false;
    }
    
    private bool IsExcludedCategory(ITelemetry telemetry)
    {
        // A null or empty prefix list turns this check off, as does telemetry without properties.
        if (_excludedCategories?.Any() == true && telemetry is ISupportProperties sample)
        {
            if (sample.Properties.TryGetValue("CategoryName", out var categoryName))
            {
                if (!string.IsNullOrWhiteSpace(categoryName))
                {
                    // For example, the prefix "Microsoft.AspNetCore" matches the category
                    // "microsoft.aspnetcore.Hosting". A missing or blank CategoryName never
                    // matches.
                    return _excludedCategories.Any(c => categoryName.StartsWith(c, StringComparison.OrdinalIgnoreCase));
                }
            }
        }
        
        return false;
    }
}
