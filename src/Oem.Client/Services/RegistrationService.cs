/*
 * Registers the plugin with the registration server by posting the configured key pair and
 * terminal group id without an API key, and returns the apiKey and storeId the server issues.
 */
using System;
using Oem.Client.Interfaces;
using Oem.Client.Models;
using Serilog;

namespace Oem.Client.Services;

/// <summary>
/// Регистрация плагина на сервере регистрации OEM.
/// </summary>
public class RegistrationService : IRegistrationService
{
    private readonly ILogger _logger;

    public RegistrationService(ILogger logger) => _logger = logger;

    /// <inheritdoc />
    public (string apiKey, string storeId) TryRegister(OemConfig config, Guid hostTerminalsId)
    {
        try
        {
            var body = new { keyId = config.KeyId, secretKey = config.SecretKey, terminalsGroupId = hostTerminalsId };
            if (OemClient.Send("POST", $"{config.RegistrationHost}/register", null, body, out var answer))
                return ((string)answer["apiKey"], (string)answer["storeId"]);

            _logger.Warning("Регистрация отклонена: {Message}", (string)answer["message"]);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Сервер регистрации недоступен");
        }

        // (null, null) means either a rejection, logged as a warning, or any exception such as an
        // unreachable server, logged as an error. Callers must check for null rather than catch.
        return (null, null);
    }
}
