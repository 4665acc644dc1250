/*
 * Runs the installer wizard form on the test thread, stepping through its pages by clicking
 * controls and reading its private fields by reflection. Recorded message-box titles let each test
 * assert which boxes appeared. WaitForCompletion pumps the message loop until the completion page
 * shows or some box other than the uninstall confirmation is answered.
 */
using QualeZa.Main;
using QualeZa.Panels;
using Xunit;
using static QualeZa.Tests.TestSupport;

namespace QualeZa.Tests;

public class WizardTests : IDisposable
{
    private readonly InstallerForm _form;

    /// <summary>
    /// Message boxes are modal; their own message loop runs this timer, which notes each box's
    /// title and answers it: Yes to the uninstall confirmation, Cancel to any other.
    /// </summary>
    private readonly System.Windows.Forms.Timer _boxAnswerer = new() { Interval = 50 };
    /// <summary>
    /// Titles in the order the boxes were answered; tests clear this list or compare it to check
    /// exactly which boxes appeared.
    /// </summary>
    private readonly List<string> _boxTitles = new();

    public WizardTests()
    {
        // Application.Run would install this; the form's background runs resume on it.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        _boxAnswerer.Tick += (_, _) =>
        {
            // ToList copies the modal forms first, so the loop does not walk OpenForms while
            // answered boxes close.
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                _boxTitles.Add(box.Text);
                box.DialogResult = box.Text == "Confirm Uninstall" ? DialogResult.Yes : DialogResult.Cancel;
            }
        };
        _boxAnswerer.Start();
        _form = new InstallerForm();
        _form.Show();
    }

    public void Dispose()
    {
        _boxAnswerer.Dispose();
        _form.Dispose();
    }

    /// <summary>
    /// Private fields are read by name, so renaming them in the form breaks these tests.
    /// </summary>
    private Button NextButton => Field<Button>(_form, "_nextButton");

    private Panel CurrentPanel => Field<Panel>(_form, "_currentPanel");

    /// <summary>
    /// A card is found anywhere below the current page by its exact title label, and clicking that
    /// label is expected to choose the card.
    /// </summary>
    private void ClickCard(string title) =>
        Click(Descendants(CurrentPanel).OfType<Label>().Single(l => l.Text == title));

    private CompletionPanel WaitForCompletion()
    {
        // Stopping on any other title makes an unexpected warning or error box fail the next
        // assert at once, rather than after the 30-second limit.
        PumpUntil(() => CurrentPanel is CompletionPanel || _boxTitles.Any(t => t != "Confirm Uninstall"));
        return Assert.IsType<CompletionPanel>(CurrentPanel);
    }

    [Fact]
    public void InstallGoesFromWelcomeToCompletionIntoTheTickedVersion()
    {
        using var root = new AddinsRoot("2025", "2026");
        WritePluginSource();

        ClickCard("Install Plugin");
        CurrentPanel.Controls.OfType<CheckBox>().Single().Checked = true;
        NextButton.PerformClick();
        var versions = CurrentPanel.Controls.OfType<CheckedListBox>().Single();
        // Both versions start ticked, each shown by its full display name.
        Assert.Equal(new object[] { "Autodesk Revit 2025", "Autodesk Revit 2026" }, versions.CheckedItems.Cast<object>());
        Click(CurrentPanel.Controls.OfType<Button>().Single(b => b.Text == "Deselect All"));
        NextButton.PerformClick();
        // With nothing ticked, Next raises a warning box and the page stays put.
        Assert.Equal(new[] { "No Version Selected" }, _boxTitles);
        Assert.IsType<VersionSelectionPanel>(CurrentPanel);
        _boxTitles.Clear();
        versions.SetItemChecked(1, true);
        NextButton.PerformClick();
        // Closing from the title bar while the run goes on leaves the form open.
        _form.Close();
        Assert.False(_form.IsDisposed);

        var completion = WaitForCompletion();
        Assert.Contains(completion.Controls.OfType<Label>(), l => l.Text == "Installation Complete");
        // Only the ticked 2026 is listed, indented with a bullet, and its manifest names the
        // copied add-in by full path.
        Assert.Equal(new object[] { "  • Revit 2026" }, completion.Controls.OfType<ListBox>().Single().Items.Cast<object>());
        Assert.Contains(completion.Controls.OfType<Label>(), l => l.Text.StartsWith("Log file: "));
        Assert.True(File.Exists(root.PluginDll(2026)));
        Assert.Contains($"<Assembly>{root.PluginDll(2026)}</Assembly>", File.ReadAllText(root.Manifest(2026)));
        Assert.False(File.Exists(root.Manifest(2025)));

        Assert.Equal("Finish", NextButton.Text);
        NextButton.PerformClick();
        // Finish disposes the form, and no box appeared after the version warning was cleared.
        Assert.True(_form.IsDisposed);
        Assert.Empty(_boxTitles);
    }

    [Fact]
    public void UninstallConfirmedWithYesRemovesThePluginAndListsTheVersion()
    {
        using var root = new AddinsRoot("2025/DalveBex", "2026");
        File.WriteAllText(root.Manifest(2025), "<RevitAddIns />");

        ClickCard("Uninstall Plugin");
        var completion = WaitForCompletion();

        // Uninstall skips the version page; the only box is the confirmation, which the timer
        // answers Yes.
        Assert.Equal(new[] { "Confirm Uninstall" }, _boxTitles);
        Assert.Contains(completion.Controls.OfType<Label>(), l => l.Text == "Uninstallation Complete");
        Assert.Contains(completion.Controls.OfType<Label>(), l => l.Text.Contains("uninstalled from 1 Revit version(s)"));
        Assert.Equal(new object[] { "  • Revit 2025" }, completion.Controls.OfType<ListBox>().Single().Items.Cast<object>());
        Assert.False(Directory.Exists(Path.Combine(root.BasePath, "2025", "DalveBex")));
        Assert.False(File.Exists(root.Manifest(2025)));
    }

    [Fact]
    public void TermsPageShowsTheEmbeddedTermsAndNextFollowsTheTick()
    {
        ClickCard("Install Plugin");
        var terms = Assert.IsType<TermsPanel>(CurrentPanel);
        Assert.Contains(Field<Button>(_form, "_helpButton"), _form.Controls.Cast<Control>());
        var text = terms.Controls.OfType<RichTextBox>().Single().Text;
        Assert.Contains("LIMITED LIABILITY", text);
        Assert.DoesNotContain("Terms and conditions not found", text);

        var accept = terms.Controls.OfType<CheckBox>().Single();
        // Next follows the accept tick both ways, starting disabled.
        Assert.False(NextButton.Enabled);
        accept.Checked = true;
        Assert.True(NextButton.Enabled);
        accept.Checked = false;
        Assert.False(NextButton.Enabled);

        Field<Button>(_form, "_backButton").PerformClick();
        Assert.IsType<WelcomePanel>(CurrentPanel);
    }
}
