/*
 * Connects the form to a camera, switches display modes, and moves between the simple and normal
 * layouts. A background thread tries the USB camera first, then a LAN camera found by direct-mode
 * ping or mDNS probe, and posts each state to the UI thread through the delegate fields with
 * BeginInvoke. Each mode button click first ends any rect transform, then updates the button row,
 * the overlay window and the core, setting the core's display mode last. Entering the simple UI
 * saves the normal sizes in static fields, and leaving it restores them. The docked navigator form
 * is placed again over the video panel after every move, resize or layout change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using IVCCoreCLR;
using Timer = System.Windows.Forms.Timer;

namespace Cupola360_Studio
{
    public partial class Cupola360Studio : Form
    {
        /// <summary>
        /// CPUMonitor calls DebugPrint and the QoS methods through this field, so it must be set
        /// before a CPUMonitor is created.
        /// </summary>
        public static Cupola360Studio static_inst;
        private const int WS_MINIMIZEBOX = 0x20000;

        /// <summary>
        /// The video core; connection, display modes, rect drawing and mouse input all go through
        /// it.
        /// </summary>
        internal IVCCoreService IVCCoreService_inst;
        internal JSONHandler json_handler_inst;
        private EventCallbackImpl EventCallbackImpl_inst;
        private OSC_APIHandler Osc_api_handler_inst;
        private ResourceLoader m_resource_loader;
        private LocalizedStrings m_localized_strings;
        /// <summary>
        /// Gets the same PIP, editing-mode and move-icon changes as the core, so its overlay
        /// follows the rendered view.
        /// </summary>
        private NativeWindow m_WindowCreator;
        /// <summary>
        /// Used only from the search thread, for the direct-mode ping and the mDNS probe.
        /// </summary>
        private CupolaCameraFinder m_camera_finder;
        private FormBackdoor m_form_backdoor;
        /// <summary>
        /// A separate form laid over panelMainLower in screen coordinates; PlaceNavigator positions
        /// it.
        /// </summary>
        private FormNavigator m_form_navigator;
        private CPUMonitor m_cpu_monitor;
        private ToolTip m_ToolTip;

        private Timer m_NotifyAnimation_timer;
        private Timer m_auto_detect_light_timer;
        /// <summary>
        /// Drives the face-scan icon animation; ResumeFaceScanAnimation and PauseFaceScanAnimation
        /// start and stop it.
        /// </summary>
        private Timer m_auto_detect_scan_timer;
        private Timer m_set_ev_timer;
        private Timer m_set_flicker_timer;
        private Timer m_fold_base_button_timer;
        private Queue<float> m_ev_queued_value;
        private Queue<int> m_gamma_queued_value;
        private object m_monitor;

        /// <summary>
        /// DebugPrint stamps each line with the seconds elapsed since this time.
        /// </summary>
        private DateTime m_start_time;
        private DateTime m_resize_time;
        private DateTime m_face_animation_time;
        private Point PanelMouseDownLocation;
        private int last_x_offset = 0;
        private int last_y_offset = 0;
        /// <summary>
        /// SelectModeLayout shows the focus image on the compose button only while compose mode is
        /// selected, and the normal image otherwise.
        /// </summary>
        private Image m_compose_mode_image_focus;
        private Image m_compose_mode_image_normal;
        private string m_current_culture_name = "en-US";
        private bool m_show_studio_update = false;
        private bool m_downloading_update = false;
        private int m_auto_detect_light_idx = 0;
        private int m_notice_steps_done = 0;
        /// <summary>
        /// Saved on entering the simple UI, because MinimumSize is cleared there so the form can
        /// shrink.
        /// </summary>
        private static Size m_general_UI_minimum_size;

        /// <summary>
        /// Reads the stored setting on every access, so it needs json_handler_inst and always
        /// reflects the current stored value.
        /// </summary>
        private bool m_show_wer_form
        {
            get { return json_handler_inst.GetShowWERForm(); }
        }

        /// <summary>
        /// Worker-thread code posts these with BeginInvoke so their targets run on the UI thread;
        /// for UVCEntry the int is a state code (1 connected, 4 camera error, anything else no
        /// camera), and for UVCRetry it is the attempt number.
        /// </summary>
        private delegate_with_int_val delegate_LANEntry;
        private delegate_with_int_val delegate_UVCEntry;
        private delegate_with_int_val delegate_UVCRetry;
        private delegate_with_bool delegate_enable_buttons;
        private delegate_with_bool delegate_enable_mirror;
        public delegate_with_long delegate_update_latency;
        private delegate_ delegate_update_display_mode;
        private delegate_with_float delegate_show_edit_video_window;
        private delegate_with_int_val delegate_show_base_position_button;
        private delegate_with_int_val delegate_show_fov_button_for_180;
        public delegate_with_two_int_val delegate_update_output_resolution;
        private delegate_ delegate_enter_simple_UI;
        private delegate_ delegate_default_large_navigator;
        private delegate_ delegate_leave_simple_UI;
        private delegate_ delegate_set_init_display_mode;
        private delegate_ delegate_start_auto_detect_light_animation;
        private delegate_ delegate_start_auto_detect_face_animation;
        private delegate_ delegate_stop_auto_detect_face_animation;
        public delegate_with_float delegate_update_input_fps;
        public delegate_with_float delegate_update_output_fps;
        private delegate_with_int_val delegate_show_fw_update;
        private delegate_with_int_val delegate_change_preset_sel;
        private delegate_ delegate_close_main_form;
        public delegate_ delegate_show_wer_form;
        public delegate_ delegate_show_render_error_notify;
        public delegate_ delegate_show_save_roi;
        private delegate_ delegate_show_notification;
        private delegate_ delegate_set_preset_items;

        public void DebugPrint(string text)
        {
            // Seconds are right-aligned in eight characters with three decimals, so 3.14159
            // elapsed prints as "[   3.142] text".
            Console.WriteLine("[{0,8:0.000}] {1}", (DateTime.Now - m_start_time).TotalSeconds, text);
        }

        #region connection

        /// <summary>
        /// Looks for a camera on a worker thread: USB first, then the direct-mode address, then
        /// mDNS. Each attempt first shows the searching state.
        /// </summary>
        private void StartCameraSearch()
        {
            Thread search_thread = new Thread(SearchCamera);
            // A background thread does not keep the process alive, so closing the app during a
            // slow probe does not hang on it.
            search_thread.IsBackground = true;
            search_thread.Start();
        }

        private void SearchCamera()
        {
            // The attempt is posted before the blocking open, so the searching text appears while
            // USB is tried.
            BeginInvoke(delegate_UVCRetry, 1);
            // A working USB camera ends the search here, and LAN is never tried.
            if (IVCCoreService_inst.OpenUVCCamera())
            {
                BeginInvoke(delegate_UVCEntry, 1);
                return;
            }

            BeginInvoke(delegate_UVCRetry, 2);
            // An empty ip means no LAN candidate was found; the check below then reports no
            // camera.
            string ip = "";
            try
            {
                // A camera in direct mode takes priority, and its IP comes from stored settings
                // rather than discovery.
                if (m_camera_finder.TryPingDirectModeCamera())
                {
                    ip = json_handler_inst.GetDirectModeCameraIP();
                    m_connected_camera_name = ip;
                }
                else
                {
                    // Wait blocks this thread until the probe finishes; a failing task surfaces as
                    // an AggregateException, which is why the catch logs GetBaseException.
                    m_camera_finder.ProbeForCupola360Cameras().Wait();
                    List<string> names = m_camera_finder.GetCupolaNameList();
                    if (names.Count > 0)
                    {
                        // When several cameras answer, the first name in the list is used.
                        m_connected_camera_name = names[0];
                        ip = m_camera_finder.GetIPByName(names[0]);
                    }
                }
            }
            catch (Exception e)
            {
                DebugPrint("LAN search failed: " + e.GetBaseException().Message);
            }

            // The open call is skipped for an empty ip, because && stops at the first false test.
            if (ip != "" && IVCCoreService_inst.OpenLANCamera(ip))
            {
                // Set before posting, so LANEntryUpdateUI can show the address in the title.
                m_lan_camera_ip = ip;
                BeginInvoke(delegate_LANEntry, 1);
            }
            else
            {
                // Every LAN failure, whether nothing was found or the open failed, is reported as
                // state 2, which is shown as no camera.
                BeginInvoke(delegate_UVCEntry, 2);
            }
        }

        private void UVCRetryUpdateUI(int attempt)
        {
            // Attempt 1 is the USB try and attempt 2 is the LAN search.
            DebugPrint("Searching for a camera, attempt " + attempt);
            ShowConnectionState(m_localized_strings.msg_searching, false);
        }

        /// <summary>
        /// State 4 comes from OnUVCCameraErrorOccur after a camera error; every value other than 1
        /// and 4 means no camera found.
        /// </summary>
        private void UVCEntryUpdateUI(int state)
        {
            if (state == 1)
            {
                DebugPrint("Connected to USB camera");
                m_connected_to_LAN = false;
                panelConnectionError.Hide();
                pictureBoxUVC.Show();
                EnableControls(true);
            }
            else if (state == 4)
            {
                DebugPrint("Camera not working");
                ShowConnectionState(m_localized_strings.msg_camera_not_working, true);
            }
            else
            {
                DebugPrint("No camera found");
                ShowConnectionState(m_localized_strings.msg_no_camera, true);
            }
        }

        private void LANEntryUpdateUI(int state)
        {
            // Any LAN state other than 1 falls back to the same no-camera screen as USB.
            if (state != 1)
            {
                UVCEntryUpdateUI(2);
                return;
            }
            DebugPrint(string.Format("Connected over LAN to {0} at {1}", m_connected_camera_name, m_lan_camera_ip));
            m_connected_to_LAN = true;
            // The title reads "product - camera name (ip)", so the user can tell which LAN camera
            // is open.
            labelAppName.Text = string.Format("{0} - {1} ({2})", Application.ProductName, m_connected_camera_name, m_lan_camera_ip);
            panelConnectionError.Hide();
            pictureBoxUVC.Hide();
            EnableControls(true);
        }

        /// <summary>
        /// With error false this is the searching state, which shows only text and leaves the
        /// controls as they are.
        /// </summary>
        private void ShowConnectionState(string text, bool error)
        {
            panelConnectionError.Show();
            labelConnectionError.Text = text;
            // centred below the docked navigator, which covers the panel's top quarter of its width
            int centre = panelConnectionError.Width / 2;
            // The icon's top is derived from the panel width, not its height. Example: an 800-wide
            // panel puts the icon at y 240, the label 12 pixels below the icon and Retry 12 pixels
            // below the label.
            pictureBoxConnectionError.Location = new Point(centre - pictureBoxConnectionError.Width / 2, panelConnectionError.Width / 4 + 40);
            labelConnectionError.Location = new Point(centre - labelConnectionError.Width / 2, pictureBoxConnectionError.Bottom + 12);
            buttonRetry.Location = new Point(centre - buttonRetry.Width / 2, labelConnectionError.Bottom + 12);
            // Only the error state shows the icon and Retry, so the user cannot start a second
            // search while one is running.
            pictureBoxConnectionError.Visible = error;
            buttonRetry.Visible = error;
            pictureBoxUVC.Hide();
            if (error)
            {
                EnableControls(false);
            }
        }

        private void buttonRetry_Click(object sender, EventArgs e)
        {
            // Each click starts a new search thread; the first searching state it posts hides this
            // button again.
            StartCameraSearch();
        }

        /// <summary>
        /// Every Edit menu item gets the same value, so enabling turns back on even items that were
        /// off before the error.
        /// </summary>
        private void EnableControls(bool enable)
        {
            panelMainUpper.Enabled = enable;
            panelTools.Enabled = enable;
            panelEffect.Enabled = enable;
            foreach (ToolStripItem item in EditToolStripMenuItem.DropDownItems)
            {
                item.Enabled = enable;
            }
        }

        #endregion

        #region display modes

        /// <summary>
        /// Called at the start of every mode switch, so a rect transform never carries over into
        /// another mode.
        /// </summary>
        private void SetModeStart()
        {
            if (m_rect_transforming)
            {
                EndTransformRect();
            }
        }

        private void ResumeFaceScanAnimation()
        {
            // Restarts the animation only when detection is on and the timer is stopped, always
            // from frame 0.
            if (m_auto_detect_enabled && !m_auto_detect_scan_timer.Enabled)
            {
                m_auto_detect_face_scan_idx = 0;
                pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan[m_auto_detect_face_scan_idx];
                m_auto_detect_scan_timer.Start();
            }
        }

        private void PauseFaceScanAnimation()
        {
            // Puts back the static icon instead of leaving the animation on a mid-frame.
            if (m_auto_detect_enabled && m_auto_detect_scan_timer.Enabled)
            {
                m_auto_detect_face_scan_idx = 0;
                pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan_default;
                m_auto_detect_scan_timer.Stop();
            }
        }

        private void buttonPipMode_Click(object sender, EventArgs e)
        {
            // Clicking the mode that is already active does nothing.
            if (m_currentDisplaymode != (int)MainWindowMode.Mode_PIP)
            {
                SetModeStart();
                m_currentDisplaymode = (int)MainWindowMode.Mode_PIP;
                HidePinOption(true);
                pip_mode_layout();
                EnterFocusManaulMode(false);
                EnableAutoDetectButton();
                EnableNewDetectButtons();
                ResumeFaceScanAnimation();
                IVCCoreService_inst.EnableDrawRect(true);
                // Only PIP passes true here; every other mode turns the overlay's PIP state off.
                m_WindowCreator.EnterPIPMode(true);
                m_WindowCreator.Enable180MoveIcon(false);
                IVCCoreService_inst.SetDisplaymode(DisplayMode.PIPMode);
            }
        }

        /// <summary>
        /// With both speaker variants enabled, a click on the active speaker mode switches between
        /// single and multiple speakers.
        /// </summary>
        private void buttonSpeakerMode_Click(object sender, EventArgs e)
        {
            // A repeat click on the active speaker mode toggles the variant only when both
            // variants are enabled; otherwise it does nothing.
            if (m_currentDisplaymode == (int)MainWindowMode.Mode_Speaker)
            {
                if (m_enable_speaker_mode && m_enable_single_speaker_mode)
                {
                    m_is_single_speaker_mode = !m_is_single_speaker_mode;
                    buttonSpeakerMode.BackgroundImage = m_is_single_speaker_mode ? m_resource_loader.icon_singlespeaker_multiple_normal : m_resource_loader.icon_speaker_multiple_normal;
                    IVCCoreService_inst.SetDisplaymode(m_is_single_speaker_mode ? DisplayMode.SingleSpeakerMode : DisplayMode.SpeakerMode);
                }
                return;
            }
            // Entering speaker mode from another mode keeps the single or multiple variant chosen
            // last.
            SetModeStart();
            m_currentDisplaymode = (int)MainWindowMode.Mode_Speaker;
            HidePinOption(true);
            speaker_mode_layout();
            EnterFocusManaulMode(false);
            EnableAutoDetectButton();
            EnableNewDetectButtons();
            ResumeFaceScanAnimation();
            IVCCoreService_inst.EnableDrawRect(true);
            m_WindowCreator.EnterPIPMode(false);
            m_WindowCreator.Enable180MoveIcon(false);
            IVCCoreService_inst.SetDisplaymode(m_is_single_speaker_mode ? DisplayMode.SingleSpeakerMode : DisplayMode.SpeakerMode);
        }

        private void buttonTopdownMode_Click(object sender, EventArgs e)
        {
            if (m_currentDisplaymode != (int)MainWindowMode.Mode_Topdown)
            {
                SetModeStart();
                m_currentDisplaymode = (int)MainWindowMode.Mode_Topdown;
                // Top-down maps to the core's Geometric display mode.
                EnterNoRectMode(DisplayMode.Geometric);
                topdown_mode_layout();
            }
        }

        private void button360Mode_Click(object sender, EventArgs e)
        {
            if (m_currentDisplaymode != (int)MainWindowMode.Mode_Panorama)
            {
                SetModeStart();
                m_currentDisplaymode = (int)MainWindowMode.Mode_Panorama;
                // Panorama maps to the core's Equirectangular display mode.
                EnterNoRectMode(DisplayMode.Equirectangular);
                panorama_mode_layout();
            }
        }

        /// <summary>Top-down and panorama draw no rects and offer no detection.</summary>
        private void EnterNoRectMode(DisplayMode mode)
        {
            HidePinOption(true);
            EnterFocusManaulMode(false);
            // These modes offer no detection, so the face-scan animation is paused and the detect
            // buttons are disabled.
            PauseFaceScanAnimation();
            IVCCoreService_inst.EnableDrawRect(false);
            DisableNewDetectButtons();
            m_WindowCreator.EnterPIPMode(false);
            m_WindowCreator.Enable180MoveIcon(false);
            IVCCoreService_inst.SetDisplaymode(mode);
        }

        private Button[] ModeButtons()
        {
            // The order here does not affect layout; positions come from the groups in
            // ChangeDisplayModePos.
            return new[] { buttonComposeMode, buttonFocusMode, buttonDisplayModeBodyfit, buttonDisplayModeAudiofit, buttonGridMode, buttonPipMode, buttonSpeakerMode, buttonTopdownMode, button360Mode };
        }

        private Button ModeButton(int mode)
        {
            switch ((MainWindowMode)mode)
            {
                case MainWindowMode.Mode_Compose: return buttonComposeMode;
                case MainWindowMode.Mode_Focus: return buttonFocusMode;
                case MainWindowMode.Mode_Bodyfit: return buttonDisplayModeBodyfit;
                case MainWindowMode.Mode_Audiofit: return buttonDisplayModeAudiofit;
                case MainWindowMode.Mode_Grid: return buttonGridMode;
                case MainWindowMode.Mode_PIP: return buttonPipMode;
                case MainWindowMode.Mode_Speaker: return buttonSpeakerMode;
                case MainWindowMode.Mode_Topdown: return buttonTopdownMode;
                // Mode_Panorama and every id not listed above map to the 360 button.
                default: return button360Mode;
            }
        }

        /// <summary>
        /// Marks the selected mode button; the detect section is shown for the modes that find
        /// people, the mirror for every mode.
        /// </summary>
        private void SelectModeLayout(Button selected)
        {
            foreach (Button button in ModeButtons())
            {
                // The selected button gets the accent border; the others take the form's back
                // colour, so they look borderless.
                button.FlatAppearance.BorderColor = (button == selected) ? m_button_color : BackColor;
            }
            buttonComposeMode.BackgroundImage = (selected == buttonComposeMode) ? m_compose_mode_image_focus : m_compose_mode_image_normal;
            // Focus, top-down and 360 hide the face-scan icon; every other mode shows it.
            bool detect = selected != buttonFocusMode && selected != buttonTopdownMode && selected != button360Mode;
            pictureBoxFaceScan.Visible = detect;
        }

        private void compose_mode_layout() { SelectModeLayout(buttonComposeMode); }
        private void focus_mode_layout() { SelectModeLayout(buttonFocusMode); }
        private void bodyfit_mode_layout() { SelectModeLayout(buttonDisplayModeBodyfit); }
        private void audiofit_mode_layout() { SelectModeLayout(buttonDisplayModeAudiofit); }
        private void grid_mode_layout() { SelectModeLayout(buttonGridMode); }
        private void pip_mode_layout() { SelectModeLayout(buttonPipMode); }
        private void speaker_mode_layout() { SelectModeLayout(buttonSpeakerMode); }
        private void topdown_mode_layout() { SelectModeLayout(buttonTopdownMode); }
        private void panorama_mode_layout() { SelectModeLayout(button360Mode); }

        /// <summary>
        /// Shows the current group of up to three mode buttons in a row, at the simple UI's start
        /// position when that UI is on; the scroll buttons page through the groups.
        /// </summary>
        private void ChangeDisplayModePos()
        {
            // Group values 1 and 2 pick their own lists; any other value picks group 3.
            List<int> group = m_current_simple_display_mode_group == 1 ? m_enabled_display_mode_group1 : (m_current_simple_display_mode_group == 2 ? m_enabled_display_mode_group2 : m_enabled_display_mode_group3);
            int x = m_is_simple_UI ? m_display_mode_button_startpos_x_simple : m_display_mode_button_startpos_x;
            int y = m_is_simple_UI ? m_display_mode_button_startpos_y_simple : m_display_mode_button_startpos_y;

            foreach (Button button in ModeButtons())
            {
                button.Visible = false;
            }
            for (int i = 0; i < group.Count; i++)
            {
                Button button = ModeButton(group[i]);
                // Buttons sit 64 pixels apart. Example: start x 30 puts them at 30, 94 and 158,
                // and the scroll pair at 222, with the down button 28 pixels lower.
                button.Location = new Point(x + i * 64, y);
                button.Visible = true;
            }
            m_main_UI_displaymode_count = group.Count;

            buttonScrollUp.Location = new Point(x + 3 * 64, y);
            buttonScrollDown.Location = new Point(x + 3 * 64, y + 28);
            // The scroll pair appears only when there is more than one group, and each button is
            // disabled at its end of the range.
            buttonScrollUp.Visible = buttonScrollDown.Visible = m_enabled_display_mode_max_group > 1;
            buttonScrollUp.Enabled = m_current_simple_display_mode_group > 1;
            buttonScrollDown.Enabled = m_current_simple_display_mode_group < m_enabled_display_mode_max_group;
        }

        private void buttonScrollUp_Click(object sender, EventArgs e)
        {
            // Already at the first group, the click does nothing.
            if (m_current_simple_display_mode_group > 1)
            {
                m_current_simple_display_mode_group--;
                ChangeDisplayModePos();
            }
        }

        private void buttonScrollDown_Click(object sender, EventArgs e)
        {
            // Already at the last group, the click does nothing.
            if (m_current_simple_display_mode_group < m_enabled_display_mode_max_group)
            {
                m_current_simple_display_mode_group++;
                ChangeDisplayModePos();
            }
        }

        private void HidePinOption(bool hide)
        {
            pinToolStripMenuItem.Visible = !hide;
        }

        private void EnterFocusManaulMode(bool enter)
        {
            m_is_manual_focus_mode = enter;
            // Editing mode 2 is manual focus and 0 is none; the 360 flag goes along so the overlay
            // handles the seam.
            m_WindowCreator.SetEditingMode(enter ? 2 : 0, m_is_360_fov);
        }

        #endregion

        #region window

        private Control[] BorderPanels()
        {
            return new Control[] { panelLeftBorder, panelRightBorder, panelTopBorder, panelBottomBorder };
        }

        /// <summary>
        /// The simple UI keeps only the title bar and a row of mode buttons; the normal sizes are
        /// kept to come back to.
        /// </summary>
        private void EnterSimpleUI()
        {
            // Without this guard, a second call would overwrite the saved normal sizes with the
            // simple ones.
            if (m_is_simple_UI)
            {
                return;
            }
            // The normal sizes are saved before anything is hidden or resized.
            m_general_UI_width = Width;
            m_general_UI_height = Height;
            m_general_UI_main_panel_width = panelMain.Width;
            m_general_UI_option_panel_width = panelOptions.Width;
            m_general_UI_minimum_size = MinimumSize;
            panelMainUpper_height = panelMainUpper.Height;
            panelMainLower_height = panelMainLower.Height;
            m_is_simple_UI = true;

            menuStrip.Hide();
            panelOptions.Hide();
            panelMainLower.Hide();
            foreach (Control border in BorderPanels())
            {
                border.Hide();
            }
            m_form_navigator.Hide();
            pictureBoxSimpleUI.Image = m_resource_loader.icon_enlarge_normal;
            ChangeDisplayModePos();
            // Cleared first, because WinForms raises any Size below MinimumSize, which would block
            // the 300-pixel width.
            MinimumSize = Size.Empty;
            // The height fits only the title bar and the mode button row.
            Size = new Size(300, panelTitle.Height + panelMainUpper_height);
        }

        private void LeaveSimpleUIAndResizing()
        {
            // Leaving when already in the normal UI does nothing, so the saved sizes are not
            // reapplied.
            if (!m_is_simple_UI)
            {
                return;
            }
            m_is_simple_UI = false;

            menuStrip.Show();
            panelOptions.Show();
            panelMainLower.Show();
            foreach (Control border in BorderPanels())
            {
                border.Show();
            }
            // The minimum is restored before the size, so the saved normal size is applied as it
            // was.
            MinimumSize = m_general_UI_minimum_size;
            Size = new Size(m_general_UI_width, m_general_UI_height);
            panelOptions.Width = m_general_UI_option_panel_width;
            pictureBoxSimpleUI.Image = m_resource_loader.icon_shrink_normal;
            ChangeDisplayModePos();
            m_form_navigator.Show();
            // Runs after m_is_simple_UI is cleared, since PlaceNavigator returns early in the
            // simple UI.
            PlaceNavigator(m_form_navigator.large);
        }

        private void pictureBoxSimpleUI_Click(object sender, EventArgs e)
        {
            if (m_is_simple_UI)
            {
                LeaveSimpleUIAndResizing();
            }
            else
            {
                EnterSimpleUI();
            }
        }

        /// <summary>Puts the docked navigator over the video panel.</summary>
        private void PlaceNavigator(bool large)
        {
            // PointToScreen needs a window handle, and in the simple UI the navigator is hidden,
            // so there is nothing to place.
            if (m_form_navigator == null || !IsHandleCreated || m_is_simple_UI)
            {
                return;
            }
            // The navigator is its own form, so the panel's origin is converted to screen
            // coordinates.
            Point location = panelMainLower.PointToScreen(Point.Empty);
            m_form_navigator.UpdateFormVCDesktopLocationandSize(location.X, location.Y, panelMainLower.Width, panelMainLower.Height, 0, large);
            m_form_navigator.BringToFront();
        }

        public void MergeNavigatorToMainForm(bool merge)
        {
            // As an owned form, the navigator stays above this form and is minimized with it.
            m_form_navigator.Owner = this;
            m_form_navigator.SetMerged(merge);
            PlaceNavigator(m_form_navigator.large);
        }

        private void DefaultLargeNavigatorEnabled()
        {
            PlaceNavigator(true);
        }

        private void Cupola360Studio_MoveOrResize(object sender, EventArgs e)
        {
            // Every move or resize places the navigator again at its current size.
            PlaceNavigator(m_form_navigator.large);
        }

        /// <summary>Folds or unfolds the tools section under its header.</summary>
        private void buttonLessTools_Click(object sender, EventArgs e)
        {
            // The new state is taken from the panel's actual visibility, not from the stored flag.
            m_is_panel_tool_visible = !panelTools.Visible;
            panelTools.Visible = m_is_panel_tool_visible;
            buttonLessTools.Image = m_is_panel_tool_visible ? m_resource_loader.icon_expand_less : m_resource_loader.icon_expand_more;
        }

        private void buttonLessEffect_Click(object sender, EventArgs e)
        {
            m_is_panel_effect_visible = !panelEffect.Visible;
            panelEffect.Visible = m_is_panel_effect_visible;
            buttonLessEffect.Image = m_is_panel_effect_visible ? m_resource_loader.icon_expand_less : m_resource_loader.icon_expand_more;
        }

        private void pictureBoxMinimize_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        private void pictureBoxMaximize_Click(object sender, EventArgs e)
        {
            // Each click toggles between maximized and normal, and the icon shows the action the
            // next click will take.
            bool maximize = WindowState != FormWindowState.Maximized;
            WindowState = maximize ? FormWindowState.Maximized : FormWindowState.Normal;
            pictureBoxMaximize.Image = maximize ? m_resource_loader.icon_restore : m_resource_loader.icon_maximize;
        }

        private void pictureBoxClose_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, so with the tray enabled this only hides the window.
            Close();
        }

        /// <summary>
        /// With the tray on, closing only hides the window until exit is chosen; a real close keeps
        /// the effect values and tracking state for the next start.
        /// </summary>
        private void Cupola360Studio_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes by the user are turned into hiding; a close for any other reason, or
            // after exit was chosen, goes through.
            if (m_enable_system_tray && !m_true_exit && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                m_form_navigator.Hide();
                return;
            }
            // Values are saved only on a real close, not when the window is hidden to the tray.
            SaveControlValuesToRegistry();
            // Hidden so the tray icon does not stay behind after the process ends.
            notifyIcon.Visible = false;
        }

        private void restorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Restoring from the tray always comes back in the normal UI, with the navigator
            // shown.
            ShowWindow();
            LeaveSimpleUIAndResizing();
            m_form_navigator.Show();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Delegate_close_this();
        }

        private void Delegate_close_this()
        {
            // Set before Close, so FormClosing lets this close through instead of hiding to the
            // tray.
            m_true_exit = true;
            Close();
        }

        #endregion
    }
}
