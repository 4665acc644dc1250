/*
 * Builds the version-selection and progress panels on their own, without the wizard form, and
 * checks them through their child controls.
 */
using QualeZa.Panels;
using Xunit;

namespace QualeZa.Tests;

public class PanelTests
{
    [Fact]
    public void VersionPageCallsItsNoVersionsActionOnlyOnAnEmptyList()
    {
        var calls = 0;

        // The constructor alone calls the action: an empty list calls it once, and a non-empty
        // list leaves the count unchanged.
        new VersionSelectionPanel(new List<int>(), () => calls++);
        Assert.Equal(1, calls);

        new VersionSelectionPanel(new List<int> { 2025 }, () => calls++);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void SelectedVersionsFollowTheTicksAndTheSelectButtons()
    {
        var panel = new VersionSelectionPanel(new List<int> { 2025, 2026, 2027 }, () => { });
        var buttons = panel.Controls.OfType<Button>().ToList();

        // Unticking index 1 drops 2026, so the selection follows list positions in the order the
        // versions were given.
        panel.Controls.OfType<CheckedListBox>().Single().SetItemChecked(1, false);
        Assert.Equal(new[] { 2025, 2027 }, panel.GetSelectedVersions());

        TestSupport.Click(buttons.Single(b => b.Text == "Deselect All"));
        Assert.Empty(panel.GetSelectedVersions());

        TestSupport.Click(buttons.Single(b => b.Text == "Select All"));
        Assert.Equal(new[] { 2025, 2026, 2027 }, panel.GetSelectedVersions());
    }

    [Fact]
    public void UpdateProgressRejectsOutOfRangeValuesAndShowsTruncatedPercent()
    {
        var panel = new InstallationPanel();
        var bar = panel.Controls.OfType<ProgressBar>().Single();

        Assert.Throws<ArgumentOutOfRangeException>(() => panel.UpdateProgress(-1, 4, "negative"));
        Assert.Throws<ArgumentOutOfRangeException>(() => panel.UpdateProgress(5, 4, "past the total"));

        panel.UpdateProgress(5, 16, "five of sixteen");
        // 5 of 16 is 31.25 percent and the bar shows 31, so the fraction is cut rather than
        // rounded; a total of zero gives 0 rather than a division error.
        Assert.Equal(31, bar.Value);
        Assert.Contains(panel.Controls.OfType<Label>(), l => l.Text == "five of sixteen");

        panel.UpdateProgress(3, 0, "no total");
        Assert.Equal(0, bar.Value);
    }
}
