/*
 * Start and stop tests of the full server through RunningServer.
 */
namespace Server.Tests;

public class StartStopTests
{
    [Fact]
    public async Task StartsOnPortZeroAnswersHttpAndLogsTheStop()
    {
        var server = new RunningServer();
        var response = await server.Client!.GetAsync("/");

        // Nothing is mapped at the root, so the answer is 404, while starting has already created
        // Data and Server.db.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, response.StatusCode);
        Assert.True(Directory.Exists(Path.Combine(server.Folder, "Data")));
        Assert.True(File.Exists(Path.Combine(server.Folder, "Data", "Server.db")));

        server.Dispose();
        var log = File.ReadAllText(server.LogFile);
        Assert.Contains("Profiler summary", log);
        // "Application stopped." is the last line written when the server is disposed.
        Assert.EndsWith("Application stopped." + Environment.NewLine, log);
    }

    [Fact]
    public void AnUnsupportedStorageProviderStopsTheStart()
    {
        var settings = new Newtonsoft.Json.Linq.JObject { ["StorageProvider"] = "SqlServer" };
        var server = new RunningServer(settings, start: false);
        try
        {
            // The unsupported SqlServer provider makes Start throw a NotSupportedException that
            // names it; dispose still runs in finally.
            var error = Assert.Throws<NotSupportedException>(() => server.Controller.Start(CancellationToken.None));
            Assert.Contains("SqlServer", error.Message);
        }
        finally
        {
            server.Dispose();
        }
    }
}
