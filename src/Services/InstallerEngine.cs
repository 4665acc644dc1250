/*
 * Copies a plugin into per-version Revit add-in folders under the user's application data folder,
 * writes a manifest for each, and removes both again on uninstall. Install and Uninstall each open
 * a timestamped log in the temp folder. Each routes every message through a local Log that feeds
 * the caller's callback and appends to that file, while a local UpdateProgress counts steps
 * against a precomputed total. Per-version work sits inside try/catch, so a failing version is
 * recorded in ErrorMessage and the loop moves on. Version discovery and both operations share
 * GetRevitAddinsBasePath, which a subclass can override to redirect all of them.
 */
using System.Reflection;
using System.Security;
using System.Diagnostics.CodeAnalysis;

namespace QualeZa.Services;

public class InstallerEngine
{
    /// <summary>
    /// Name of the per-version subfolder that holds the copied files; Uninstall deletes the folder
    /// with this same name.
    /// </summary>
    private const string PluginName = "DalveBex";
    private const string AddinFileName = "PRIDEVEX.GFA.Plugin.addin";
    /// <summary>
    /// Inclusive bounds on the folder names that GetAvailableRevitVersions accepts as versions.
    /// </summary>
    private const int MinRevitVersion = 2025;
    private const int MaxRevitVersion = 2100; // Future-proof

    /// <summary>
    /// Lists the numeric subfolders of the add-ins root that fall within the bounds, e.g. folders
    /// 2024, 2025, 2026 and Shared yield [2025, 2026]. A missing root gives an empty list rather
    /// than an exception.
    /// </summary>
    public List<int> GetAvailableRevitVersions()
    {
        var basePath = GetRevitAddinsBasePath();
        if (!Directory.Exists(basePath))
            return new List<int>();

        var versions = new List<int>();
        var dirs = Directory.GetDirectories(basePath);

        foreach (var dir in dirs)
        {
            if (int.TryParse(Path.GetFileName(dir), out int version) &&
                version >= MinRevitVersion && version <= MaxRevitVersion)
            {
                versions.Add(version);
            }
        }

        // Sort ascending
        return versions.OrderBy(v => v).ToList();
    }

    public InstallationResult Install(List<int> selectedVersions, Action<string> logCallback, Action<int, int, string> progressCallback)
    {
        // The list is created here so callers can read it even when every version fails.
        var result = new InstallationResult { VersionListSuccessfullyInstalled = new() };
        var revitAddinsBasePath = GetRevitAddinsBasePath();

        // Calculate total steps: 8 steps per version
        int totalSteps = selectedVersions.Count * 8;
        // The budget is eight steps per version, while the counted steps are one at the start plus
        // up to seven per version. For two successful versions the bar therefore reaches 15 of 16
        // before the final callback sets it to 16 of 16. With no versions the total is 0, which
        // the receiving panel shows as 0 percent.
        int currentStep = 0;

        // Create log file in a location we know works
        var logFileName = $"QualeZa_{DateTime.Now:yyyyMMdd_HHmmss}.log";
        // The name is stamped to the second, so two runs started in the same second append to the
        // same file.
        string logFilePath = Path.Combine(Path.GetTempPath(), logFileName);

        // The callback gets the bare message and the file gets it with a full date stamp;
        // PerformLog swallows file write errors.
        void Log(string message)
        {
            var timestampedMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}";
            logCallback(message);
            PerformLog(logFilePath, timestampedMessage);
        }

        // Each call advances the shared counter and then sleeps 100 ms, so a run of n steps takes
        // at least n × 100 ms on the calling thread.
        void UpdateProgress(string message)
        {
            currentStep++;
            progressCallback(currentStep, totalSteps, message);
            Thread.Sleep(100);
        }

        Log("Installation log file: " + logFilePath);

        UpdateProgress("Initializing installation...");

        if (!Directory.Exists(revitAddinsBasePath))
        {
            Directory.CreateDirectory(revitAddinsBasePath);
            Log("Created Revit Addins directory: " + revitAddinsBasePath);
        }

        foreach (var version in selectedVersions)
        {
            UpdateProgress($"Installing for Revit {version}...");
            Log($"Installing for Revit {version}...");

            try
            {
                // A false return means the main DLL was missing. Thrown exceptions, such as copy
                // or manifest failures, land in the catch below and are also recorded in
                // ErrorMessage.
                if (InstallForVersion(revitAddinsBasePath, version, Log, UpdateProgress))
                {
                    result.InstalledCount++;
                    result.VersionListSuccessfullyInstalled.Add(version);
                    Log($"Successfully installed for Revit {version}");
                    UpdateProgress($"Completed Revit {version}");
                }
                else
                {
                    // ErrorMessage accumulates one newline-terminated line per failing version.
                    result.ErrorMessage += $"Failed to install for Revit {version}\n";
                    Log($"Failed to install for Revit {version}");
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessage += $"Error installing for Revit {version}: {ex.Message}\n";
                Log($"ERROR: {ex.Message}");
                Log($"Stack trace: {ex.StackTrace}");
            }
        }

        // A partial run counts as success: one version installed out of three gives Success true
        // with two error lines.
        result.Success = result.InstalledCount > 0;
        result.LogFilePath = logFilePath;
        Log($"Installation completed. Success: {result.Success}, Installed: {result.InstalledCount}");

        // Final progress update
        progressCallback(totalSteps, totalSteps, "Installation complete");

        return result;
    }

    /// <summary>
    /// Works on each version folder found by GetAvailableRevitVersions, whatever was selected at
    /// install time; folders outside the numeric bounds are not visited.
    /// </summary>
    public UninstallationResult Uninstall(Action<string> logCallback, Action<int, int, string> progressCallback)
    {
        var result = new UninstallationResult();
        var revitAddinsBasePath = GetRevitAddinsBasePath();

        // Create log file in a location we know works
        var logFileName = $"GFAPluginUninstaller_{DateTime.Now:yyyyMMdd_HHmmss}.log";
        string logFilePath = Path.Combine(Path.GetTempPath(), logFileName);

        void Log(string message)
        {
            var timestampedMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}";
            logCallback(message);
            PerformLog(logFilePath, timestampedMessage);
        }

        Log("Uninstallation log file: " + logFilePath);

        // Check if base path exists at all. If not, nothing to do.
        if (!Directory.Exists(revitAddinsBasePath))
        {
            Log("No Revit Addins folder found.");
            // A missing add-ins root counts as success with nothing removed, and no progress
            // callback is made on this path.
            result.Success = true;
            result.LogFilePath = logFilePath;
            return result;
        }

        var availableVersions = GetAvailableRevitVersions();

        // Calculate total steps: 1 initial + (4 steps per version assuming existence)
        int totalSteps = 1 + (availableVersions.Count * 4);
        // Four steps per version (start, folder, manifest, completion) plus one initial step, so
        // three versions give a total of 13.
        int currentStep = 0;

        void UpdateProgress(string message)
        {
            currentStep++;
            progressCallback(currentStep, totalSteps, message);
            Thread.Sleep(100);
        }

        UpdateProgress("Initializing uninstallation...");
        Log($"Starting uninstallation process...");

        foreach (var version in availableVersions)
        {
            UpdateProgress($"Uninstalling from Revit {version}...");
            Log($"Checking Revit {version}...");

            try
            {
                var versionPath = Path.Combine(revitAddinsBasePath, version.ToString());
                var pluginFolder = Path.Combine(versionPath, PluginName);
                var manifestPath = Path.Combine(versionPath, AddinFileName);

                bool actionPerformed = false;

                if (Directory.Exists(pluginFolder))
                {
                    UpdateProgress($"Removing plugin folder for Revit {version}...");
                    Directory.Delete(pluginFolder, true);
                    Log($"Removed plugin folder for Revit {version}");
                    actionPerformed = true;
                }
                else
                {
                    // Missing items still advance the counter so that later versions stay aligned
                    // with the budget. A version with nothing to remove ends three steps in,
                    // because the completion step is counted only when something was removed.
                    currentStep++; // Skip step 2
                }

                if (File.Exists(manifestPath))
                {
                    UpdateProgress($"Removing manifest for Revit {version}...");
                    File.Delete(manifestPath);
                    Log($"Removed addin manifest for Revit {version}");
                    actionPerformed = true;
                }
                else
                {
                    currentStep++; // Skip step 3
                }

                // A version counts as removed if either its folder or its manifest was deleted; a
                // version with neither present is left out of RemovedCount and the list.
                if (actionPerformed)
                {
                    result.RemovedCount++;
                    result.VersionListSuccessfullyUninstalled.Add(version);
                    UpdateProgress($"Completed Revit {version}");
                }
            }
            catch (Exception ex)
            {
                // Failures are collected per version but do not change the Success value set
                // below.
                result.ErrorMessage += $"Error uninstalling from Revit {version}: {ex.Message}\n";
                Log($"ERROR: {ex.Message}");
                Log($"Stack trace: {ex.StackTrace}");
            }
        }

        result.Success = true; // Always success if we get here without critical failure
        result.LogFilePath = logFilePath;
        Log($"Uninstallation completed. Success: {result.Success}, Removed: {result.RemovedCount}");

        // Final progress update
        progressCallback(totalSteps, totalSteps, "Uninstallation complete");

        return result;
    }

    [ExcludeFromCodeCoverage]
    private bool InstallForVersion(string basePath, int revitVersion, Action<string> log, Action<string> updateProgress)
    {
        // Returns false only when the main DLL is absent. By that point the version and plugin
        // folders already exist and are left in place; other failures throw to the caller.
        var addinsFolder = Path.Combine(basePath, revitVersion.ToString());
        var targetFolder = Path.Combine(addinsFolder, PluginName);

        // Create folder structure
        updateProgress($"Creating directories for Revit {revitVersion}...");
        if (!Directory.Exists(addinsFolder))
        {
            Directory.CreateDirectory(addinsFolder);
            log("  Created directory: " + addinsFolder);
        }

        if (!Directory.Exists(targetFolder))
        {
            Directory.CreateDirectory(targetFolder);
            log("  Created plugin folder: " + targetFolder);
        }

        // Determine source files location
        updateProgress($"Locating plugin files for Revit {revitVersion}...");
        // Sources are resolved from the running executable's base directory, not from the current
        // working directory.
        var installerPath = AppContext.BaseDirectory;

        // Try multiple possible locations for plugin files
        var possiblePluginDirs = new[]
        {
            Path.Combine(installerPath, PluginName),     // Subdirectory
            installerPath,                                    // Same directory
        };

        string? sourceDir = null;
        // The first existing candidate wins, so a "DalveBex" subfolder next to the installer takes
        // priority over the installer folder itself.
        foreach (var dir in possiblePluginDirs)
        {
            if (Directory.Exists(dir))
            {
                sourceDir = dir;
                break;
            }
        }

        // Reached only when the base directory itself does not exist, since it is the last
        // candidate.
        if (sourceDir == null)
        {
            sourceDir = installerPath; // Default to installer directory
        }

        log($"  Source directory: {sourceDir}");

        // Copy main plugin DLL
        updateProgress($"Copying main plugin DLL for Revit {revitVersion}...");
        var pluginDllTarget = Path.Combine(targetFolder, "DalveBex.dll");
        var pluginDllSource = Path.Combine(sourceDir, "DalveBex.dll");

        if (File.Exists(pluginDllSource))
        {
            // Overwrites any existing copy, so reinstalling replaces the DLL in place.
            File.Copy(pluginDllSource, pluginDllTarget, true);
            log($"  Copied DalveBex.dll");
        }
        else
        {
            log($"  ERROR: DalveBex.dll not found in {sourceDir}");
            return false;
        }

        // Copy additional files and directories (like Newtonsoft.Json.dll)
        updateProgress($"Copying dependencies for Revit {revitVersion}...");
        // Runs only after the main DLL has been copied, so a missing DLL stops the version before
        // any dependencies are copied.
        CopyAdditionalFiles(sourceDir, targetFolder, log);

        // Create manifest file
        updateProgress($"Creating manifest for Revit {revitVersion}...");
        var manifestTarget = Path.Combine(addinsFolder, AddinFileName);
        // The manifest sits in the version folder beside the plugin folder and points at the
        // absolute path of the copied DLL.
        CreateAddinManifest(manifestTarget, pluginDllTarget);
        log($"  Created {AddinFileName}");

        return true;
    }

    [ExcludeFromCodeCoverage]
    private void CopyAdditionalFiles(string sourceDir, string targetFolder, Action<string> log)
    {
        var excludedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "DalveBex.dll",      // Handled separately
            "RevitAPI.dll",           // Let Revit provide
            "RevitAPIUI.dll",          // Let Revit provide
        };

        // Copy any additional DLLs
        var additionalFiles = Directory.GetFiles(sourceDir).Where(f =>
        {
            var fileName = Path.GetFileName(f);
            // Files whose names start with QualeZa are also skipped, matched without regard to
            // case.
            return !excludedFiles.Contains(fileName) &&
                   !fileName.StartsWith("QualeZa", StringComparison.OrdinalIgnoreCase);
        });

        foreach (var file in additionalFiles)
        {
            // A failed file copy is logged as a warning and the loop continues, so the version can
            // still report success with that file missing.
            try
            {
                var targetPath = Path.Combine(targetFolder, Path.GetFileName(file));
                File.Copy(file, targetPath, true);
                log($"  Copied {Path.GetFileName(file)}");
            }
            catch (Exception ex)
            {
                log($"  Warning: Failed to copy {Path.GetFileName(file)}: {ex.Message}");
            }
        }

        // Copy any subdirectories (like runtimes)
        var subDirs = Directory.GetDirectories(sourceDir);
        // Unlike the file loop, the subfolder copies are not guarded, so an error here propagates
        // to Install and marks the whole version as failed. When the source is the base directory,
        // every subfolder in it is copied.
        foreach (var subDir in subDirs)
        {
            var dirName = Path.GetFileName(subDir);
            var targetPath = Path.Combine(targetFolder, dirName);
            CopyDirectory(subDir, targetPath);
            log($"  Copied folder {dirName}");
        }
    }

    /// <summary>
    /// Recursively mirrors sourceDir into targetDir, creating folders as needed and overwriting
    /// existing files; files already in the target but absent from the source are kept.
    /// </summary>
    internal static void CopyDirectory(string sourceDir, string targetDir)
    {
        if (!Directory.Exists(targetDir))
            Directory.CreateDirectory(targetDir);

        foreach (var file in Directory.GetFiles(sourceDir))
        {
            var targetPath = Path.Combine(targetDir, Path.GetFileName(file));
            File.Copy(file, targetPath, true);
        }

        foreach (var subDir in Directory.GetDirectories(sourceDir))
        {
            var targetSubDir = Path.Combine(targetDir, Path.GetFileName(subDir));
            CopyDirectory(subDir, targetSubDir);
        }
    }

    [ExcludeFromCodeCoverage]
    private void CreateAddinManifest(string addinPath, string assemblyPath)
    {
        // Load template from embedded resource or use string constant
        string template;
        // Uses the built-in template when the resource is absent; unlike the terms text,
        // exceptions are not caught here.
        using (Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PRIDEVEX.GFA.Plugin.addin.template"))
        {
            if (stream != null)
            {
                using (var reader = new StreamReader(stream))
                {
                    template = reader.ReadToEnd();
                }
            }
            else
            {
                template = @"<?xml version=""1.0"" encoding=""utf-8"" standalone=""no""?>
<RevitAddIns>
  <AddIn Type=""Application"">
     <Name>BRARETEC GFA Plugin</Name>
     <Assembly>{ASSEMBLY_PATH}</Assembly>
     <AddInId>93553216-5655-4C38-B570-52906D834372</AddInId>
     <FullClassName>PridevexGfaRhino.Revit.App</FullClassName>
     <VendorId>PRIDEVEX</VendorId>
     <VendorDescription>PRIDEVEX GFA Plugin with Rhino.Inside</VendorDescription>
     
     <RibbonPanel>PRIDEVEX</RibbonPanel>
     <Tab>GFA Plugin</Tab>
  </AddIn>
</RevitAddIns>";
            }
        }

        // Only the {ASSEMBLY_PATH} token is substituted. The path is escaped for the XML text.
        var content = template.Replace("{ASSEMBLY_PATH}", SecurityElement.Escape(assemblyPath));
        // Overwrites any existing manifest; a path containing & is written as &amp; so that the
        // manifest remains well-formed XML.
        File.WriteAllText(addinPath, content);
    }

    /// <summary>
    /// Resolves to Autodesk\Revit\Addins under the user's application data folder. The method is
    /// virtual, so a subclass can point every operation at another root.
    /// </summary>
    protected virtual string GetRevitAddinsBasePath()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Autodesk", "Revit", "Addins"
        );
    }

    // Helper method to ensure log file is always written
    [ExcludeFromCodeCoverage]
    private static void PerformLog(string logFilePath, string message)
    {
        try
        {
            // Opens, appends to and closes the file for each message, so entries written so far
            // persist even if the run stops early; any failure is discarded.
            File.AppendAllText(logFilePath, message + Environment.NewLine);
        }
        catch
        {
            // If logging fails, we can't log about it, so just ignore
        }
    }
}

/// <summary>
/// Install sets Success when at least one version installed; ErrorMessage stays empty when no
/// version failed.
/// </summary>
public class InstallationResult
{
    public bool Success { get; set; }
    public int InstalledCount { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    public string? LogFilePath { get; set; }
    public List<int> VersionListSuccessfullyInstalled { get; set; } = new();
}

/// <summary>
/// Uninstall sets Success to true on every path that returns, so callers check ErrorMessage to
/// detect per-version failures.
/// </summary>
public class UninstallationResult
{
    public bool Success { get; set; }
    public int RemovedCount { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    public string? LogFilePath { get; set; }
    public List<int> VersionListSuccessfullyUninstalled { get; set; } = new();
}
