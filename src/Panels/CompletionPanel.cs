/*
 * Builds the final screen shown after an install or uninstall run: a green or red headline, the
 * caller's message and, when present, a sorted list of the Revit versions affected and the log
 * path. All the work happens in the constructor, which places fixed-size controls at fixed
 * coordinates, so the panel shows only the values passed in at creation.
 */
namespace QualeZa.Panels
{
    public class CompletionPanel : Panel
    {
        public CompletionPanel(bool isUninstall, bool success, string message, string? logFilePath = null, List<int>? installedVersions = null)
        {
            Size = new Size(655, 440);
            Location = new Point(10, 10);
            BackColor = Color.Transparent;

            // Both the headline and the versions caption take their wording from isUninstall;
            // success only switches between Complete and Failed and between green and red.
            var operationType = isUninstall ? "Uninstallation" : "Installation";

            var successLabel = new Label
            {
                Text = success ? operationType + " Complete" : operationType + " Failed",
                Font = new Font("Helvetica Neue", 16, FontStyle.Bold),
                Size = new Size(645, 40),
                Location = new Point(10, 20),
                ForeColor = success ? Color.Green : Color.Red
            };

            // Spans y 80 to 200, so a long message is clipped rather than pushing down the
            // versions list, which starts at 210.
            var messageLabel = new Label
            {
                Text = message,
                Font = new Font("Helvetica Neue", 10),
                ForeColor = Color.White,
                Size = new Size(645, 120),
                Location = new Point(10, 80),
                TextAlign = ContentAlignment.TopLeft
            };

            Controls.Add(successLabel);
            Controls.Add(messageLabel);

            // Add installed versions list if provided
            if (success && installedVersions != null && installedVersions.Count > 0)
            {
                // Shown only for a successful run with at least one version; a failed run hides
                // the list even when versions were passed in.
                var versionsLabel = new Label
                {
                    Text = isUninstall ? "Uninstalled for Revit versions:" : "Installed for Revit versions:",
                    Font = new Font("Helvetica Neue", 9, FontStyle.Bold),
                    Size = new Size(645, 20),
                    Location = new Point(10, 210),
                    ForeColor = Color.FromArgb(200, 200, 200)
                };
                Controls.Add(versionsLabel);

                var versionsList = new ListBox
                {
                    Font = new Font("Helvetica Neue", 9),
                    Size = new Size(645, 110),
                    Location = new Point(10, 235),
                    BackColor = Color.FromArgb(30, 30, 30),
                    ForeColor = Color.FromArgb(200, 200, 200),
                    BorderStyle = BorderStyle.FixedSingle,
                    SelectionMode = SelectionMode.None
                };

                // Versions appear in ascending order whatever the input order, e.g. [2026, 2025]
                // lists Revit 2025 then Revit 2026; duplicates are kept.
                foreach (var version in installedVersions.OrderBy(v => v))
                {
                    versionsList.Items.Add($"  • Revit {version}");
                }

                Controls.Add(versionsList);
            }

            // The log line appears only if the file exists when the panel is constructed; a path
            // that was never written produces no label.
            if (!string.IsNullOrEmpty(logFilePath) && File.Exists(logFilePath))
            {
                var logLabel = new Label
                {
                    Text = "Log file: " + logFilePath,
                    Font = new Font("Helvetica Neue", 8),
                    Size = new Size(645, 30),
                    Location = new Point(10, 390),
                    ForeColor = Color.FromArgb(180, 180, 180)
                };
                Controls.Add(logLabel);
            }
        }
    }
}
