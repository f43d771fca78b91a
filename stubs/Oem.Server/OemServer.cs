// Стенд-ин серверов обработки и регистрации OEM: HttpListener, всё хранится в памяти.
// Запуск: Oem.Server.exe <префикс> <keyId> <secretKey>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oem.Server;

/// <summary>
/// Сервер OEM: регистрирует организации по паре ключей SBER, проверяет api ключи, записывает отметки клиентов и ключи SBER.
/// </summary>
public class OemServer
{
    private readonly HttpListener _listener = new();
    private readonly string _keyId;
    private readonly string _secretKey;
    private readonly Dictionary<string, string> _stores = new();
    private readonly Dictionary<string, (string keyId, string secretKey)> _sberKeys = new();
    private readonly List<(string storeId, int clientId, string orderId)> _checkIns = new();

    public OemServer(string prefix, string keyId, string secretKey)
    {
        _listener.Prefixes.Add(prefix);
        _keyId = keyId;
        _secretKey = secretKey;
    }

    public static void Main(string[] args)
    {
        new OemServer(args[0], args[1], args[2]).Start();
        Console.WriteLine($"OEM server: {args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Начинает отвечать на запросы в фоновом потоке.</summary>
    public void Start()
    {
        _listener.Start();
        new Thread(() =>
        {
            while (_listener.IsListening)
                Answer(_listener.GetContext());
        }) { IsBackground = true }.Start();
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var body = JObject.Parse(request.HasEntityBody ? reader.ReadToEnd() : "{}");
        int status;
        object answer;
        lock (_stores)
            (status, answer) = Route(request.HttpMethod, request.Url.AbsolutePath.Trim('/'), request.Headers["X-Api-Key"], body);

        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private (int, object) Route(string method, string path, string apiKey, JObject body)
    {
        var storeOfKey = apiKey != null && _stores.TryGetValue(apiKey, out var store) ? store : null;
        var segments = path.Split('/');
        var storeId = segments.Length > 1 ? segments[1] : null;
        switch (method + " " + Regex.Replace(path, "^stores/[^/]+", "stores/{id}"))
        {
            case "POST register":
                if ((string)body["keyId"] != _keyId || (string)body["secretKey"] != _secretKey)
                    return (403, new { message = "Неверная пара ключей SBER" });
                var newApiKey = Guid.NewGuid().ToString("N");
                _stores[newApiKey] = Guid.NewGuid().ToString();
                return (200, new { apiKey = newApiKey, storeId = _stores[newApiKey] });
            case "GET stores/{id}" when storeId == storeOfKey:
                return (200, new { storeId });
            case "POST stores/{id}/check-ins" when storeId == storeOfKey:
                var clientId = (int)body["clientId"];
                if (clientId < 100000 || clientId > 999999)
                    return (400, new { message = $"Клиент с кодом {clientId} не найден: код клиента состоит из 6 цифр" });
                _checkIns.Add((storeId, clientId, (string)body["orderId"]));
                return (200, new { clientId, orderId = (string)body["orderId"] });
            case "PUT sber" when storeOfKey != null:
                _sberKeys[apiKey] = ((string)body["keyId"], (string)body["secretKey"]);
                return (200, new { storeId = storeOfKey });
            default:
                return (403, new { message = "Доступ запрещён: неверный api ключ или id организации" });
        }
    }
}
