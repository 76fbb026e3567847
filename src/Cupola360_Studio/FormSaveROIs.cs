/*
 * A borderless dialog with a preview image, a description and three record radio buttons. Save
 * starts disabled and is enabled the first time any record is checked, so it cannot be pressed
 * before a choice is made. Each check reports its 1-based record number to the main form's static
 * instance at once, before Save is pressed, and cancelling does not undo that here. The close
 * picture box returns Cancel. Like the other notices, the dialog is placed through
 * SetParentFormCenter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cupola360_Studio
{
    /// <summary>
    /// Save ROIs: the snapshot with its rects, a choice of record 1 to 3 (which becomes the
    /// selected record), Save (OK) and a close box (Cancel).
    /// </summary>
    public class FormSaveROIs : Form
    {
        internal RadioButton[] radioButtonRecords;
        internal Button buttonSave;

        public FormSaveROIs(string title, string save_text, string description, string record1, string record2, string record3,
                            string font_style, Image preview, Image close_normal, Image close_focus)
        {
            Font = new Font(font_style, 9F);
            Controls.Add(new Label { Text = title, Bounds = new Rectangle(16, 10, 400, 22) });
            PictureBox pictureBoxClose = new PictureBox { Image = close_normal, SizeMode = PictureBoxSizeMode.CenterImage, Bounds = new Rectangle(612, 6, 24, 24) };
            pictureBoxClose.MouseEnter += (sender, e) => pictureBoxClose.Image = close_focus;
            pictureBoxClose.MouseLeave += (sender, e) => pictureBoxClose.Image = close_normal;
            pictureBoxClose.Click += (sender, e) => DialogResult = DialogResult.Cancel;
            Controls.Add(pictureBoxClose);
            Controls.Add(new PictureBox { Image = preview, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Black, Bounds = new Rectangle(16, 40, 608, 304) });
            Controls.Add(new Label { Text = description, Bounds = new Rectangle(16, 352, 608, 22) });

            string[] records = { record1, record2, record3 };
            radioButtonRecords = new RadioButton[records.Length];
            for (int i = 0; i < records.Length; i++)
            {
                // A fresh variable per iteration gives each handler its own number, 1, 2 or 3. A
                // lambda capturing i would read it after the loop and get 4 for every button.
                int record_idx = i + 1;
                radioButtonRecords[i] = new RadioButton { Text = records[i], Bounds = new Rectangle(16 + i * 140, 380, 130, 24) };
                radioButtonRecords[i].CheckedChanged += (sender, e) =>
                {
                    // CheckedChanged also fires on the button that becomes unchecked when another
                    // is picked, so only the newly checked one reports.
                    if (((RadioButton)sender).Checked)
                    {
                        Cupola360Studio.static_inst.SetSaveROIIndex(record_idx);
                        // buttonSave is assigned further down; this works because the handler runs
                        // only after construction, when a user checks a button.
                        buttonSave.Enabled = true;
                    }
                };
                Controls.Add(radioButtonRecords[i]);
            }
            buttonSave = new Button { Text = save_text, DialogResult = DialogResult.OK, Enabled = false, FlatStyle = FlatStyle.Flat, Bounds = new Rectangle(524, 412, 100, 30) };
            Controls.Add(buttonSave);

            BackColor = Color.FromArgb(39, 40, 45);
            ForeColor = Color.FromArgb(216, 216, 216);
            ClientSize = new Size(640, 456);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
        }

        public void SetParentFormCenter(int center_x, int center_y)
        {
            Location = new Point(center_x - Width / 2, center_y - Height / 2);
        }
    }
}
