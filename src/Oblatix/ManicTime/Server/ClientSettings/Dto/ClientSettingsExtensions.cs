using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

public static class ClientSettingsExtensions
{
    public static JToken? GetClientSettings(this IGlobalAppSettingsSnapshot snapshot) => snapshot.GetValue("ClientSettings");

    /// <summary>
    /// The stored client settings, or the defaults (an empty Licensing section) when none are stored.
    /// </summary>
    public static ClientSettingsDto DeserializeGlobal(this JToken? clientSettings) => clientSettings?.ToObject<ClientSettingsDto>() ?? new ClientSettingsDto();
}
