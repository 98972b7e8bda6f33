/*
 * Registers WindowsActiveDirectoryApi as the one shared IActiveDirectoryApi in an Autofac
 * container, but only when running on Windows.
 */
using System;
using System.Runtime.Versioning;
using Autofac;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

public static class ActiveDirectoryConfigurationExtensions
{
    public static ContainerBuilder RegisterActiveDirectory(this ContainerBuilder builder)
    {
        if (OperatingSystem.IsWindows())
            builder.RegisterType<WindowsActiveDirectoryApi>().As<IActiveDirectoryApi>().SingleInstance();

        return builder;
    }
}
