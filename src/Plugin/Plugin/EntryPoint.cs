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

namespace Plugin
{
    [PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : EntryPointWpfV8<FrontPlugin, GeneralConstantsService>
    {
        protected override LoggerConfiguration GetLoggerConfiguration()
        {
            return new LoggerConfiguration();
        }

        public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            return base.PreBuild(builder, assembly);
        }
    }
}
