using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Oem.Core.Interfaces;

/// <summary>
/// Сервис лояльности OEM.
/// </summary>
public interface ILoyaltyService
{
    /// <summary>Авторизует клиента в заказе; при отказе возвращает false и сообщение сервера.</summary>
    bool TryAuthorizate(int clientId, IOrder order, IOperationService operationService, out string errorMessage);
}
