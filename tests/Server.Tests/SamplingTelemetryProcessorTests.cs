/*
 * Checks ExtendedSamplingTelemetryProcessor, set to exclude the Microsoft.AspNetCore category
 * prefix and traces of Warning or above from sampling. An excluded item gets SamplingPercentage
 * 100, and any other item keeps null.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Oblatix.ManicTime.Server.AppInsights;

namespace Server.Tests;

public class SamplingTelemetryProcessorTests
{
    private sealed class Next : ITelemetryProcessor
    {
        public List<ITelemetry> Items { get; } = [];
        public void Process(ITelemetry item) => Items.Add(item);
    }

    private static double? Process(ITelemetry telemetry)
    {
        var next = new Next();
        // Every item, excluded or not, must reach the next processor exactly once and as the same
        // object.
        new ExtendedSamplingTelemetryProcessor(next, ["Microsoft.AspNetCore"], SeverityLevel.Warning).Process(telemetry);
        Assert.Same(telemetry, Assert.Single(next.Items));
        return ((ISupportSampling)telemetry).SamplingPercentage;
    }

    [Theory]
    [InlineData(SeverityLevel.Warning, 100.0)]
    [InlineData(SeverityLevel.Critical, 100.0)]
    [InlineData(SeverityLevel.Information, null)]
    public void TracesAtOrAboveTheExcludedSeverityAreKept(SeverityLevel level, double? expected)
    {
        // Information is below Warning, so that trace is left unmarked.
        Assert.Equal(expected, Process(new TraceTelemetry("message", level)));
    }

    [Theory]
    [InlineData("microsoft.aspnetcore.hosting", 100.0)]
    [InlineData("Server.Users", null)]
    public void ExcludedCategoryPrefixesIgnoreCase(string category, double? expected)
    {
        // Category matching ignores case: the lower-case "microsoft.aspnetcore.hosting" still
        // starts with the excluded prefix.
        var telemetry = new RequestTelemetry();
        telemetry.Properties["CategoryName"] = category;
        Assert.Equal(expected, Process(telemetry));
    }

    [Fact]
    public void OtherTelemetryIsUntouched()
    {
        Assert.Null(Process(new EventTelemetry("event")));
    }
}
