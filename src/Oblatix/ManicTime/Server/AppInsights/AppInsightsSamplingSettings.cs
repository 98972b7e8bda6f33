/*
 * Options for Application Insights sampling: the percentage, telemetry types left out of sampling,
 * and the category prefixes and minimum trace severity that are marked for full retention.
 */
namespace Oblatix.ManicTime.Server.AppInsights;

using Microsoft.ApplicationInsights.DataContracts;

public class AppInsightsSamplingSettings
{
    public double? Percentage { get; set; }
    
    public string[]? ExcludedTypes { get; set; }
    
    public string[]? ExcludedCategories { get; set; }
    
    public SeverityLevel? ExcludedMinSeverityLevel { get; set; }
}
