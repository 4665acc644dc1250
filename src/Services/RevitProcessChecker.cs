using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace QualeZa.Services;

/// <summary>
/// Provides methods for checking if Revit processes are running on the system.
/// This is important for installation/uninstallation operations to prevent conflicts.
/// </summary>
public class RevitProcessChecker
{
    /// <summary>
    /// Checks if any Revit process is currently running on the system.
    /// </summary>
    /// <returns>True if any Revit process is running, false otherwise.</returns>
    public bool IsRevitRunning()
    {
        // A process list that can't be read gives false here, so an unreadable process list never
        // blocks the caller.
        return GetRunningRevitProcesses().Any();
    }

    /// <summary>
    /// Gets the list of process names for all running Revit processes.
    /// </summary>
    /// <returns>List of process names for running Revit processes.</returns>
    [ExcludeFromCodeCoverage] // Process.GetProcesses() is complex I/O, hard to mock
    public List<string> GetRunningRevitProcesses()
    {
        var runningProcesses = new List<string>();

        try
        {
            // Get all processes and check for Revit
            var processes = Process.GetProcesses();

            foreach (var process in processes)
            {
                // Each Process object is disposed whether or not it matches, releasing its handle.
                using (process)
                {
                    try
                    {
                        var processName = process.ProcessName;

                        // Check if this is a Revit process
                        if (processName.Equals("Revit", StringComparison.OrdinalIgnoreCase) ||
                            processName.StartsWith("Revit", StringComparison.OrdinalIgnoreCase))
                        {
                            // Exclude known tools that aren't actual Revit instances
                            if (!processName.Equals("RevitAccelerator", StringComparison.OrdinalIgnoreCase))
                            {
                                runningProcesses.Add(processName);
                            }
                        }
                    }
                    catch
                    {
                        // Skip processes we can't access (e.g., system processes)
                        continue;
                    }
                }
            }
        }
        catch
        {
            // If we can't check processes, keep what was found so far
            // This prevents blocking the installer unnecessarily
        }

        // Distinct is applied because several instances share one process name, so two open
        // sessions give a single entry.
        return runningProcesses.Distinct().ToList();
    }
}
