/*
 * Carries callbacks from the video core service and mouse events from the main and edit render
 * windows into the form. InitFocusModeParam runs once the first frame is known. It turns the
 * stored rects, which are fractions of the frame, into pixel rects, hands them to the core, then
 * queues UI setup on the UI thread. The mouse handlers forward to the core only after that method
 * sets m_first_frame_arrived. A right-click on the edit window finds a rect through the core and
 * stores its identity in the static found_rect_* fields, and the rect menu click handlers later
 * act on that stored rect. CPUMonitor samples total CPU time each second and asks the form to
 * lower or raise quality from one-minute and three-minute averages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography;

using System.Security.AccessControl;
using System.Security.Principal;
using System.Drawing;
using System.Net.NetworkInformation;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.IO.Pipes;
using System.IO.Compression;
using System.Resources;

namespace Cupola360_Studio
{
    public partial class Cupola360Studio : Form
    {
        /// <summary>
        /// Delegate signatures for UI callbacks that take no argument or a float, long, int, two
        /// ints or a bool.
        /// </summary>
        public delegate void delegate_with_float(float value);
        public delegate void delegate_with_long(long value);
        public delegate void delegate_();
        private delegate void delegate_with_int_val(int value);
        public delegate void delegate_with_two_int_val(int value1, int value2);
        public delegate void delegate_with_bool(bool enable);

        public void RectsGotChanged()
        {
        }

        /// <summary>
        /// Picks which animation change to queue once auto detection finishes, from the display
        /// mode, the detect layout and whether auto tracking is on; in some combinations nothing is
        /// queued.
        /// </summary>
        public void OnAutoDetectDone()
        {
            // Compose mode only stops the face animation, and only with the new detect layout
            // while tracking is off.
            if (m_currentDisplaymode == (int)MainWindowMode.Mode_Compose)
            {
                if (m_new_detect_layout && !m_auto_detect_tracking_enabled)
                {
                    // BeginInvoke returns at once and runs the delegate later on the form's UI
                    // thread, so this callback works even when it is raised from another thread.
                    BeginInvoke(delegate_stop_auto_detect_face_animation);
                }
            }
            else
            {
                // Outside compose mode, the old layout starts the light animation, while the new
                // layout stops the face animation only when tracking is off.
                if (!m_new_detect_layout)
                {
                    BeginInvoke(delegate_start_auto_detect_light_animation);
                }
                else
                {
                    if (!m_auto_detect_tracking_enabled)
                    {
                        BeginInvoke(delegate_stop_auto_detect_face_animation);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the video size, turns the stored manual-focus, presenter and selected record rects
        /// from fractions into pixel rects, passes them to the core, then reads the camera's FOV
        /// type and beamforming support and queues the matching UI setup.
        /// </summary>
        public void InitFocusModeParam()
        {
            // Setting this first opens the mouse handlers below, which drop every event until it
            // is true.
            m_first_frame_arrived = true;

            // Every rect below is scaled by these pixel sizes, because json_handler_inst gives
            // corners as fractions of the frame.
            IVCCoreService_inst.GetCurrentVideoWidthHeight(ref m_actual_width, ref m_actual_height);

            float x1 = 0f;
            float y1 = 0f;
            float x2 = 0f;
            float y2 = 0f;
            float x3 = 0f;
            float y3 = 0f;
            float x4 = 0f;
            float y4 = 0f;

            int mf_pos_x = 0;
            int mf_pos_y = 0;
            int mf_width = 0;
            int mf_height = 0;

            // Only corners 1, 2 and 4 enter the math: x2 - x1 gives the width and y4 - y1 the
            // height.
            json_handler_inst.GetManualFocusRect(0, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref x4, ref y4);

            int manual_focus_init_x = (int)(x1 * m_actual_width);
            int manual_focus_init_y = (int)(y1 * m_actual_height);
            int manual_focus_init_width = (int)((x2 - x1) * m_actual_width);
            int manual_focus_init_height = (int)((y4 - y1) * m_actual_height);

            // The capped height only moves the center computed next, since the height is then
            // rebuilt from the width.
            if (manual_focus_init_height >= m_actual_height)
            {
                manual_focus_init_height = m_actual_height;
            }

            // Keeps the center and forces a 16:9 box from the width. On 1920x1080 with x1=0.25,
            // x2=0.75, y1=0.2, y4=0.8, the rect is 480,216 at 960x648 with center 960,540; the
            // height becomes 540 and y becomes 270.
            double new_pos_x = manual_focus_init_x + 0.5 * manual_focus_init_width;
            double new_pos_y = manual_focus_init_y + 0.5 * manual_focus_init_height;
            manual_focus_init_height = (int)(manual_focus_init_width * 9f / 16f);

            manual_focus_init_x = (int)(new_pos_x - 0.5 * manual_focus_init_width);
            manual_focus_init_y = (int)(new_pos_y - 0.5 * manual_focus_init_height);

            // Order matters: first shift back inside the frame, then raise to zero, then cap the
            // size. A box wider than the frame ends at x = 0 with a width equal to the frame
            // width, and the same holds vertically.
            if (manual_focus_init_x + manual_focus_init_width > m_actual_width)
            {
                manual_focus_init_x = m_actual_width - manual_focus_init_width;
            }
            if (manual_focus_init_x < 0)
            {
                manual_focus_init_x = 0;
            }
            if (manual_focus_init_width > m_actual_width)
            {
                manual_focus_init_width = m_actual_width;
            }
            if (manual_focus_init_y + manual_focus_init_height > m_actual_height)
            {
                manual_focus_init_y = m_actual_height - manual_focus_init_height;
            }
            if (manual_focus_init_y < 0)
            {
                manual_focus_init_y = 0;
            }
            if (manual_focus_init_height > m_actual_height)
            {
                manual_focus_init_height = m_actual_height;
            }

            IVCCoreService_inst.SetManualFocusRectInitPlace(manual_focus_init_x, manual_focus_init_y, manual_focus_init_width, manual_focus_init_height);

            // The presenter rect follows the same center-keeping 16:9 derivation and clamping, and
            // reuses the corner variables.
            json_handler_inst.GetPresentRect(0, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref x4, ref y4);

            int presenter_init_x = (int)(x1 * m_actual_width);
            int presenter_init_y = (int)(y1 * m_actual_height);
            int presenter_init_width = (int)((x2 - x1) * m_actual_width);
            int presenter_init_height = (int)((y4 - y1) * m_actual_height);

            if (presenter_init_height >= m_actual_height)
            {
                presenter_init_height = m_actual_height;
            }

            double new_presenter_pos_x = presenter_init_x + 0.5 * presenter_init_width;
            double new_presenter_pos_y = presenter_init_y + 0.5 * presenter_init_height;
            presenter_init_height = (int)(presenter_init_width * 9f / 16f);

            presenter_init_x = (int)(new_presenter_pos_x - 0.5 * presenter_init_width);
            presenter_init_y = (int)(new_presenter_pos_y - 0.5 * presenter_init_height);

            if (presenter_init_x + presenter_init_width > m_actual_width)
            {
                presenter_init_x = m_actual_width - presenter_init_width;
            }
            if (presenter_init_x < 0)
            {
                presenter_init_x = 0;
            }
            if (presenter_init_width > m_actual_width)
            {
                presenter_init_width = m_actual_width;
            }
            if (presenter_init_y + presenter_init_height > m_actual_height)
            {
                presenter_init_y = m_actual_height - presenter_init_height;
            }
            if (presenter_init_y < 0)
            {
                presenter_init_y = 0;
            }
            if (presenter_init_height > m_actual_height)
            {
                presenter_init_height = m_actual_height;
            }

            IVCCoreService_inst.SetPresentRectInitPlace(presenter_init_x, presenter_init_y, presenter_init_width, presenter_init_height);

            // The list stays empty when the selected set is not 1, 2 or 3, and the out values keep
            // their defaults: offset ratio 0, fov_id 2, no mirror, FOV value 0.
            List<JSONHandler.Rect_points> rois = new List<JSONHandler.Rect_points>();

            int selected_roi_id = json_handler_inst.GetSelectedRecordROIs();

            float base_position_offset_ratio = 0;
            float fov_value = 0;
            int fov_id = 2;
            bool invert_horizontal = false;
            switch (selected_roi_id)
            {
                case 1: 
                    rois = json_handler_inst.GetRecordRect1List(ref base_position_offset_ratio, ref fov_id, ref invert_horizontal, ref fov_value);
                    break;
                case 2:
                    rois = json_handler_inst.GetRecordRect2List(ref base_position_offset_ratio, ref fov_id, ref invert_horizontal, ref fov_value);
                    break;
                case 3:
                    rois = json_handler_inst.GetRecordRect3List(ref base_position_offset_ratio, ref fov_id, ref invert_horizontal, ref fov_value);
                    break;
            }	

            // The offset is counted back from the right edge: a ratio of 0.25 on a width of 1920
            // gives 1920 - 480 = 1440. A ratio of 0 would give the full width, which the next
            // check folds back to 0.
            m_current_base_position_offset = m_actual_width - (int)(base_position_offset_ratio * m_actual_width);

            if (m_current_base_position_offset == m_actual_width)
            {
                m_current_base_position_offset = 0;
            }

            IVCCoreService_inst.SetNewBasePositionOffset(m_current_base_position_offset);

            // (width * m_video_ratio) * (1 / m_video_ratio) is in effect the width again, so this
            // is video pixels per panel pixel. A 1920 video on a 960-wide panel gives 2, and the
            // window creator gets the offset halved.
            float video_scale_ratio = (float)((m_actual_width * m_video_ratio) * (1.0 / m_video_ratio)) / panelMainMiddle.Width;
            m_WindowCreator.SetCurrectBasePositionOffset((int)(m_current_base_position_offset / video_scale_ratio));

            // The FOV type comes from the core before the ROIs are queued, so the clamp below
            // already knows a 360 camera on the first connection.
            m_is_360_fov = IVCCoreService_inst.GetIs360FOV();

            if (rois != null && rois.Count > 0)
            {
                for (int i = 0; i < rois.Count; i++)
                {
                    // Each ROI is converted to pixels like the rects above but keeps its own
                    // aspect ratio and is not recentered.
                    mf_pos_x = (int)(rois[i].x1*m_actual_width);
                    mf_pos_y = (int)(rois[i].y1*m_actual_height);
                    mf_width = (int)((rois[i].x2 - rois[i].x1) * m_actual_width);
                    mf_height = (int)((rois[i].y4 - rois[i].y1) * m_actual_height);

                    if (mf_height >= m_actual_height)
                    {
                        mf_height = m_actual_height;
                    }

                    // Horizontal clamping is skipped for 360 views, where a rect may cross the
                    // frame seam.
                    if (!m_is_360_fov)
                    {
                        if (mf_pos_x < 0)
                        {
                            mf_pos_x = 0;
                        }
                        // The right-edge rule runs after the zero clamp, so it decides x when both
                        // apply.
                        if (mf_pos_x + mf_width > m_actual_width)
                        {
                            mf_pos_x = m_actual_width - mf_width;
                        }
                    }

                    if (mf_pos_y < 0)
                    {
                        mf_pos_y = 0;
                    }
                    // Because the height was capped to the frame just before, these two steps
                    // leave y + height inside 0..frame height in every FOV.
                    if (mf_pos_y + mf_height > m_actual_height)
                    {
                        mf_pos_y = m_actual_height - mf_height;
                    }

                    // Each pixel rect is added to the core as a default manual rect, in list
                    // order.
                    IVCCoreService_inst.AddDefaultManualRect(mf_pos_x, mf_pos_y, mf_width, mf_height);
                }
            }

            // Beamforming comes from the core after the ROIs are queued; the UI buttons chosen
            // below depend on it and on the FOV type.
            // A forced enable wins over a forced disable; with neither set, the core decides.
            if (m_force_enable_doa)
            {
                m_beamforming_available = true;
            }
            else if (m_force_disable_doa)
            {
                m_beamforming_available = false;
            }
            else
            {
                m_beamforming_available = IVCCoreService_inst.IsBeamformingAvailable();
            }
            m_is_vfov_adjustable = IVCCoreService_inst.GetIsVerticalFOVAdjustable();

            // A 360 camera gets the base-position button. A non-360 camera with adjustable
            // vertical FOV gets the 180 FOV buttons. Both receive fov_id from the selected ROI
            // set, and a camera that is neither gets no button here.
            if (m_is_360_fov)
            {
                DebugPrint("call delegate_show_base_position_button");
                BeginInvoke(delegate_show_base_position_button, fov_id);
            }
            else if(m_is_vfov_adjustable)
            {
                DebugPrint("call delegate_show_fov_button_for_180");
                BeginInvoke(delegate_show_fov_button_for_180, fov_id);
            }

            // Mirror state comes from the selected ROI set and is false when no set was read.
            BeginInvoke(delegate_enable_mirror, invert_horizontal);

            if (m_beamforming_available)
            {
                // Beamforming is only ever enabled here; nothing in this method disables it when
                // it is unavailable.
                IVCCoreService_inst.EnableBeamforming(true);
            }

            // These UI updates are queued with BeginInvoke, so they run on the UI thread in this
            // order after this method returns. The mode buttons are laid out only after
            // SetInitDisplay has built their groups.
            BeginInvoke(delegate_show_edit_video_window, fov_value);
            BeginInvoke(delegate_set_init_display_mode);

            BeginInvoke(delegate_update_display_mode);

            BeginInvoke(delegate_default_large_navigator);
        }

        /// <summary>
        /// Reports a camera error to delegate_UVCEntry with the value 4, queued on the UI thread.
        /// </summary>
        public void OnUVCCameraErrorOccur()
        {
            BeginInvoke(delegate_UVCEntry, 4);
        }

        /// <summary>
        /// A running device moves the UI into simple mode and a stopped one leaves it; both changes
        /// are queued on the UI thread.
        /// </summary>
        public void ChangeUIStateWithHWStatus(bool running)
        {
            if (running)
            {
                DebugPrint("EnterSimpleUI");
                BeginInvoke(delegate_enter_simple_UI);
            }
            else
            {
                DebugPrint("LeaveSimpleUI");
                BeginInvoke(delegate_leave_simple_UI);
            }
        }

        /// <summary>
        /// Paint and resize always go to the core, unlike the mouse handlers, which wait for the
        /// first frame.
        /// </summary>
        public void OnMainWindowPaint()
        {
            IVCCoreService_inst.DisplayWindowRepaint();
        }

        public void OnMainWindowResize()
        {
            IVCCoreService_inst.DisplayWindowResize();
        }

        /// <summary>
        /// Clicks are dropped until InitFocusModeParam has set m_first_frame_arrived, so the core
        /// gets no input before the default rects are placed.
        /// </summary>
        public void OnMainWindowMouseLDown(int x, int y)
        {
            if (!m_first_frame_arrived)
            {
                return;
            }

            IVCCoreService_inst.DisplayWindowMouseLDown(x, y);
        }

        public void OnMainWindowMouseMove(int x, int y)
        {
            if (!m_first_frame_arrived)
            {
                return;
            }

            IVCCoreService_inst.DisplayWindowMouseMove(x, y);
        }

        public void OnMainWindowMouseLUp(int x, int y)
        {
            if (!m_first_frame_arrived)
            {
                return;
            }

            IVCCoreService_inst.DisplayWindowMouseLUp(x, y);
        }

        /// <summary>
        /// A right-click on the main window only opens the global menu; y is moved down by the
        /// panel's top so the menu opens at the click in form coordinates.
        /// </summary>
        public void OnMainWindowMouseRDown(int x, int y)
        {
            if (!m_first_frame_arrived)
            {
                return;
            }

            int panel_offset = panelMain.Location.Y;
            globalContextMenu.Show(this, new Point(x, y + panel_offset));
        }

        public void OnSubWindowPaint()
        {
            IVCCoreService_inst.EditWindowRepaint();
        }

        public void OnSubWindowResize()
        {
            IVCCoreService_inst.EditWindowResize();
        }

        public void OnSubWindowMouseLDown(int x, int y)
        {
            if (!m_first_frame_arrived)
            {
                return;
            }

            IVCCoreService_inst.EditWindowMouseLDown(x, y);
        }

        public void OnSubWindowMouseMove(int x, int y)
        {
            if (!m_first_frame_arrived)
            {
                return;
            }

            IVCCoreService_inst.EditWindowMouseMove(x, y);
        }

        public void OnSubWindowMouseLUp(int x, int y)
        {
            if (!m_first_frame_arrived)
            {
                return;
            }

            IVCCoreService_inst.EditWindowMouseLUp(x, y);

        }

        /// <summary>
        /// With to_find false no hit test runs and the global menu opens. On a hit, any current
        /// transform ends, and an untracked rect enters transform mode (editing mode 3). The rect
        /// menu opens only outside base-edit mode, so a hit in base-edit mode opens no menu at all.
        /// </summary>
        public void OnSubWindowMouseRDown(int x, int y, bool to_find)
        {
            if (!m_first_frame_arrived)
            {
                return;
            }

            bool found_rect = false;
            bool found_is_pin = false;

            // This offset is the stored m_context_menu_offset, not the panel position used on the
            // main window.
            int context_menu_y = y + m_context_menu_offset;

            if (to_find)
            {
                // The hit results are written into the static found_rect_* fields, which the rect
                // menu click handlers read after the menu closes.
                found_rect = FindRectOnSubWindow(x, y, ref found_rect_is_tracked, ref found_rect_is_detect, ref found_rect_idx);
            }

            if (found_rect)
            {
                // Ends any transform already running before another rect can start one.
                EndTransformRect();

                if (!found_rect_is_tracked)
                {
                    StartTransformRect(found_rect_is_tracked, found_rect_idx);
                    m_WindowCreator.SetEditingMode(3, m_is_360_fov);
                }

                found_is_pin = IVCCoreService_inst.IsRectPinned(found_rect_idx);

                if (!m_enter_edit_base_mode)
                {
                    // Under auto tracking, a tracked rect from detection hides the tracking and
                    // delete items; every other rect shows them.
                    if (m_auto_detect_tracking_enabled && found_rect_is_detect && found_rect_is_tracked)
                    {
                        autoTrackingToolStripMenuItem.Visible = false;
                        deleteToolStripMenuItem.Visible = false;
                    }
                    else
                    {
                        autoTrackingToolStripMenuItem.Visible = true;
                        deleteToolStripMenuItem.Visible = true;
                    }

                    // The check images mirror the rect's current tracked and pinned states.
                    if (found_rect_is_tracked)
                    {
                        autoTrackingToolStripMenuItem.Image = m_resource_loader.icon_checkbox_on;
                    }
                    else
                    {
                        autoTrackingToolStripMenuItem.Image = m_resource_loader.icon_checkbox_off;
                    }

                    if (found_is_pin)
                    {
                        pinToolStripMenuItem.Image = m_resource_loader.icon_checkbox_on;
                    }
                    else
                    {
                        pinToolStripMenuItem.Image = m_resource_loader.icon_checkbox_off;
                    }

                    rectContextMenu.Show(this, new Point(x, context_menu_y));
                    return;
                }
            }
            else
            {
                // A miss while in transform mode closes the transform and returns to editing mode
                // 0 before the global menu opens.
                if (m_WindowCreator.GetEditngMode() == 3)
                {
                    EndTransformRect();
                    m_WindowCreator.SetEditingMode(0, m_is_360_fov);
                }

                globalContextMenu.Show(this, new Point(x, context_menu_y));
            }
        }

        /// <summary>
        /// Returns false before the first frame and in top-down or panorama mode; otherwise the
        /// core's hit test fills is_tracked, is_detect and rect_idx and decides the result.
        /// </summary>
        public bool FindRectOnSubWindow(int x, int y, ref bool is_tracked, ref bool is_detect, ref int rect_idx)
        {
            if (!m_first_frame_arrived)
            {
                return false;
            }

            // Top-down and panorama modes have no rect picking on the edit view.
            if (m_currentDisplaymode == (int)MainWindowMode.Mode_Topdown || m_currentDisplaymode == (int)MainWindowMode.Mode_Panorama)
            {
                return false;
            }

            return IVCCoreService_inst.EditWindowMouseRDown(x, y, ref is_tracked, ref is_detect, ref rect_idx);
        }

        /// <summary>
        /// Stores rect_id in found_rect_idx so later menu actions target this rect; the tracking
        /// flag passed in is not stored.
        /// </summary>
        public void StartTransform(bool is_tracking, int rect_id)
        {
            found_rect_idx = rect_id;

            EndTransformRect();
            StartTransformRect(is_tracking, rect_id);
            m_WindowCreator.SetEditingMode(3, m_is_360_fov);
        }

        /// <summary>
        /// Closes transform mode first, then passes the found rect's current tracked flag and index
        /// to the core.
        /// </summary>
        private void autoTrackingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_WindowCreator.GetEditngMode() == 3)
            {
                EndTransformRect();
                m_WindowCreator.SetEditingMode(0, m_is_360_fov);
            }

            ChangeRectTrackingProp(found_rect_is_tracked, found_rect_idx);
        }

        private void pinToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PinRect(found_rect_idx);
        }

        private void transformToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartTransform(found_rect_is_tracked, found_rect_idx);
        }

        /// <summary>
        /// As in the tracking handler, transform mode is closed before the rect is removed.
        /// </summary>
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_WindowCreator.GetEditngMode() == 3)
            {
                EndTransformRect();
                m_WindowCreator.SetEditingMode(0, m_is_360_fov);
            }

            DeleteRect(found_rect_is_tracked, found_rect_idx);
        }

        /// <summary>
        /// The old layout runs body detection directly; the new layout goes through the auto-detect
        /// button's click handler.
        /// </summary>
        private void detectBodyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(!m_new_detect_layout)
            {
                DetectBody();
            }
            else
            {
                roundedButtonAutoDetect_Click(sender, e);
            }
        }

        /// <summary>
        /// After toggling through the button handler, recolors the button from the new state: the
        /// accent color when tracking is on, grey when it is off.
        /// </summary>
        private void autoTrackingToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            roundedButtonAutoTracking_Click(sender, e);

            if(m_auto_detect_tracking_enabled)
            {
                roundedButtonAutoTracking.FlatAppearance.BorderColor = m_button_color;
                roundedButtonAutoTracking.ForeColor = m_button_color;
            }
            else
            {
                roundedButtonAutoTracking.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
                roundedButtonAutoTracking.ForeColor = Color.FromArgb(216, 216, 216);
            }
        }

        private void removeAllROIsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClearAllRects();
        }

        /// <summary>
        /// These wrappers pass the rect index, and the tracked flag where there is one, straight to
        /// the core service.
        /// </summary>
        public void ChangeRectTrackingProp(bool is_tracked, int idx)
        {
            IVCCoreService_inst.ChangeRectTracked(is_tracked, idx);
        }

        public void PinRect(int idx)
        {
            IVCCoreService_inst.PinRect(idx);
        }

        public void DeleteRect(bool is_tracked, int idx)
        {
            IVCCoreService_inst.RemoveRect(is_tracked, idx);
        }

        public void ClearAllRects()
        {
            IVCCoreService_inst.ClearAllRects();
        }

        public bool IsPIPModePresenter(int idx)
        {
            return IVCCoreService_inst.IsRectFocusedInPIPMode(idx);
        }

        /// <summary>
        /// Every field from here on is static, so all instances of the form share it and it keeps
        /// its value for the whole process.
        /// </summary>
        private static int m_general_UI_main_panel_width = 0;
        private static int m_general_UI_option_panel_width = 0;
        private static int m_general_UI_width = 0;
        private static int m_general_UI_height = 0;
        private static int m_display_mode_button_startpos_x = 30;
        private static int m_display_mode_button_startpos_y = 15;
        private static int m_display_mode_button_startpos_x_simple = 5;
        private static int m_display_mode_button_startpos_y_simple = 14;
        private static bool m_is_group_compose_mode_enabled = false;

        private static string base_pos_string = "Edit base position";
        #region main_ui_ enter_leave module

        private static bool m_is_panel_tool_visible = false;
        private static bool m_is_panel_effect_visible = false;

        private static int panelMainUpper_height = 0;
        private static int panelMainLower_height = 0;

        #endregion

        #region mouse_action

        private static bool resizing_left_top_border = false;
        private static bool resizing_top_border = false;
        private static bool resizing_right_top_border = false;
        private static bool resizing_left_border = false;
        private static bool resizing_right_border = false;
        private static bool resizing_left_bottom_border = false;
        private static bool resizing_bottom_border = false;
        private static bool resizing_right_bottom_border = false;

        #endregion

        #region General_UI

        private static int m_current_simple_display_mode_group = 1;
        private static int m_main_UI_displaymode_count = 0;
        /// <summary>
        /// Starts at -1 and is compared against MainWindowMode values cast to int.
        /// </summary>
        private static int m_currentDisplaymode = -1;

        private static int m_currentFlickerSetting = 0;
        private static int m_previousFlickerSetting = 0;

        private static int m_render_video_width = 996;
        private static int m_render_video_height = 503;

        #endregion

        private static bool m_enable_mirror = false;

        private static bool m_connected_to_LAN = false; //flag to record "is connected to camera through LAN" or not
        private static string m_lan_camera_ip = ""; //IP of LAN camera

        private static int m_actual_width = 0; //resolution width
        private static int m_actual_height = 0; //resolution height

        private static bool m_beamforming_available = false;

        private static bool m_true_exit = false;

        private static bool m_enable_speaker_mode = false;
        private static bool m_enable_single_speaker_mode = false;
        private static bool m_is_single_speaker_mode = false;

        #region Preset
        private static int m_preset_custom_id = 0;
        private static int m_previous_preset_id = 0;

        private static bool m_check_preset_name = true;
        private static bool m_apply_custom_value = true;

        #endregion

        private static bool m_enable_system_tray = false;

        #region rects

        private static bool m_rect_transforming = false;
        private static bool m_auto_detect_enabled = false;
        private static bool m_auto_detect_tracking_enabled = false;

        #endregion

        private static bool m_enter_edit_base_mode = false;
        private static bool m_is_manual_focus_mode = false;

        #region FOV_for_360_camera
        private static bool m_is_360_fov = false;
        private static bool m_is_vfov_adjustable = true;

        #endregion

        /// <summary>
        /// InitFocusModeParam multiplies and divides the width by this ratio, so there it cancels
        /// out.
        /// </summary>
        private static float m_video_ratio = 0.25f;

        #region context_menu_offset
        private static int m_context_menu_offset = 0;
        #endregion


        #region FOV_for_180_camera
        /// <summary>
        /// FOV setting ids start at 2, the same fov_id InitFocusModeParam uses when no ROI set is
        /// read.
        /// </summary>
        private static int m_pre_FOV_setting = 2;
        private static int m_current_FOV_setting = 2;

        private static int m_FOV1_value = 0;
        private static int m_FOV2_value = -256;
        private static int m_FOV3_value = 256;
        private static int m_180_crop_y_offset = 0;
        #endregion

        private static int m_previous_base_position_offset = 0;
        /// <summary>
        /// Holds the pixel base-position offset computed in InitFocusModeParam; 0 when the stored
        /// ratio is 0.
        /// </summary>
        private static int m_current_base_position_offset = 0;

        private static bool m_is_simple_UI = false;
        /// <summary>
        /// Gates all mouse forwarding and rect picking; within this file only InitFocusModeParam
        /// sets it.
        /// </summary>
        private static bool m_first_frame_arrived = false;

        #region auto_detect_resource
        private static int m_NotifyAnimation_idx = 0;

        private static int m_auto_detect_light_times = 9;
        private static int m_auto_detect_face_scan_idx = 0;
        #endregion

        private static string camera_fw_version = "";
        private static string camera_vid = "";
        private static string camera_pid = "";
        private static string customer_name = "";
        private static bool m_use_camera_gamma = true;
        private static int roi_min = 0;
        private static int roi_max = 0;
        private static int beamforming_ms = 0;
        private static int speaker_ms = 0;
        private static int min_rect_side_length = 0;
        private static int max_detect_rect_side_length = 0;
        private static int auto_fit_rect_width_pixels = 0;
        private static int beamforming_tolerance = 0;
        private static int detect_interval = 0;
        private static float detect_conf_threshold = 0f;
        private static float detect_overlap_ratio = 0f;
        private static int detect_remove_threshold = 0;
        private static float max_stretch_ratio = 0f;
        private static int track_type = 0;
        private static int doa_pull_source = 0;
        private static int doa_offset = 0;
        private static bool grid_mode_roi_merge = true;
        private static bool flip_doa = false;
        private static bool track_all = false;
        private static bool enable_statistics_voa = false;
        private static bool hide_powered_by = true;
        private static bool hide_update = false;
        private static bool direct_link = true;
        private static bool auto_download_update = true;
        private static bool show_manual_tab = true;
        private static int statistics_voa_threshold = 3;
        private static float face_enalrge_ratio = 0f;
        private static int transition_frame_count = 0;
        private static float video_pan_weight = 0f;
        private static bool always_trans_speaker_mode = false;
        private static bool m_new_detect_layout = false;
        private static bool m_new_detect_layout_button_enable = false;
        private static bool m_mouse_enter_new_detect = false;
        private static bool m_mouse_enter_new_tracking = false;
        private static float min_src_height_scale = 0f;
        private static int presenter_mode_presenter_size = 1;
        private static int m_enabled_display_mode_max_group = 0;
        private static int m_qos_level = 3;
        private static bool m_render_error_showed = false;
        private static bool m_force_enable_doa = false;
        private static bool m_force_disable_doa = false;
        /// <summary>
        /// Written by the edit-window right-click hit test and StartTransform, and read by the rect
        /// menu click handlers.
        /// </summary>
        private static bool found_rect_is_tracked = false;
        private static bool found_rect_is_detect = false;
        private static int found_rect_idx = 0;
    }

    /// <summary>
    /// Samples total CPU time once a second and keeps sliding one-minute and three-minute windows.
    /// It asks the form to degrade quality when the one-minute average reaches 40% and to upgrade
    /// when the three-minute average falls below 30%.
    /// </summary>
    class CPUMonitor
    {
        private bool cpu_counter_init = false;
        private PerformanceCounter cpu_counter = null;
        private System.Windows.Forms.Timer cpu_monitor_timer = null;

        private Queue<float> cpu_usage_queue_one_min = new Queue<float>();
        private Queue<float> cpu_usage_queue_three_min = new Queue<float>();
        private float last_cpu_usage_average = 0f;

        public CPUMonitor()
        {
            // If the counter or timer cannot be set up, a started timer is stopped and
            // cpu_counter_init stays false, so ticks do nothing.
            try
            {
                cpu_counter = new PerformanceCounter("Processor", "% Processor Time", "_Total");

                cpu_monitor_timer = new System.Windows.Forms.Timer();
                // A Windows Forms timer raises Tick through the message loop of the thread that
                // created it, so the calls into the form run there.
                cpu_monitor_timer.Interval = 1000;
                cpu_monitor_timer.Tick += on_cpu_monitor_timer_ticks;
                cpu_monitor_timer.Start();

                cpu_counter_init = true;
            }
            catch (Exception e)
            {
                if (cpu_monitor_timer != null && cpu_monitor_timer.Enabled)
                {
                    cpu_monitor_timer.Stop();
                }

                cpu_counter_init = false;
                Cupola360Studio.static_inst.DebugPrint(e.Message);
            }
        }

        ~CPUMonitor()
        {
            if (cpu_monitor_timer != null && cpu_monitor_timer.Enabled)
            {
                cpu_monitor_timer.Stop();
            }
        }

        private void on_cpu_monitor_timer_ticks(Object sender, EventArgs e)
        {
            if (cpu_counter_init)
            {
                // The first NextValue call on this counter returns 0, so the windows begin with
                // one 0 sample.
                float current_cpu_usage = cpu_counter.NextValue();

                cpu_usage_queue_one_min.Enqueue(current_cpu_usage);
                cpu_usage_queue_three_min.Enqueue(current_cpu_usage);

                // -1 marks a window that is not yet full. An average is taken only at 60 or 180
                // samples, and then the oldest sample is dropped, so each later tick slides the
                // window by one.
                float cpu_usage_average_one_min = -1f;
                float cpu_usage_average_three_min = -1f;

                if (cpu_usage_queue_one_min.Count >= 60)
                {
                    cpu_usage_average_one_min = cpu_usage_queue_one_min.Average();
                    cpu_usage_queue_one_min.Dequeue();
                }

                if (cpu_usage_queue_three_min.Count >= 180)
                {
                    cpu_usage_average_three_min = cpu_usage_queue_three_min.Average();
                    cpu_usage_queue_three_min.Dequeue();
                }

                // Example: after 60 ticks averaging 45%, a degrade is requested and both windows
                // are cleared, so the next degrade needs another full minute and an upgrade three.
                // The degrade check runs first and wins when both tests hold.
                if (cpu_usage_average_one_min >= 40f)
                {
                    bool do_degrade = Cupola360Studio.static_inst.OnQoSDegrade();

                    if (do_degrade)
                    {
                        Cupola360Studio.static_inst.DebugPrint("CPU usage over 40% in last 1 mins. Do degrade.");
                    }

                    cpu_usage_queue_one_min.Clear();
                    cpu_usage_queue_three_min.Clear();
                }
                else if (cpu_usage_average_three_min < 30f && cpu_usage_average_three_min != -1f)
                {
                    bool do_upgrade = Cupola360Studio.static_inst.OnQoSUpgrade();

                    if (do_upgrade)
                    {
                        Cupola360Studio.static_inst.DebugPrint("CPU usage under 30% in last 3 mins. Do upgrade.");
                    }

                    cpu_usage_queue_one_min.Clear();
                    cpu_usage_queue_three_min.Clear();
                }
            }
        }
    }
}
