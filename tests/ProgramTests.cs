/*
 * Checks how command-line arguments choose between the form and the console, and which arguments
 * are passed on.
 */
using QualeZa.Main;
using Xunit;

namespace QualeZa.Tests;

public class ProgramTests
{
    [Fact]
    public void OnlyFirstArgumentSelectsConsoleModeAndIsDropped()
    {
        Assert.Equal(InstallationMode.Gui, Program.DetermineInstallationMode(null!));
        Assert.Equal(InstallationMode.Gui, Program.DetermineInstallationMode(Array.Empty<string>()));
        // The flag matches regardless of case, but only in first position; a later --console keeps
        // form mode and stays among the arguments passed on.
        Assert.Equal(InstallationMode.Console, Program.DetermineInstallationMode(new[] { "--CONSOLE", "--uninstall" }));
        Assert.Equal(InstallationMode.Gui, Program.DetermineInstallationMode(new[] { "--uninstall", "--console" }));

        Assert.Equal(new[] { "--uninstall" }, Program.ExtractConsoleArguments(new[] { "--console", "--uninstall" }));
        Assert.Equal(new[] { "--uninstall", "--console" }, Program.ExtractConsoleArguments(new[] { "--uninstall", "--console" }));
        Assert.Empty(Program.ExtractConsoleArguments(null!));
    }
}
