using Oblatix.ManicTime.Shared.Screenshots;

namespace Oblatix.ManicTime.Server.Screenshots;

public class ScreenshotsDiagnosticsService
{
    /// <summary>
    /// Deletes the user's folder under the screenshots folder.
    /// </summary>
    public Task DeleteScreenshotsForUserAsync(string userId, CancellationToken cancellationToken)
    {
        string dir = Path.Combine(FileServer.ScreenshotsDir, userId);
        if (Directory.Exists(dir))
            Directory.Delete(dir, recursive: true);

        return Task.CompletedTask;
    }
}
