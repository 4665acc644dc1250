/*
 * Drives InstallerEngine directly against temporary add-ins roots. The tests pin down which
 * folders count as versions, how one version's failure is reported beside another's success, what
 * the progress callback reports, and which versions an uninstall counts. NoLog discards messages,
 * so only results and callbacks are checked.
 */
using QualeZa.Services;
using Xunit;

namespace QualeZa.Tests;

public class InstallerEngineTests
{
    private static void NoLog(string message)
    {
    }

    [Fact]
    public void OnlyYearFoldersFrom2025To2100CountAsVersionsInOrder()
    {
        // With no folders, AddinsRoot leaves the root missing, so this checks that an absent
        // add-ins folder gives an empty list.
        using (new AddinsRoot())
        {
            Assert.Empty(new InstallerEngine().GetAvailableRevitVersions());
        }

        using (new AddinsRoot("2026", "2024", "Temp", "2101", "2100", "2025"))
        {
            // Folders made as 2026, 2024, Temp, 2101, 2100, 2025 come back sorted as 2025, 2026,
            // 2100: both bounds are inclusive, and 2024, 2101 and Temp drop out.
            Assert.Equal(new[] { 2025, 2026, 2100 }, new InstallerEngine().GetAvailableRevitVersions());
        }
    }

    [Fact]
    public void VersionWithoutThePluginDllFailsWithoutManifestWhileAnotherSucceeds()
    {
        using var root = new AddinsRoot("2025", "2026");
        var sourceDll = TestSupport.WritePluginSource();

        // The add-in disappears from the source once 2025 is done, so 2026 finds no DalveBex.dll.
        var result = new InstallerEngine().Install(new List<int> { 2025, 2026 }, NoLog, (current, total, status) =>
        {
            if (status == "Completed Revit 2025")
            {
                File.Delete(sourceDll);
            }
        });

        Assert.True(result.Success);
        Assert.Equal(1, result.InstalledCount);
        Assert.Equal(new[] { 2025 }, result.VersionListSuccessfullyInstalled);
        // Success stays true despite the 2026 failure, and the error text is one line per failed
        // version, ending in a newline.
        Assert.Equal("Failed to install for Revit 2026\n", result.ErrorMessage);
        Assert.True(File.Exists(root.Manifest(2025)));
        Assert.False(File.Exists(root.Manifest(2026)));
    }

    [Fact]
    public void ReportedProgressNeverPassesItsTotal()
    {
        using var root = new AddinsRoot("2025", "2026", "2027", "2028");
        TestSupport.WritePluginSource();
        var reports = new List<(int Current, int Total)>();
        var engine = new InstallerEngine();

        engine.Install(new List<int> { 2025, 2026, 2027 }, NoLog, (current, total, status) => reports.Add((current, total)));
        // The last report of each run has current equal to total: 24 for installing three
        // versions, then 17 for uninstalling four folders, of which only three hold the add-in.
        Assert.Equal((24, 24), reports.Last());
        // 2028 holds nothing, so its uninstall skips the removal steps.
        engine.Uninstall(NoLog, (current, total, status) => reports.Add((current, total)));
        Assert.Equal((17, 17), reports.Last());

        Assert.All(reports, report => Assert.InRange(report.Current, 0, report.Total));
    }

    [Fact]
    public void UninstallCountsOnlyVersionsItRemovedSomethingFrom()
    {
        using (var root = new AddinsRoot("2025/DalveBex", "2026", "2027"))
        {
            File.WriteAllText(root.Manifest(2026), "<RevitAddIns />");

            var result = new InstallerEngine().Uninstall(NoLog, (current, total, status) => { });

            Assert.True(result.Success);
            // 2025 holds only the add-in folder and 2026 only the manifest; either one alone
            // counts as removed, while the empty 2027 does not.
            Assert.Equal(2, result.RemovedCount);
            Assert.Equal(new[] { 2025, 2026 }, result.VersionListSuccessfullyUninstalled);
            Assert.False(File.Exists(root.Manifest(2026)));
        }

        using (new AddinsRoot())
        {
            // With no add-ins root at all, uninstall still succeeds with zero removed.
            var result = new InstallerEngine().Uninstall(NoLog, (current, total, status) => { });

            Assert.True(result.Success);
            Assert.Equal(0, result.RemovedCount);
        }
    }
}
