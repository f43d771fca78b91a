namespace Plugin.Sdk.Wpf.Enums;

/// <summary>
/// Способ показа окна плагина.
/// </summary>
public enum ProcessAttachingType
{
    /// <summary>Окно поверх всех, по центру экрана.</summary>
    Desktop
}
