using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Oem.Core.Interfaces;

/// <summary>
/// Окна плагина.
/// </summary>
public interface IViewService
{
    /// <summary>Запрашивает код клиента вручную; пустая строка, если он не из 6 цифр.</summary>
    string ShowManualCodeInput();

    /// <summary>Ждёт код клиента со сканера для заказа; null, если окно закрыто без кода.</summary>
    string ShowScanWaiting(IOperationService operationService, IOrder order);

    /// <summary>Показывает настройки плагина.</summary>
    void ShowConfiguration();

    /// <summary>Показывает ошибку авторизации клиента в заказе.</summary>
    void ShowCheckInError(string errorMessage, IOperationService operationService, IOrder order);

    /// <summary>Показывает уведомление с обычным и жирным текстом.</summary>
    void ShowNotification(string title, string descriptionNormal, string descriptionBold);
}
