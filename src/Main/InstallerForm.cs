/*
 * A fixed-size dark wizard window that takes the user through install or uninstall, showing one
 * full-area panel at a time: welcome, terms, version selection, a progress panel, then a
 * completion panel. Next, Back and Cancel are shared across all steps, so each transition swaps
 * the panel through ShowPanel and then sets the buttons' enabled states for the new step. The work
 * itself runs InstallerEngine on a thread-pool thread, and its log and progress callbacks are
 * forwarded to the progress panel. The result decides what the completion panel shows, and while
 * the run lasts Cancel is disabled and user closes are refused.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.InteropServices;
using QualeZa.Panels;
using QualeZa.Services;

namespace QualeZa.Main;

[ExcludeFromCodeCoverage]
public partial class InstallerForm : Form
{
    /// <summary>
    /// DWM attribute index for the immersive dark title bar, passed with a value of 1 to turn it
    /// on.
    /// </summary>
    private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attr, ref int attrValue, int attrSize);
    
    private readonly InstallerEngine _installerEngine;
    /// <summary>
    /// The panel now shown; click handlers compare it by reference against the panel fields to tell
    /// which step they are on.
    /// </summary>
    private Panel? _currentPanel;
    /// <summary>
    /// Read when building the completion panel, so it must be set before a run starts. The
    /// uninstall path sets it true even if the confirmation is then declined, and the install path
    /// sets it back to false.
    /// </summary>
    private bool _isUninstallMode;

    // Panels
    private WelcomePanel? _welcomePanel;
    private TermsPanel? _termsPanel;
    private VersionSelectionPanel? _versionSelectionPanel;
    private InstallationPanel? _installationPanel;
    private CompletionPanel? _completionPanel;

    // Buttons
    private Button? _nextButton;
    private Button? _backButton;
    private Button? _cancelButton;
    private Button? _helpButton;

    private ToolTip? _toolTip;

    public InstallerForm()
    {
        _installerEngine = new InstallerEngine();
        InitializeComponent();
        EnableDarkTitleBar();
        ShowWelcomePanel();
    }

    private void EnableDarkTitleBar()
    {
        // Only attempted on major version 10 or later. The return code is ignored, so a failure
        // just leaves the default title bar, and reading Handle here creates the window handle if
        // it does not exist yet.
        if (Environment.OSVersion.Version.Major >= 10)
        {
            var value = 1;
            DwmSetWindowAttribute(Handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, sizeof(int));
        }
    }

    /// <summary>
    /// Builds the 700x550 black form and the four buttons. The help icon comes from the embedded
    /// help_icon.png, drawn into a 20x20 bicubic bitmap, with a text "?" fallback when the resource
    /// is missing or loading throws. Each navigation button restyles itself on EnabledChanged, so
    /// enabling or disabling it anywhere also switches it between active and greyed colors.
    /// </summary>
    private void InitializeComponent()
    {
        Text = "PRIDEVEX GFA Plugin Installer";
        Size = new Size(700, 550);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = false;
        BackColor = Color.Black;

        // Help button (question mark in top right)
        _helpButton = new Button
        {
            Size = new Size(28, 28),
            Location = new Point(650, 5),
            BackColor = Color.Transparent,
            FlatStyle = FlatStyle.Flat,
            Cursor = Cursors.Hand,
            TabStop = false
        };
        _helpButton.FlatAppearance.BorderSize = 0;

        // Load help icon from embedded resource as bitmap
        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            using var stream = assembly.GetManifestResourceStream("help_icon.png");
            if (stream != null)
            {
                var originalImage = Image.FromStream(stream);

                // Create a high-quality downscaled bitmap (20x20 for better quality with anti-aliasing)
                var bitmap = new Bitmap(20, 20);
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(originalImage, 0, 0, 20, 20);
                }

                originalImage.Dispose();
                _helpButton.Image = bitmap;
                _helpButton.ImageAlign = ContentAlignment.MiddleCenter;
            }
            else
            {
                // Fallback to text
                _helpButton.Text = "?";
                _helpButton.TextAlign = ContentAlignment.MiddleCenter;
                _helpButton.Font = new Font("Helvetica Neue", 10, FontStyle.Italic);
                _helpButton.ForeColor = Color.Black;  // Black italic as fallback
                _helpButton.BackColor = Color.Transparent;
            }
        }
        catch
        {
            // Fallback to text
            _helpButton.Text = "?";
            _helpButton.Font = new Font("Helvetica Neue", 14, FontStyle.Bold);
            _helpButton.ForeColor = Color.White;
            _helpButton.BackColor = Color.FromArgb(0, 120, 215);
        }

        // Tooltip for help button
        _toolTip = new ToolTip
        {
            AutoPopDelay = 5000,
            InitialDelay = 500,
            ReshowDelay = 100
        };
        _toolTip.SetToolTip(_helpButton, "PRIDEVEX Offical Website - Click to open help page");

        _helpButton.Click += HelpButton_Click;

        // Navigation buttons - positioned inside the main panel area
        _nextButton = new Button
        {
            Text = "Next >",
            Size = new Size(90, 32),
            Location = new Point(490, 460),
            FlatStyle = FlatStyle.Flat,
            Enabled = true,
            BackColor = Color.FromArgb(0, 212, 180),  // Cyan primary color
            ForeColor = Color.White,
            Font = new Font("Helvetica Neue", 10, FontStyle.Bold),
            Cursor = Cursors.Hand
        };
        _nextButton.FlatAppearance.BorderSize = 0;
        _nextButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(0, 190, 160);
        _nextButton.EnabledChanged += (_, _) =>
        {
            if (_nextButton.Enabled)
            {
                _nextButton.BackColor = Color.FromArgb(0, 212, 180);
                _nextButton.ForeColor = Color.White;
            }
            else
            {
                _nextButton.BackColor = Color.FromArgb(50, 50, 50);
                _nextButton.ForeColor = Color.FromArgb(120, 120, 120);
            }
        };
        _nextButton.Click += NextButton_Click;

        _backButton = new Button
        {
            Text = "< Back",
            Size = new Size(90, 32),
            Location = new Point(390, 460),
            FlatStyle = FlatStyle.Flat,
            Enabled = true,
            BackColor = Color.FromArgb(60, 60, 60),
            ForeColor = Color.White,
            Font = new Font("Helvetica Neue", 10, FontStyle.Bold),
            Cursor = Cursors.Hand
        };
        _backButton.FlatAppearance.BorderSize = 0;
        _backButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(80, 80, 80);
        _backButton.EnabledChanged += (_, _) =>
        {
            if (_backButton.Enabled)
            {
                _backButton.BackColor = Color.FromArgb(60, 60, 60);
                _backButton.ForeColor = Color.White;
            }
            else
            {
                _backButton.BackColor = Color.FromArgb(35, 35, 35);
                _backButton.ForeColor = Color.FromArgb(100, 100, 100);
            }
        };
        _backButton.Click += BackButton_Click;

        _cancelButton = new Button
        {
            Text = "Cancel",
            Size = new Size(90, 32),
            Location = new Point(590, 460),
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(40, 40, 40),
            ForeColor = Color.FromArgb(200, 200, 200),
            Font = new Font("Helvetica Neue", 10),
            Cursor = Cursors.Hand
        };
        _cancelButton.FlatAppearance.BorderSize = 0;
        _cancelButton.FlatAppearance.MouseOverBackColor = Color.FromArgb(60, 60, 60);
        _cancelButton.EnabledChanged += (_, _) =>
        {
            if (_cancelButton.Enabled)
            {
                _cancelButton.BackColor = Color.FromArgb(40, 40, 40);
                _cancelButton.ForeColor = Color.FromArgb(200, 200, 200);
            }
            else
            {
                _cancelButton.BackColor = Color.FromArgb(30, 30, 30);
                _cancelButton.ForeColor = Color.FromArgb(90, 90, 90);
            }
        };
        _cancelButton.Click += (s, e) => Close();
        // The title bar's close is refused too while a run keeps Cancel disabled.
        FormClosing += (s, e) => e.Cancel = e.CloseReason == CloseReason.UserClosing && !_cancelButton.Enabled;

        Controls.Add(_nextButton);
        Controls.Add(_backButton);
        Controls.Add(_cancelButton);
        Controls.Add(_helpButton);
    }

    private void ShowWelcomePanel()
    {
        _welcomePanel = new WelcomePanel();
        // Install goes to the terms step with Next disabled until the terms are accepted and Back
        // enabled.
        _welcomePanel.InstallRequested += (sender, e) =>
        {
            _isUninstallMode = false;
            ShowTermsPanel();
            SetButtonStates(false, true);
        };
        // Uninstall skips terms and version selection. After a Yes it goes straight to the
        // progress panel with every button disabled and starts the background run; a No leaves the
        // welcome panel in place.
        _welcomePanel.UninstallRequested += (sender, e) =>
        {
            _isUninstallMode = true;
            var result = MessageBox.Show(
                "This will remove the PRIDEVEX GFA Plugin from all installed Revit versions.\n\nDo you want to continue?",
                "Confirm Uninstall",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning);

            if (result == DialogResult.Yes)
            {
                ShowInstallationPanel(isUninstall: true);
                SetButtonStates(false, false, false);
                PerformUninstallation();
            }
        };
        ShowPanel(_welcomePanel);
    }

    private void ShowTermsPanel()
    {
        _termsPanel = new TermsPanel();
        // Each visit builds a new TermsPanel, so Next follows the acceptance state of this new
        // instance only.
        _termsPanel.AcceptedChanged += (s, e) =>
        {
            if (_nextButton != null)
            {
                _nextButton.Enabled = _termsPanel.IsAccepted;
            }
        };
        ShowPanel(_termsPanel);
    }

    private void ShowVersionSelectionPanel()
    {
        _versionSelectionPanel = new VersionSelectionPanel(_installerEngine);
        ShowPanel(_versionSelectionPanel);
    }

    private void ShowInstallationPanel(bool isUninstall = false)
    {
        _installationPanel = new InstallationPanel(isUninstall);
        ShowPanel(_installationPanel);
    }

    private void ShowCompletionPanel(bool success, string message, string? logFilePath = null, List<int>? installedVersions = null)
    {
        _completionPanel = new CompletionPanel(_isUninstallMode, success, message, logFilePath, installedVersions);
        // Next becomes Finish, which NextButton_Click treats as a close because it checks for the
        // completion panel first; Back is disabled so no earlier step can be reached after a run.
        if (_nextButton != null)
        {
            _nextButton.Text = "Finish";
        }
        SetButtonStates(true, false);
        ShowPanel(_completionPanel);
    }

    private void HelpButton_Click(object? sender, EventArgs e)
    {
        try
        {
            var helpUrl = "https://www.planning-authority.example/Corporate/Guidelines/Development-Control";
            Process.Start(new ProcessStartInfo
            {
                FileName = helpUrl,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"Unable to open help page: {ex.Message}",
                "Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    private void NextButton_Click(object? sender, EventArgs e)
    {
        if (_currentPanel == _completionPanel)
        {
            Close();
            return;
        }

        if (_currentPanel == _welcomePanel)
        {
            ShowTermsPanel();
            SetButtonStates(_termsPanel?.IsAccepted ?? false, true);
        }
        else if (_currentPanel == _termsPanel)
        {
            ShowVersionSelectionPanel();
        }
        else if (_versionSelectionPanel != null && _currentPanel != null && _currentPanel == _versionSelectionPanel)
        {
            // An empty selection keeps the user on this step with a warning and starts nothing.
            var selectedVersions = _versionSelectionPanel.GetSelectedVersions();
            if (selectedVersions.Count == 0)
            {
                MessageBox.Show(
                    "Please select at least one Revit version.",
                    "No Version Selected",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            ShowInstallationPanel();
            // Disabling Cancel during the run, which also refuses the title bar's close, keeps the
            // form from closing while the background task still updates its panels.
            SetButtonStates(false, false, false);
            PerformInstallation(selectedVersions);
        }
    }

    private void BackButton_Click(object? sender, EventArgs e)
    {
        if (_currentPanel == _termsPanel)
        {
            ShowWelcomePanel();
            SetButtonStates(true, false);
        }
        else if (_currentPanel == _versionSelectionPanel)
        {
            ShowTermsPanel();
            SetButtonStates(_termsPanel?.IsAccepted ?? false, true);
        }
    }

    /// <summary>
    /// A null argument leaves that button untouched, so the finally blocks can change just Cancel.
    /// </summary>
    private void SetButtonStates(bool? nextEnabled = null, bool? backEnabled = null, bool? cancelEnabled = null)
    {
        if (nextEnabled.HasValue && _nextButton != null)
        {
            _nextButton.Enabled = nextEnabled.Value;
        }

        if (backEnabled.HasValue && _backButton != null)
        {
            _backButton.Enabled = backEnabled.Value;
        }

        if (cancelEnabled.HasValue && _cancelButton != null)
        {
            _cancelButton.Enabled = cancelEnabled.Value;
        }
    }

    /// <summary>
    /// The previous panel is removed from Controls and disposed; each Show method builds a new
    /// panel instance.
    /// </summary>
    private void ShowPanel(Panel panel)
    {
        if (_currentPanel != null)
        {
            Controls.Remove(_currentPanel);
            _currentPanel.Dispose();
        }

        // Fields like _welcomePanel are assigned before ShowPanel is called, which the welcome
        // check below relies on. Fields for earlier panels keep pointing at disposed instances,
        // but those never become _currentPanel again.
        _currentPanel = panel;

        Controls.Add(panel);
        // BringToFront puts the new panel on top of the buttons, which is why the buttons are
        // raised again below.
        panel.BringToFront();

        // Show buttons only for panels that need them (not welcome panel)
        var isWelcomePanel = panel == _welcomePanel;

        if (_nextButton != null)
        {
            _nextButton.Visible = !isWelcomePanel;
        }

        if (_backButton != null)
        {
            _backButton.Visible = !isWelcomePanel;
        }

        if (_cancelButton != null)
        {
            _cancelButton.Visible = !isWelcomePanel;
        }

        // Always keep navigation buttons above the panel
        _nextButton?.BringToFront();
        _backButton?.BringToFront();
        _cancelButton?.BringToFront();
        _helpButton?.BringToFront();
    }

    private void PerformInstallation(List<int> selectedVersions)
    {
        // Run installation in background thread to keep UI responsive
        _ = PerformInstallationAsync(selectedVersions);
    }

    /// <summary>
    /// Runs on the UI thread up to the await. Install then runs on the thread pool and calls the
    /// log and progress callbacks from there, while the code after the await resumes on the UI
    /// thread through the Windows Forms synchronization context.
    /// </summary>
    private async Task PerformInstallationAsync(List<int> selectedVersions)
    {
        try
        {
            _installationPanel?.Log("Starting installation...");
            // Progress starts at 0 of the selected count before the engine reports its own steps,
            // e.g. 0 of 3 for three versions.
            _installationPanel?.UpdateProgress(0, selectedVersions.Count, "Starting installation...");

            var result = await Task.Run(() =>
                _installerEngine.Install(selectedVersions, msg =>
                {
                    _installationPanel?.Log(msg);
                }, (current, total, status) =>
                {
                    _installationPanel?.UpdateProgress(current, total, status);
                }));

            if (result.Success)
            {
                var message = $"PRIDEVEX GFA Plugin has been successfully installed for {result.InstalledCount} Revit version(s).\n\n" +
                             "Please restart Revit for the changes to take effect.";
                // Only a successful run passes the list of installed versions; the failure path
                // passes just the message and log path.
                ShowCompletionPanel(true, message, result.LogFilePath, result.VersionListSuccessfullyInstalled);
            }
            else
            {
                var message = $"Installation encountered errors:\n\n{result.ErrorMessage}\n\n" +
                             $"Successfully installed: {result.InstalledCount} version(s)";
                ShowCompletionPanel(false, message, result.LogFilePath);
            }
        }
        catch (Exception ex)
        {
            // Exceptions from Install or the callbacks become a failed completion without a log
            // path instead of faulting the discarded task.
            _installationPanel?.Log($"ERROR: {ex.Message}");
            ShowCompletionPanel(false, $"Installation failed: {ex.Message}");
        }
        finally
        {
            // Re-enabling Cancel after the completion panel is shown lifts the FormClosing
            // refusal, so the window can be closed again.
            SetButtonStates(cancelEnabled: true);
        }
    }

    private void PerformUninstallation()
    {
        // Run uninstallation in background thread to keep UI responsive
        _ = PerformUninstallationAsync();
    }

    private async Task PerformUninstallationAsync()
    {
        try
        {
            _installationPanel?.Log("Starting uninstallation...");
            // No count is known up front, so progress starts at 0 of 1 until the engine reports
            // its own totals.
            _installationPanel?.UpdateProgress(0, 1, "Starting uninstallation...");

            var result = await Task.Run(() =>
                _installerEngine.Uninstall(msg =>
                {
                    _installationPanel?.Log(msg);
                }, (current, total, status) =>
                {
                    _installationPanel?.UpdateProgress(current, total, status);
                }));

            if (result.Success)
            {
                // A success with zero removals means the plugin was not found, and it gets its own
                // message.
                var message = result.RemovedCount > 0
                    ? $"PRIDEVEX GFA Plugin has been successfully uninstalled from {result.RemovedCount} Revit version(s)."
                    : "PRIDEVEX GFA Plugin was not found in any Revit version.";
                ShowCompletionPanel(true, message, result.LogFilePath, result.VersionListSuccessfullyUninstalled);
            }
            else
            {
                var message = $"Uninstallation encountered errors:\n\n{result.ErrorMessage}\n\n" +
                             $"Successfully removed: {result.RemovedCount} version(s)";
                ShowCompletionPanel(false, message, result.LogFilePath);
            }
        }
        catch (Exception ex)
        {
            _installationPanel?.Log($"ERROR: {ex.Message}");
            ShowCompletionPanel(false, $"Uninstallation failed: {ex.Message}");
        }
        finally
        {
            // As in the install path, Cancel is re-enabled whether the run succeeded, failed or
            // threw.
            SetButtonStates(cancelEnabled: true);
        }
    }
}
