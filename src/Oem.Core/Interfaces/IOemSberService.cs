namespace Oem.Core.Interfaces;

/// <summary>
/// Настройка SBER на сервере обработки OEM.
/// </summary>
public interface IOemSberService
{
    /// <summary>Передаёт сохранённые ключи SBER под api ключом; при отказе бросает исключение.</summary>
    void ConfigurateSber(string apiKey);
}
