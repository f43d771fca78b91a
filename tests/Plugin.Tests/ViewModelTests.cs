/*
 * Exercises the WPF view models against the test environment: the configuration model's load and
 * save guard, the additional key settings, the manual check-in warning and barcode handling while
 * a scan is awaited. Commands run synchronously by waiting on Execute or on the first CanExecute
 * value. Scanner tests raise OrderEditBarcodeScanned on the fake host and check whether a handler
 * took the scan.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Oem.Core.Services;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Wpf.ViewModels.Configs;
using ReactiveUI;
using Serilog.Core;
using Xunit;

namespace Plugin.Tests;

public class ViewModelTests
{
    /// <summary>
    /// Builds the configuration model from the environment's real services, with null in the third
    /// argument; the first two tests share it.
    /// </summary>
    private static OemConfigurationViewModel Configuration(TestEnvironment env, RecordingViews dialogs) =>
        new(Logger.None, env.Configs, null, env.Registration, env.Host, new OemSberService(env.Client, env.Configs), env.Client, dialogs);

    [Fact]
    public void LoadConfigFillsFieldsAndEnablesSave()
    {
        using var env = new TestEnvironment();
        var config = env.SaveRegisteredConfig();
        var viewModel = Configuration(env, new RecordingViews());
        // Waiting on the first CanExecute value reads the current state: save starts disabled
        // before any load.
        Assert.False(viewModel.SaveConfigCommand.CanExecute.FirstAsync().Wait());

        viewModel.LoadConfigCommand.Execute().Wait();

        Assert.Equal(env.ServerUrl, viewModel.ProcessingHost);
        Assert.Equal(config.ApiKey, viewModel.ApiKey);
        Assert.Equal(config.StoreId, viewModel.StoreId);
        Assert.True(viewModel.SaveConfigCommand.CanExecute.FirstAsync().Wait());
    }

    [Fact]
    public void AdditionalSettingsBeforeLoadFailOnlyTheCommand()
    {
        using var env = new TestEnvironment();
        var viewModel = Configuration(env, new RecordingViews());

        // Without a loaded config, the command must fail with NullReferenceException when its
        // result is awaited.
        Assert.Throws<NullReferenceException>(() => viewModel.ShowAdditionalConfigurationCommand.Execute().Wait());
    }

    [Fact]
    public void AdditionalSettingsSaveOnlyWithBothKeys()
    {
        using var env = new TestEnvironment();
        var viewModel = new AdditionalConfigurationViewModel(Logger.None, env.Configs, null, new RecordingViews());
        viewModel.LoadConfigCommand.Execute().Wait();
        // With only KeyId set, save stays disabled; both keys must be set before it turns on.
        viewModel.KeyId = "key";
        Assert.False(viewModel.SaveConfigCommand.CanExecute.FirstAsync().Wait());
        viewModel.SecretKey = "secret";
        Assert.True(viewModel.SaveConfigCommand.CanExecute.FirstAsync().Wait());
    }

    [Fact]
    public void CheckInErrorWarnsOnManualCodeNotOfSixDigits()
    {
        using var env = new TestEnvironment();
        var views = new RecordingViews { ManualCode = string.Empty };
        var viewModel = new CheckInErrorViewModel("ошибка", env.Host, new LoyaltyService(env.Client, env.Configs, views), views, Logger.None, new TestOrder(), null);

        // DefaultIfEmpty lets Wait return even if the command completes without a value. An empty
        // manual code must give exactly one host warning and open no window.
        viewModel.ManualCheckInCommand.Execute().DefaultIfEmpty().Wait();
        Assert.EndsWith(": Код клиента должен содержать 6 цифр", Assert.Single(env.Host.Warnings));
        Assert.Empty(views.Shown);
    }

    [Fact]
    public void ScanHandlingTakesFirstCodeScannedOnItsOrder()
    {
        using var env = new TestEnvironment();
        // A HistoricalScheduler only advances when told, so scheduled UI work stays queued;
        // Dispose restores the original scheduler.
        RxApp.MainThreadScheduler = new HistoricalScheduler();
        var order = new TestOrder();
        var viewModel = new ScanHandlingViewModel(order, null);

        // Raise reports whether a handler took the scan. A scan for a different order is ignored,
        // the first match is taken, and a second scan on the same order is no longer handled.
        Assert.False(env.Host.OrderEditBarcodeScanned.Raise(("111111", new TestOrder(), env.Host, null)));
        Assert.True(env.Host.OrderEditBarcodeScanned.Raise(("222222", order, env.Host, null)));
        Assert.False(env.Host.OrderEditBarcodeScanned.Raise(("333333", order, env.Host, null)));
        Assert.Equal("222222", viewModel.Code);
    }

    [Fact]
    public void ScanWaitingClosedByWindowButtonReleasesScanner()
    {
        using var env = new TestEnvironment();
        var order = new TestOrder();

        // RecordingViews returns a model with no code, as if the window were closed. A later scan
        // on the same order must then go unhandled, which shows the scanner subscription was
        // released.
        Assert.Null(new ViewService(new RecordingViews(), null).ShowScanWaiting(env.Host, order));
        Assert.False(env.Host.OrderEditBarcodeScanned.Raise(("222222", order, env.Host, null)));
    }
}
