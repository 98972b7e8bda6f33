using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AppSettings.Model;

namespace Oblatix.ManicTime.Server.Settings;

/// <summary>
/// The settings' WorkTime.CustomWorkTime and EmailReports.
/// </summary>
public static class ServerSettingsExtensions
{
    public static List<CustomWorkTime> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot snapshot)
        => snapshot.GetValue("WorkTime")?["CustomWorkTime"]?.ToObject<List<CustomWorkTime>>() ?? new List<CustomWorkTime>();

    public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTime> customWorkTime)
    {
        var workTime = updater.GetValue("WorkTime") as JObject ?? new JObject();
        workTime["CustomWorkTime"] = JArray.FromObject(customWorkTime);
        updater.SetValue("WorkTime", workTime);
    }

    /// <summary>
    /// Removes the user's EmailReports entries, logging each.
    /// </summary>
    public static void CollectUserEmailReportGarbage(this IGlobalAppSettingsUpdater updater, int userId, ILogger logger, TimeProvider timeProvider)
    {
        if (updater.GetValue("EmailReports") is not JArray reports)
            return;

        foreach (var report in reports.Where(r => r.Value<int?>("UserId") == userId).ToArray())
        {
            logger.LogInformation("Email report of user {userId} removed at {time}: {report}", userId, timeProvider.GetUtcNow(), report.ToString(Formatting.None));
            report.Remove();
        }

        updater.SetValue("EmailReports", reports);
    }
}
