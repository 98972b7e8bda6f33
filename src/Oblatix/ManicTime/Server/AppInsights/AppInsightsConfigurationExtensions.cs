/*
 * Adds Application Insights sampling to the telemetry processor chain at startup, using the bound
 * AppInsightsSamplingSettings. When a percentage is set, an ExtendedSamplingTelemetryProcessor may
 * be put in the chain before the built-in sampling processor, so it sees each item first. Then the
 * chain is built and the settings are logged as JSON.
 */
using System.Linq;
using Oblatix.ManicTime.Shared;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;

namespace Oblatix.ManicTime.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
    public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
    {
        // sampling settings
        var settings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>()!.Value;
        // A null Percentage fails both comparisons, so no sampling is added. An out-of-range value
        // such as 150 is also skipped without an error.
        if (settings.Percentage is >= 0.0 and <= 100)
        {
            var builder = app.ApplicationServices.GetService<Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration>()!
                .DefaultTelemetrySink.TelemetryProcessorChainBuilder;
            // The custom processor is added only if at least one of its two filters is configured.
            // Otherwise it would pass every item on unchanged.
            if (settings.ExcludedCategories != null || settings.ExcludedMinSeverityLevel != null)
            {
                builder.Use(next => new ExtendedSamplingTelemetryProcessor(
                    next,
                    settings.ExcludedCategories, settings.ExcludedMinSeverityLevel));
            }
            // For example, ["Exception","Event"] is joined to "Exception,Event" and passed as the
            // excluded types. Null means nothing is excluded.
            var exceptedTelemetryTypes = settings.ExcludedTypes == null ? null : string.Join(",", settings.ExcludedTypes);
            builder
                .UseSampling(settings.Percentage.Value, exceptedTelemetryTypes)
                .Build();
            var logger = app.ApplicationServices.GetService<ILoggerFactory>()!.CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName!);
            logger.LogInformation("Sampling enabled: " + settings.ToJson());
        }
        
        return app;
    }
}
