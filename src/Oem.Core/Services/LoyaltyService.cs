/*
 * Checks a client into an order on the processing server using the current stored settings, and
 * shows a notification only when the server accepts.
 */
using Oem.Client.Interfaces;
using Oem.Client.Models;
using Oem.Core.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Oem.Core.Services;

/// <summary>
/// Авторизация клиентов на сервере обработки OEM по сохранённым настройкам.
/// </summary>
public class LoyaltyService : ILoyaltyService
{
    private readonly IOemClient _oemClient;
    private readonly ConfigurationService<OemConfig> _configurationService;
    private readonly IViewService _viewService;

    public LoyaltyService(IOemClient oemClient, ConfigurationService<OemConfig> configurationService, IViewService viewService)
    {
        _oemClient = oemClient;
        _configurationService = configurationService;
        _viewService = viewService;
    }

    /// <inheritdoc />
    public bool TryAuthorizate(int clientId, IOrder order, IOperationService operationService, out string errorMessage)
    {
        // Settings come from the shared ConfigurationService, which reads the file on first use.
        // On rejection the server's message passes straight out and nothing is shown. A
        // WebException from an unreachable server is not caught here.
        if (!_oemClient.CheckIn(_configurationService.Get(), clientId, order.Id, out errorMessage))
            return false;

        // Reached only after a successful check-in; the client id is passed as the third text.
        _viewService.ShowNotification("УСПЕШНО", "Клиент авторизован в заказе. Код клиента:", clientId.ToString());
        return true;
    }
}
