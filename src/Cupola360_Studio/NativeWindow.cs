/*
 * Connects two WinForms panels to the video engine and to the main form. CreateWindows hands their
 * handles to the engine and subscribes handlers that pass paint, resize and mouse events on to the
 * form's handlers. In editing mode 1 the edit window's handlers keep the input themselves: a left
 * drag moves a vertical orange line, and its pixel offset is converted to video pixels for the
 * engine. In other modes input goes to the form, and hovering with no button pressed shows a tip
 * for the rect under the pointer. The setters only store flags until CreateWindows has set
 * edit_window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cupola360_Studio
{
    /// <summary>
    /// The window creator: it hands the display (main) and edit (navigator) video windows to the
    /// engine and routes their paint, resize and mouse input to the form. It keeps the editing
    /// mode of the edit window: 0 none, 1 base position, 2 manual focus, 3 rect transform.
    /// </summary>
    class NativeWindow
    {
        /// <summary>
        /// Set by CreateWindows; both panels stay null until then, which is why the setters check
        /// edit_window before invalidating.
        /// </summary>
        private Panel display_window;
        private Panel edit_window;
        /// <summary>
        /// Only mode 1 changes behaviour in this class, where it takes over the edit window's mouse
        /// input and paint overlay.
        /// </summary>
        private int editing_mode = 0;
        private bool is_360_fov = false;
        private bool pip_mode = false;
        private bool move_icon_180 = false;
        private bool auto_detect_on = false;
        /// <summary>
        /// Measured in edit-window pixels; a drag keeps it in the range 0 to Width-1.
        /// </summary>
        private int base_position_offset = 0;
        /// <summary>
        /// Pointer x from the previous drag step, or -1 when no base-position drag is in progress;
        /// mouse-up and SetEditingMode reset it.
        /// </summary>
        private int drag_x = -1;
        /// <summary>
        /// Index of the rect whose tip is showing, or -1; it lets ShowTips skip repeat calls and
        /// HideTips avoid hiding twice.
        /// </summary>
        private int hovered_rect = -1;

        /// <summary>
        /// Every handler goes through the static instance, so Cupola360Studio.static_inst must be
        /// set before any panel event fires.
        /// </summary>
        private static Cupola360Studio Form { get { return Cupola360Studio.static_inst; } }

        public void CreateWindows(Panel display, Panel edit)
        {
            display_window = display;
            edit_window = edit;
            // Reading Handle makes WinForms create each panel's native window now if it does not
            // exist yet.
            Form.IVCCoreService_inst.SetDisplayWindow(display.Handle);
            Form.IVCCoreService_inst.SetEditWindow(edit.Handle);

            display.Paint += (sender, e) => Form.OnMainWindowPaint();
            display.Resize += (sender, e) => Form.OnMainWindowResize();
            display.MouseMove += (sender, e) => Form.OnMainWindowMouseMove(e.X, e.Y);
            // Only left and right presses reach the form; other buttons are dropped.
            display.MouseDown += (sender, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    Form.OnMainWindowMouseLDown(e.X, e.Y);
                }
                else if (e.Button == MouseButtons.Right)
                {
                    Form.OnMainWindowMouseRDown(e.X, e.Y);
                }
            };
            // Only the left release is passed on; a right press has no matching release call.
            display.MouseUp += (sender, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    Form.OnMainWindowMouseLUp(e.X, e.Y);
                }
            };

            edit.Paint += OnEditWindowPaint;
            edit.Resize += (sender, e) => Form.OnSubWindowResize();
            edit.MouseDown += OnEditWindowMouseDown;
            edit.MouseMove += OnEditWindowMouseMove;
            edit.MouseUp += OnEditWindowMouseUp;
            edit.MouseLeave += (sender, e) => HideTips();
        }

        public int GetEditngMode()
        {
            return editing_mode;
        }

        /// <summary>
        /// Resetting drag_x stops a drag begun in an earlier mode from carrying on, and the SizeWE
        /// cursor shows that mode 1 expects a horizontal drag.
        /// </summary>
        public void SetEditingMode(int mode, bool is_360)
        {
            editing_mode = mode;
            is_360_fov = is_360;
            drag_x = -1;
            if (edit_window != null)
            {
                // Invalidating makes OnEditWindowPaint add or remove the base line at once.
                edit_window.Cursor = (mode == 1) ? Cursors.SizeWE : Cursors.Default;
                edit_window.Invalidate();
            }
        }

        public void EnterPIPMode(bool enter)
        {
            pip_mode = enter;
        }

        public void Enable180MoveIcon(bool enable)
        {
            move_icon_180 = enable;
            if (edit_window != null)
            {
                edit_window.Invalidate();
            }
        }

        public void IsAutoDetectOn(bool on)
        {
            auto_detect_on = on;
        }

        /// <summary>The base position in edit-window pixels.</summary>
        public void SetCurrectBasePositionOffset(int offset)
        {
            // The offset is not wrapped here, so callers must pass a value inside the panel width.
            base_position_offset = offset;
            if (edit_window != null)
            {
                edit_window.Invalidate();
            }
        }

        private void OnEditWindowPaint(object sender, PaintEventArgs e)
        {
            // The form paints first, so the base line or the arrow glyph is drawn over its output.
            Form.OnSubWindowPaint();
            if (editing_mode == 1)
            {
                using (Pen pen = new Pen(Color.FromArgb(255, 107, 0), 3))
                {
                    e.Graphics.DrawLine(pen, base_position_offset, 0, base_position_offset, edit_window.Height);
                }
            }
            else if (move_icon_180 && !is_360_fov)
            {
                TextRenderer.DrawText(e.Graphics, "\u2194", edit_window.Font, new Point(edit_window.Width / 2 - 8, 4), Color.White);
            }
        }

        private void OnEditWindowMouseDown(object sender, MouseEventArgs e)
        {
            // A right press reaches the form in every mode, including mode 1.
            if (e.Button == MouseButtons.Right)
            {
                Form.OnSubWindowMouseRDown(e.X, e.Y, true);
            }
            else if (e.Button == MouseButtons.Left)
            {
                // In mode 1 a left press only records where the drag starts; the form is not told.
                if (editing_mode == 1)
                {
                    drag_x = e.X;
                }
                else
                {
                    Form.OnSubWindowMouseLDown(e.X, e.Y);
                }
            }
        }

        /// <summary>
        /// In base-position editing a horizontal drag moves the base line around the 360° view and
        /// hands the new offset, in video pixels, to the engine.
        /// </summary>
        private void OnEditWindowMouseMove(object sender, MouseEventArgs e)
        {
            if (editing_mode == 1)
            {
                if (drag_x >= 0 && e.Button == MouseButtons.Left && edit_window.Width > 0)
                {
                    // The double modulo wraps both ways. Width 400, offset 390, moving from x 100
                    // to 130 gives 420 % 400 = 20. Offset 10 moved 30 left gives -20 % 400 = -20
                    // (C# keeps the sign), then -20 + 400 = 380, and 380 % 400 = 380.
                    base_position_offset = ((base_position_offset + e.X - drag_x) % edit_window.Width + edit_window.Width) % edit_window.Width;
                    drag_x = e.X;
                    int video_width = 0, video_height = 0;
                    Form.IVCCoreService_inst.GetCurrentVideoWidthHeight(ref video_width, ref video_height);
                    // Converts to video pixels with integer division. Offset 20 on a 400-pixel
                    // panel with 1920-pixel video sends 20 * 1920 / 400 = 96. With no video the
                    // width is 0 and 0 is sent.
                    Form.IVCCoreService_inst.SetNewBasePositionOffset(base_position_offset * video_width / edit_window.Width);
                    edit_window.Invalidate();
                }
                // In mode 1, moves never reach the form and never show tips.
                return;
            }
            Form.OnSubWindowMouseMove(e.X, e.Y);
            // Tips appear only while no button is held, so they do not pop up during drags.
            if (e.Button == MouseButtons.None)
            {
                ShowTips(e.X, e.Y);
            }
        }

        private void OnEditWindowMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (editing_mode == 1)
            {
                // The engine already got every offset during the moves, so releasing only ends the
                // drag.
                drag_x = -1;
            }
            else
            {
                Form.OnSubWindowMouseLUp(e.X, e.Y);
            }
        }

        /// <summary>Shows the tip for the rect under the pointer once, when the pointer reaches it.</summary>
        private void ShowTips(int x, int y)
        {
            bool is_tracked = false, is_detect = false;
            int idx = -1;
            // When the pointer is over no rect, any open tip is hidden.
            if (!Form.FindRectOnSubWindow(x, y, ref is_tracked, ref is_detect, ref idx))
            {
                HideTips();
                return;
            }
            // Staying over the same rect does nothing, so the tip is not shown again on every
            // move.
            if (idx == hovered_rect)
            {
                return;
            }
            hovered_rect = idx;
            // The checks run in order. A presenter in PIP mode wins first. A detected rect gets
            // its own tip only while auto detect is on. Any other rect gets the fixed-rect tip.
            if (pip_mode && Form.IsPIPModePresenter(idx))
            {
                Form.ShowPresenterRectTips();
            }
            else if (is_detect && auto_detect_on)
            {
                Form.ShowDetectRectTips();
            }
            else
            {
                Form.ShowFixedRectTips();
            }
        }

        private void HideTips()
        {
            // HideMouseTips is called only when a tip was actually showing.
            if (hovered_rect >= 0)
            {
                hovered_rect = -1;
                Form.HideMouseTips();
            }
        }
    }
}
