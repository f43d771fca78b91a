// Стенд-ин API iikoFront (Resto.Front.Api V8): только то, что вызывает плагин; сам iikoFront здесь не воссоздаётся.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api
{
    /// <summary>Плагин iikoFront.</summary>
    public interface IFrontPlugin : IDisposable { }

    /// <summary>Сервисы iikoFront, которые хост выдаёт плагину.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    /// <summary>Менеджер окон iikoFront.</summary>
    public interface IViewManager { }

    /// <summary>Чековый принтер.</summary>
    public interface IReceiptPrinter { }

    /// <summary>Группа терминалов.</summary>
    public interface ITerminalsGroup { Guid Id { get; } }

    /// <summary>Сервис операций.</summary>
    public interface IOperationService
    {
        void AddWarningMessage(string message, string sender, TimeSpan? timeout = null);
        ITerminalsGroup GetHostTerminalsGroup();
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback);
    }

    /// <summary>Сервис уведомлений.</summary>
    public interface INotificationService { BarcodeScannedEvent OrderEditBarcodeScanned { get; } }

    /// <summary>Сервис интеграции.</summary>
    public interface IIntegrationService { string GetConfigsDirectoryPath(); }

    /// <summary>Событие сканирования штрихкода на экране редактирования заказа.</summary>
    public class BarcodeScannedEvent
    {
        private readonly List<Func<(string barcode, IOrder order, IOperationService os, IViewManager vm), bool>> _handlers = new();

        /// <summary>Подписывает обработчик; он возвращает true, если обработал код.</summary>
        public IDisposable Subscribe(Func<(string barcode, IOrder order, IOperationService os, IViewManager vm), bool> handler)
        {
            lock (_handlers) _handlers.Add(handler);
            return Disposable.Create(() => { lock (_handlers) _handlers.Remove(handler); });
        }

        /// <summary>Передаёт код подписчикам по очереди, пока один его не обработает.</summary>
        public bool Raise((string barcode, IOrder order, IOperationService os, IViewManager vm) scan)
        {
            lock (_handlers) return _handlers.ToArray().Any(handler => handler(scan));
        }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>Заказ.</summary>
    public interface IOrder { Guid Id { get; } }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>Модуль лицензии плагина.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;

        public int ModuleId { get; }
    }
}
