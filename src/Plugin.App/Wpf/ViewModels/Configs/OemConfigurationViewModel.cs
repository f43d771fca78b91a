/*
 * Edits the main plugin settings: processing host, registration host, API key and store id.
 * LoadConfig fills the bound properties from a loaded OemConfig kept in _config.
 * ShowAdditionalConfiguration opens the dialog for KeyId and SecretKey and copies the newly stored
 * keys into _config. Register combines those keys with the two hosts to obtain an API key and
 * store id. SaveConfig verifies the processing host, API key and store id through the OEM client,
 * then saves _config and calls ConfigurateSber. LoadConfigCommand must run first, because
 * Register, ShowAdditionalConfiguration and SaveConfig all use _config.
 */
namespace Plugin.App.Wpf.ViewModels.Configs
{
    using System;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Oem.Client.Interfaces;
    using Oem.Client.Models;
    using Oem.Core.Interfaces;
    using Plugin.Sdk.Services;
    using Plugin.Sdk.Wpf.Enums;
    using Plugin.Sdk.Wpf.Interfaces;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Resto.Front.Api;
    using Serilog;
    using Splat;
    using ILogger = Serilog.ILogger;

    /// <summary>
    /// Предоставляет модель для OemConfigurationView.
    /// </summary>
    public class OemConfigurationViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        private readonly IOperationService _operationService;
        private readonly IOemClient _oemClient;
        private readonly IRegistrationService _registrationService;
        private readonly IOemSberService _sberService;
        /// <summary>
        /// Holds the command exception subscriptions; Close disposes them.
        /// </summary>
        private readonly IDisposable _disposables;
        private readonly ILogger _logger;
        private readonly ConfigurationService<OemConfig> _configurationService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Shared working copy of the configuration. LoadConfig sets it,
        /// ShowAdditionalConfiguration refreshes its key fields, Register reads it and SaveConfig
        /// saves it. It is null until LoadConfig runs.
        /// </summary>
        private OemConfig _config;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="OemConfigurationViewModel"/>.
        /// </summary>
        /// <param name="logger">Логгер.</param>
        /// <param name="configurationService">Сервис конфигурации.</param>
        /// <param name="screen">Отображаемый экран.</param>
        /// <param name="registrationService">Сервис регистрарации.</param>
        /// <param name="operationService">Сервис операций.</param>
        /// <param name="sberService">Сервис сбера.</param>
        /// <param name="oemClient">Клиент oem.</param>
        /// <param name="dialogService">Сервис диалогов.</param>
        public OemConfigurationViewModel(
            ILogger logger,
            ConfigurationService<OemConfig> configurationService,
            IScreen screen,
            IRegistrationService registrationService,
            IOperationService operationService,
            IOemSberService sberService,
            IOemClient oemClient,
            IDialogService dialogService)
        {
            _registrationService = registrationService;
            HostScreen = screen;
            _configurationService = configurationService;
            _operationService = operationService;
            _sberService = sberService;
            _oemClient = oemClient;
            _dialogService = dialogService;
            _logger = logger;

            // Save is enabled only while processing host, API key and store id are all non-empty.
            // RegistrationHost is not part of the condition.
            CanSaveConfigObservable = this.WhenAnyValue(x => x.ProcessingHost, x => x.ApiKey, x => x.StoreId, CanSaveConfig);
            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            ShowAdditionalConfigurationCommand = ReactiveCommand.CreateFromObservable(ShowAdditionalConfiguration);
            RegisterCommand = ReactiveCommand.CreateFromObservable(Register, CanRegisterObservable);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfig, CanSaveConfigObservable);

            var disposables = new CompositeDisposable();

            // Failures of these four commands are logged rather than routed to ReactiveUI's
            // default exception handler. CloseCommand has no such subscription.
            disposables.Add(LoadConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)));
            disposables.Add(SaveConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)));
            disposables.Add(RegisterCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)));
            disposables.Add(ShowAdditionalConfigurationCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)));

            _disposables = disposables;
        }

        /// <summary>
        /// Возвращает или задаёт сервер обработки.
        /// </summary>
        [Reactive]
        public string ProcessingHost { get; set; }

        /// <summary>
        /// Возвращает или задаёт id организации.
        /// </summary>
        [Reactive]
        public string StoreId { get; set; }

        /// <summary>
        /// Возвращает или задаёт api ключ.
        /// </summary>
        [Reactive]
        public string ApiKey { get; set; }

        /// <summary>
        /// Возвращает или задаёт сервер регистрации.
        /// </summary>
        [Reactive]
        public string RegistrationHost { get; set; }

        /// <summary>
        /// Источник событий, доступности возможности сохранения конфигурации.
        /// </summary>
        public IObservable<bool> CanSaveConfigObservable { get; }

        /// <summary>
        /// Источник событий, доступности возможности регистрации.
        /// </summary>
        public IObservable<bool> CanRegisterObservable { get; }

        /// <summary>
        /// Возвращает шину событий отображения представления.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        /// <summary>
        /// Возвращает шаблон пути для этой модели представления.
        /// </summary>
        public string UrlPathSegment { get; } = nameof(OemConfigurationViewModel);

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
        /// Команда для активирования отображения окна дополнительных настроек.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ShowAdditionalConfigurationCommand { get; }

        /// <summary>
        /// Команда для регистрации плагина.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RegisterCommand { get; }

        /// <summary>
        /// Команда для закрытия окна.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand => ReactiveCommand.CreateFromObservable(Close);

        /// <summary>
        /// Закрывает окно.
        /// </summary>
        public IObservable<Unit> Close()
        {
            // Stops the command exception logging, then closes the host window on the main thread.
            // The cast yields null, and the call throws, if the host screen is not an
            // AppRouterScreen.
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
                        // Load fills _config, and all later commands change that object in place.
                        // Setting the bound properties also re-evaluates CanSaveConfigObservable.
                        _config = _configurationService.Load();

                        ProcessingHost = _config.ProcessingHost;
                        RegistrationHost = _config.RegistrationHost;
                        ApiKey = _config.ApiKey;
                        StoreId = _config.StoreId;
                    }
                    , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Выполняет запрос регистрации, получает и передаёт обратно api ключ и id организации.
        /// </summary>
        public IObservable<Unit> Register()
        {
            // Runs on the main thread and needs LoadConfig to have run first, since it reads
            // _config. An exception here reaches RegisterCommand.ThrownExceptions and is only
            // logged.
            return Observable
                .Start(
                    () =>
                    {
                        // Registration uses KeyId and SecretKey from the additional dialog. Null,
                        // empty or whitespace-only values stop here with a notification.
                        if (string.IsNullOrWhiteSpace(_config.KeyId)
                            || string.IsNullOrWhiteSpace(_config.SecretKey))
                        {
                            _dialogService.ShowNotification(
                                "ОШИБКА",
                                "Заполните значения по кнопке дополнительных настроек.",
                                "НАЗАД");
                            return;
                        }

                        // A temporary config combines the hosts typed in this window with the
                        // stored keys, so _config itself is not touched by a registration attempt.
                        var configTemp = new OemConfig
                        {
                            ProcessingHost = ProcessingHost,
                            RegistrationHost = RegistrationHost,
                            KeyId = _config.KeyId,
                            SecretKey = _config.SecretKey
                        };

                        // The host terminals group id is sent along with the registration request.
                        var hostTerminalsId = _operationService.GetHostTerminalsGroup().Id;
                        (var apiKey, var storeId) = _registrationService.TryRegister(configTemp, hostTerminalsId);
                        // Registration counts as successful only when both values come back.
                        // Filling ApiKey and StoreId also enables saving once ProcessingHost is
                        // set. Nothing is persisted until SaveConfig runs.
                        if (apiKey != null && storeId != null)
                        {
                            ApiKey = apiKey;
                            StoreId = storeId;
                            return;
                        }

                        // Reached when either returned value is null.
                        Dispatcher.Invoke(() => _dialogService.ShowNotification(
                            "ОШИБКА",
                            "Проверьте корректность введённых данных.",
                            "НАЗАД"));
                    }
                    , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Активирует окно для введения SberApiKey и SberSecretKey.
        /// </summary>
        /// <returns>Признак закрытия окна.</returns>
        public IObservable<Unit> ShowAdditionalConfiguration()
        {
            // After ShowDialog returns, the keys are read again with Get, so values saved by the
            // dialog's SaveConfig reach _config. Only KeyId and SecretKey are copied; the other
            // fields of _config stay as they were.
            return Observable
                .Start(
                    () =>
                    {
                        _dialogService.ShowDialog<AdditionalConfigurationViewModel>(ProcessAttachingType.Desktop);

                        var config = _configurationService.Get();

                        _config.KeyId = config.KeyId;
                        _config.SecretKey = config.SecretKey;
                    }
                    , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Сохраняет сервер обработки, api ключ и id организации в конфигурацию.
        /// </summary>
        public IObservable<Unit> SaveConfig()
        {
            // Runs in a factory task and shows every notification through the view's dispatcher.
            return Observable
                .StartAsync(
                    () => System.Threading.Tasks.Task.Factory.StartNew(
                        () =>
                        {
                            try
                            {
                                // The entered processing host, API key and store id are first
                                // checked with the OEM client. If the check fails, nothing is
                                // written and the window stays open.
                                if (!_oemClient.CheckLoyaltyAuth(
                                    new OemConfig
                                    {
                                        ProcessingHost = ProcessingHost,
                                        ApiKey = ApiKey,
                                        StoreId = StoreId
                                    }))
                                {
                                    Dispatcher.Invoke(() => _dialogService.ShowNotification(
                                        "ОШИБКА",
                                        $"Введены некорректные данные.",
                                        "НАЗАД"));
                                    return;
                                }

                                // Copies the edited fields into _config, which still carries KeyId
                                // and SecretKey, so a single Save persists all of them.
                                _config.ProcessingHost = ProcessingHost;
                                _config.RegistrationHost = RegistrationHost;
                                _config.StoreId = StoreId;
                                _config.ApiKey = ApiKey;

                                _configurationService.Save(_config);

                                // Called only after the save succeeds, using the API key that was
                                // just saved.
                                _sberService.ConfigurateSber(_config.ApiKey);

                                Dispatcher.Invoke(() => _dialogService.ShowNotification(
                                    "УСПЕШНО",
                                    $"Плагин успешно настроен.",
                                    "ХОРОШО"));

                                // Close begins closing as soon as it is called, because it uses
                                // Observable.Start, so no subscriber is needed here.
                                Close();
                            }
                            catch (Exception ex)
                            {
                                // Exceptions from the check, the save, ConfigurateSber or a null
                                // _config land here, and the window stays open.
                                Dispatcher.Invoke(() => _dialogService.ShowNotification(
                                    "ОШИБКА",
                                    $"Ошибка при сохранении конфигурации: {ex.Message}.",
                                    "НАЗАД"));
                            }
                        })
                    , RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// All three values must be non-null and non-empty: ("host", "key", "") gives false. A
        /// value made only of whitespace passes. RegistrationHost is not checked.
        /// </summary>
        internal bool CanSaveConfig(string processingHost, string apiKey, string storeId)
        {
            return (!string.IsNullOrEmpty(processingHost))
                && (!string.IsNullOrEmpty(apiKey))
                && (!string.IsNullOrEmpty(storeId));
        }
    }
}
