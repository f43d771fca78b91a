// Стенд-ин ReactiveUI.Wpf: активация представлений WPF для WhenActivated; RxApp подключает сборку с этим именем сам.
using System;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveUI.Wpf;

/// <summary>Регистрирует активацию представлений WPF.</summary>
public class Registrations : IWantsToRegisterStuff
{
    public void Register(Action<Func<object>, Type> registerFunction) =>
        registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
}

/// <summary>Активирует FrameworkElement при Loaded и деактивирует при Unloaded.</summary>
public class ActivationForViewFetcher : IActivationForViewFetcher
{
    public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

    public IObservable<bool> GetActivationForView(IActivatableView view)
    {
        var element = (FrameworkElement)view;
        return Observable.Merge(
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true),
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false));
    }
}
