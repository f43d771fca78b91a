/*
 * Wraps a TextBox as the control's content, exposes its text as Text and raises PropertyChanged
 * whenever that text changes.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace Plugin.Sdk.Wpf.Controls;

/// <summary>
/// Поле ввода текста для сенсорного экрана.
/// </summary>
public class TouchInputWithDescription : UserControl, INotifyPropertyChanged
{
    private readonly TextBox _textBox = new();

    public TouchInputWithDescription()
    {
        Content = _textBox;
        // Fires for user typing and for setter assignments alike.
        _textBox.TextChanged += (_, _) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Введённый текст.</summary>
    public string Text
    {
        get => _textBox.Text;
        set => _textBox.Text = value;
    }
}
