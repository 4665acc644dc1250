using System.Diagnostics;
using System.Reflection;
using Xunit;

// The tests share the process's XDG_CONFIG_HOME, the add-in beside the test assembly, and the
// process list, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QualeZa.Tests;

/// <summary>
/// A temporary add-ins root: Mono reads ApplicationData from XDG_CONFIG_HOME at each call, so the
/// installer and any process started from the tests see this folder.
/// </summary>
internal sealed class AddinsRoot : IDisposable
{
    private readonly string _configHome = Path.Combine(Path.GetTempPath(), "QualeZa.Tests." + Guid.NewGuid().ToString("N"));
    private readonly string? _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    /// <summary>
    /// Each folder is made under the root; with none, the root itself does not exist.
    /// </summary>
    public AddinsRoot(params string[] folders)
    {
        foreach (var folder in folders)
        {
            Directory.CreateDirectory(Path.Combine(BasePath, folder));
        }

        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
    }

    public string BasePath => Path.Combine(_configHome, "Autodesk", "Revit", "Addins");

    public string PluginDll(int version) => Path.Combine(BasePath, version.ToString(), "DalveBex", "DalveBex.dll");

    public string Manifest(int version) => Path.Combine(BasePath, version.ToString(), "PRIDEVEX.GFA.Plugin.addin");

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
        if (Directory.Exists(_configHome))
        {
            Directory.Delete(_configHome, true);
        }
    }
}

internal static class TestSupport
{
    /// <summary>
    /// Writes the add-in the installer copies from DalveBex/ beside the running assembly.
    /// </summary>
    public static string WritePluginSource()
    {
        var sourceDll = Path.Combine(AppContext.BaseDirectory, "DalveBex", "DalveBex.dll");
        Directory.CreateDirectory(Path.GetDirectoryName(sourceDll)!);
        File.WriteAllText(sourceDll, "stand-in add-in");
        return sourceDll;
    }

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    /// <summary>
    /// Raises a control's Click as a mouse click on it would.
    /// </summary>
    public static void Click(Control control) =>
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(control, new object[] { EventArgs.Empty });

    public static IEnumerable<Control> Descendants(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

    public static void PumpUntil(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "Timed out waiting for the wizard.");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }
}
