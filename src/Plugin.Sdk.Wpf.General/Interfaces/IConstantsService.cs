namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Константы плагина.
/// </summary>
public interface IConstantsService
{
    /// <summary>Название плагина.</summary>
    string PluginName { get; }
}
