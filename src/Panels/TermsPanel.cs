/*
 * Presents the licence text in a read-only box with an acceptance checkbox. The text is loaded
 * once in the constructor from an embedded resource, or replaced by a built-in notice. Callers
 * either poll IsAccepted or subscribe to AcceptedChanged, which is re-raised from the checkbox
 * with the panel as sender.
 */
using System.Diagnostics.CodeAnalysis;

namespace QualeZa.Panels
{
    public class TermsPanel : Panel
    {
        private readonly CheckBox _acceptTermsCheckBox;

        /// <summary>
        /// Raised on every check and every uncheck, so handlers read IsAccepted to learn the new
        /// state.
        /// </summary>
        public event EventHandler? AcceptedChanged;

        /// <summary>
        /// Reads the checkbox directly, so there is no cached copy to keep in sync.
        /// </summary>
        public bool IsAccepted => _acceptTermsCheckBox.Checked;

        public TermsPanel()
        {
            Size = new Size(655, 440);
            Location = new Point(10, 10);
            BackColor = Color.Transparent;

            var titleLabel = new Label
            {
                Text = "Terms and Conditions",
                Font = new Font("Helvetica Neue", 14, FontStyle.Bold),
                ForeColor = Color.White,
                Size = new Size(660, 30),
                Location = new Point(10, 10)
            };

            var termsTextBox = new RichTextBox
            {
                Size = new Size(645, 330),
                Location = new Point(10, 50),
                ReadOnly = true,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Helvetica Neue", 9),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(30, 30, 30),
                Text = GetTermsAndConditions()
            };

            _acceptTermsCheckBox = new CheckBox
            {
                Text = "I accept the terms and conditions",
                Size = new Size(645, 30),
                Location = new Point(10, 390),
                Font = new Font("Helvetica Neue", 10),
                ForeColor = Color.White
            };
            // Only EventArgs.Empty is passed on; the checkbox state is not carried in the event.
            _acceptTermsCheckBox.CheckedChanged += (s, e) => AcceptedChanged?.Invoke(this, EventArgs.Empty);

            Controls.Add(titleLabel);
            Controls.Add(termsTextBox);
            Controls.Add(_acceptTermsCheckBox);
        }

        [ExcludeFromCodeCoverage]
        private string GetTermsAndConditions()
        {
            // Any failure is swallowed here, so the panel is still built; the user then sees the
            // fallback notice instead of an error.
            try
            {
                // Load the full terms and conditions from the embedded resource
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();

                // The resource name must match the manifest name exactly; a null stream, like any
                // exception while reading, drops through to the fallback text below.
                using (Stream? stream = assembly.GetManifestResourceStream("terms.txt"))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch
            {
                // If loading fails, fall back to generic message
            }

            // Fallback terms if embedded resource fails
            return @"PRIDEVEX GFA PLUGIN LICENSE AGREEMENT

IMPORTANT - READ CAREFULLY

Terms and conditions not found. Please contact support.

By clicking ""I accept"" below, you agree to use this software in accordance with applicable laws and regulations.";
        }
    }
}
