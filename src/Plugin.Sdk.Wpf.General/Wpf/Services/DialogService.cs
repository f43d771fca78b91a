/*
 * Builds plugin windows on the dispatcher thread. ShowDialog resolves a view model from the
 * container, finds its view through ReactiveUI and shows it modally, while ShowNotification shows
 * a title, text and close button. Both block the caller through Dispatcher.Invoke until the window
 * closes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Services;

/// <summary>
/// Показывает модальные окна плагина в его потоке окон.
/// </summary>
public class DialogService : IDialogService
{
    private readonly ILifetimeScope _scope;
    private readonly Dispatcher _dispatcher;

    public DialogService(ILifetimeScope scope, Dispatcher dispatcher)
    {
        _scope = scope;
        _dispatcher = dispatcher;
    }

    /// <inheritdoc />
    public TViewModel ShowDialog<TViewModel>(ProcessAttachingType attachingType, params Parameter[] parameters) => _dispatcher.Invoke(() =>
    {
        var window = CreateWindow(attachingType);
        // The screen carries the window so the view model can close it;
        // CustomNotificationViewModel.Close does this by casting HostScreen to AppRouterScreen.
        var screen = new AppRouterScreen { View = window };
        // The screen is appended as a typed IScreen parameter, so a view model constructor taking
        // IScreen receives it alongside the caller's parameters.
        var viewModel = _scope.Resolve<TViewModel>(parameters.Append(new TypedParameter(typeof(IScreen), screen)));
        var view = ViewLocator.Current.ResolveView(viewModel);
        view.ViewModel = viewModel;
        window.Content = view;
        window.ShowDialog();
        // Returned only after the modal window closes, so the caller reads the user's results from
        // the view model.
        return viewModel;
    });

    /// <inheritdoc />
    public void ShowNotification(string title, string description, string buttonText) => _dispatcher.Invoke(() =>
    {
        var window = CreateWindow(ProcessAttachingType.Desktop);
        var button = new Button { Content = buttonText };
        button.Click += (_, _) => window.Close();
        window.Title = title;
        window.Content = new StackPanel
        {
            Children = { new TextBlock { Text = title, FontWeight = FontWeights.Bold }, new TextBlock { Text = description }, button }
        };
        // The theme goes on the window's own resources, reaching the button and text blocks inside
        // it.
        new ResourceService().SetTheme(window.Resources);
        window.ShowDialog();
    });

    /// <summary>
    /// Only Desktop-attached windows stay on top; every window opens centered and sized to its
    /// content.
    /// </summary>
    private static Window CreateWindow(ProcessAttachingType attachingType) => new()
    {
        Topmost = attachingType == ProcessAttachingType.Desktop,
        WindowStartupLocation = WindowStartupLocation.CenterScreen,
        SizeToContent = SizeToContent.WidthAndHeight
    };
}
