using System;
using Oem.Client.Models;

namespace Oem.Client.Interfaces;

/// <summary>
/// Клиент сервера обработки OEM.
/// </summary>
public interface IOemClient
{
    /// <summary>Проверяет, что сервер обработки принимает api ключ и id организации.</summary>
    bool CheckLoyaltyAuth(OemConfig config);

    /// <summary>Отмечает клиента в заказе; при отказе возвращает false и сообщение сервера.</summary>
    bool CheckIn(OemConfig config, int clientId, Guid orderId, out string errorMessage);

    /// <summary>Передаёт серверу ключи SBER под api ключом настроек; при отказе бросает исключение.</summary>
    void ConfigurateSber(OemConfig config);
}
