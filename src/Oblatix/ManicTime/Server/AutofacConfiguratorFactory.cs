using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Runtime;

namespace Oblatix.ManicTime.Server;

public static class AutofacConfiguratorFactory
{
    public static AutofacConfigurator Create(GlobalAppSettings settings, ServerStartupArguments arguments, ServerRuntimeContext runtimeContext)
        => new(settings, arguments, runtimeContext);
}
