/*
 * Checks two SDK behaviours against the test host. The configuration service writes OemConfig.xml
 * under the host's configs folder, and a fresh instance reads it back. Constructing the entry
 * point registers the "OEM" buttons, and disposing it removes them.
 */
using System.IO;
using Oem.Client.Models;
using Plugin.Sdk.Services;
using Xunit;

namespace Plugin.Tests;

public class SdkTests
{
    [Fact]
    public void ConfigurationServiceSavesToConfigsFolderAndLoadsBack()
    {
        using var env = new TestEnvironment();
        // The configs folder is a new temporary directory, so Load starts from defaults.
        Assert.Null(env.Configs.Load().ApiKey);

        var config = new OemConfig { ApiKey = "api", StoreId = "store" };
        env.Configs.Save(config);

        // Get returns the saved instance itself, while the separate service below shows the value
        // also went through the file.
        Assert.Same(config, env.Configs.Get());
        Assert.True(File.Exists(Path.Combine(env.Host.GetConfigsDirectoryPath(), "OemConfig.xml")));
        Assert.Equal("store", new ConfigurationService<OemConfig>().Get().StoreId);
    }

    [Fact]
    public void StartAddsTwoButtonsAndDisposeRemovesThem()
    {
        using var env = new TestEnvironment();
        // Construction alone, with no start call, is expected to add both buttons.
        var plugin = new EntryPoint();

        Assert.Equal(new[] { "OEM" }, env.Host.PluginsMenuButtons.Keys);
        Assert.Equal(new[] { "OEM" }, env.Host.OrderEditButtons.Keys);

        plugin.Dispose();
        Assert.Empty(env.Host.PluginsMenuButtons);
        Assert.Empty(env.Host.OrderEditButtons);
    }
}
