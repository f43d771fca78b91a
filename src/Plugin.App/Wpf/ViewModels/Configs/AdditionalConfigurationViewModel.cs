/*
 * Edits the two extra keys, KeyId and SecretKey, that are stored in the OemConfig. LoadConfig
 * reads the configuration into _config and copies the keys into the bound properties. SaveConfig
 * writes the properties back into that same _config object, saves it, shows a notification and
 * closes the window. LoadConfigCommand therefore has to run before SaveConfigCommand, and saving
 * is enabled only while both keys are non-empty.
 */
namespace Plugin.App.Wpf.ViewModels.Configs
{
    using System;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Oem.Client.Models;
    using Plugin.Sdk.Services;
    using Plugin.Sdk.Wpf.Interfaces;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Serilog;
    using Splat;
    using ILogger = Serilog.ILogger;

    /// <summary>
    /// Предоставляет модель для AdditionalConfigurationView.
    /// </summary>
    public class AdditionalConfigurationViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        /// <summary>
        /// Holds the command exception subscriptions; Close disposes them.
        /// </summary>
        private readonly IDisposable _disposables;
        private readonly ILogger _logger;
        private readonly ConfigurationService<OemConfig> _configurationService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Configuration object read by LoadConfig, then changed and saved by SaveConfig. It is
        /// null until LoadConfig has run.
        /// </summary>
        private OemConfig _config;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AdditionalConfigurationViewModel"/>.
        /// </summary>
        /// <param name="logger">Логгер.</param>
        /// <param name="configurationService">Сервис конфигурации.</param>
        /// <param name="screen">Отображаемый экран.</param>
        /// <param name="dialogService">Сервис диалогов.</param>
        public AdditionalConfigurationViewModel(
            ILogger logger,
            ConfigurationService<OemConfig> configurationService,
            IScreen screen,
            IDialogService dialogService)
        {
            HostScreen = screen;
            _configurationService = configurationService;
            _dialogService = dialogService;
            _logger = logger;

            // Re-evaluates CanSaveConfig whenever either key changes, and SaveConfigCommand is
            // disabled while the result is false.
            CanSaveConfigObservable = this.WhenAnyValue(x => x.KeyId, x => x.SecretKey, CanSaveConfig);
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, CanSaveConfigObservable);

            var disposables = new CompositeDisposable();

            // These subscriptions log command failures instead of letting them reach ReactiveUI's
            // default exception handler.
            disposables.Add(LoadConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)));
            disposables.Add(SaveConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)));

            _disposables = disposables;
        }

        /// <summary>
        /// Возвращает или задаёт api ключ SBER.
        /// </summary>
        [Reactive]
        public string KeyId { get; set; }

        /// <summary>
        /// Возвращает или задаёт secret ключ SBER.
        /// </summary>
        [Reactive]
        public string SecretKey { get; set; }

        /// <summary>
        /// Источник событий, доступности возможности сохранения конфигурации.
        /// </summary>
        public IObservable<bool> CanSaveConfigObservable { get; }

        /// <summary>
        /// Возвращает шину событий отображения представления.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        /// <summary>
        /// Возвращает шаблон пути для этой модели представления.
        /// </summary>
        public string UrlPathSegment { get; } = nameof(AdditionalConfigurationViewModel);

        /// <inheritdoc />
        public IScreen HostScreen { get; }

        /// <summary>
        /// Команда для загрузки конфигурации.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }

        /// <summary>
        /// Команда для сохранения конфигурации.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        /// <summary>
        /// Команда для закрытия окна.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.CreateFromObservable(Close);

        /// <summary>
        /// Закрывает окно.
        /// </summary>
        public IObservable<Unit> Close()
        {
            // Disposing first stops the exception logging, then the window is closed on the main
            // thread because the work touches the view. Observable.Start begins the action as soon
            // as Close is called, which is why SaveConfig can call Close without subscribing to
            // it.
            return Observable
                .Start(
                    () =>
                    {
                        _disposables?.Dispose();

                        (HostScreen as AppRouterScreen).View.Close();
                    }
                    , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Загружает значения текстовых полей из конфигурации и передаёт обратно.
        /// </summary>
        public IObservable<Unit> LoadConfig()
        {
            return Observable
                .Start(
                    () =>
                    {
                        // Get supplies the object that SaveConfig later saves back. The property
                        // setters raise change notifications, so setting them here also refreshes
                        // CanSaveConfigObservable.
                        _config = _configurationService.Get();

                        KeyId = _config.KeyId;
                        SecretKey = _config.SecretKey;
                    }
                    , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Сохраняет api ключ и secret ключ в конфигурацию.
        /// </summary>
        public IObservable<Unit> SaveConfig()
        {
            // The save runs in a factory task. Notifications are marshalled to the view's
            // dispatcher because the dialog service shows UI.
            return Observable
                .StartAsync(
                    () => System.Threading.Tasks.Task.Factory.StartNew(
                        () =>
                        {
                            try
                            {
                                // If LoadConfig has not run, _config is null and this line throws.
                                // The catch then shows the error notification and nothing is
                                // saved.
                                _config.SecretKey = SecretKey;
                                _config.KeyId = KeyId;

                                _configurationService.Save(_config);

                                Dispatcher.Invoke(() =>
                                    _dialogService.ShowNotification(
                                        "УСПЕШНО",
                                        "Дополнительные настройки сохранены.",
                                        "ХОРОШО"));

                                // Reached only after a successful save. On failure the window
                                // stays open so the user can correct the keys.
                                Close();
                            }
                            catch (Exception ex)
                            {
                                // Any exception from saving or from the success notification ends
                                // up here, and its message text is placed inside the notification.
                                Dispatcher.Invoke(() =>
                                    _dialogService.ShowNotification(
                                        "ОШИБКА",
                                        $"Непредвиденная ошибка при сохранении конфигурации: {ex.Message}.",
                                        "НАЗАД"));
                            }
                        })
                    , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Both keys must be non-null and non-empty: ("a", "") gives false and ("a", "b") gives
        /// true. A key made only of spaces still passes.
        /// </summary>
        internal bool CanSaveConfig(string keyId, string secretKey)
        {
            return (!string.IsNullOrEmpty(keyId))
                && (!string.IsNullOrEmpty(secretKey));
        }
    }
}
