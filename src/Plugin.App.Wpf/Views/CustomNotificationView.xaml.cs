/*
 * Code-behind for a notification view. On activation it two-way binds the title and both
 * description text blocks to the view model and wires the close button to CloseCommand. The
 * activation scope disposes those bindings. After setup, the theme from ResourceService is applied
 * to the control's resources when that service is registered.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using Splat;

namespace Plugin.App.Wpf.Views;

/// <summary>
/// Логика взаимодействия для CustomNotificationView.xaml
/// </summary>
public partial class CustomNotificationView : IViewFor<CustomNotificationViewModel>
{
    public CustomNotificationView()
    {
        InitializeComponent();
        this.WhenActivated(disposable =>
        {
            this.Bind(ViewModel, vm => vm.Title, v => v.TitleTextBlock.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.DescriptionBold, v => v.DescriptionBoldTextBlock.Text)
                .DisposeWith(disposable);
            this.Bind(ViewModel, vm => vm.DescriptionNormal, v => v.DescriptionNormalTextBlock.Text)
                .DisposeWith(disposable);
            this.BindCommand(ViewModel, x => x.CloseCommand, x => x.CloseButton)
                .DisposeWith(disposable);
        });
        Locator.Current.GetService<ResourceService>()?.SetTheme(Resources);
    }

    /// <summary>
    /// ViewModel is a dependency property so that WPF and ReactiveUI can observe when it changes.
    /// The getter casts the stored value back to the view model type.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(CustomNotificationViewModel), typeof(CustomNotificationView));

    public CustomNotificationViewModel ViewModel
    {
        get { return (CustomNotificationViewModel)GetValue(ViewModelProperty); }
        set { SetValue(ViewModelProperty, value); }
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        // Assigning a value of another type throws InvalidCastException at the cast, while null
        // passes through.
        set => ViewModel = (CustomNotificationViewModel)value;
    }
}
