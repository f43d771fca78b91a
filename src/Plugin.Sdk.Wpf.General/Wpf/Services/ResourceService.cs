using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Plugin.Sdk.Wpf.Services;

/// <summary>
/// Оформление окон плагина.
/// </summary>
public class ResourceService
{
    /// <summary>Добавляет к ресурсам представления тему SDK: крупные кнопки и текст для сенсорного экрана.</summary>
    public void SetTheme(ResourceDictionary resources)
    {
        var theme = new ResourceDictionary();
        foreach (var type in new[] { typeof(Button), typeof(TextBlock), typeof(TextBox) })
        {
            theme.Add(type, new Style(type)
            {
                Setters =
                {
                    new Setter(TextElement.FontSizeProperty, 20d),
                    new Setter(FrameworkElement.MinHeightProperty, 48d),
                    new Setter(FrameworkElement.MarginProperty, new Thickness(6))
                }
            });
        }

        resources.MergedDictionaries.Add(theme);
    }
}
