// Стенд-ин хоста iikoFront: сервисы в памяти и Main, который загружает плагин, показывает его кнопки и выгружает его.
// Лицензию не проверяет и не выдаёт.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Disposables;
using System.Reflection;
using System.Text;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api;

/// <summary>Хост iikoFront в памяти: кнопки по названию, предупреждения, подписчики сканера, папка настроек.</summary>
public class FrontHost : IOperationService, INotificationService, IIntegrationService, ITerminalsGroup
{
    private readonly string _configsDirectory;

    public FrontHost(string configsDirectory) => _configsDirectory = Directory.CreateDirectory(configsDirectory).FullName;

    /// <summary>Id группы терминалов хоста.</summary>
    public Guid Id { get; } = Guid.NewGuid();

    public List<string> Warnings { get; } = new();

    public Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>> PluginsMenuButtons { get; } = new();

    public Dictionary<string, Action<(IOrder order, IOperationService os, IViewManager vm)>> OrderEditButtons { get; } = new();

    public BarcodeScannedEvent OrderEditBarcodeScanned { get; } = new();

    /// <summary>
    /// The timeout is ignored and the warning is only appended to Warnings as "sender: message",
    /// whereas iikoFront shows it on screen.
    /// </summary>
    public void AddWarningMessage(string message, string sender, TimeSpan? timeout = null) => Warnings.Add($"{sender}: {message}");

    public ITerminalsGroup GetHostTerminalsGroup() => this;

    public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback) =>
        AddButton(PluginsMenuButtons, caption, callback);

    public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback) =>
        AddButton(OrderEditButtons, caption, callback);

    public string GetConfigsDirectoryPath() => _configsDirectory;

    private static IDisposable AddButton<T>(Dictionary<string, T> buttons, string caption, T callback)
    {
        buttons.Add(caption, callback);
        return Disposable.Create(() => buttons.Remove(caption));
    }

    /// <summary>Загружает плагин: путь к сборке и полное имя класса.</summary>
    public static void Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        var directory = Path.GetDirectoryName(Path.GetFullPath(args[0]));
        AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
        {
            var file = Path.Combine(directory, new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        };
        var host = new FrontHost(Path.Combine(directory, "configs"));
        PluginContext.Operations = host;
        PluginContext.Notifications = host;
        PluginContext.Integration = host;

        var plugin = (IFrontPlugin)Activator.CreateInstance(Assembly.LoadFrom(args[0]).GetType(args[1], true));
        Console.WriteLine("Меню плагинов: " + string.Join(", ", host.PluginsMenuButtons.Keys));
        Console.WriteLine("Экран заказа: " + string.Join(", ", host.OrderEditButtons.Keys));
        plugin.Dispose();
        Console.WriteLine($"Плагин выгружен, кнопок осталось: {host.PluginsMenuButtons.Count + host.OrderEditButtons.Count}");
    }
}
