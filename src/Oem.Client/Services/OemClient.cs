/*
 * Talks JSON over HTTP to the processing server, building each URL from the host and store id in
 * OemConfig and passing it to Send, which RegistrationService also uses. Send returns true with
 * the parsed reply when the server answers with a success status. It returns false with the parsed
 * error body when the server answers with an error status, so callers read "message" only on
 * false. When no HTTP response arrives at all, the WebException escapes to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oem.Client.Interfaces;
using Oem.Client.Models;

namespace Oem.Client.Services;

/// <summary>
/// HTTP клиент сервера обработки OEM (JSON, api ключ в заголовке X-Api-Key).
/// </summary>
public class OemClient : IOemClient
{
    /// <inheritdoc />
    public bool CheckLoyaltyAuth(OemConfig config) =>
        Send("GET", $"{config.ProcessingHost}/stores/{config.StoreId}", config.ApiKey, null, out _);

    /// <inheritdoc />
    public bool CheckIn(OemConfig config, int clientId, Guid orderId, out string errorMessage)
    {
        var success = Send("POST", $"{config.ProcessingHost}/stores/{config.StoreId}/check-ins", config.ApiKey, new { clientId, orderId }, out var answer);
        // On success errorMessage is null; on rejection it holds the server's message field.
        errorMessage = success ? null : (string)answer["message"];
        return success;
    }

    /// <inheritdoc />
    public void ConfigurateSber(OemConfig config)
    {
        // A rejected request becomes an InvalidOperationException carrying the server's message,
        // while an unreachable server still surfaces as a WebException from Send.
        if (!Send("PUT", $"{config.ProcessingHost}/sber", config.ApiKey, new { keyId = config.KeyId, secretKey = config.SecretKey }, out var answer))
            throw new InvalidOperationException((string)answer["message"]);
    }

    /// <summary>Отправляет запрос; false и ответ сервера, если он отказал. Недоступный сервер бросает WebException.</summary>
    internal static bool Send(string method, string url, string apiKey, object body, out JObject answer)
    {
        using var web = new WebClient { Encoding = Encoding.UTF8 };
        web.Headers[HttpRequestHeader.ContentType] = "application/json";
        // A null key, as registration passes, sends no key header at all.
        if (apiKey != null)
            web.Headers["X-Api-Key"] = apiKey;

        try
        {
            // With no body, DownloadString issues a GET whatever method says; otherwise
            // UploadString sends the serialized body with the given method. So CheckLoyaltyAuth is
            // the only call here that goes out as a GET.
            answer = JObject.Parse(body == null ? web.DownloadString(url) : web.UploadString(url, method, JsonConvert.SerializeObject(body)));
            return true;
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse response)
        {
            // Reached only when the server replied with an error status. Its body is parsed as the
            // answer, and a body that isn't a JSON object makes JObject.Parse throw instead of
            // returning false.
            using var reader = new StreamReader(response.GetResponseStream());
            answer = JObject.Parse(reader.ReadToEnd());
            return false;
        }
    }
}
