using System;
using Oem.Client.Models;

namespace Oem.Client.Interfaces;

/// <summary>
/// Регистрация плагина на сервере регистрации OEM.
/// </summary>
public interface IRegistrationService
{
    /// <summary>Регистрирует группу терминалов по ключам SBER; при отказе или недоступности сервера (null, null).</summary>
    (string apiKey, string storeId) TryRegister(OemConfig config, Guid hostTerminalsId);
}
