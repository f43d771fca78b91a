/*
 * Boots a plugin with its own WPF UI thread. The constructor creates the logger, starts an STA
 * dispatcher thread and points ReactiveUI's main-thread scheduler at it. It then builds an Autofac
 * container from the SDK registrations plus the plugin's own and runs the plugin. Dispose stops
 * the plugin and tears these down.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;
using Autofac.Features.ResolveAnything;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Resto.Front.Api;
using Serilog;
using Splat;
using ILogger = Serilog.ILogger;

namespace Plugin.Sdk;

/// <summary>
/// Точка входа плагина iikoFront V8 с окнами WPF: логгер, поток окон, контейнер и запуск плагина.
/// </summary>
public abstract class EntryPointWpfV8<TPlugin, TConstants> : Resto.Front.Api.IFrontPlugin
    where TPlugin : Interfaces.IFrontPlugin, new()
    where TConstants : IConstantsService, new()
{
    private readonly TPlugin _plugin = new();
    private readonly CompositeDisposable _subscription = new();
    private readonly ILogger _logger;
    private readonly Dispatcher _dispatcher;
    private readonly IContainer _container;

    protected EntryPointWpfV8()
    {
        _logger = GetLoggerConfiguration().CreateLogger();
        var dispatcher = new TaskCompletionSource<Dispatcher>();
        // Marked background so the thread does not keep the process alive; WPF windows require
        // STA.
        var thread = new Thread(() =>
        {
            dispatcher.SetResult(Dispatcher.CurrentDispatcher);
            Dispatcher.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Blocks until the new thread has published its dispatcher, so everything below can rely
        // on it.
        _dispatcher = dispatcher.Task.Result;

        // Set before the container is built, so view models that schedule on
        // RxApp.MainThreadScheduler run on the dialog thread. CustomNotificationViewModel closing
        // its window is one example.
        RxApp.MainThreadScheduler = new DispatcherScheduler(_dispatcher);
        var builder = PreBuild(new ContainerBuilder(), GetType().Assembly);
        // Runs after PreBuild, so the plugin's registrations can override the SDK defaults.
        _plugin.Configuration(builder);
        _container = builder.Build();
        _plugin.Run(_container, _subscription);
    }

    /// <summary>Возвращает настройки логгера плагина.</summary>
    protected abstract LoggerConfiguration GetLoggerConfiguration();

    /// <summary>Регистрирует сервисы SDK.</summary>
    public virtual ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
    {
        IConstantsService constants = new TConstants();
        Locator.CurrentMutable.RegisterConstant(constants);
        Locator.CurrentMutable.RegisterConstant(new ResourceService());
        builder.RegisterInstance(_logger);
        builder.RegisterInstance(constants);
        // One instance per settings type, so every consumer shares the same cached settings.
        builder.RegisterGeneric(typeof(ConfigurationService<>)).SingleInstance();
        // Resolved on each request, reading PluginContext.Operations at that moment.
        builder.Register(_ => PluginContext.Operations).As<IOperationService>();
        builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
        builder.RegisterInstance(_dispatcher);
        // Lets DialogService resolve any view model implementing IRoutableViewModel without
        // registering it.
        builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource(type => typeof(IRoutableViewModel).IsAssignableFrom(type)));
        return builder;
    }

    /// <summary>Останавливает плагин и убирает всё, что он добавил.</summary>
    public void Dispose()
    {
        // The plugin stops while its container is still intact. Subscriptions and the container
        // are disposed next, and the dispatcher loop ends last so the UI thread can exit.
        _plugin.Stop(_container);
        _subscription.Dispose();
        _container.Dispose();
        _dispatcher.InvokeShutdown();
    }
}
