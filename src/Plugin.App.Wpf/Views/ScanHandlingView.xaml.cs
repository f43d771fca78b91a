/*
 * Code-behind for a window that waits for a code with goods. Only its close button is wired, bound
 * to the view model's CloseCommand while the view is activated. A ResourceService applies the
 * theme when one is registered.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using Splat;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Wpf.Views;

/// <summary>
/// Окно для ожидания кода с товарами.
/// </summary>
public partial class ScanHandlingView : IViewFor<ScanHandlingViewModel>
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel),
        typeof(ScanHandlingViewModel),
        typeof(ScanHandlingView));

    public ScanHandlingView()
    {
        InitializeComponent();

        // The command binding is disposed on deactivation.
        this.WhenActivated(disposable =>
        {
            this.BindCommand(ViewModel,
                    x => x.CloseCommand,
                    x => x.CloseButton)
                .DisposeWith(disposable);
        });

        // Skipped when no locator or ResourceService is available.
        if (Splat.Locator.Current?.GetService<ResourceService>() is { } resourceService)
        {
            resourceService.SetTheme(Resources);
        }
    }
    
    public ScanHandlingViewModel? ViewModel
    {
        get => (ScanHandlingViewModel) GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    
    object? IViewFor.ViewModel
    {
        get => ViewModel;
        // Throws InvalidCastException if given an object that is not a ScanHandlingViewModel.
        set => ViewModel = (ScanHandlingViewModel?) value;
    }
}
