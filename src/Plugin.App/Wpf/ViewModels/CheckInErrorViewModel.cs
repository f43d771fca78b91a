/*
 * Shows a check-in error for an order and lets the cashier retry identifying the client, either by
 * typing a code or by scanning one. The manual and scan commands each produce a code string on a
 * pool thread. The constructor merges both streams and feeds each code into ApplyClientCommand,
 * which tries loyalty authorization for the order. On success the host window closes through its
 * dispatcher; on failure ErrorMessage is replaced with the service's message so the view can show
 * it. Closing disposes the subscriptions made in the constructor, so after a close the retry
 * pipeline no longer runs.
 */
namespace Plugin.App.Wpf.ViewModels
{
    using System;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Oem.Core.Interfaces;
    using Plugin.Sdk.Extensions;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Serilog;
    using Splat;
    using ILogger = Serilog.ILogger;

    /// <summary>
    /// Представляет ViewModel для CheckInErrorView.
    /// </summary>
    public class CheckInErrorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger, IDisposable
    {
        /// <summary>
        /// Collects the constructor's subscriptions. CloseInternal disposes it through Dispose,
        /// which ends both the code-to-authorization pipeline and the exception logging.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly ILogger _logger;
        private readonly IViewService _viewService;
        private readonly IOperationService _operationService;
        private readonly ILoyaltyService _loyaltyService;
        /// <summary>
        /// The order being checked in. It is passed both to loyalty authorization and to the
        /// scan-waiting view.
        /// </summary>
        private readonly IOrder _order;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CheckInErrorViewModel"/>.
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке.</param>
        /// <param name="operationService">Сервис операций.</param>
        /// <param name="loyaltyService">Сервис лояльности.</param>
        /// <param name="viewService">Сервиса прдставлений.</param>
        /// <param name="logger">Логгер.</param>
        /// <param name="order">Заказ.</param>
        /// <param name="screen">Отображаемый экран.</param>
        public CheckInErrorViewModel(
            string errorMessage,
            IOperationService operationService,
            ILoyaltyService loyaltyService,
            IViewService viewService,
            ILogger logger,
            IOrder order,
            IScreen screen)
        {
            _logger = logger;
            _viewService = viewService;
            _loyaltyService = loyaltyService;
            _operationService = operationService;

            _order = order;

            HostScreen = screen;

            ErrorMessage = errorMessage;
            // ApplyClientCommand takes the client code as its parameter. ManualCheckInCommand and
            // ScanCheckInCommand only gather a code and return it.
            ApplyClientCommand = ReactiveCommand.CreateFromObservable<string, Unit>(ApplyScanObservable);
            ManualCheckInCommand = ReactiveCommand.CreateFromObservable(ShowNumpadObservable);
            ScanCheckInCommand = ReactiveCommand.CreateFromObservable(ShowScanWaitingObservable);

            CloseCommand = ReactiveCommand.CreateFromObservable(CloseObservable);

            // Codes emitted by either input command are forwarded as the parameter of
            // ApplyClientCommand.Execute. Both input observables drop null before emitting, so
            // only non-empty codes arrive here.
            _disposables.Add(
                Observable
                    .Merge(ManualCheckInCommand, ScanCheckInCommand)
                    .SelectMany(value => ApplyClientCommand.Execute(value))
                    .Subscribe());
            // Subscribing to ThrownExceptions keeps a failing command from going to ReactiveUI's
            // default exception handler; such errors are only logged.
            _disposables.Add(ApplyClientCommand.ThrownExceptions.Subscribe(CommandThrownExceptionsHandler));
            _disposables.Add(ManualCheckInCommand.ThrownExceptions.Subscribe(CommandThrownExceptionsHandler));
            _disposables.Add(ScanCheckInCommand.ThrownExceptions.Subscribe(CommandThrownExceptionsHandler));
            _disposables.Add(CloseCommand.ThrownExceptions.Subscribe(CommandThrownExceptionsHandler));
        }

        private void CommandThrownExceptionsHandler(Exception ex)
        {
            _logger?.Error(ex, ex.Message);
        }

        /// <summary>
        /// Null when the host screen is not an AppRouterScreen. In that case every
        /// Dispatcher?.Invoke below is skipped, so neither the close nor the error text update
        /// happens.
        /// </summary>
        private System.Windows.Threading.Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

        /// <inheritdoc />
        public string UrlPathSegment { get; } = "CheckInErrorView";

        /// <inheritdoc />
        public IScreen HostScreen { get; }

        /// <summary>
        /// Возвращает или задаёт сообщение об ошибке.
        /// </summary>
        [Reactive]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Возвращает команду для применения айди клиента.
        /// </summary>
        public ReactiveCommand<string, Unit> ApplyClientCommand { get; }

        /// <summary>
        /// Возвращает команду для ручного ввода кода.
        /// </summary>
        public ReactiveCommand<Unit, string> ManualCheckInCommand { get; }

        /// <summary>
        /// Возвращает команду для считывания кода сканером.
        /// </summary>
        public ReactiveCommand<Unit, string> ScanCheckInCommand { get; }

        /// <summary>
        /// Возвращает команду для закрытия без обслуживания.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        /// <summary>
        /// Runs authorization on the task pool and delivers completion on the main thread.
        /// int.Parse throws for a code that is not a whole number, such as "12a". That exception,
        /// like one from TryAuthorizate, is logged inside the lambda and is not surfaced as a
        /// command error.
        /// </summary>
        private IObservable<Unit> ApplyScanObservable(string clientId)
        {
            return Observable.Start(() =>
            {
                try
                {
                    if (_loyaltyService.TryAuthorizate(int.Parse(clientId), _order, _operationService,
                        out var errorMessage))
                    {
                        // Authorization succeeded: close the window and release the subscriptions.
                        Dispatcher?.Invoke(Close);
                    }
                    else
                    {
                        // ErrorMessage is a reactive property bound to the view, so it is set on
                        // the UI thread. The screen stays open for another attempt.
                        Dispatcher?.Invoke(() => ErrorMessage = errorMessage);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }
            }
            , RxApp.TaskpoolScheduler)
            .ObserveOn(RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Asks for the code through the manual input view on the task pool. An empty or null entry
        /// adds a warning through the operation service and becomes null, which the Where filter
        /// drops, so ApplyClientCommand does not run.
        /// </summary>
        private IObservable<string> ShowNumpadObservable()
        {
            return Observable.Start(() =>
                {
                    try
                    {
                        var result = _viewService.ShowManualCodeInput();
                        if (string.IsNullOrEmpty(result))
                        {
                            _operationService.AddWarningMessage("Код клиента должен содержать 6 цифр");
                            return null;
                        }

                        return result;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, ex.Message);
                        return null;
                    }
                }
                , RxApp.TaskpoolScheduler)
                .Where(value => value != null);
        }

        /// <summary>
        /// Same shape as the numpad path, except that an empty scan result is dropped without any
        /// warning.
        /// </summary>
        private IObservable<string> ShowScanWaitingObservable()
        {
            return Observable.Start(() =>
                {
                    try
                    {
                        var result = _viewService.ShowScanWaiting(_operationService, _order);
                        if (string.IsNullOrEmpty(result))
                            return null;

                        return result;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, ex.Message);
                        return null;
                    }
                }
                , RxApp.TaskpoolScheduler)
                .Where(value => value != null);
        }

        /// <summary>
        /// Close runs inside a task started by the factory and hands the real work to the view's
        /// dispatcher. Only the observable's notifications are scheduled on the main thread.
        /// </summary>
        private IObservable<Unit> CloseObservable()
        {
            return Observable.StartAsync(() => System.Threading.Tasks.Task.Factory.StartNew(Close), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Shared by CloseCommand and the successful authorization path. Failures while closing are
        /// logged and swallowed.
        /// </summary>
        private void Close()
        {
            try
            {
                Dispatcher?.Invoke(CloseInternal);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposing a CompositeDisposable a second time has no further effect, so a repeated
            // close is harmless.
            _disposables?.Dispose();
        }

        /// <summary>
        /// Closes the router's window when the host is an AppRouterScreen. The finally block
        /// disposes the subscriptions even when the host is another screen type or View.Close
        /// throws.
        /// </summary>
        private void CloseInternal()
        {
            try
            {
                if (!(HostScreen is AppRouterScreen router))
                    return;

                router.View.Close();
            }
            finally
            {
                Dispose();
            }
        }
    }
}
