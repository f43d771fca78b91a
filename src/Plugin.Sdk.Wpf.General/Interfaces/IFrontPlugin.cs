using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Плагин, который запускает точка входа SDK.
/// </summary>
public interface IFrontPlugin
{
    /// <summary>Регистрирует зависимости плагина.</summary>
    void Configuration(ContainerBuilder builder);

    /// <summary>Запускает плагин; всё, что он добавил в iikoFront, кладётся в подписку.</summary>
    void Run(IContainer container, CompositeDisposable subscription);

    /// <summary>Останавливает плагин.</summary>
    void Stop(IContainer container);
}
