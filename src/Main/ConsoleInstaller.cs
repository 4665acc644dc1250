/*
 * Runs the install or uninstall from a console window. After a banner, it picks the action from
 * the first argument and drives InstallerEngine with Console.WriteLine as the log callback. It
 * then prints a green or red outcome line and waits for a key so the window stays open. Progress
 * callbacks are accepted but dropped, so only log messages reach the screen.
 */
using System.Diagnostics.CodeAnalysis;
using QualeZa.Services;

namespace QualeZa.Main;

[ExcludeFromCodeCoverage]
public static class ConsoleInstaller
{
    public static void Run(string[] args)
    {
        Console.WriteLine("==============================================");
        Console.WriteLine("    BRARETEC Plugin Installer for Autodesk Revit   ");
        Console.WriteLine("==============================================");
        Console.WriteLine();

        // Only the first argument is checked, case-insensitively; any other value or no argument
        // means install. Program strips a leading --console before this runs, so "--console
        // --uninstall" arrives here as ["--uninstall"].
        var isUninstall = args.Length > 0 && args[0].Equals("--uninstall", StringComparison.OrdinalIgnoreCase);
        var engine = new InstallerEngine();

        if (isUninstall)
        {
            PerformUninstall(engine);
        }
        else
        {
            PerformInstall(engine);
        }

        WaitForExit();
    }

    private static void WaitForExit()
    {
        Console.WriteLine();
        Console.WriteLine("Press any key to exit...");
        Console.ReadKey();
    }

    private static void PerformInstall(InstallerEngine engine)
    {
        Console.WriteLine("Searching for Revit installations...");
        var versions = engine.GetAvailableRevitVersions();

        // Every version the engine reports is installed; with none found this prints "Found 0" and
        // Install still receives the empty list.
        Console.WriteLine($"Found {versions.Count} eligible Revit version(s): {string.Join(", ", versions)}");
        Console.WriteLine();

        var result = engine.Install(versions, Console.WriteLine, (current, total, status) => { });

        if (result.Success)
        {
            WriteColoredMessage($"Installation completed! Successfully installed to {result.InstalledCount} Revit version(s).", ConsoleColor.Green);
        }
        else
        {
            WriteColoredMessage($"Installation failed: {result.ErrorMessage}", ConsoleColor.Red);
        }
    }

    private static void PerformUninstall(InstallerEngine engine)
    {
        Console.WriteLine("Uninstalling BRARETEC Plugin...");
        var result = engine.Uninstall(Console.WriteLine, (current, total, status) => { });

        if (result.Success)
        {
            WriteColoredMessage($"Uninstallation completed! Removed from {result.RemovedCount} Revit version(s).", ConsoleColor.Green);
        }
        else
        {
            WriteColoredMessage($"Uninstallation failed: {result.ErrorMessage}", ConsoleColor.Red);
        }
    }

    private static void WriteColoredMessage(string message, ConsoleColor color)
    {
        // The color is reset right after the line so later output uses the console's default
        // color.
        Console.ForegroundColor = color;
        Console.WriteLine(message);
        Console.ResetColor();
    }
}
