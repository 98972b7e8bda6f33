/*
 * End-to-end tests of the admin pages over HTTP, where each test gets its own started server with
 * one unlocked user signed in by Basic authentication. Helpers read JSON, post JSON bodies and
 * rewrite the settings file directly, and the running server reads the new values on later
 * requests.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Server.Tests;

public sealed class AdminPagesTests : IDisposable
{
    private readonly RunningServer _server = new();
    private readonly HttpClient _admin;

    public AdminPagesTests()
    {
        // Blocking wait, since a constructor cannot await.
        _server.AddUserAsync("admin@example.com").GetAwaiter().GetResult();
        _admin = _server.SignedIn("admin@example.com");
    }

    public void Dispose() => _server.Dispose();

    private async Task<JToken?> GetJsonAsync(string uri)
    {
        var text = await _admin.GetStringAsync(uri);
        // An empty body, as a 204 answer has, gives null instead of a parse error.
        return text.Length == 0 ? null : JToken.Parse(text);
    }

    private Task<HttpResponseMessage> PostAsync(string uri, string json = "") =>
        _admin.PostAsync(uri, new StringContent(json, Encoding.UTF8, "application/json"));

    private void SetSetting(string key, JToken value)
    {
        // Reads, edits and rewrites the whole file, keeping every other key.
        var settings = JObject.Parse(File.ReadAllText(_server.SettingsFile));
        settings[key] = value;
        File.WriteAllText(_server.SettingsFile, settings.ToString());
    }

    [Fact]
    public async Task LicenceIsReadCheckedAndStoredInTheSettingsFile()
    {
        // No licence is stored yet, so the GET gives 204 and no body.
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.GetAsync("ui-api/license")).StatusCode);
        Assert.Equal("Invalid", (await GetJsonAsync("ui-api/license/check?licenseName=Acme&licenseKey=KEY"))!["errorMessage"]);

        await PostAsync("ui-api/license", """{"licenseType":"trial"}""");
        Assert.Equal("trial", (await GetJsonAsync("ui-api/license"))!["licenseType"]);

        await PostAsync("ui-api/license", """{"licenseType":"license","licenseName":"Acme","licenseKey":"KEY"}""");
        // A licence is stored as name, two slashes and key: Acme and KEY give "Acme//KEY".
        Assert.Equal("Acme//KEY", JObject.Parse(File.ReadAllText(_server.SettingsFile)).SelectToken("ClientSettings.Licensing.License"));
        // The stored pair is the one the check above called Invalid, and the GET answers 204 just
        // as before any licence was stored.
        Assert.Equal(HttpStatusCode.NoContent, (await _admin.GetAsync("ui-api/license")).StatusCode);
    }

    [Fact]
    public async Task ScreenshotSettingsAreSavedEnabledOrDisabledAndOpenIdConnectSeesOnlyTheSwitch()
    {
        await PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&path=/shots&isPathDefault=false&daysLimitValue=30");
        Assert.Equal("""{"enabled":true,"dir":"/shots","keepDays":30}""", (await GetJsonAsync("ui-api/screenshotsSettings"))!.ToString(Newtonsoft.Json.Formatting.None));

        // Disabling keeps the saved folder and day limit.
        await PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false");
        Assert.Equal("""{"enabled":false,"dir":"/shots","keepDays":30}""", (await GetJsonAsync("ui-api/screenshotsSettings"))!.ToString(Newtonsoft.Json.Formatting.None));

        // Under OpenIdConnect the enable request is not applied, and the GET reports disabled with
        // no folder or limit.
        SetSetting("AuthenticationType", "OpenIdConnect");
        await PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&isPathDefault=true");
        Assert.Equal("""{"enabled":false,"dir":null,"keepDays":null}""", (await GetJsonAsync("ui-api/screenshotsSettings"))!.ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public async Task SetupShowsTheDeploymentWithoutPasswordChecksUsersAndSendsTheTrackerSettingsFile()
    {
        SetSetting("Deployment", JObject.Parse("""{"Server":{"Password":"p"}}"""));
        // Sets a deployment password that the setup page must hide, and adds a user who stays
        // locked.
        await _server.AddUserAsync("locked@example.com", unlock: false);

        Assert.Equal("""{"server":{"url":null,"password":null},"_override":null}""", (await GetJsonAsync("ui-api/setup"))!.ToString(Newtonsoft.Json.Formatting.None));
        // Status 0 is for a known user, matched here despite the capital A. Status 2 is for the
        // locked user, and 1 is for an unknown or empty name.
        foreach (var (name, status) in new[] { ("Admin@example.com", 0), ("locked@example.com", 2), ("nobody@example.com", 1), ("", 1) })
            Assert.Equal(status, (int)(await GetJsonAsync("ui-api/setup/checkUser?clientUsername=" + name))!);

        var response = await PostAsync("ui-api/setup");
        Assert.Equal("attachment; filename=ManicTimeTrackerSettings.json", response.Content.Headers.ContentDisposition?.ToString());
        // The downloaded file carries the password hidden above, the server's own URL and
        // _override set to "forbid".
        Assert.Equal(new JObject { ["server"] = new JObject { ["url"] = _server.Url, ["password"] = "p" }, ["_override"] = "forbid" },
            JObject.Parse(await response.Content.ReadAsStringAsync()), JToken.EqualityComparer);
    }
}
