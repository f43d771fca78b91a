/*
 * Code-behind for a ReactiveUI view that edits a key id and a secret key. On activation it two-way
 * binds both text boxes to the view model, wires the continue and close buttons to their commands,
 * and ties the control's Visibility to whether SaveConfigCommand is running. Loading the control
 * starts LoadConfigCommand. Both the bindings and the IViewFor interface read the ViewModel
 * dependency property.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;
using Splat;

namespace Plugin.App.Wpf.Views;

/// <summary>
/// Логика взаимодействия для AdditionalConfigurationView.xaml
/// </summary>
public partial class AdditionalConfigurationView : IViewFor<AdditionalConfigurationViewModel>
{
    public AdditionalConfigurationView()
    {
        InitializeComponent();
        // These bindings are created each time the view activates and are disposed through d when
        // it deactivates.
        this.WhenActivated(d =>
        {
            this.Bind(ViewModel, x => x.KeyId, x => x.KeyIdInput.Text)
                .DisposeWith(d);
            this.Bind(ViewModel, x => x.SecretKey, x => x.SecretKeyInput.Text)
                .DisposeWith(d);
            this.BindCommand(ViewModel, x=> x.SaveConfigCommand, x=> x.ContinueButton)
                .DisposeWith(d);
            // IsExecuting goes through TrueToHiddenConverter into Visibility, so the whole
            // control's visibility follows whether a save is in progress.
            this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
                .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                .DisposeWith(d);
            this.BindCommand(ViewModel, x=> x.CloseCommand, x=> x.CloseButton)
                .DisposeWith(d);
        });
        // If no ResourceService is registered with Splat, the null-conditional skips applying the
        // theme.
        Locator.Current.GetService<ResourceService>()?.SetTheme(Resources);
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // RunAsync subscribes to the command's observable, which starts the load without awaiting
        // it here.
        ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
    }
    
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(AdditionalConfigurationViewModel),
            typeof(AdditionalConfigurationView));

    public AdditionalConfigurationViewModel ViewModel
    {
        get { return (AdditionalConfigurationViewModel)GetValue(ViewModelProperty); }
        set { SetValue(ViewModelProperty, value); }
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (AdditionalConfigurationViewModel)value;
    }

    private void ContinueButton_Click(object sender, RoutedEventArgs e)
    {
    }
}
