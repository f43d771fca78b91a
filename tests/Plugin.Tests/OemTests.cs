/*
 * Integration tests that run OEM registration, loyalty check-in, key setup and the plugin buttons
 * against the server started by TestEnvironment. Each test builds a fresh environment. Most then
 * register a store through SaveRegisteredConfig and drive a service with both accepted and
 * rejected input. The last test builds the real container and lets OnRun attach handlers to the
 * host's button dictionaries. It then presses those handlers and reads the outcome from
 * RecordingViews.Shown in call order.
 */
using System;
using System.Reactive.Disposables;
using Autofac;
using Oem.Client.Models;
using Oem.Core.Extensions;
using Oem.Core.Interfaces;
using Oem.Core.Services;
using Plugin.App.Services;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;
using Serilog.Core;
using Xunit;

namespace Plugin.Tests;

public class OemTests
{
    [Fact]
    public void RegistrationIssuesKeysOnlyForTheRightKeyPair()
    {
        using var env = new TestEnvironment();
        var config = new OemConfig { RegistrationHost = env.ServerUrl, KeyId = TestEnvironment.KeyId, SecretKey = TestEnvironment.SecretKey };

        // With the key pair the server was started with, registration must return both an API key
        // and a store id.
        var (apiKey, storeId) = env.Registration.TryRegister(config, env.Host.Id);
        Assert.NotNull(apiKey);
        Assert.NotNull(storeId);

        // The changes add up: the second failing call still carries the wrong secret. Both failure
        // paths are expected to return a (null, null) tuple rather than throw.
        config.SecretKey = "wrong";
        Assert.Equal((null, null), env.Registration.TryRegister(config, env.Host.Id));
        // Port 1 on loopback is not the port the test server took, so the call has no server to
        // reach.
        config.RegistrationHost = "http://127.0.0.1:1";
        Assert.Equal((null, null), env.Registration.TryRegister(config, env.Host.Id));
    }

    [Fact]
    public void CheckLoyaltyAuthAcceptsOnlyTheIssuedStore()
    {
        using var env = new TestEnvironment();
        var config = env.SaveRegisteredConfig();
        Assert.True(env.Client.CheckLoyaltyAuth(config));

        // A random store id was never issued by the server, so the same API key alone must not
        // pass.
        config.StoreId = Guid.NewGuid().ToString();
        Assert.False(env.Client.CheckLoyaltyAuth(config));
    }

    [Fact]
    public void CheckInAuthorizesSixDigitCodeAndReturnsServerMessageForOthers()
    {
        using var env = new TestEnvironment();
        env.SaveRegisteredConfig();
        var views = new RecordingViews();
        var loyalty = new LoyaltyService(env.Client, env.Configs, views);

        // A six-digit code succeeds and shows one notification. The five-digit code below fails,
        // names the code in errorMessage and adds nothing to Shown.
        Assert.True(loyalty.TryAuthorizate(123456, new TestOrder(), env.Host, out _));
        Assert.Equal(new[] { "УСПЕШНО: Клиент авторизован в заказе. Код клиента: 123456" }, views.Shown);

        Assert.False(loyalty.TryAuthorizate(12345, new TestOrder(), env.Host, out var errorMessage));
        Assert.Contains("12345", errorMessage);
        Assert.Single(views.Shown);
    }

    [Fact]
    public void SberKeysAreConfiguredOnlyUnderTheIssuedApiKey()
    {
        using var env = new TestEnvironment();
        var config = env.SaveRegisteredConfig();
        var sber = new OemSberService(env.Client, env.Configs);

        sber.ConfigurateSber(config.ApiKey);
        // Only the API key issued at registration is accepted; any other is expected to throw
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => sber.ConfigurateSber("wrong"));
    }

    [Fact]
    public void ButtonsOpenSettingsAndTakeScannedCodeThroughAuthorizationToErrorScreen()
    {
        using var env = new TestEnvironment();
        env.SaveRegisteredConfig();
        var builder = new ContainerBuilder();
        builder.RegisterInstance<ILogger>(Logger.None);
        builder.RegisterInstance<IConstantsService>(new GeneralConstantsService());
        builder.RegisterInstance(env.Configs);
        builder.RegisterInstance<IOperationService>(env.Host);
        // Registers RecordingViews as the view service; the cast below expects IViewService to
        // resolve to that instance.
        builder.RegisterOemCoreDependencies<RecordingViews>();
        using var container = builder.Build();
        var views = (RecordingViews)container.Resolve<IViewService>();
        using var subscription = new CompositeDisposable();
        // The "OEM" buttons looked up next exist only after OnRun; the subscription is disposed
        // when the test ends.
        container.OnRun(subscription);
        var checkIn = env.Host.OrderEditButtons["OEM"];

        // Five presses cover an unknown numeric code, a non-numeric code, a valid code, no code,
        // and a valid code against an unreachable host. They yield only four entries before the
        // settings one, so one of them shows nothing.
        views.ScannedCode = "42";
        checkIn((new TestOrder(), env.Host, null));
        views.ScannedCode = "абв";
        checkIn((new TestOrder(), env.Host, null));
        views.ScannedCode = "654321";
        checkIn((new TestOrder(), env.Host, null));
        views.ScannedCode = null;
        checkIn((new TestOrder(), env.Host, null));
        // Saving a new config replaces the registered one and points processing at port 1 on
        // loopback.
        env.Configs.Save(new OemConfig { ProcessingHost = "http://127.0.0.1:1" });
        views.ScannedCode = "123456";
        checkIn((new TestOrder(), env.Host, null));

        // The plugins-menu button, pressed with null arguments, must open settings, which is
        // recorded as the fifth entry.
        env.Host.PluginsMenuButtons["OEM"]((null, null));

        Assert.Equal(5, views.Shown.Count);
        Assert.StartsWith("ошибка: Клиент с кодом 42", views.Shown[0]);
        Assert.Equal("ошибка: Код клиента должен быть числом: абв", views.Shown[1]);
        Assert.StartsWith("УСПЕШНО", views.Shown[2]);
        Assert.StartsWith("ошибка: ", views.Shown[3]);
        Assert.Equal("настройки", views.Shown[4]);
    }
}
