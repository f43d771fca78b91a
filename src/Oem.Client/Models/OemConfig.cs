namespace Oem.Client.Models;

/// <summary>
/// Настройки подключения к серверам OEM.
/// </summary>
public class OemConfig
{
    /// <summary>Сервер обработки.</summary>
    public string ProcessingHost { get; set; }

    /// <summary>Сервер регистрации.</summary>
    public string RegistrationHost { get; set; }

    /// <summary>Api ключ.</summary>
    public string ApiKey { get; set; }

    /// <summary>Id организации.</summary>
    public string StoreId { get; set; }

    /// <summary>Api ключ SBER.</summary>
    public string KeyId { get; set; }

    /// <summary>Secret ключ SBER.</summary>
    public string SecretKey { get; set; }
}
