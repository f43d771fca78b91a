using Plugin.App.Interfaces;

namespace Plugin.App.Services;

/// <summary>
/// Сервис диагностики плагина.
/// </summary>
public class DiagnosticService : IDiagnosticService
{
}
