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
    /// Removes the user's EmailReports entries, logging each. The list is a root key of the settings
    /// file, so an updater of another scope edits it through its global scope.
    /// </summary>
    public static void CollectUserEmailReportGarbage(this IGlobalAppSettingsUpdater updater, int userId, ILogger logger, TimeProvider timeProvider)
    {
        if (updater is AppSettingsUpdater scoped)
            updater = scoped.GlobalScope;

        if (updater.GetValue("EmailReports") is not JArray reports)
            return;

        var removed = reports.Where(r => r.Value<int?>("UserId") == userId).ToArray();
        foreach (var report in removed)
        {
            logger.LogInformation("Email report of user {userId} removed at {time}: {report}", userId, timeProvider.GetUtcNow(), report.ToString(Formatting.None));
            report.Remove();
        }

        // Unchanged settings are not written.
        if (removed.Length > 0)
            updater.SetValue("EmailReports", reports);
    }
}
