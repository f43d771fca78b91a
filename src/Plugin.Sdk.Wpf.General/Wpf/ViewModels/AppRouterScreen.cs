using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels;

/// <summary>
/// Экран окна плагина.
/// </summary>
public class AppRouterScreen : ReactiveObject, IScreen
{
    /// <inheritdoc />
    public RoutingState Router { get; } = new();

    /// <summary>Окно, в котором показан экран.</summary>
    public Window View { get; set; }
}
