/*
 * Handles part of the main window: it switches the UI language from JSON files, runs the face-scan
 * icon animation on a timer, shows tooltips at the mouse, brings the window forward when another
 * instance asks it to, and lets the user resize the window by dragging its edges and corners.
 * Every edge and corner has a down/move/up handler trio. They share PanelMouseDownLocation,
 * m_resize_time and last_x_offset/last_y_offset, and each trio has its own resizing_* flag.
 * Mouse-down must come first, since move and up only act while that flag is set. When
 * m_is_simple_UI is true, all resize handlers return at once.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Net.Http;
using Zeroconf;
using System.Drawing;
using IVCCoreCLR;

namespace Cupola360_Studio
{
    public partial class Cupola360Studio : Form
    {
        //////////////////////////////////// User code below ////////////////////////////////////

        private void DisableNewDetectButtons()
        {
            // The flag makes the call idempotent, so repeated calls do nothing until something
            // sets m_new_detect_layout_button_enable back to true.
            if (m_new_detect_layout_button_enable == true)
            {
                m_new_detect_layout_button_enable = false;
                // Greys the auto-detect button's border and text. Setting the mouse-down and
                // mouse-over colours to the same dark value removes any visible press or hover
                // feedback. Only appearance changes here; the Enabled property is not touched.
                roundedButtonAutoDetect.FlatAppearance.BorderColor = Color.FromArgb(64, 64, 64);
                roundedButtonAutoDetect.ForeColor = Color.FromArgb(64, 64, 64);
                roundedButtonAutoDetect.FlatAppearance.MouseDownBackColor = Color.FromArgb(39, 40, 45);
                roundedButtonAutoDetect.FlatAppearance.MouseOverBackColor = Color.FromArgb(39, 40, 45);
                // The auto-tracking button gets exactly the same grey styling, so the two buttons
                // always look alike in this state.
                roundedButtonAutoTracking.FlatAppearance.BorderColor = Color.FromArgb(64, 64, 64);
                roundedButtonAutoTracking.ForeColor = Color.FromArgb(64, 64, 64);
                roundedButtonAutoTracking.FlatAppearance.MouseDownBackColor = Color.FromArgb(39, 40, 45);
                roundedButtonAutoTracking.FlatAppearance.MouseOverBackColor = Color.FromArgb(39, 40, 45);
            }
        }

        /// <summary>
        /// Runs as the tick handler of m_auto_detect_scan_timer. While auto-detect is on, each tick
        /// advances one frame of a 24-image cycle. Once auto-detect is off, the animation keeps
        /// playing until m_face_animation_time is at least one second old. Then it resets and stops
        /// the timer.
        /// </summary>
        private void AutoDetectFaceScanAnimation(object sender, EventArgs e)
        {
            // This stop check runs only while auto-detect is off. While it is on, ticks never stop
            // the timer here.
            if (m_auto_detect_enabled == false)
            {
                // time elapsed since the last animation update
                TimeSpan difference = (DateTime.Now - m_face_animation_time).Duration();
                // Duration() makes the span non-negative, so a clock that moved backwards still
                // counts as elapsed time. With 1000 ms as the threshold, the last animation touch
                // keeps the icon moving for about one second.
                if (difference.TotalMilliseconds >= 1000.0)
                {
                    // Resets the frame index so the next run starts from the beginning. It also
                    // puts back the static default icon in place of a frame.
                    m_auto_detect_face_scan_idx = 0;
                    pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan_default;
                    m_auto_detect_scan_timer.Stop();

                    // The detect buttons are restored only outside the Geometric, Equirectangular
                    // and Combo display modes. In those three modes they stay in whatever state
                    // they had.
                    if (m_currentDisplaymode != (int)DisplayMode.Geometric && m_currentDisplaymode != (int)DisplayMode.Equirectangular && m_currentDisplaymode != (int)DisplayMode.Combo)
                    {
                        EnableNewDetectButtons();
                    }

                    return;
                }
            }

            // Normalises an index of 0 or 24 to 0 before stepping. Combined with the increment and
            // modulo below, the shown frames run 1, 2, …, 23, 0, 1, … For example, idx 23 becomes
            // 24, and 24 % 24 gives frame 0.
            if (m_auto_detect_face_scan_idx % 24 == 0)
            {
                m_auto_detect_face_scan_idx = 0;
            }

            ++m_auto_detect_face_scan_idx;
            m_auto_detect_face_scan_idx %= 24;
            // icon_face_scan must hold at least 24 images, because the index ranges over 0..23.
            pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan[m_auto_detect_face_scan_idx];
        }

        /// <summary>
        /// Loads the strings for culture_name and applies them to the whole form. If the JSON file
        /// cannot be read, nothing changes: the culture, font, texts and registry value all stay as
        /// they were.
        /// </summary>
        public void ChangeFormTexts(string culture_name)
        {
            // Builds a path next to the running assembly. For example, culture "ja-JP" resolves to
            // <exe folder>\customfiles\Localization_ja-JP.json.
            string full_path = string.Format("{0}\\customfiles\\Localization_{1}.json",
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), culture_name);

            if (json_handler_inst.ReadLocalizedStrings(full_path))
            {
                DebugPrint("ChangeFormTexts with " + culture_name);
                m_current_culture_name = culture_name;
                // m_localized_strings is replaced only after a successful read. Every text, tip
                // and preset label set below comes from this object.
                m_localized_strings = json_handler_inst.GetLocalizedStrings();

                // Builds a throwaway 9-pixel font only to test whether the requested family
                // exists. The using block disposes it straight away.
                using (Font testFont = new Font(m_localized_strings.font_style, 9, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    
                    // System.Drawing substitutes Microsoft Sans Serif when the requested family is
                    // not installed. A resulting name of Microsoft Sans Serif therefore means the
                    // configured font is missing.
                    if (0 != string.Compare("Microsoft Sans Serif", testFont.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ChangeFormsFont(m_localized_strings.font_style);
                    }
                    else
                    {
                        DebugPrint("Assigned font doesn't exist in this platform: " + m_localized_strings.font_style);
                        // On this path the fallback name is only stored in m_localized_strings;
                        // ChangeFormsFont is not called for it here.
                        m_localized_strings.font_style = "Yu Gothic UI";
                    }
                }

                // Control texts are refreshed after the font step, so new texts are laid out with
                // whatever font the form now has.
                ChangeControlTextName();

                labelConnectionError.Text = m_localized_strings.msg_searching;

                AddButtonTips();

                // clear preset combobox text and layout
                int selected_idx = customComboBoxPresets.SelectedIndex;
                this.customComboBoxPresets.Items.Clear();
                // Also removes the combo box's child controls, so SetPresetsComboBoxItem can
                // rebuild its layout without duplicates.
                this.customComboBoxPresets.Controls.Clear();
                this.SetPresetsComboBoxItem();
                this.ChangePresetSelection(selected_idx);

                // Saves the chosen culture under a per-application key in HKEY_CURRENT_USER named
                // after the program assembly. CreateSubKey opens the key if it exists and creates
                // it otherwise.
                var registry = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(string.Format("Software\\PRILALOR\\{0}", typeof(Program).Assembly.GetName().Name));
                registry.SetValue("culture_name", culture_name);
                registry.Close();
            }
        }

        /// <summary>
        /// Records where a drag started, in the border control's own coordinates, and starts the
        /// throttle clock. Every later move and up event measures its delta from this point.
        /// </summary>
        void StartResizeBorder(Point location)
        {
            PanelMouseDownLocation = location;
            m_resize_time = DateTime.Now;
        }

        /// <summary>
        /// Returns the milliseconds since the last applied resize step. The move handlers compare
        /// this against 33 ms, so they apply at most about 30 resize steps per second.
        /// </summary>
        private int GetResizeIntervalMs()
        {
            // time elapsed since the last resize step
            TimeSpan difference = (DateTime.Now - m_resize_time).Duration();
            // The cast truncates, so 32.9 ms counts as 32 and does not yet pass the 33 ms
            // threshold.
            return (int)difference.TotalMilliseconds;
        }

        /// <summary>
        /// Starts a right-edge drag on a left-button press. Other buttons leave
        /// resizing_right_border false, so the matching move and up handlers ignore the drag.
        /// </summary>
        void OnMouseDownRightborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                StartResizeBorder(e.Location);
                resizing_right_border = true;
            }
        }

        void OnMouseMoveRightborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }
            else if (e.Button == MouseButtons.Left && resizing_right_border == true)
            {
                // The delta is measured from the mouse-down point. A positive value widens the
                // window and a negative value narrows it.
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_time_ms = GetResizeIntervalMs();
                // Applies a step only when the offset is non-zero, differs from the last applied
                // offset, and at least 33 ms have passed. Moves that fail these checks are
                // dropped, and the up handler applies whatever delta remains.
                if (delta_width != 0 && last_x_offset != delta_width && delta_time_ms >= 33 /*30fps*/)
                {
                    int target_width = this.Width + delta_width;
                    // Clamps to the minimum width. For example, with Width 800, MinimumSize.Width
                    // 600 and delta -250, the target of 550 is too small, so Width becomes 600.
                    if (target_width >= this.MinimumSize.Width)
                    {
                        this.Width = target_width;
                    }
                    else
                    {
                        this.Width = this.MinimumSize.Width;
                    }
                    last_x_offset = delta_width;
                    // Restarts the throttle clock only after a step has actually been applied.
                    m_resize_time = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Ends the right-edge drag. It applies one last correction from the release position, then
        /// clears the shared offset and the drag flag so the next drag starts clean.
        /// </summary>
        void OnMouseUpRightborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_right_border == true)
            {
                // get final width
                int delta_width = e.X - PanelMouseDownLocation.X;
                if (delta_width != 0)
                {
                    int target_width = this.Width + delta_width;
                    if (target_width >= this.MinimumSize.Width)
                    {
                        this.Width = target_width;
                    }
                    else
                    {
                        this.Width = this.MinimumSize.Width;
                    }
                }

                // Resetting last_x_offset matters because the move handlers skip any delta equal
                // to it. A stale value could swallow the first step of the next drag.
                last_x_offset = 0;
                resizing_right_border = false;
            }
        }

        /// <summary>
        /// Starts a top-edge drag. Only the left button arms resizing_top_border.
        /// </summary>
        void OnMouseDownTopborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                StartResizeBorder(e.Location);
                resizing_top_border = true;
            }
        }

        /// <summary>
        /// Dragging the top edge moves Top and changes Height in opposite directions, so the bottom
        /// edge stays in place.
        /// </summary>
        void OnMouseMoveTopborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_top_border == true)
            {
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                int delta_time_ms = GetResizeIntervalMs();
                if (delta_height != 0 && last_y_offset != delta_height && delta_time_ms >= 33 /*30fps*/)
                {
                    // A positive delta moves the top edge down and shrinks the window by the same
                    // amount.
                    int target_top = this.Top + delta_height;
                    int target_height = this.Height - delta_height;
                    if (target_height >= this.MinimumSize.Height)
                    {
                        this.Top = target_top;
                        this.Height = target_height;
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        // When shrinking would go below the minimum, the window snaps to the
                        // minimum height and Top moves down by the excess. For example, Top 100,
                        // Height 500, min 300: Top becomes 300 and Height 300, so the bottom stays
                        // at 600. last_y_offset is not updated in this branch.
                        this.Top += this.Height - this.MinimumSize.Height;
                        this.Height = this.MinimumSize.Height;
                    }
                    m_resize_time = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Ends the top-edge drag with a final step from the release point, using the same clamping
        /// as the move handler. It then clears the offset and the flag.
        /// </summary>
        void OnMouseUpTopborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_top_border == true)
            {
                // get final height
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                if (delta_height != 0)
                {
                    int target_top = this.Top + delta_height;
                    int target_height = this.Height - delta_height;
                    if (target_height >= this.MinimumSize.Height)
                    {
                        this.Top = target_top;
                        this.Height = target_height;
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        this.Top += this.Height - this.MinimumSize.Height;
                        this.Height = this.MinimumSize.Height;
                    }
                }

                // Cleared even though the branch above may have just set it, so no offset carries
                // over into the next drag.
                last_y_offset = 0;
                resizing_top_border = false;
            }
        }

        /// <summary>
        /// Starts a left-edge drag on a left-button press.
        /// </summary>
        void OnMouseDownLeftborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                StartResizeBorder(e.Location);
                resizing_left_border = true;
            }
        }

        /// <summary>
        /// Dragging the left edge moves Left and changes Width in opposite directions, so the right
        /// edge stays in place.
        /// </summary>
        void OnMouseMoveLeftborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_left_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_time_ms = GetResizeIntervalMs();
                if (delta_width != 0 && last_x_offset != delta_width && delta_time_ms >= 33 /*30fps*/)
                {
                    // A negative delta moves the left edge outward and widens the window by the
                    // same amount.
                    int target_left = this.Left + delta_width;
                    int target_width = this.Width - delta_width;
                    if (target_width >= this.MinimumSize.Width)
                    {
                        this.Left = target_left;
                        this.Width = target_width;
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        // Snaps to the minimum width and moves Left right by the excess, so the
                        // right edge keeps its position. For example, Left 50, Width 700, min 600:
                        // Left becomes 150 and Width 600.
                        this.Left += this.Width - this.MinimumSize.Width;
                        this.Width = this.MinimumSize.Width;
                    }
                    m_resize_time = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Ends the left-edge drag with a final clamped step, then resets last_x_offset and
        /// resizing_left_border.
        /// </summary>
        void OnMouseUpLeftborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_left_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                if (delta_width != 0)
                {
                    int target_left = this.Left + delta_width;
                    int target_width = this.Width - delta_width;
                    if (target_width >= this.MinimumSize.Width)
                    {
                        this.Left = target_left;
                        this.Width = target_width;
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        this.Left += this.Width - this.MinimumSize.Width;
                        this.Width = this.MinimumSize.Width;
                    }
                }

                last_x_offset = 0;
                resizing_left_border = false;
            }
        }

        /// <summary>
        /// Starts a bottom-edge drag on a left-button press.
        /// </summary>
        void OnMouseDownBottomborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                StartResizeBorder(e.Location);
                resizing_bottom_border = true;
            }
        }

        /// <summary>
        /// Only Height changes here, because the top edge of the window is not moved by a bottom
        /// drag.
        /// </summary>
        void OnMouseMoveBottomborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_bottom_border == true)
            {
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                int delta_time_ms = GetResizeIntervalMs();
                if (delta_height != 0 && last_y_offset != delta_height && delta_time_ms >= 33 /*30fps*/)
                {
                    // A positive delta grows the window downward. The result is clamped to
                    // MinimumSize.Height below.
                    int target_height = this.Height + delta_height;
                    if (target_height >= this.MinimumSize.Height)
                    {
                        this.Height = target_height;
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        this.Height = this.MinimumSize.Height;
                    }
                    m_resize_time = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Ends the bottom-edge drag with a final clamped step, then clears last_y_offset and the
        /// flag.
        /// </summary>
        void OnMouseUpBottomborder(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_bottom_border == true)
            {
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                if (delta_height != 0)
                {
                    int target_height = this.Height + delta_height;
                    if (target_height >= this.MinimumSize.Height)
                    {
                        this.Height = target_height;
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        this.Height = this.MinimumSize.Height;
                    }
                }

                last_y_offset = 0;
                resizing_bottom_border = false;
            }
        }

        /// <summary>
        /// Starts a top-left corner drag, which resizes on both axes at once.
        /// </summary>
        void OnMouseDownLTcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                StartResizeBorder(e.Location);
                resizing_left_top_border = true;
            }
        }

        /// <summary>
        /// Combines the left-edge and top-edge moves. The handler acts when either axis has a new
        /// non-zero offset and the 33 ms throttle has elapsed.
        /// </summary>
        void OnMouseMoveLTcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_left_top_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                int delta_time_ms = GetResizeIntervalMs();
                // Steps on either axis independently. A purely vertical drag still passes even
                // when the horizontal delta repeats its last value.
                if (((delta_width != 0 && last_x_offset != delta_width) || (delta_height != 0 && last_y_offset != delta_height)) && delta_time_ms >= 33 /*30fps*/)
                {
                    int target_top = this.Top + delta_height;
                    int target_left = this.Left + delta_width;
                    int target_height = this.Height - delta_height;
                    int target_width = this.Width - delta_width;

                    if (target_width >= this.MinimumSize.Width)
                    {
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        // On underflow, this corner keeps Left where it is and sets Width to the
                        // minimum. Unlike the plain left-edge handler, it does not shift Left by
                        // the excess, so the right edge moves instead.
                        target_left = this.Left;
                        target_width = this.MinimumSize.Width;
                    }

                    if (target_height >= this.MinimumSize.Height)
                    {
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        // The vertical clamp works the same way: Top is kept and Height is set to
                        // the minimum, so the bottom edge moves.
                        target_top = this.Top;
                        target_height = this.MinimumSize.Height;
                    }

                    // Position and size are applied as two separate assignments, after both axes
                    // have been clamped.
                    this.Location = new Point(target_left, target_top);
                    this.Size = new Size(target_width, target_height);
                    m_resize_time = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Ends the top-left drag with one final two-axis step from the release point. It then
        /// clears both offsets and the flag.
        /// </summary>
        void OnMouseUpLTcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_left_top_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                // A final step runs if either axis moved at all. No throttle applies on release.
                if (delta_width != 0 || delta_height != 0)
                {
                    int target_top = this.Top + delta_height;
                    int target_left = this.Left + delta_width;
                    int target_height = this.Height - delta_height;
                    int target_width = this.Width - delta_width;

                    if (target_width >= this.MinimumSize.Width)
                    {
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        target_left = this.Left;
                        target_width = this.MinimumSize.Width;
                    }

                    if (target_height >= this.MinimumSize.Height)
                    {
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        target_top = this.Top;
                        target_height = this.MinimumSize.Height;
                    }

                    this.Location = new Point(target_left, target_top);
                    this.Size = new Size(target_width, target_height);
                }

                last_x_offset = 0;
                last_y_offset = 0;
                resizing_left_top_border = false;
            }
        }

        /// <summary>
        /// Starts a top-right corner drag.
        /// </summary>
        void OnMouseDownRTcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                StartResizeBorder(e.Location);
                resizing_right_top_border = true;
            }
        }

        /// <summary>
        /// Combines a right-edge width change with a top-edge move. Only Top and Size are assigned,
        /// so Left never changes.
        /// </summary>
        void OnMouseMoveRTcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_right_top_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                int delta_time_ms = GetResizeIntervalMs();
                if (((delta_width != 0 && last_x_offset != delta_width) || (delta_height != 0 && last_y_offset != delta_height)) && delta_time_ms >= 33 /*30fps*/)
                {
                    int target_top = this.Top + delta_height;
                    int target_height = this.Height - delta_height;
                    // Width grows with a positive delta, as on the right edge.
                    int target_width = this.Width + delta_width;

                    if (target_width >= this.MinimumSize.Width)
                    {
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        target_width = this.MinimumSize.Width;
                    }

                    if (target_height >= this.MinimumSize.Height)
                    {
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        // The vertical clamp keeps Top in place and sets Height to the minimum, so
                        // the bottom edge moves up.
                        target_top = this.Top;
                        target_height = this.MinimumSize.Height;
                    }

                    this.Top = target_top;
                    this.Size = new Size(target_width, target_height);
                    m_resize_time = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Ends the top-right drag with a final step, then clears both offsets and
        /// resizing_right_top_border.
        /// </summary>
        void OnMouseUpRTcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_right_top_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                if (delta_width != 0 || delta_height != 0)
                {
                    int target_top = this.Top + delta_height;
                    int target_height = this.Height - delta_height;
                    int target_width = this.Width + delta_width;

                    if (target_width >= this.MinimumSize.Width)
                    {
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        target_width = this.MinimumSize.Width;
                    }

                    if (target_height >= this.MinimumSize.Height)
                    {
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        target_top = this.Top;
                        target_height = this.MinimumSize.Height;
                    }

                    this.Top = target_top;
                    this.Size = new Size(target_width, target_height);
                }

                last_x_offset = 0;
                last_y_offset = 0;
                resizing_right_top_border = false;
            }
        }

        /// <summary>
        /// Starts a bottom-left corner drag.
        /// </summary>
        void OnMouseDownLBcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                StartResizeBorder(e.Location);
                resizing_left_bottom_border = true;
            }
        }

        /// <summary>
        /// Combines a left-edge move with a bottom-edge height change. Top is never assigned here.
        /// </summary>
        void OnMouseMoveLBcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_left_bottom_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                int delta_time_ms = GetResizeIntervalMs();
                if (((delta_width != 0 && last_x_offset != delta_width) || (delta_height != 0 && last_y_offset != delta_height )) && delta_time_ms >= 33 /*30fps*/)
                {
                    int target_left = this.Left + delta_width;
                    int target_height = this.Height + delta_height;
                    int target_width = this.Width - delta_width;

                    if (target_width >= this.MinimumSize.Width)
                    {
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        // On horizontal underflow, Left stays and Width becomes the minimum, so
                        // the right edge moves.
                        target_left = this.Left;
                        target_width = this.MinimumSize.Width;
                    }

                    if (target_height >= this.MinimumSize.Height)
                    {
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        target_height = this.MinimumSize.Height;
                    }

                    // Left is set before Size, and both use the already-clamped values.
                    this.Left = target_left;
                    this.Size = new Size(target_width, target_height);
                    m_resize_time = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Ends the bottom-left drag with a final two-axis step, then resets the shared offsets and
        /// the flag.
        /// </summary>
        void OnMouseUpLBcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_left_bottom_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                if (delta_width != 0 || delta_height != 0)
                {
                    int target_left = this.Left + delta_width;
                    int target_height = this.Height + delta_height;
                    int target_width = this.Width - delta_width;

                    if (target_width >= this.MinimumSize.Width)
                    {
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        target_left = this.Left;
                        target_width = this.MinimumSize.Width;
                    }

                    if (target_height >= this.MinimumSize.Height)
                    {
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        target_height = this.MinimumSize.Height;
                    }

                    this.Left = target_left;
                    this.Size = new Size(target_width, target_height);
                }

                last_x_offset = 0;
                last_y_offset = 0;
                resizing_left_bottom_border = false;
            }
        }

        /// <summary>
        /// Starts a bottom-right corner drag.
        /// </summary>
        void OnMouseDownRBcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                StartResizeBorder(e.Location);
                resizing_right_bottom_border = true;
            }
        }

        /// <summary>
        /// This is the only corner whose origin never moves, so only Size is assigned. Both axes
        /// grow with positive deltas.
        /// </summary>
        void OnMouseMoveRBcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_right_bottom_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                int delta_time_ms = GetResizeIntervalMs();
                if (((delta_width != 0 && last_x_offset != delta_width) || (delta_height != 0 && last_y_offset != delta_height)) && delta_time_ms >= 33 /*30fps*/)
                {
                    int target_height = this.Height + delta_height;
                    int target_width = this.Width + delta_width;

                    if (target_width >= this.MinimumSize.Width)
                    {
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        target_width = this.MinimumSize.Width;
                    }

                    if (target_height >= this.MinimumSize.Height)
                    {
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        target_height = this.MinimumSize.Height;
                    }

                    // Both clamped dimensions are applied in a single Size assignment.
                    this.Size = new Size(target_width, target_height);
                    m_resize_time = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Ends the bottom-right drag with a final clamped resize, then clears both offsets and
        /// resizing_right_bottom_border.
        /// </summary>
        void OnMouseUpRBcorner(object sender, MouseEventArgs e)
        {
            if (m_is_simple_UI == true)
            {
                return;
            }

            if (e.Button == MouseButtons.Left && resizing_right_bottom_border == true)
            {
                int delta_width = e.X - PanelMouseDownLocation.X;
                int delta_height = e.Y - PanelMouseDownLocation.Y;
                if (delta_width != 0 || delta_height != 0)
                {
                    int target_height = this.Height + delta_height;
                    int target_width = this.Width + delta_width;

                    if (target_width >= this.MinimumSize.Width)
                    {
                        last_x_offset = delta_width;
                    }
                    else
                    {
                        target_width = this.MinimumSize.Width;
                    }

                    if (target_height >= this.MinimumSize.Height)
                    {
                        last_y_offset = delta_height;
                    }
                    else
                    {
                        target_height = this.MinimumSize.Height;
                    }

                    this.Size = new Size(target_width, target_height);
                }

                last_x_offset = 0;
                last_y_offset = 0;
                resizing_right_bottom_border = false;
            }
        }

        /// <summary>
        /// Shows the tooltip 12 pixels right of and below the cursor, so it does not sit under the
        /// pointer.
        /// </summary>
        private void ShowTipsOnMousePosition(string message)
        {
            Point location = Cursor.Position;
            location.X += 12;
            location.Y += 12;
            // Cursor.Position is in screen coordinates. ToolTip.Show with a window expects
            // coordinates relative to that window, so the point is converted with PointToClient.
            this.mouse_tips.Show(message, this, this.PointToClient(location));
        }

        public void ShowDetectRectTips()
        {
            // The tip texts come from m_localized_strings, so tips shown after ChangeFormTexts
            // appear in the new language.
            ShowTipsOnMousePosition(m_localized_strings.tips_detected_rect);
        }

        public void ShowFixedRectTips()
        {
            ShowTipsOnMousePosition(m_localized_strings.fixed_rect_hint);
        }

        public void ShowPresenterRectTips()
        {
            ShowTipsOnMousePosition(m_localized_strings.presentation_rect_hint);
        }

        public void HideMouseTips()
        {
            // Hides the tooltip that was shown against this form by the calls above.
            this.mouse_tips.Hide(this);
        }

        /// <summary>
        /// A LinkDemand for unmanaged-code permission is checked against the immediate caller of
        /// this override under code access security.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message message)
        {
            // The message ID comes from SingleInstance. When it arrives, this running window is
            // brought forward.
            if (message.Msg == SingleInstance.WM_SHOWFIRSTINSTANCE)
            {
                ShowWindow();
            }

            // The message is always passed on to the base WndProc, including the custom one, so
            // normal processing still happens.
            base.WndProc(ref message);
        }

        public void ShowWindow()
        {
            Show();
            // Show() alone may leave the window behind others. WinApi.ShowToFront is then called
            // with the native handle to raise it.
            WinApi.ShowToFront(Handle);
        }

        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                // Builds on the base parameters, so everything the designer configured is kept.
                CreateParams cp = base.CreateParams;
                //enable mini-size button
                cp.Style = cp.Style | WS_MINIMIZEBOX;
                // ORs an extra bit into the window class style. Like the minimise-box flag, it
                // takes effect when the window handle is created.
                cp.ClassStyle = cp.ClassStyle | 0x8;
                return cp;
            }
        }
        //////////////////////////////////// User code above ////////////////////////////////////
    }
}
