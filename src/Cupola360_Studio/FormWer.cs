/*
 * A borderless notice with the app icon, the localized unexpected-error text and a close box that
 * swaps its image on hover and closes the form. The text is read at construction from the main
 * form's static instance, so that instance and its localized strings must already exist.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cupola360_Studio
{
    /// <summary>
    /// Tells that the studio met an unexpected error: the app icon, the notice and a close box.
    /// </summary>
    public class FormWer : Form
    {
        public FormWer(Image close, Image close_focus, Image app)
        {
            PictureBox pictureBoxApp = new PictureBox { Image = app, SizeMode = PictureBoxSizeMode.Zoom, Bounds = new Rectangle(16, 24, 40, 40) };
            Label labelNotice = new Label { Text = Cupola360Studio.static_inst.json_handler_inst.GetLocalizedStrings().msg_unexpected_error, Bounds = new Rectangle(68, 24, 300, 40) };
            PictureBox pictureBoxClose = new PictureBox { Image = close, SizeMode = PictureBoxSizeMode.CenterImage, Bounds = new Rectangle(352, 4, 24, 24) };
            pictureBoxClose.MouseEnter += (sender, e) => pictureBoxClose.Image = close_focus;
            pictureBoxClose.MouseLeave += (sender, e) => pictureBoxClose.Image = close;
            pictureBoxClose.Click += (sender, e) => Close();
            Controls.Add(pictureBoxApp);
            Controls.Add(labelNotice);
            Controls.Add(pictureBoxClose);
            BackColor = Color.FromArgb(39, 40, 45);
            ForeColor = Color.FromArgb(216, 216, 216);
            ClientSize = new Size(380, 88);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
        }

        /// <summary>Centres the notice on the given rectangle.</summary>
        public void ChangeAboutFormPosition(int x, int y, int w, int h)
        {
            // For a 1000x600 area at (100, 50) and this 380x88 window, the notice goes to (100 +
            // 310, 50 + 256) = (410, 306).
            Location = new Point(x + (w - Width) / 2, y + (h - Height) / 2);
        }
    }
}
