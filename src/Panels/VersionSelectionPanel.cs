using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using QualeZa.Services;

namespace QualeZa.Panels;

/// <summary>
/// Panel for selecting Revit versions using list-based controls.
/// Displays available Revit versions in a CheckedListBox for multi-selection.
/// </summary>
public class VersionSelectionPanel : Panel
{
    /// <summary>
    /// Holds one "Autodesk Revit {year}" string per detected version; GetSelectedVersions parses
    /// the year back out of that text, so the item format and the parser must change together.
    /// </summary>
    private readonly CheckedListBox _revitVersionsList;

    /// <summary>
    /// Initializes a new instance of the VersionSelectionPanel with the versions the engine finds.
    /// </summary>
    /// <param name="installerEngine">The engine whose available Revit versions are displayed.</param>
    public VersionSelectionPanel(InstallerEngine installerEngine)
        : this(installerEngine.GetAvailableRevitVersions(), DefaultNoVersionsAction)
    {
    }
    
    /// <summary>
    /// Initializes a new instance of the VersionSelectionPanel.
    /// </summary>
    /// <param name="availableVersions">The available Revit versions to display.</param>
    /// <param name="onNoVersions">Action to perform when no versions are available.</param>
    public VersionSelectionPanel(IReadOnlyCollection<int> availableVersions, Action onNoVersions)
    {
        ArgumentNullException.ThrowIfNull(availableVersions);
        ArgumentNullException.ThrowIfNull(onNoVersions);
        
        Size = new Size(655, 440);
        Location = new Point(10, 10);
        BackColor = Color.Transparent;
        
        var titleLabel = new Label
        {
            Text = "Select Revit Versions",
            Font = new Font("Helvetica Neue", 14, FontStyle.Bold),
            ForeColor = Color.White,
            Size = new Size(645, 30),
            Location = new Point(10, 10)
        };
        
        var instructionLabel = new Label
        {
            Text = "Select the Revit versions where you want to install the GFA Plugin:",
            Font = new Font("Helvetica Neue", 10),
            ForeColor = Color.White,
            Size = new Size(645, 30),
            Location = new Point(10, 50)
        };

        _revitVersionsList = new CheckedListBox
        {
            Size = new Size(645, 300),
            Location = new Point(10, 90),
            Font = new Font("Helvetica Neue", 10),
            CheckOnClick = true,
            BackColor = Color.FromArgb(30, 30, 30),
            ForeColor = Color.White,
            BorderStyle = BorderStyle.FixedSingle
        };

        // An empty list only triggers the callback; construction still finishes, so the caller's
        // action decides whether the wizard goes on with an empty list or stops.
        if (availableVersions.Count == 0)
        {
            onNoVersions();
        }

        // Every detected version starts ticked, so the default is to install into all of them
        // unless the user unticks some.
        foreach (var version in availableVersions)
        {
            // The checked flag is set here as the item is added, before any handler could run, so
            // no ItemCheck logic sees these initial states.
            _revitVersionsList.Items.Add($"Autodesk Revit {version}", true);
        }
        
        var selectAllButton = new Button
        {
            Text = "Select All",
            Size = new Size(100, 30),
            Location = new Point(10, 400),
            BackColor = Color.FromArgb(60, 60, 60),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Helvetica Neue", 9),
            Cursor = Cursors.Hand
        };
        selectAllButton.FlatAppearance.BorderSize = 0;
        selectAllButton.Click += (s, e) =>
        {
            // Checks each item by index; with no items the loop does nothing.
            for (var i = 0; i < _revitVersionsList.Items.Count; i++)
            {
                _revitVersionsList.SetItemChecked(i, true);
            }
        };
        
        var deselectAllButton = new Button
        {
            Text = "Deselect All",
            Size = new Size(100, 30),
            Location = new Point(120, 400),
            BackColor = Color.FromArgb(60, 60, 60),
            ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Helvetica Neue", 9),
            Cursor = Cursors.Hand
        };
        deselectAllButton.FlatAppearance.BorderSize = 0;
        deselectAllButton.Click += (s, e) =>
        {
            for (var i = 0; i < _revitVersionsList.Items.Count; i++)
            {
                _revitVersionsList.SetItemChecked(i, false);
            }
        };
        
        Controls.Add(titleLabel);
        Controls.Add(instructionLabel);
        Controls.Add(_revitVersionsList);
        Controls.Add(selectAllButton);
        Controls.Add(deselectAllButton);
    }

    /// <summary>
    /// Default implementation for showing a message when no Revit versions are found.
    /// Excluded from code coverage as it displays UI and exits the application.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private static void DefaultNoVersionsAction()
    {
        // Shows the error and then calls Application.Exit, which ends the message loop rather than
        // returning control to the wizard.
        MessageBox.Show(
            "No compatible Revit installations found.\n\n" +
            "The GFA Plugin requires Revit 2025 or later to be installed.\n\n" +
            "Please install Revit 2025+ and run this installer again.",
            "No Revit Found",
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
        
        // Close the application
        Application.Exit();
    }

    /// <summary>
    /// Gets the list of selected Revit versions from the checked items.
    /// </summary>
    /// <returns>List of selected Revit version years.</returns>
    public List<int> GetSelectedVersions()
    {
        var selectedVersions = new List<int>();
        
        // CheckedItems reflects only items ticked at the moment of the call, in list order, so the
        // result follows display order and not selection order.
        foreach (var item in _revitVersionsList.CheckedItems)
        {
            // Extract the year from "Autodesk Revit 2025" format
            var parts = (item.ToString() ?? "").Split(' ');
            // Splitting "Autodesk Revit 2025" on spaces gives three parts with the year at index
            // 2. Items that don't fit this shape are skipped silently rather than throwing, so a
            // changed label format would yield an empty selection.
            if (parts.Length > 2 && int.TryParse(parts[2], out var version))
            {
                selectedVersions.Add(version);
            }
        }
        
        return selectedVersions;
    }
}
