/*
 * Builds one Autofac container in which every registered type is a single shared instance, and
 * resolves services from it. Initialize must run before any Resolve, and until then Resolve throws
 * InvalidOperationException.
 */
using Autofac;
using QuaroTia.Lib.Listeners;
using QuaroTia.Lib.Services;
using QuaroTia.Lib.Settings;
using QuaroTia.Lib.SoftwareDisabler;
using QuaroTia.Lib.Utils;
using QuaroTia.WPF.Configuration;
using QuaroTia.WPF.Service;
using QuaroTia.WPF.ViewModels;

namespace QuaroTia.Lib;

/// <summary>
/// The app's services, one instance each; Initialize runs once at start, before anything is resolved.
/// </summary>
public static class IoCContainer
{
    private static IContainer? _container;

    public static void Initialize()
    {
        var builder = new ContainerBuilder();

        // SingleInstance makes Autofac create the object once, when it is first needed, and give
        // that same object to every later request, including constructor parameters of other
        // registered types.
        builder.RegisterType<ApplicationSettings>().SingleInstance();
        builder.RegisterType<UserSettings>().SingleInstance();
        builder.RegisterType<SpecialKeyListener>().SingleInstance();
        builder.RegisterType<VantageDisabler>().SingleInstance();
        builder.RegisterType<LegionZoneDisabler>().SingleInstance();
        builder.RegisterType<FnKeysDisabler>().SingleInstance();
        builder.RegisterType<UpdateChecker>().SingleInstance();
        builder.RegisterType<PopupBlockService>().SingleInstance();
        builder.RegisterType<WarrantyChecker>().SingleInstance();

        // The services append their routes to the base address with no separator.
        builder.Register(_ => new HttpRestClient(EditionConfig.Current.ApiBaseUrl + "/")).SingleInstance();
        builder.RegisterType<InfoService>().SingleInstance();
        builder.RegisterType<LoginService>().SingleInstance();
        builder.RegisterType<DriverService>().SingleInstance();
        builder.RegisterType<HardwareInfoService>().SingleInstance();
        builder.RegisterType<HardwareInfoViewModel>().SingleInstance();
        builder.RegisterType<WindowsSecurityService>().SingleInstance();

        // Running Initialize again builds a new container, so later resolves return new objects,
        // not the ones handed out before.
        _container = builder.Build();
    }

    /// <summary>
    /// A type that is not registered above makes Autofac throw when it is resolved.
    /// </summary>
    public static T Resolve<T>() where T : notnull =>
        (_container ?? throw new InvalidOperationException("IoCContainer.Initialize has not run.")).Resolve<T>();
}
