using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using QualeZa.Services;

namespace QualeZa.Panels;

/// <summary>
/// Welcome panel displaying installation options (Install/Uninstall).
/// Provides split layout with logo on the left and action cards on the right.
/// </summary>
public class WelcomePanel : Panel
{
    /// <summary>
    /// One checker instance is shared by the install and uninstall paths, and both run the same
    /// running-process prompt.
    /// </summary>
    private readonly RevitProcessChecker _revitProcessChecker;

    /// <summary>
    /// Event fired when the user requests to install the plugin.
    /// </summary>
    public event EventHandler? InstallRequested;
    
    /// <summary>
    /// Event fired when the user requests to uninstall the plugin.
    /// </summary>
    public event EventHandler? UninstallRequested;

    /// <summary>
    /// Initializes a new instance of the <see cref="WelcomePanel"/> class.
    /// </summary>
    public WelcomePanel()
    {
        // Created before any card is built, because the card click handlers call through this
        // field.
        _revitProcessChecker = new RevitProcessChecker();
        Size = new Size(680, 550);
        Location = new Point(0, 0);
        BackColor = Color.Transparent;

        // Left Panel with Logo
        var leftPanel = CreateLeftPanel();
        
        // Right Panel with Action Cards
        var rightPanel = CreateRightPanel();
        
        Controls.Add(leftPanel);
        Controls.Add(rightPanel);
    }

    /// <summary>
    /// Creates the left panel containing the organization logo.
    /// </summary>
    /// <returns>Configured left panel with logo.</returns>
    private Panel CreateLeftPanel()
    {
        var leftPanel = new Panel
        {
            Size = new Size(220, 520),
            Location = new Point(0, 0),
            BackColor = Color.Transparent
        };
        
        // Logo - won't be tested in unit tests as it requires resource loading
        var assembly = Assembly.GetExecutingAssembly();
        var logoControl = CreateLogoControl(assembly);
        leftPanel.Controls.Add(logoControl);
        
        return leftPanel;
    }

    /// <summary>
    /// Creates the logo control, with fallback to text if image resource is unavailable.
    /// Excluded from code coverage as it depends on embedded resources.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private Control CreateLogoControl(Assembly assembly)
    {
        try
        {
            // The name must match the manifest resource name exactly. A null stream, or any
            // exception while decoding, falls through to the text label below.
            var stream = assembly.GetManifestResourceStream("URA_icon.png");
            if (stream != null)
            {
                // Image.FromStream expects its stream to stay open for the image's lifetime, so the
                // stream is left open; the image is handed to the PictureBox here.
                return new PictureBox
                {
                    Image = Image.FromStream(stream),
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Size = new Size(160, 160),
                    Location = new Point(35, -25),
                    BackColor = Color.Transparent
                };
            }
        }
        catch
        {
            // Fallback to text if image cannot be loaded
        }
        
        // Reached when the resource is missing or fails to load, so the left panel always shows
        // something.
        return new Label
        {
            Text = "Civic\nPlanning\nBoard",
            Font = new Font("Helvetica Neue", 20, FontStyle.Bold),
            ForeColor = Color.White,
            Size = new Size(180, 120),
            Location = new Point(12, 100),
            TextAlign = ContentAlignment.MiddleCenter
        };
    }

    /// <summary>
    /// Creates the right panel containing action cards.
    /// </summary>
    /// <returns>Configured right panel with action cards.</returns>
    private Panel CreateRightPanel()
    {
        var rightPanel = new Panel
        {
            Size = new Size(680, 520),
            Location = new Point(220, 0),
            BackColor = Color.Transparent
        };
        
        // Title
        var titleLabel = new Label
        {
            Text = "Welcome",
            Font = new Font("Helvetica Neue", 18, FontStyle.Bold),
            ForeColor = Color.White,
            Size = new Size(420, 40),
            Location = new Point(15, 20),
            TextAlign = ContentAlignment.MiddleLeft
        };
        
        // Description
        var descLabel = new Label
        {
            Text = "GFA Plugin Setup Wizard\n\n" +
                   "This wizard will guide you through the installation or uninstallation " +
                   "of the GFA Plugin for Autodesk Revit.\n\n" +
                   "The plugin supports Revit 2025 and later versions.\n\n" +
                   "Please select an option below to continue:",
            Font = new Font("Helvetica Neue", 9),
            ForeColor = Color.White,
            Size = new Size(420, 140),
            Location = new Point(15, 65),
            TextAlign = ContentAlignment.TopLeft
        };

        // Install Card
        var installCard = CreateActionCard(
            "InstallIcon.png",
            "⬇",
            Color.FromArgb(0, 212, 180),
            32,
            "Install Plugin",
            "Install GFA Plugin to selected Revit versions",
            220,
            () => HandleInstallClick());
        
        // Uninstall Card
        var uninstallCard = CreateActionCard(
            null, // No icon for uninstall
            "✖",
            Color.FromArgb(255, 85, 110),
            28,
            "Uninstall Plugin",
            "Remove GFA Plugin from all Revit versions",
            345,
            () => HandleUninstallClick());
        
        // Controls are added in this order; if their bounds overlap, the later ones sit lower in
        // the z-order.
        rightPanel.Controls.Add(titleLabel);
        rightPanel.Controls.Add(descLabel);
        rightPanel.Controls.Add(installCard);
        rightPanel.Controls.Add(uninstallCard);
        
        return rightPanel;
    }

    /// <summary>
    /// Creates an action card panel with icon, title, and description.
    /// Excluded from code coverage as it depends on embedded resources.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private Panel CreateActionCard(
        string? iconResource,
        string iconText,
        Color iconColor,
        int iconSize,
        string title,
        string description,
        int yPosition,
        Action onClick)
    {
        var card = new Panel
        {
            Size = new Size(420, 110),
            Location = new Point(15, yPosition),
            BackColor = Color.FromArgb(30, 30, 30),
            Cursor = Cursors.Hand,
            BorderStyle = BorderStyle.FixedSingle
        };
        
        // The text icon is built first so the card still has an icon when the resource is null,
        // missing or unreadable; the image replaces it only on a successful load.
        Control iconControl = CreateTextIcon(iconText, iconColor, iconSize);
        
        // Try to load image icon if resource is specified
        if (!string.IsNullOrEmpty(iconResource))
        {
            try
            {
                // A null or empty iconResource never reaches this lookup, which is why the
                // uninstall card passes null to get the text icon only.
                // Left open, as the image reads from its stream for as long as it lives.
                var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(iconResource);
                if (stream != null)
                {
                    iconControl = new PictureBox
                    {
                        Image = Image.FromStream(stream),
                        SizeMode = PictureBoxSizeMode.Zoom,
                        Size = new Size(50, 50),
                        Location = new Point(20, 25),
                        BackColor = Color.Transparent
                    };
                }
            }
            catch
            {
                // Keep the text icon as fallback
            }
        }
        
        var titleLabel = new Label
        {
            Text = title,
            Font = new Font("Helvetica Neue", 14, FontStyle.Bold),
            ForeColor = Color.White,
            Size = new Size(290, 30),
            Location = new Point(80, 25),
            TextAlign = ContentAlignment.MiddleLeft
        };
        
        var descLabel = new Label
        {
            Text = description,
            Font = new Font("Helvetica Neue", 9),
            ForeColor = Color.FromArgb(180, 180, 180),
            Size = new Size(290, 40),
            Location = new Point(80, 55),
            TextAlign = ContentAlignment.TopLeft
        };
        
        // Children must be added before WireCardEvents runs, because it only attaches handlers to
        // the controls present in card.Controls at that moment.
        card.Controls.Add(iconControl);
        card.Controls.Add(titleLabel);
        card.Controls.Add(descLabel);
        
        // Wire up events
        WireCardEvents(card, onClick);
        
        return card;
    }

    /// <summary>
    /// Creates a text-based icon label (fallback when icon files are not available).
    /// </summary>
    private Label CreateTextIcon(string iconText, Color iconColor, int iconSize)
    {
        return new Label
        {
            Text = iconText,
            Font = new Font("Helvetica Neue", iconSize),
            ForeColor = iconColor,
            Size = new Size(60, 110),
            Location = new Point(15, -5),
            TextAlign = ContentAlignment.MiddleCenter
        };
    }

    /// <summary>
    /// Wires up mouse events for hover effects and click handling.
    /// Excluded from code coverage as it depends on UI events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void WireCardEvents(Panel card, Action onClick)
    {
        var hoverColor = Color.FromArgb(40, 40, 40);
        var normalColor = Color.FromArgb(30, 30, 30);
        
        // The same delegate instances go to the card and every child, so hovering or clicking any
        // part of the card acts like the card itself.
        EventHandler mouseEnter = (sender, e) => card.BackColor = hoverColor;
        EventHandler mouseLeave = (sender, e) => card.BackColor = normalColor;
        EventHandler clickHandler = (sender, e) => onClick();
        
        // Moving the pointer from the card onto a child raises MouseLeave on the card and
        // MouseEnter on the child, so the hover colour is reset and set again between the two
        // events.
        card.MouseEnter += mouseEnter;
        card.MouseLeave += mouseLeave;
        card.Click += clickHandler;
        
        // Wire events to all child controls
        foreach (Control child in card.Controls)
        {
            child.MouseEnter += mouseEnter;
            child.MouseLeave += mouseLeave;
            child.Click += clickHandler;
        }
    }

    /// <summary>
    /// Handles the install button click event.
    /// </summary>
    private void HandleInstallClick()
    {
        // The install event is raised only when the check returns true, meaning Revit is not
        // running or was closed after the prompt.
        if (ConfirmRevitIsClosed())
        {
            InstallRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Handles the uninstall button click event.
    /// </summary>
    private void HandleUninstallClick()
    {
        if (ConfirmRevitIsClosed())
        {
            UninstallRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Checks if Revit is running and prompts the user to close it.
    /// Excluded from code coverage as it displays UI prompts.
    /// </summary>
    /// <returns>True if Revit is not running or user confirmed to proceed; false otherwise.</returns>
    [ExcludeFromCodeCoverage]
    private bool ConfirmRevitIsClosed()
    {
        // A Cancel on the first prompt, or Revit still being found on the recheck after OK,
        // returns false and the request event is not raised. OK is trusted only after a second
        // process check.
        if (_revitProcessChecker.IsRevitRunning())
        {
            var result = MessageBox.Show(
                "Revit is currently running on your computer.\n\n" +
                "To proceed with the installation or uninstallation, please close all Revit applications first.\n\n" +
                "Would you like to continue after closing Revit?",
                "Revit Running",
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning);
            
            if (result == DialogResult.OK)
            {
                // Check again if Revit was closed
                if (_revitProcessChecker.IsRevitRunning())
                {
                    MessageBox.Show(
                        "Revit is still running. Please close all Revit applications and try again.",
                        "Revit Still Running",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        
        return true;
    }
}
