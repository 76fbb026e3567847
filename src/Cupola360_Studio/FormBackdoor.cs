/*
 * A fixed tool window of five caption and reading label pairs, one row per diagnostic, 26 pixels
 * apart. The reading labels are exposed as internal fields for other code to fill, and each starts
 * as a dash. When the user closes the window it is hidden instead, so the same instance and its
 * labels stay alive to be shown again.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Cupola360_Studio
{
    /// <summary>
    /// Diagnostics: latency, output resolution, input and output frame rates and the camera info.
    /// Closing only hides it.
    /// </summary>
    public class FormBackdoor : Form
    {
        internal Label labelLatency, labelOutputResolution, labelInputFPS, labelOutputFPS, labelCameraInfo;

        public FormBackdoor()
        {
            string[] names = { "Latency", "Output resolution", "Input FPS", "Output FPS", "Camera" };
            Label[] readings = new Label[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                Controls.Add(new Label { Text = names[i], Bounds = new Rectangle(10, 10 + i * 26, 130, 20) });
                readings[i] = new Label { Text = "-", Bounds = new Rectangle(140, 10 + i * 26, 260, 20) };
                Controls.Add(readings[i]);
            }
            // The position in names decides which field gets which reading, so reordering that
            // array without these lines mismatches captions and values.
            labelLatency = readings[0];
            labelOutputResolution = readings[1];
            labelInputFPS = readings[2];
            labelOutputFPS = readings[3];
            labelCameraInfo = readings[4];
            Text = "Diagnostics";
            ClientSize = new Size(410, 20 + names.Length * 26);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a user close is cancelled; closes for shutdown or from code still go through,
            // so the app can exit.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
