/*
 * Starts renamed copies of the sleep binary, so the process checker is tested against real entries
 * in the process list.
 */
using System.Diagnostics;
using QualeZa.Services;
using Xunit;

namespace QualeZa.Tests;

public class RevitProcessCheckerTests
{
    /// <summary>
    /// Starts a copy of sleep under the given name, so the process list shows that name.
    /// </summary>
    private static Process StartNamed(string directory, string name)
    {
        var executable = Path.Combine(directory, name);
        File.Copy("/bin/sleep", executable);
        return Process.Start(new ProcessStartInfo(executable, "30") { UseShellExecute = false })!;
    }

    [Fact]
    public void SeesRevitButNotRevitAccelerator()
    {
        var directory = Path.Combine(Path.GetTempPath(), "QualeZa.Tests." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        var checker = new RevitProcessChecker();
        using var accelerator = StartNamed(directory, "RevitAccelerator");
        // A process whose name only begins with the searched name must not count, so the match is
        // on the whole name.
        Assert.False(checker.IsRevitRunning());

        using (var revit = StartNamed(directory, "Revit"))
        {
            Assert.True(checker.IsRevitRunning());
            Assert.Equal(new[] { "Revit" }, checker.GetRunningRevitProcesses());
            // Waiting for exit after the kill lets the final check see the name gone from the
            // process list.
            revit.Kill();
            revit.WaitForExit();
        }

        Assert.False(checker.IsRevitRunning());
        accelerator.Kill();
        accelerator.WaitForExit();
        Directory.Delete(directory, true);
    }
}
