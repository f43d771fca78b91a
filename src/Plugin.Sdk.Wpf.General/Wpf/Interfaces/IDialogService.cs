using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;

namespace Plugin.Sdk.Wpf.Interfaces;

/// <summary>
/// Сервис модальных окон плагина.
/// </summary>
public interface IDialogService
{
    /// <summary>Показывает окно модели представления и возвращает её, когда окно закрыто.</summary>
    TViewModel ShowDialog<TViewModel>(ProcessAttachingType attachingType, params Parameter[] parameters);

    /// <summary>Показывает уведомление с одной кнопкой, которая его закрывает.</summary>
    void ShowNotification(string title, string description, string buttonText);
}
