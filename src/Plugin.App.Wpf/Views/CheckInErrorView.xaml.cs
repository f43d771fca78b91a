/*
 * Code-behind for the check-in error window: while the view is active it binds the view model's
 * error text and three commands to named controls, and it applies the SDK theme.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using Splat;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Wpf.Views;

/// <summary>
/// Окно ошибки авторизации клиента.
/// </summary>
public partial class CheckInErrorView : IViewFor<CheckInErrorViewModel>
{
    /// <summary>
    /// Backing ViewModel with a dependency property lets WPF and ReactiveUI observe its changes.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel),
        typeof(CheckInErrorViewModel),
        typeof(CheckInErrorView));

    public CheckInErrorView()
    {
        InitializeComponent();

        // Bindings are made on activation and disposed on deactivation, which the WPF activation
        // fetcher ties to Loaded and Unloaded, so reloading the view rebinds.
        this.WhenActivated(disposable =>
        {
            this.OneWayBind(ViewModel, x => x.ErrorMessage, x => x.ErrorMessageTextBlock.Text)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, x => x.ManualCheckInCommand, x => x.ManualCheckInButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, x => x.ScanCheckInCommand, x => x.ScanCheckInButton)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton)
                .DisposeWith(disposable);
        });

        // EntryPointWpfV8.PreBuild registers ResourceService in Splat; if none is registered, the
        // null-conditional call leaves the window unthemed.
        Locator.Current.GetService<ResourceService>()?.SetTheme(Resources);
    }

    public CheckInErrorViewModel? ViewModel
    {
        get => (CheckInErrorViewModel) GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        // Assigning a value of any other type throws InvalidCastException.
        set => ViewModel = (CheckInErrorViewModel?) value;
    }
}
