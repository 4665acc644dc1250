/*
 * Entry point that picks between the console and windowed installer from the first argument.
 * Console mode runs straight away. Windowed mode first takes a named mutex so only one windowed
 * installer runs at a time, then runs the form's message loop and releases the mutex when the form
 * closes.
 */
using System.Diagnostics.CodeAnalysis;
using QualeZa.Services;

namespace QualeZa.Main;

public class Program
{
    /// <summary>
    /// Held for the whole windowed run and released in Main's finally on the thread that acquired
    /// it, as a Mutex requires.
    /// </summary>
    private static Mutex? _mutex;
    private const string MutexName = "QualeZa_SingleInstance_Mutex";

    [ExcludeFromCodeCoverage]
    [STAThread]
    static void Main(string[] args)
    {
        var mode = DetermineInstallationMode(args);

        if (mode == InstallationMode.Console)
        {
            var consoleArgs = ExtractConsoleArguments(args);
            ConsoleInstaller.Run(consoleArgs);
            return;
        }

        if (!CheckSingleInstance())
        {
            // Another instance is already running
            MessageBox.Show(
                "The PRIDEVEX GFA Plugin Installer is already running.\n\n" +
                "Please close the existing installer before starting a new one.",
                "Installer Already Running",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            // Returning before the try means a mutex this process does not own is never released.
            return;
        }

        try
        {
            LaunchGuiInstaller();
        }
        finally
        {
            // Release mutex on exit
            _mutex?.ReleaseMutex();
            _mutex?.Dispose();
        }
    }

    [ExcludeFromCodeCoverage]
    private static bool CheckSingleInstance()
    {
        try
        {
            // Try to create/acquire the mutex
            _mutex = new Mutex(true, MutexName, out bool createdNew);
            // With initiallyOwned true, a newly created mutex is owned at once; if the name
            // already exists, createdNew is false and ownership is not granted.
            return createdNew;
        }
        catch
        {
            // If mutex creation fails, allow the app to run anyway
            return true;
        }
    }

    public static InstallationMode DetermineInstallationMode(string[] args)
    {
        // Default to GUI mode if no arguments or first arg is not --console
        if (args == null || args.Length == 0)
        {
            return InstallationMode.Gui;
        }

        // Only the first argument decides, case-insensitively: ["--uninstall"] alone opens the
        // GUI, while ["--console", "--uninstall"] runs the console uninstall.
        if (args[0].Equals("--console", StringComparison.OrdinalIgnoreCase))
        {
            return InstallationMode.Console;
        }

        return InstallationMode.Gui;
    }

    public static string[] ExtractConsoleArguments(string[] args)
    {
        if (args == null || args.Length == 0)
        {
            return Array.Empty<string>();
        }

        // If first arg is --console, return remaining args
        if (args[0].Equals("--console", StringComparison.OrdinalIgnoreCase))
        {
            return args.Skip(1).ToArray();
        }

        // Otherwise return all args
        return args;
    }

    [ExcludeFromCodeCoverage]
    public static void LaunchGuiInstaller()
    {
        // Both calls must come before the first window is created, so they precede constructing
        // InstallerForm; Run then blocks until the form closes.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new InstallerForm());
    }

}
