/*
 * Plugin module that registers its services into the Autofac builder and passes startup to the
 * container's OnRun along with the shared subscription.
 */
using System.Collections.Generic;
using Autofac;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.Sdk.Interfaces;
using System.Reactive.Disposables;
using Autofac.Core.Resolving.Pipeline;
using Oem.Core.Extensions;
using Plugin.Sdk;

namespace Plugin
{
    public class FrontPlugin : IFrontPlugin
    {
        public Dictionary<string, string> GetTags(IComponentContext context)
        {
            // Returns a new empty dictionary on every call, so the plugin contributes no tags.
            return new Dictionary<string, string>();
        }
        public void Configuration(ContainerBuilder builder)
        {
            
            builder.Register(context => new CachingService())
                .As<IAppCache>()
                .SingleInstance();

            builder.RegisterOemCoreDependencies<ViewService>();
            
            // It is registered as a single instance, so resolving either IDiagnosticService or
            // DiagnosticService yields the same object.
            builder.RegisterType<DiagnosticService>().As<IDiagnosticService>().AsSelf().SingleInstance();
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
            container.OnRun(subscription);
        }

        public void Stop(IContainer container)
        {
        }
    }
}
