/*
 * Registers the OEM services in Autofac and, at start, adds two iikoFront buttons whose handles go
 * into the plugin's subscription, so disposing the subscription removes them. The order screen
 * button waits for a scanned code, parses it as a client id and authorizes that client through the
 * loyalty service, showing an error window on any failure.
 */
using System.Net;
using System.Reactive.Disposables;
using Autofac;
using Oem.Client.Interfaces;
using Oem.Client.Services;
using Oem.Core.Interfaces;
using Oem.Core.Services;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Oem.Core.Extensions;

/// <summary>
/// Подключение ядра OEM к контейнеру и к iikoFront.
/// </summary>
public static class ContainerExtensions
{
    /// <summary>Регистрирует сервисы OEM и сервис окон <typeparamref name="TViewService"/>.</summary>
    public static ContainerBuilder RegisterOemCoreDependencies<TViewService>(this ContainerBuilder builder)
        where TViewService : IViewService
    {
        builder.RegisterType<TViewService>().As<IViewService>().SingleInstance();
        builder.RegisterType<OemClient>().As<IOemClient>().SingleInstance();
        builder.RegisterType<RegistrationService>().As<IRegistrationService>().SingleInstance();
        builder.RegisterType<LoyaltyService>().As<ILoyaltyService>().SingleInstance();
        builder.RegisterType<OemSberService>().As<IOemSberService>().SingleInstance();
        return builder;
    }

    /// <summary>Добавляет кнопки плагина: настройки в меню плагинов и авторизацию клиента на экране заказа.</summary>
    public static void OnRun(this IContainer container, CompositeDisposable subscription)
    {
        var name = container.Resolve<IConstantsService>().PluginName;
        var operationService = container.Resolve<IOperationService>();
        var viewService = container.Resolve<IViewService>();
        var loyaltyService = container.Resolve<ILoyaltyService>();

        subscription.Add(operationService.AddButtonToPluginsMenu(name, _ => viewService.ShowConfiguration()));
        subscription.Add(operationService.AddButtonToOrderEditScreen(name, x => CheckIn(viewService, loyaltyService, x.order, x.os)));
    }

    private static void CheckIn(IViewService viewService, ILoyaltyService loyaltyService, IOrder order, IOperationService operationService)
    {
        var code = viewService.ShowScanWaiting(operationService, order);
        // A null or empty code means the scan window was closed without a code, so nothing is
        // shown.
        if (string.IsNullOrEmpty(code))
            return;

        // This message is preset for a parse failure, because the && then skips the call: "12ab"
        // shows "Код клиента должен быть числом: 12ab". A refusal replaces it through out with the
        // server's message.
        string errorMessage = $"Код клиента должен быть числом: {code}";
        try
        {
            if (int.TryParse(code, out var clientId) && loyaltyService.TryAuthorizate(clientId, order, operationService, out errorMessage))
                return;
        }
        catch (WebException ex)
        {
            // Only WebException becomes an error window; any other exception leaves the button
            // callback.
            errorMessage = ex.Message;
        }

        viewService.ShowCheckInError(errorMessage, operationService, order);
    }
}
