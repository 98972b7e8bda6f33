using Autofac;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

/// <summary>
/// Registers the "ManicTime" scheme as the server's only authentication scheme; it stands in for Windows and
/// OpenID Connect sign-in.
/// </summary>
public class ManicTimeAuthenticationModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterInstance(new ConfigureOptions<AuthenticationOptions>(options =>
        {
            options.AddScheme<ManicTimeAuthenticationHandler>(ManicTimeAuthenticationHandler.SchemeName, null);
            options.DefaultScheme = ManicTimeAuthenticationHandler.SchemeName;
        })).As<IConfigureOptions<AuthenticationOptions>>();
        builder.RegisterType<ManicTimeAuthenticationHandler>();
    }
}
