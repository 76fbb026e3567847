/*
 * A fixed dialog showing the given text and an OK button that closes it with DialogResult.OK, and
 * Enter does the same through AcceptButton. Its placement is manual, so the caller positions it
 * through SetParentFormCenter.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Cupola360_Studio
{
    /// <summary>
    /// Modal notice that the video cannot be rendered, with an OK button.
    /// </summary>
    public class FormRenderErrorNotify : Form
    {
        public FormRenderErrorNotify(string description, string ok_text, string font_style)
        {
            Font = new Font(font_style, 9F);
            Label labelDescription = new Label { Text = description, Bounds = new Rectangle(16, 16, 328, 60) };
            Button buttonOK = new Button { Text = ok_text, DialogResult = DialogResult.OK, FlatStyle = FlatStyle.Flat, Bounds = new Rectangle(264, 84, 80, 28) };
            Controls.Add(labelDescription);
            Controls.Add(buttonOK);
            AcceptButton = buttonOK;
            BackColor = Color.FromArgb(39, 40, 45);
            ForeColor = Color.FromArgb(216, 216, 216);
            ClientSize = new Size(360, 124);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
        }

        public void SetParentFormCenter(int center_x, int center_y)
        {
            // Width and Height include the border, so the whole window, not only the 360x124
            // client area, is centred on the point.
            Location = new Point(center_x - Width / 2, center_y - Height / 2);
        }
    }
}
