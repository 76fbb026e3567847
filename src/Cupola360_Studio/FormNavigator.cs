/*
 * A borderless window that carries the sub video panel and two buttons. While merged, it is pinned
 * over the top strip of a rectangle handed in by the main form. When split, it becomes a sizable
 * tool window of its own. The split button does not call SetMerged itself; it passes the toggle to
 * the main form's static instance. The size button recomputes the strip when merged, and doubles
 * or halves the height when split.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cupola360_Studio
{
    /// <summary>
    /// Holds the edit (sub) video window. Docked, it lies over the top of the main video panel;
    /// split, it is a window of its own. Its buttons split/merge it and switch large/small.
    /// </summary>
    public class FormNavigator : Form
    {
        internal Panel panelVideo;
        private Button buttonSplitMerge;
        private Button buttonLargeSmall;
        private readonly Image image_split, image_merge, image_expand_more, image_expand_less;
        /// <summary>
        /// Starts true, matching the borderless style set in InitializeComponent.
        /// </summary>
        private bool merged = true;
        internal bool large = false;
        private Rectangle area;

        public FormNavigator(Image split, Image merge, Image expand_more, Image expand_less)
        {
            image_split = split;
            image_merge = merge;
            image_expand_more = expand_more;
            image_expand_less = expand_less;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.panelVideo = new Panel();
            this.buttonSplitMerge = new Button();
            this.buttonLargeSmall = new Button();
            this.panelVideo.Dock = DockStyle.Fill;
            this.panelVideo.BackColor = Color.Black;
            this.panelVideo.Visible = false;
            this.buttonSplitMerge.Bounds = new Rectangle(4, 4, 24, 24);
            this.buttonSplitMerge.FlatStyle = FlatStyle.Flat;
            this.buttonSplitMerge.Image = image_split;
            this.buttonSplitMerge.Click += new EventHandler(this.buttonSplitMerge_Click);
            this.buttonLargeSmall.Bounds = new Rectangle(32, 4, 24, 24);
            this.buttonLargeSmall.FlatStyle = FlatStyle.Flat;
            this.buttonLargeSmall.Image = image_expand_more;
            this.buttonLargeSmall.Click += new EventHandler(this.buttonLargeSmall_Click);
            this.BackColor = Color.FromArgb(39, 40, 45);
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Navigator";
            this.Controls.Add(this.buttonSplitMerge);
            this.Controls.Add(this.buttonLargeSmall);
            this.Controls.Add(this.panelVideo);
        }

        /// <summary>
        /// Keeps the main form's video area (screen coordinates, below titlebar_h) and places the
        /// navigator over its top while docked: a quarter of its width tall when large, an eighth
        /// when small.
        /// </summary>
        public void UpdateFormVCDesktopLocationandSize(int x, int y, int w, int h, int titlebar_h, bool large)
        {
            this.large = large;
            area = new Rectangle(x, y + titlebar_h, w, h);
            buttonLargeSmall.Image = large ? image_expand_less : image_expand_more;
            if (merged)
            {
                // The strip is capped at half the area's height. For a 1280x720 area, large gives
                // min(360, 320) = 320 and small gives min(360, 160) = 160.
                Bounds = new Rectangle(area.X, area.Y, area.Width, Math.Min(area.Height / 2, area.Width / (large ? 4 : 8)));
            }
        }

        public void SetMerged(bool merge)
        {
            merged = merge;
            FormBorderStyle = merge ? FormBorderStyle.None : FormBorderStyle.SizableToolWindow;
            buttonSplitMerge.Image = merge ? image_split : image_merge;
        }

        private void buttonSplitMerge_Click(object sender, EventArgs e)
        {
            Cupola360Studio.static_inst.MergeNavigatorToMainForm(!merged);
        }

        private void buttonLargeSmall_Click(object sender, EventArgs e)
        {
            if (merged)
            {
                // Passes a title bar height of 0 because area.Y already includes that offset;
                // passing it again would push the strip down a second time.
                UpdateFormVCDesktopLocationandSize(area.X, area.Y, area.Width, area.Height, 0, !large);
            }
            else
            {
                large = !large;
                buttonLargeSmall.Image = large ? image_expand_less : image_expand_more;
                // Doubling then halving restores the height exactly, but halving an odd height and
                // doubling it loses one pixel to integer division.
                Height = large ? Height * 2 : Height / 2;
            }
        }
    }
}
