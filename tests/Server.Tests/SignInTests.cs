/*
 * Sign-in and key-storage tests against a running server.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.Users;

namespace Server.Tests;

public class SignInTests
{
    [Fact]
    public async Task RefusedCallersGet401AndTheTokenFollowsTheUsersRoles()
    {
        using var server = new RunningServer();
        await server.AddUserAsync("admin@example.com");
        await server.AddUserAsync("later@example.com");
        await server.AddUserAsync("locked@example.com", unlock: false);
        await server.AddUserAsync("archived@example.com");
        // Deleted through the service, so sign-in must refuse this user afterwards.
        var deleted = await server.AddUserAsync("deleted@example.com");
        await server.Services.GetRequiredService<IUserService>().DeleteUserAsync(deleted, CancellationToken.None);
        // Unlicensed, users past the first seat are archived: free all but one of them.
        await server.SqlAsync("UPDATE users SET archived = 0 WHERE username <> 'archived@example.com'");

        // A request with no credentials at all gives 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client!.GetAsync("ui-api/setup")).StatusCode);
        // Wrong password, locked, archived and deleted users are all refused with 401, not 403.
        foreach (var (email, password) in new[] { ("admin@example.com", "wrong"), ("locked@example.com", "secret"), ("archived@example.com", "secret"), ("deleted@example.com", "secret") })
            Assert.Equal(HttpStatusCode.Unauthorized, (await server.SignedIn(email, password).GetAsync("ui-api/setup")).StatusCode);

        // The first user created may use setup. The later user signs in but is refused setup with
        // 403, while the licence GET answers that user with 204.
        Assert.Equal(HttpStatusCode.OK, (await server.SignedIn("admin@example.com").GetAsync("ui-api/setup")).StatusCode);
        var later = server.SignedIn("later@example.com");
        Assert.Equal(HttpStatusCode.Forbidden, (await later.GetAsync("ui-api/setup")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await later.GetAsync("ui-api/setup/checkUser?clientUsername=admin@example.com")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await later.PostAsync("ui-api/setup", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await later.GetAsync("ui-api/license")).StatusCode);
    }

    [Fact]
    public void DataProtectionKeysAreStoredEncryptedReadBackAfterARestartAndUnreadableOnesDeleted()
    {
        // Starting and stopping once writes the server's first data protection key.
        var first = new RunningServer();
        first.Dispose();
        var keyDir = Path.Combine(first.Folder, "Data", "security-key");
        var key = Assert.Single(Directory.GetFiles(keyDir));
        // The key file holds no plain "<key" XML, so the key is stored encrypted.
        Assert.DoesNotContain("<key", File.ReadAllText(key));
        var unreadable = Path.Combine(keyDir, "unreadable.xml");
        File.WriteAllText(unreadable, "<key/>");

        // A restart on the same folder keeps the readable key, deletes the unparsable file and
        // logs the failure.
        new RunningServer(folder: first.Folder).Dispose();

        Assert.Equal([key], Directory.GetFiles(keyDir));
        Assert.Contains("Unable to parse security key", File.ReadAllText(first.LogFile));
    }
}
