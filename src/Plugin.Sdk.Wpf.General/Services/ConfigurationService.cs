using System.IO;
using System.Xml.Serialization;
using Resto.Front.Api;

namespace Plugin.Sdk.Services;

/// <summary>
/// Хранит настройки типа <typeparamref name="T"/> в XML в папке настроек iikoFront.
/// </summary>
public class ConfigurationService<T> where T : class, new()
{
    private readonly XmlSerializer _serializer = new(typeof(T));
    private T _current;

    private static string FilePath => Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), typeof(T).Name + ".xml");

    /// <summary>Читает настройки из файла (новые, если файла нет) и делает их текущими.</summary>
    public T Load()
    {
        if (!File.Exists(FilePath))
            return _current = new T();

        using var stream = File.OpenRead(FilePath);
        return _current = (T)_serializer.Deserialize(stream);
    }

    /// <summary>Возвращает текущие настройки, при первом обращении загружая их.</summary>
    public T Get() => _current ?? Load();

    /// <summary>Записывает настройки в файл и делает их текущими.</summary>
    public void Save(T config)
    {
        using (var stream = File.Create(FilePath))
            _serializer.Serialize(stream, config);

        _current = config;
    }
}
