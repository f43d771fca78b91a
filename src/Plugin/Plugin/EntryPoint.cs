/*
 * Plugin entry point built on EntryPointWpfV8, with FrontPlugin and GeneralConstantsService as its
 * type arguments. Before the Autofac container is built, it registers each view with Splat against
 * its IViewFor interface. This lets ReactiveUI resolve a view for a given view model. The base
 * class then continues the build.
 */
using System.Reactive.Disposables;
using Autofac;
using Plugin;
using Plugin.App.Services;
using Plugin.Sdk;
using Plugin.Sdk.Interfaces;
using LazyCache;
using Oem.Core.Extensions;
using Serilog;
using Resto.Front.Api.Attributes;
using System.Reflection;
using System.Windows;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.Views;
using Plugin.App.Wpf.ViewModels.Configs;
using ReactiveUI;
using Splat;

namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : EntryPointWpfV8<FrontPlugin, GeneralConstantsService>
    {
        /// <summary>
        /// Returns a new LoggerConfiguration with nothing added to it in this method.
        /// </summary>
        protected override LoggerConfiguration GetLoggerConfiguration()
        {
            return new LoggerConfiguration();
        }

        public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            // Each registration is a factory, so every resolution creates a new view instance.
            Locator.CurrentMutable.Register(() => new OemConfigurationView(), typeof(IViewFor<OemConfigurationViewModel>));
            Locator.CurrentMutable.Register(() => new AdditionalConfigurationView(), typeof(IViewFor<AdditionalConfigurationViewModel>));
            Locator.CurrentMutable.Register(() => new ScanHandlingView(), typeof(IViewFor<ScanHandlingViewModel>));
            Locator.CurrentMutable.Register(() => new CheckInErrorView(), typeof(IViewFor<CheckInErrorViewModel>));
            Locator.CurrentMutable.Register(() => new CustomNotificationView(), typeof(IViewFor<CustomNotificationViewModel>));
            return base.PreBuild(builder, assembly);
        }
    }
}
