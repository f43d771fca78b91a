namespace Plugin.App.Interfaces;

/// <summary>
/// Сервис диагностики плагина.
/// </summary>
public interface IDiagnosticService
{
}
