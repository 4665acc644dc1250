/*
 * Shows live progress for an install or uninstall run: a title, a status line, a 0–100 progress
 * bar and a timestamped read-only log. Log and UpdateProgress may be called from a worker thread;
 * each one calls itself again on the UI thread through Invoke before touching any control.
 */
namespace QualeZa.Panels
{
    public class InstallationPanel : Panel
    {
        private readonly ProgressBar _progressBar;
        private readonly Label _statusLabel;
        private readonly RichTextBox _logTextBox;

        public InstallationPanel(bool isUninstall = false)
        {
            Size = new Size(655, 440);
            Location = new Point(10, 10);
            BackColor = Color.Transparent;

            var titleLabel = new Label
            {
                Text = isUninstall ? "Uninstalling PRIDEVEX GFA Plugin" : "Installing PRIDEVEX GFA Plugin",
                Font = new Font("Helvetica Neue", 14, FontStyle.Bold),
                ForeColor = Color.White,
                Size = new Size(645, 30),
                Location = new Point(10, 10)
            };

            _statusLabel = new Label
            {
                Text = isUninstall ? "Preparing to uninstall..." : "Preparing installation...",
                Font = new Font("Helvetica Neue", 10),
                ForeColor = Color.White,
                Size = new Size(645, 30),
                Location = new Point(10, 50)
            };

            _progressBar = new ProgressBar
            {
                Size = new Size(645, 30),
                Location = new Point(10, 90),
                Style = ProgressBarStyle.Continuous
            };

            _logTextBox = new RichTextBox
            {
                Size = new Size(645, 300),
                Location = new Point(10, 130),
                ReadOnly = true,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Helvetica Neue", 9),
                BackColor = Color.FromArgb(30, 30, 30),
                ForeColor = Color.White
            };

            Controls.Add(titleLabel);
            Controls.Add(_statusLabel);
            Controls.Add(_progressBar);
            Controls.Add(_logTextBox);
        }

        public void Log(string message)
        {
            // Invoke blocks the calling thread until the UI thread has appended the line, so log
            // entries keep the order in which they were sent.
            if (InvokeRequired)
            {
                Invoke(new Action<string>(Log), message);
                return;
            }

            // The panel adds its own time-of-day stamp, so callers pass bare messages.
            _logTextBox.AppendText($"{DateTime.Now:HH:mm:ss} - {message}\n");
            _logTextBox.ScrollToCaret();
        }

        public void UpdateProgress(int current, int total, string status)
        {
            // Validation runs on the caller's thread before marshalling, so a bad value throws in
            // the worker rather than on the UI thread. A total of zero or less skips the
            // upper-bound check.
            if (current < 0) throw new ArgumentOutOfRangeException(nameof(current), "Current progress cannot be negative.");
            if (total > 0 && current > total)
                throw new ArgumentOutOfRangeException(nameof(current), "Current progress cannot exceed total.");

            if (InvokeRequired)
            {
                Invoke(new Action<int, int, string>(UpdateProgress), current, total, status);
                return;
            }

            // The integer percent truncates: 3 of 8 gives 37.5, which is stored as 37. With a
            // total of 0 the bar shows 0 whatever current is, and the clamp keeps the value inside
            // the bar's default 0–100 range.
            int progressPercent = total > 0 ? (int)((double)current / total * 100) : 0;
            _progressBar.Value = Math.Max(0, Math.Min(100, progressPercent));
            _statusLabel.Text = status;
        }
    }
}
