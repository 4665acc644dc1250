/*
 * Runs the built installer as a child process in console mode against a temporary add-ins root,
 * then checks both its printed summary and the files it leaves behind. The child inherits the
 * XDG_CONFIG_HOME that AddinsRoot sets, so it sees the same version folders as the test.
 */
using System.Diagnostics;
using Xunit;

namespace QualeZa.Tests;

public class ConsoleTests
{
    /// <summary>
    /// Runs the built QualeZa.exe beside the tests under Mono, with standard input closed so its
    /// closing key press returns at once.
    /// </summary>
    private static string RunInstaller(string arguments)
    {
        var startInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "QualeZa.exe")}\" {arguments}")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using var process = Process.Start(startInfo)!;
        process.StandardInput.Close();
        // Reading all output before waiting lets the child finish writing even if its output fills
        // the pipe buffer; waiting first could stall both sides until the 60-second limit.
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60000), "The console installer did not exit.");
        return output;
    }

    [Fact]
    public void ConsoleInstallInstallsIntoEveryEligibleVersion()
    {
        using var root = new AddinsRoot("2024", "2025", "2026", "Temp");
        TestSupport.WritePluginSource();

        var output = RunInstaller("--console");

        // Of the four folders, only 2025 and 2026 qualify: 2024 is below the lowest accepted year
        // and Temp is not a year, so 2024 must get no manifest.
        Assert.Contains("Found 2 eligible Revit version(s): 2025, 2026", output);
        Assert.Contains("Installation completed! Successfully installed to 2 Revit version(s).", output);
        Assert.True(File.Exists(root.PluginDll(2025)));
        Assert.True(File.Exists(root.Manifest(2026)));
        Assert.False(File.Exists(root.Manifest(2024)));
    }

    [Fact]
    public void ConsoleUninstallRemovesThePluginFromEveryVersion()
    {
        using var root = new AddinsRoot("2025/DalveBex", "2026");
        File.WriteAllText(root.Manifest(2025), "<RevitAddIns />");

        var output = RunInstaller("--console --uninstall");

        Assert.Contains("Uninstallation completed! Removed from 1 Revit version(s).", output);
        Assert.False(Directory.Exists(Path.Combine(root.BasePath, "2025", "DalveBex")));
        Assert.False(File.Exists(root.Manifest(2025)));
    }
}
