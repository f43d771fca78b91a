/*
 * Builds an isolated fixture: a fake front host with its own temporary configs folder, installed
 * into the static PluginContext, and an OEM server on a free loopback port. PluginContext and
 * RxApp.MainThreadScheduler are static. Their old values are saved in field initialisers, which
 * run before the constructor body, and Dispose restores them and deletes the folder. The assembly
 * attribute turns off parallel tests for the same reason. RecordingViews replaces the plugin
 * windows with a list of shown texts and preset codes, and TestOrder supplies orders with unique
 * ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using Autofac;
using Autofac.Core;
using Oem.Client.Models;
using Oem.Client.Services;
using Oem.Core.Interfaces;
using Oem.Server;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests;

/// <summary>
/// Хост iikoFront с папкой настроек во временном каталоге и сервер OEM на свободном порту;
/// Dispose возвращает PluginContext и планировщик RxApp.
/// </summary>
public sealed class TestEnvironment : IDisposable
{
    public const string KeyId = "sber-key";
    public const string SecretKey = "sber-secret";
    /// <summary>
    /// Captured before the constructor overwrites the context, so Dispose can put the previous
    /// services back.
    /// </summary>
    private readonly (IOperationService, INotificationService, IIntegrationService) _context =
        (PluginContext.Operations, PluginContext.Notifications, PluginContext.Integration);
    private readonly IScheduler _mainThreadScheduler = RxApp.MainThreadScheduler;

    public TestEnvironment()
    {
        // A GUID-named folder keeps each test's saved configs apart; Dispose deletes it
        // recursively.
        Host = new FrontHost(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        (PluginContext.Operations, PluginContext.Notifications, PluginContext.Integration) = (Host, Host, Host);
        // Binding to port 0 lets the operating system choose a free port. The listener is stopped
        // at once so the server can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ServerUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        // The server gets the URL with a trailing slash, while ServerUrl stays without one for
        // clients.
        new OemServer(ServerUrl + "/", KeyId, SecretKey).Start();
    }

    public FrontHost Host { get; }

    public string ServerUrl { get; }

    /// <summary>
    /// Other new ConfigurationService instances read the same saved file, as SdkTests checks.
    /// </summary>
    public ConfigurationService<OemConfig> Configs { get; } = new();

    public OemClient Client { get; } = new();

    public RegistrationService Registration { get; } = new(Logger.None);

    /// <summary>Регистрирует организацию на сервере и сохраняет настройки.</summary>
    public OemConfig SaveRegisteredConfig()
    {
        // Points both hosts at the local server and uses the keys it was started with, so
        // registration succeeds and later processing calls reach the same server.
        var config = new OemConfig { ProcessingHost = ServerUrl, RegistrationHost = ServerUrl, KeyId = KeyId, SecretKey = SecretKey };
        (config.ApiKey, config.StoreId) = Registration.TryRegister(config, Host.Id);
        Configs.Save(config);
        return config;
    }

    public void Dispose()
    {
        (PluginContext.Operations, PluginContext.Notifications, PluginContext.Integration) = _context;
        // Some tests swap in a HistoricalScheduler; restoring it keeps later tests on the original
        // scheduler.
        RxApp.MainThreadScheduler = _mainThreadScheduler;
        Directory.Delete(Host.GetConfigsDirectoryPath(), true);
    }
}

/// <summary>Заказ.</summary>
public class TestOrder : IOrder
{
    public Guid Id { get; } = Guid.NewGuid();
}

/// <summary>Окна плагина для тестов: записывают, что показано, и отдают заданные коды.</summary>
public class RecordingViews : IViewService, IDialogService
{
    /// <summary>
    /// Records in order each notification, error window, settings window and dialog type name.
    /// </summary>
    public List<string> Shown { get; } = new();

    public string ManualCode { get; set; }

    public string ScannedCode { get; set; }

    public string ShowManualCodeInput() => ManualCode;

    /// <summary>
    /// Returns the preset code whatever the order or host; null means nothing was scanned.
    /// </summary>
    public string ShowScanWaiting(IOperationService operationService, IOrder order) => ScannedCode;

    public void ShowConfiguration() => Shown.Add("настройки");

    public void ShowCheckInError(string errorMessage, IOperationService operationService, IOrder order) => Shown.Add("ошибка: " + errorMessage);

    public void ShowNotification(string title, string descriptionNormal, string descriptionBold) => Shown.Add($"{title}: {descriptionNormal} {descriptionBold}");

    /// <summary>Окно закрыто своей кнопкой окна: ожидание сканера остаётся без кода, другие модели не создаются.</summary>
    public TViewModel ShowDialog<TViewModel>(ProcessAttachingType attachingType, params Parameter[] parameters)
    {
        Shown.Add(typeof(TViewModel).Name);
        // Only ScanHandlingViewModel gets a real instance, built from the order in the first
        // parameter. parameters[0] must therefore be a TypedParameter holding an IOrder. Other
        // view-model types return default, which is null for reference types.
        return typeof(TViewModel) == typeof(ScanHandlingViewModel)
            ? (TViewModel)(object)new ScanHandlingViewModel((IOrder)((TypedParameter)parameters[0]).Value, null)
            : default;
    }
}
