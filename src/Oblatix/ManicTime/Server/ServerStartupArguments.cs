namespace Oblatix.ManicTime.Server;

/// <summary>
/// The server's command line: --settings PATH, by default settings.json beside the program.
/// </summary>
public class ServerStartupArguments
{
    public ServerStartupArguments(string settingsFile)
    {
        SettingsFile = Path.GetFullPath(settingsFile);
    }

    public string SettingsFile { get; }

    public static ServerStartupArguments Parse(string[] args)
    {
        int index = Array.IndexOf(args, "--settings");
        if (index >= 0 && index + 1 < args.Length)
            return new ServerStartupArguments(args[index + 1]);

        return new ServerStartupArguments(Path.Combine(AppContext.BaseDirectory, "settings.json"));
    }
}
