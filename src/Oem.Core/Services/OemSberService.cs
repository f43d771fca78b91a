/*
 * Pushes the stored key pair to the processing server under an API key supplied by the caller
 * rather than the stored one.
 */
using Oem.Client.Interfaces;
using Oem.Client.Models;
using Oem.Core.Interfaces;
using Plugin.Sdk.Services;

namespace Oem.Core.Services;

/// <summary>
/// Настройка SBER на сервере обработки OEM.
/// </summary>
public class OemSberService : IOemSberService
{
    private readonly IOemClient _oemClient;
    private readonly ConfigurationService<OemConfig> _configurationService;

    public OemSberService(IOemClient oemClient, ConfigurationService<OemConfig> configurationService)
    {
        _oemClient = oemClient;
        _configurationService = configurationService;
    }

    /// <inheritdoc />
    public void ConfigurateSber(string apiKey)
    {
        var config = _configurationService.Get();
        // A fresh OemConfig is built so the stored settings keep their own ApiKey, and
        // OemClient.ConfigurateSber reads only the four fields copied here. Its
        // InvalidOperationException on rejection propagates to the caller.
        _oemClient.ConfigurateSber(new OemConfig
        {
            ProcessingHost = config.ProcessingHost,
            ApiKey = apiKey,
            KeyId = config.KeyId,
            SecretKey = config.SecretKey
        });
    }
}
