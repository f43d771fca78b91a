using System;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Converters;

/// <summary>
/// Прячет элемент, пока значение истинно: true — Hidden, false — Visible.
/// </summary>
public class TrueToHiddenConverter : IBindingTypeConverter
{
    /// <inheritdoc />
    public int GetAffinityForObjects(Type fromType, Type toType) => fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;

    /// <inheritdoc />
    public bool TryConvert(object from, Type toType, object conversionHint, out object result)
    {
        // Anything but a boxed true, null included, gives Visible. Hidden keeps the element's
        // layout space, unlike Collapsed.
        result = from is true ? Visibility.Hidden : Visibility.Visible;
        return true;
    }
}
