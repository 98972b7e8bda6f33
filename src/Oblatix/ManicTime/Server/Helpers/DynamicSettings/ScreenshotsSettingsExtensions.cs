using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;

namespace Oblatix.ManicTime.Server.Helpers.DynamicSettings;

public static class ScreenshotsSettingsExtensions
{
    private const string Key = "Screenshots";

    public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot)
    {
        JObject section = snapshot.GetValue(Key) as JObject ?? new JObject();
        return new ScreenshotsSettings(
            enabled: section.Value<bool?>("Enabled") ?? false,
            dir: section.Value<string?>("Dir"),
            weekDaysMinTimeSpan: section["WeekDaysMinTimeSpan"]?.ToObject<TimeSpan?>(),
            keepDays: section.Value<int?>("KeepDays"),
            replaceExistingValues: false);
    }

    public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings settings)
    {
        JObject section = settings.ReplaceExistingValues ? new JObject() : updater.GetValue(Key) as JObject ?? new JObject();
        foreach (JProperty property in JObject.FromObject(settings).Properties())
        {
            if (settings.ReplaceExistingValues || property.Value.Type != JTokenType.Null)
                section[property.Name] = property.Value;
        }

        updater.SetValue(Key, section);
    }

    public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled)
    {
        JObject section = updater.GetValue(Key) as JObject ?? new JObject();
        section["Enabled"] = enabled;
        updater.SetValue(Key, section);
    }
}
