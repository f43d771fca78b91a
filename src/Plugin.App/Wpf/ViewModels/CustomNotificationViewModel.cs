namespace Plugin.App.Wpf.ViewModels
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;

    /// <summary>
    /// Представляет ViewModel для CustomNotificationView.
    /// </summary>
    public class CustomNotificationViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CustomNotificationViewModel"/>.
        /// </summary>
        /// <param name="title">Заголовок.</param>
        /// <param name="descriptionNormal">Обычный текст.</param>
        /// <param name="descriptionBold">Жирный текст.</param>
        /// <param name="screen">Отображаемый экран.</param>
        public CustomNotificationViewModel(string title, string descriptionNormal, string descriptionBold, IScreen screen)
        {
            HostScreen = screen;
            Title = title;
            DescriptionNormal = descriptionNormal;
            DescriptionBold = descriptionBold;
            CloseCommand = ReactiveCommand.CreateFromObservable(Close);
        }

        /// <summary>
        /// Возвращает или задаёт заголовок.
        /// </summary>
        [Reactive]
        public string Title { get; set; }

        /// <summary>
        /// Возвращает или задаёт обычный текст.
        /// </summary>
        [Reactive]
        public string DescriptionNormal { get; set; }

        /// <summary>
        /// Возвращает или задаёт жирный текст.
        /// </summary>
        [Reactive]
        public string DescriptionBold { get; set; }

        /// <inheritdoc />
        public string UrlPathSegment { get; } = nameof(CustomNotificationViewModel);

        /// <inheritdoc />
        public IScreen HostScreen { get; }

        /// <summary>
        /// Команда для закрытия окна.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        /// <summary>
        /// Закрывает окно.
        /// </summary>
        public IObservable<Unit> Close()
        {
            return Observable.Start(() => (HostScreen as AppRouterScreen).View.Close(), RxApp.MainThreadScheduler);
        }
    }
}
