/*
 * Code-behind for a WPF view that edits the settings used to send data to OEM. It binds four text
 * inputs two-way to the view model and binds its save, register, additional-configuration and
 * close commands to buttons. All bindings are made only while the view is activated and are
 * disposed when it deactivates. A ResourceService, if one is registered, applies the theme, and
 * the Loaded handler starts loading the stored configuration.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using ReactiveUI;
using Splat;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Wpf.Converters;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Wpf.Views;

/// <summary>
/// Конфигурирование расширения для отправки данных в OEM.
/// </summary>
public partial class OemConfigurationView : IViewFor<OemConfigurationViewModel>
{
    /// <summary>
    /// Backing store for ViewModel, registered with no metadata, so its default is null until a
    /// view model is assigned.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        nameof(ViewModel), 
        typeof(OemConfigurationViewModel), 
        typeof(OemConfigurationView));
    
    public OemConfigurationView()
    {
        InitializeComponent();

        // Bindings are created on each activation and disposed through the same container on
        // deactivation, so they do not outlive the visual tree.
        this.WhenActivated(disposable =>
        {
            // Two-way binding: typing updates the view model, and values changed in the view
            // model, such as after loading, show in the input.
            this.Bind(ViewModel,
                    x => x.ProcessingHost,
                    x => x.ProcessingHostInput.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel,
                    x => x.RegistrationHost,
                    x => x.RegistrationHostInput.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel,
                    x => x.StoreId,
                    x => x.StoreIdInput.Text)
                .DisposeWith(disposable);

            this.Bind(ViewModel,
                    x => x.ApiKey,
                    x => x.ApiKeyInput.Text)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel,
                    x => x.SaveConfigCommand,
                    x => x.ContinueButton)
                .DisposeWith(disposable);

            // This binds the whole view's Visibility, not the button's, while saving runs.
            this.WhenAnyObservable(x => x.ViewModel.SaveConfigCommand.IsExecuting)
                .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                .DisposeWith(disposable);

            this.BindCommand(ViewModel,
                    x => x.RegisterCommand,
                    x => x.RegisterButton)
                .DisposeWith(disposable);

            // The same Visibility property is targeted by three commands' IsExecuting streams, so
            // the latest value from any of them decides it.
            this.WhenAnyObservable(x => x.ViewModel.RegisterCommand.IsExecuting)
                .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                .DisposeWith(disposable);

            this.BindCommand(ViewModel,
                    x => x.ShowAdditionalConfigurationCommand,
                    x => x.ShowAdditionalConfigurationButton)
                .DisposeWith(disposable);

            this.WhenAnyObservable(x => x.ViewModel.ShowAdditionalConfigurationCommand.IsExecuting)
                .BindTo(this, x => x.Visibility, null, new TrueToHiddenConverter())
                .DisposeWith(disposable);

            this.BindCommand(ViewModel,
                    x => x.CloseCommand,
                    x => x.CloseButton)
                .DisposeWith(disposable);
        });

        // Locator.Current may be null and the service may be unregistered; in either case the
        // theme is left unchanged.
        if (Splat.Locator.Current?.GetService<ResourceService>() is { } resourceService)
        {
            resourceService.SetTheme(Resources);
        }
    }
    
    public OemConfigurationViewModel? ViewModel
    {
        get => (OemConfigurationViewModel) GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    /// <summary>
    /// Untyped access required by IViewFor; a value that is not an OemConfigurationViewModel causes
    /// an InvalidCastException on the cast.
    /// </summary>
    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (OemConfigurationViewModel?) value;
    }
    
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Starts the command and discards the task, so the handler does not wait. With
        // CancellationToken.None the load cannot be cancelled, and it runs again every time Loaded
        // fires.
        _ = ViewModel.LoadConfigCommand.Execute().RunAsync(CancellationToken.None);
    }
    
    private void ContinueButton_Click(object sender, RoutedEventArgs e)
    {
        
    }
}
