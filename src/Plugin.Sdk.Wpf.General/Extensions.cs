using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Splat;

namespace Plugin.Sdk.Extensions;

/// <summary>
/// Расширения сервисов iikoFront.
/// </summary>
public static class OperationServiceExtensions
{
    /// <summary>Показывает предупреждение от имени плагина.</summary>
    public static void AddWarningMessage(this IOperationService operationService, string message) =>
        operationService.AddWarningMessage(message, Locator.Current.GetService<IConstantsService>()?.PluginName);
}
