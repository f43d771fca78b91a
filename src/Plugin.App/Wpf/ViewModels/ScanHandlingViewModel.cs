namespace Plugin.App.Wpf.ViewModels
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;

    /// <summary>
    /// Представляет ViewModel для ScanHandlingView: ждёт код клиента со сканера на экране заказа.
    /// </summary>
    public class ScanHandlingViewModel : ReactiveObject, IRoutableViewModel, IDisposable
    {
        private readonly IOrder _order;
        private readonly IDisposable _scanSubscription;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ScanHandlingViewModel"/>.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <param name="screen">Отображаемый экран.</param>
        public ScanHandlingViewModel(IOrder order, IScreen screen)
        {
            _order = order;
            HostScreen = screen;
            CloseCommand = ReactiveCommand.CreateFromObservable(Close);
            // Listening starts in the constructor, before the window is shown. It stops only
            // through Close or Dispose.
            _scanSubscription = PluginContext.Notifications.OrderEditBarcodeScanned.Subscribe(OnBarcodeScanned);
        }

        /// <summary>
        /// Возвращает считанный код клиента или null, если окно закрыто без него.
        /// </summary>
        public string Code { get; private set; }

        /// <inheritdoc />
        public string UrlPathSegment { get; } = nameof(ScanHandlingViewModel);

        /// <inheritdoc />
        public IScreen HostScreen { get; }

        /// <summary>
        /// Команда для закрытия окна без кода.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        /// <summary>
        /// Закрывает окно и перестаёт слушать сканер.
        /// </summary>
        public IObservable<Unit> Close()
        {
            // Runs on the main scheduler because the window may only be closed on the UI thread.
            return Observable.Start(
                () =>
                {
                    // Unsubscribe before closing so that no scan is taken while the window goes
                    // away. Dispose runs this again at the end of ShowScanWaiting.
                    _scanSubscription.Dispose();
                    (HostScreen as AppRouterScreen).View.Close();
                },
                RxApp.MainThreadScheduler);
        }

        /// <inheritdoc />
        public void Dispose() => _scanSubscription.Dispose();

        private bool OnBarcodeScanned((string barcode, IOrder order, IOperationService os, IViewManager vm) scan)
        {
            // Returning false for another order, or once a code is held, lets other subscribers
            // handle that scan.
            if (scan.order.Id != _order.Id || Code != null)
                return false;

            // Set before closing, so ShowScanWaiting reads it after ShowDialog returns.
            Code = scan.barcode;
            Close().Subscribe();
            return true;
        }
    }
}
