// Creates and activates a built-in ("ManicTime") user in the server's database, through the server's own container:
//   dotnet run --project examples/AddUser -- --settings PATH EMAIL PASSWORD [NAME]
// The first user created is the administrator.
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Users;

if (args.Length < 4 || args[0] != "--settings")
{
    Console.Error.WriteLine("Usage: AddUser --settings PATH EMAIL PASSWORD [NAME]");
    return 1;
}

var arguments = ServerStartupArguments.Parse(args);
var settings = new GlobalAppSettings(arguments.SettingsFile);
ApplicationLog.Initialize(new FileLoggerWriter(settings.GetSnapshotForGlobalScope().LogsDir()));
FileServer.Initialize(settings);
var services = AutofacConfiguratorFactory.Create(settings, arguments, new ServerRuntimeContext(TimeProvider.System)).Configure();
await services.GetRequiredService<StartupServiceController>().StartAllServicesAsync(CancellationToken.None);

var userService = services.GetRequiredService<IUserService>();
var tokenGenerator = services.GetRequiredService<TokenGenerator>();
string email = args[2], password = args[3], name = args.Length > 4 ? args[4] : args[2];
string lockSecret = tokenGenerator.Generate();

ServerUser created;
try
{
    created = await userService.CreateUserAsync(userService.CreateUserSource(email, name, lockSecret: lockSecret), CancellationToken.None);
}
catch (SqliteException e) when (e.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT)
{
    Console.Error.WriteLine($"Not created: a user with the e-mail {email} already exists.");
    return 1;
}

var user = await userService.UnlockUserAsync(
    userService.CreateUserSource(email, name, password, tokenGenerator.Generate(), tokenGenerator.Generate(), lockSecret), CancellationToken.None);

Console.WriteLine($"User {user.UserId} ({user.Username}) created{(created.Archived ? "; archived: the licence seat limit is reached" : "")}.");
return 0;
