using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services;

/// <summary>
/// Константы плагина.
/// </summary>
public class GeneralConstantsService : IConstantsService
{
    /// <inheritdoc />
    public string PluginName => "OEM";
}
