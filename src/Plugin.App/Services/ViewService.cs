/*
 * Shows the plugin's windows. The manual code input is built as a plain WPF window on the given
 * dispatcher, and the others go through the SDK dialog service, which gets Autofac parameters
 * matched by name or type.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Autofac;
using Oem.Core.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Services;

/// <summary>
/// Окна плагина через сервис диалогов SDK.
/// </summary>
public class ViewService : IViewService
{
    private readonly IDialogService _dialogService;
    private readonly Dispatcher _dispatcher;

    public ViewService(IDialogService dialogService, Dispatcher dispatcher)
    {
        _dialogService = dialogService;
        _dispatcher = dispatcher;
    }

    /// <inheritdoc />
    public string ShowManualCodeInput()
    {
        // Invoke runs the lambda synchronously on the dispatcher's thread, which WPF windows
        // require, and returns the text once the modal ShowDialog has closed.
        var code = _dispatcher.Invoke(() =>
        {
            var input = new TextBox();
            var window = new Window
            {
                Title = "Код клиента",
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            var button = new Button { Content = "ГОТОВО", IsDefault = true };
            // Setting DialogResult closes the modal window and makes ShowDialog return true;
            // IsDefault lets Enter press the button.
            button.Click += (_, _) => window.DialogResult = true;
            window.Content = new StackPanel { Children = { new TextBlock { Text = "Введите код клиента из 6 цифр" }, input, button } };
            return window.ShowDialog() == true ? input.Text : null;
        });
        // A cancelled window gives null, which becomes empty before matching. Only exactly six
        // digits pass, so "123456" is returned while "12345" or a cancel give an empty string.
        // Note that \d also accepts non-ASCII Unicode digits.
        return Regex.IsMatch(code ?? string.Empty, @"^\d{6}$") ? code : string.Empty;
    }

    /// <inheritdoc />
    public string ShowScanWaiting(IOperationService operationService, IOrder order)
    {
        // The using disposes the view model once the dialog returns, which drops its scanner
        // subscription even if the window was closed without a scan; in that case Code is null.
        using var viewModel = _dialogService.ShowDialog<ScanHandlingViewModel>(ProcessAttachingType.Desktop, new TypedParameter(typeof(IOrder), order));
        return viewModel.Code;
    }

    /// <inheritdoc />
    public void ShowConfiguration() => _dialogService.ShowDialog<OemConfigurationViewModel>(ProcessAttachingType.Desktop);

    /// <inheritdoc />
    public void ShowCheckInError(string errorMessage, IOperationService operationService, IOrder order) =>
        _dialogService.ShowDialog<CheckInErrorViewModel>(
            ProcessAttachingType.Desktop,
            new NamedParameter("errorMessage", errorMessage),
            new TypedParameter(typeof(IOperationService), operationService),
            new TypedParameter(typeof(IOrder), order));

    /// <inheritdoc />
    public void ShowNotification(string title, string descriptionNormal, string descriptionBold) =>
        _dialogService.ShowDialog<CustomNotificationViewModel>(
            ProcessAttachingType.Desktop,
            new NamedParameter("title", title),
            new NamedParameter("descriptionNormal", descriptionNormal),
            new NamedParameter("descriptionBold", descriptionBold));
}
