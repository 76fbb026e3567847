/*
 * Sets up the main window and switches its display modes. The constructor reads the GPU flag from
 * the per-user registry key and picks a config folder. It then creates the core service, its event
 * callback and the UI-update delegates, and applies fonts, presets, speaker-mode flags, timers,
 * images, ranges and the language menu. It ends by starting a worker thread that calls
 * Client_online. SetInitDisplay is bound to delegate_set_init_display_mode rather than called
 * here. It builds the enabled-mode list and picks the starting mode by calling that mode's click
 * handler, then splits the list into groups of three and applies the simple-UI and tracking start
 * state. Each mode click handler returns at once when m_currentDisplaymode already holds its mode.
 * Otherwise it ends any rect transform, records the new mode and updates the layout, detect
 * buttons, face-scan timer, native window and core display mode.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Net.NetworkInformation;
using IVCCoreCLR;
using System.Collections.Concurrent;
using Microsoft.Win32;
using Timer = System.Windows.Forms.Timer;

namespace Cupola360_Studio
{
    public partial class Cupola360Studio : Form
    {
        // data members
        private readonly string custom_config_path = string.Format("{0}\\{1}\\Custom config.json", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), typeof(Program).Assembly.GetName().Name);
        /// <summary>
        /// The presets file sits in the same per-user AppData folder as the custom config, and the
        /// constructor passes this path to ReadPresets.
        /// </summary>
        private readonly string presets_path = string.Format("{0}\\{1}\\Presets.json", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), typeof(Program).Assembly.GetName().Name);

        /// <summary>
        /// Ordered list of enabled MainWindowMode values, cast to int. SetInitDisplay rebuilds it
        /// in a fixed order: compose, focus, bodyfit, audiofit, grid, PIP, speaker, topdown,
        /// panorama.
        /// </summary>
        private List<int> m_enabled_display_mode_list = new List<int>();
        /// <summary>
        /// The three groups hold consecutive slices of at most three modes each from the list
        /// above. For example, 7 enabled modes give group1 3, group2 3 and group3 1. A tenth or
        /// later mode lands in no group.
        /// </summary>
        private List<int> m_enabled_display_mode_group1 = new List<int>();
        private List<int> m_enabled_display_mode_group2 = new List<int>();
        private List<int> m_enabled_display_mode_group3 = new List<int>();

        /// <summary>
        /// Separate from m_ToolTip. The constructor sets its popup, initial and reshow delays.
        /// </summary>
        private ToolTip mouse_tips = new ToolTip();

        /// <summary>
        /// Default accent colour. The constructor replaces it through changeButtonColor before any
        /// button styling shown here reads it.
        /// </summary>
        private Color m_button_color = Color.FromArgb(126, 211, 33);
        private string m_connected_camera_name = "";

        /// <summary>
        /// Order matters in this constructor. Registry and core setup come first, then
        /// InitializeComponent, and only after that the code that touches controls, such as icons,
        /// colours, fonts and images. Last comes a worker thread that runs Client_online(1) and
        /// then NoticeStepDone.
        /// </summary>
        public Cupola360Studio(ResourceLoader loader, JSONHandler json_handler, string culture_name)
        {
            // CreateSubKey opens the per-user key, or creates it when absent. use_gpu defaults to
            // 1 on first run. The (int) cast throws if the stored value is not a DWORD.
            RegistryKey key_hw_acc = Registry.CurrentUser.CreateSubKey(string.Format("Software\\PRILALOR\\{0}", typeof(Program).Assembly.GetName().Name));
            int hw_acc = (int)key_hw_acc.GetValue("use_gpu", 1);

            // Assigned early because FormNavigator and many images further down are read from the
            // resource loader.
            m_resource_loader = loader;
            m_start_time = DateTime.Now;
            m_resize_time = DateTime.Now;

            json_handler_inst = json_handler;
            m_WindowCreator = new NativeWindow();

            // core service
            String config_path = "";
            // Config folder choice. If the custom config file exists, the AppData app folder is
            // used. Otherwise the Documents app folder is used if it exists. Failing both, an
            // empty path goes to the core service.
            if (File.Exists(custom_config_path))
            {
                config_path = string.Format("{0}\\{1}\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), typeof(Program).Assembly.GetName().Name);
            }
            else
            {
                string bin_path = string.Format("{0}\\{1}\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal), typeof(Program).Assembly.GetName().Name);
                if (Directory.Exists(bin_path))
                {
                    config_path = bin_path;
                }
            }

            // Hardware acceleration is requested only when the registry flag is positive and the
            // JSON enables perspective projection. Either one being off passes false.
            IVCCoreService_inst = new IVCCoreService(typeof(Program).Assembly.GetName().Name, config_path, hw_acc > 0 && json_handler_inst.GetEnablePerspectiveProjection());
            EventCallbackImpl_inst = new EventCallbackImpl();
            Osc_api_handler_inst = new OSC_APIHandler();

            // The callback object is registered with the core right after both are created, before
            // any forms or controls exist.
            IVCCoreService_inst.SetEventCallbackPtr(EventCallbackImpl_inst);

            // Publishes this instance through a static field before any timers or threads are set
            // up.
            static_inst = this;
            m_cpu_monitor = new CPUMonitor();

            // init callback delegate
            delegate_LANEntry = new delegate_with_int_val(LANEntryUpdateUI);
            // Each UI-update method is wrapped once in a delegate field that other code can use,
            // for example with Invoke. The constructor itself never calls SetInitDisplay; it is
            // only bound to delegate_set_init_display_mode.
            delegate_UVCEntry = new delegate_with_int_val(UVCEntryUpdateUI);
            delegate_UVCRetry = new delegate_with_int_val(UVCRetryUpdateUI);
            delegate_enable_buttons = new delegate_with_bool(EnableControls);
            delegate_enable_mirror = new delegate_with_bool(EnableMirror);
            delegate_update_latency = new delegate_with_long(updateBackdoorLatancy);
            delegate_update_display_mode = new delegate_(ChangeDisplayModePos);
            delegate_show_edit_video_window = new delegate_with_float(ShowEditVideoWindow);
            delegate_show_base_position_button = new delegate_with_int_val(ShowBasePositionButton);
            delegate_show_fov_button_for_180 = new delegate_with_int_val(ShowFovButtonFor180Camera);
            delegate_update_output_resolution = new delegate_with_two_int_val(updateBackdoorOutputResolution);
            delegate_enter_simple_UI = new delegate_(EnterSimpleUI);
            delegate_default_large_navigator = new delegate_(DefaultLargeNavigatorEnabled);
            delegate_leave_simple_UI = new delegate_(LeaveSimpleUIAndResizing);
            delegate_set_init_display_mode = new delegate_(SetInitDisplay);
            delegate_start_auto_detect_light_animation = new delegate_(StartAutoDetectLightAnimation);
            delegate_start_auto_detect_face_animation = new delegate_(StartAutoDetectFaceScanAnimation);
            delegate_stop_auto_detect_face_animation = new delegate_(StopAutoDetectFaceScanAnimation);
            delegate_update_input_fps = new delegate_with_float(updateBackdoorInFPS);
            delegate_update_output_fps = new delegate_with_float(updateBackdoorOutFPS);
            delegate_show_fw_update = new delegate_with_int_val(ShowFWUpdateNotify);
            delegate_change_preset_sel = new delegate_with_int_val(ChangePresetSelection);
            delegate_close_main_form = new delegate_(Delegate_close_this);
            delegate_show_wer_form = new delegate_(ShowWERForm);
            delegate_show_render_error_notify = new delegate_(ShowRenderErrorNotify);
            delegate_show_save_roi = new delegate_(ShowSaveROI);
            delegate_show_notification = new delegate_(ShowNotification);
            delegate_set_preset_items = new delegate_(SetPresetsComboBoxItem);

            // forms
            m_camera_finder = new CupolaCameraFinder();
            // Helper forms are created before InitializeComponent. The navigator gets its split,
            // merge and expand/collapse icons from the resource loader.
            m_form_backdoor = new FormBackdoor();
            m_form_navigator = new FormNavigator(m_resource_loader.icon_split_window, m_resource_loader.icon_merge_window, m_resource_loader.icon_expand_more, m_resource_loader.icon_expand_less);

            // initial key values
            key_hw_acc.SetValue("use_gpu", IVCCoreService_inst.GetOpenCLEnabled() ? 1 : 0);
            // The OpenCL state reported by the core is written back. If the core reports OpenCL
            // off, 0 is stored, and the next start passes false for hardware acceleration whatever
            // the JSON says.
            key_hw_acc.Close();

            // init components
            InitializeComponent();

            // set icon
            string icon_path = "./icon_128pt.ico";
            // The relative icon path is resolved against the current working directory. When the
            // file is not there, both the form and the tray icon fall back to the executable's
            // associated icon.
            if (System.IO.File.Exists(icon_path))
            {
                this.Icon = new Icon(icon_path);
                notifyIcon.Icon = new Icon(icon_path);
            }
            else
            {
                this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }

            // default button color
            changeButtonColor(255, 107, 0);

            // menu strip renderers
            menuStrip.Renderer = new BrowserMenuRenderer();
            // Both context menus share the same submenu colour table, while the main menu strip
            // uses its own renderer.
            rectContextMenu.Renderer = new ToolStripProfessionalRenderer(new submenuColorTable());
            globalContextMenu.Renderer = new ToolStripProfessionalRenderer(new submenuColorTable());

            // tool tip for mouse hover events
            m_ToolTip = new ToolTip();

            // disable panelOptions's scroll Bar
            this.panelOptions.HorizontalScroll.Enabled = false;
            // Horizontal scrolling is turned off before AutoScroll is enabled, so panelOptions
            // only scrolls vertically.
            this.panelOptions.HorizontalScroll.Visible = false;
            this.panelOptions.HorizontalScroll.Maximum = 0;
            this.panelOptions.AutoScroll = true;

            // Kept for logging and for later language decisions, alongside the localized strings
            // loaded below.
            m_current_culture_name = culture_name;
            DebugPrint("current studio version: " + Application.ProductVersion);
            DebugPrint("current system language: " + m_current_culture_name);

            m_localized_strings = json_handler_inst.GetLocalizedStrings();
            // If the named family is not installed, Font substitutes a default family, so a Name
            // of "Microsoft Sans Serif" is taken to mean the family is missing. A font_style that
            // really is "Microsoft Sans Serif" is also treated as missing.
            using (Font font = new Font(m_localized_strings.font_style, 9f, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                if (string.Compare("Microsoft Sans Serif", font.Name, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    ChangeFormsFont(m_localized_strings.font_style);
                }
                else
                {
                    DebugPrint("Assigned font doesn't exist in this platform: " + m_localized_strings.font_style);
                    // In this branch only the stored name changes; ChangeFormsFont is not called,
                    // so controls keep their designer fonts.
                    m_localized_strings.font_style = "Yu Gothic UI";
                }
            }

            // The direction-of-arrival offset from JSON is passed to the core before any display
            // mode is chosen.
            IVCCoreService_inst.SetVoiceAngleOffset(json_handler_inst.GetDOAoffset());
            m_enable_system_tray = json_handler_inst.GetEnableSystemTray();

            // read custom config
            json_handler_inst.GetVFOVvalues(ref m_FOV1_value, ref m_FOV2_value, ref m_FOV3_value);

            // read presets
            json_handler_inst.ReadPresets(presets_path);

            // display modes
            m_enable_speaker_mode = json_handler_inst.GetEnableSpeakerMode();
            // The three speaker flags decide both which speaker modes are offered and which
            // speaker button icon is shown below.
            m_enable_single_speaker_mode = json_handler_inst.GetEnableSingleSpeakerMode();
            m_is_single_speaker_mode = json_handler_inst.GetIsSingleSpeakerMode();
            // With multi-speaker disabled but single-speaker enabled, single-speaker is forced on,
            // whatever the stored JSON value.
            if (!m_enable_speaker_mode && m_enable_single_speaker_mode)
            {
                m_is_single_speaker_mode = true;
            }

            // These run after the speaker flags and localized strings are loaded, which is the
            // state they work from.
            ChangeDisplayModePos();
            ChangeControlTextName();
            SetBackdoorDefaultValues();

            m_compose_mode_image_focus = m_resource_loader.icon_compose_focus;
            m_compose_mode_image_normal = m_resource_loader.icon_compose_normal;

            // create timers
            m_NotifyAnimation_timer = new Timer();
            // Intervals in milliseconds: notification animation at 83 (about 12 frames per
            // second), light animation at 10, face scan at 41 (about 24 frames per second).
            // WinForms timers tick on the UI thread.
            m_NotifyAnimation_timer.Interval = 83;
            m_NotifyAnimation_timer.Tick += new EventHandler(NotifyAnimation);

            m_auto_detect_light_timer = new Timer();
            m_auto_detect_light_timer.Interval = 10;
            m_auto_detect_light_timer.Tick += new EventHandler(AutoDetectLightAnimation);

            m_auto_detect_scan_timer = new Timer();
            m_auto_detect_scan_timer.Interval = 41;
            m_auto_detect_scan_timer.Tick += new EventHandler(AutoDetectFaceScanAnimation);

            m_set_ev_timer = new Timer();
            m_set_ev_timer.Interval = 1000;
            m_set_ev_timer.Tick += new EventHandler(SetEVOnTrackbarValueChanged);
            // The EV and flicker timers start enabled and tick once a second from construction on.
            // The fold timer is only started at the end of SetInitDisplay.
            m_set_ev_timer.Enabled = true;

            m_set_flicker_timer = new Timer();
            m_set_flicker_timer.Interval = 1000;
            m_set_flicker_timer.Tick += new EventHandler(SetFlickerValue);
            m_set_flicker_timer.Enabled = true;

            m_fold_base_button_timer = new Timer();
            m_fold_base_button_timer.Interval = 3000;
            // After 3000 ms, FoldBasePosition runs on the UI thread.
            m_fold_base_button_timer.Tick += new EventHandler(FoldBasePosition);

            // queued values
            m_ev_queued_value = new Queue<float>();
            // Queues for pending EV and gamma values, with m_monitor as the object meant for
            // locking around them.
            m_gamma_queued_value = new Queue<int>();
            m_monitor = new object();

            // set mouse event tips
            mouse_tips.AutoPopDelay = 1000;
            // Hover tips wait one second before showing, hide after one second, and reshow after
            // half a second.
            mouse_tips.InitialDelay = 1000;
            mouse_tips.ReshowDelay = 500;

            buttonComposeMode.BackgroundImage = m_compose_mode_image_normal;
            buttonFocusMode.BackgroundImage = m_resource_loader.icon_manualfit_normal;
            buttonGridMode.BackgroundImage = m_resource_loader.icon_grid_normal;
            buttonPipMode.BackgroundImage = m_resource_loader.icon_present_normal;
            // Speaker icon choice: both speaker modes enabled gives the multiple variant, in its
            // single or multi form. Only multi-speaker gives the plain speaker icon. In every
            // other case, including neither enabled, the single-speaker icon is used.
            if (m_enable_speaker_mode && m_enable_single_speaker_mode)
            {
                if (m_is_single_speaker_mode)
                {
                    buttonSpeakerMode.BackgroundImage = m_resource_loader.icon_singlespeaker_multiple_normal;
                }
                else
                {
                    buttonSpeakerMode.BackgroundImage = m_resource_loader.icon_speaker_multiple_normal;
                }
            }
            else if (m_enable_speaker_mode)
            {
                buttonSpeakerMode.BackgroundImage = m_resource_loader.icon_speaker_normal;
            }
            else
            {
                buttonSpeakerMode.BackgroundImage = m_resource_loader.icon_singlespeaker_normal;
            }
            buttonTopdownMode.BackgroundImage = m_resource_loader.icon_topdown_normal;
            button360Mode.BackgroundImage = m_resource_loader.icon_panorama_normal;
            buttonAutoDetect.Image = m_resource_loader.image_switch_off;
            buttonImageMirror.Image = m_resource_loader.image_switch_off;
            pictureBoxUVC.Image = m_resource_loader.icon_uvc;
            pictureBoxConnectionError.Image = m_resource_loader.icon_error;
            roundedButtonEditBasePosition.Image = m_resource_loader.icon_base_position;
            // The powered-by image is drawn at half opacity.
            pictureBoxPoweredBy.BackgroundImage = SetImageOpacity(m_resource_loader.image_powered_by, 0.5f);
            buttonNotification.BackgroundImage = m_resource_loader.icon_notification_back;
            buttonNotification.Image = m_resource_loader.icon_notification_bell;
            pictureBoxLight.BackgroundImage = m_resource_loader.icon_light_off;
            pictureBoxClose.Image = m_resource_loader.icon_close;
            pictureBoxMaximize.Image = m_resource_loader.icon_maximize;
            pictureBoxMinimize.Image = m_resource_loader.icon_minimize;
            pictureBoxSimpleUI.Image = m_resource_loader.icon_shrink_normal;
            pictureBoxIcon.BackgroundImage = m_resource_loader.icon_app;
            buttonScrollUp.Image = m_resource_loader.icon_expand_less;
            buttonScrollDown.Image = m_resource_loader.icon_expand_more;
            pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan_default;
            buttonResetEffect.Image = m_resource_loader.icon_reset;
            buttonDisplayModeBodyfit.BackgroundImage = m_resource_loader.icon_bodyfit_normal;
            buttonDisplayModeAudiofit.BackgroundImage = m_resource_loader.icon_audiofit_normal;
            pictureBoxAutoTracking.BackgroundImage = m_resource_loader.icon_checkbox_off;

            labelConnectionError.ForeColor = SystemColors.Control;
            labelConnectionError.Text = m_localized_strings.msg_searching;
            // Centres the label horizontally using integer division. For example, a panel width of
            // 400 and label width of 121 give 200 - 60 = 140.
            int text_location_centerX = panelConnectionError.Width / 2 - labelConnectionError.Width / 2;
            labelConnectionError.Location = new System.Drawing.Point(text_location_centerX, labelConnectionError.Location.Y);

            // EV spans -200..200. The gamma range depends on m_use_camera_gamma as it stands at
            // construction: 2..10 when set, otherwise 0..100.
            trackBarEV.SetRange(-200, 200);
            trackBarLighting.SetRange(0, 100);
            trackBar3DNR.SetRange(0, 100);
            if (m_use_camera_gamma)
            {
                trackBarGamma.SetRange(2, 10);
            }
            else
            {
                trackBarGamma.SetRange(0, 100);
            }

            // hide_powered_by and hide_update hide branding and the update and issue-report menu
            // items. Issue reporting can also be hidden separately from JSON.
            if (hide_powered_by)
            {
                panelContainPoweredBy.Hide();
            }
            if (hide_update)
            {
                CheckUpdateToolStripMenuItem.Visible = false;
                issueReportToolStripMenuItem.Visible = false;
            }
            // Here issue reporting is hidden when the JSON turns it off.
            if (!json_handler_inst.GetShowIssueReport())
            {
                issueReportToolStripMenuItem.Visible = false;
            }

            // The navigator is merged into the main form before it is shown.
            MergeNavigatorToMainForm(true);
            m_form_navigator.Show();

            if (json_handler_inst.GetEnableTooltips())
            {
                AddButtonTips();
            }
            if (json_handler_inst.GetDisableAutoFlicker())
            {
                HideAutoFlickerButton();
            }
            // The new detect layout flag is stored because SetInitDisplay later chooses its
            // tracking start path from it.
            m_new_detect_layout = json_handler_inst.GetEnableNewDetectLayout();
            if (m_new_detect_layout)
            {
                ChangeDetectLayout();
            }

            // enable language selector
            int folder_file_count = 0;
            // The customfiles folder must exist under the application base directory, or
            // Directory.GetFiles throws and construction fails.
            string[] file_paths = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "customfiles", "*.json", SearchOption.TopDirectoryOnly);
            foreach (string path in file_paths)
            {
                string file_name = Path.GetFileName(path);
                // Every Localization file gets a menu item, but only non-en-US files are counted.
                // With en-US plus one other file the count is 1, so the menu is hidden even though
                // it holds two items.
                if (file_name.Contains("Localization"))
                {
                    if (!file_name.Contains("en-US"))
                    {
                        folder_file_count += 1;
                    }
                    AddLanguageMenuItem(file_name);
                }
            }

            if (folder_file_count <= 1)
            {
                languageToolStripMenuItem.Visible = false;
            }

            // restore control values from registry
            ChangeControlValuesbyRegistry();
            // Values are restored from the registry first, and then every control starts disabled.
            // The same EnableControls method is bound to delegate_enable_buttons.
            EnableControls(false);

            // The manual tab is shown when show_manual_tab is set; otherwise it keeps its designer
            // visibility.
            if (show_manual_tab)
            {
                manualToolStripMenuItem.Visible = true;
            }

            // Outer height minus client height gives the title bar and borders, and the menu strip
            // is added on top. For example, 700 - 661 + 24 = 63.
            int titlebar_height = (this.Height - this.ClientSize.Height) + menuStrip.Height; // mainform's titlebar + menubar
            m_form_navigator.UpdateFormVCDesktopLocationandSize(DesktopLocation.X, DesktopLocation.Y, panelMainLower.Width, panelMainLower.Height, titlebar_height, false);

            buttonLessEffect.Image = m_resource_loader.icon_expand_more;
            buttonLessTools.Image = m_resource_loader.icon_expand_more;

            // The thread leaves IsBackground at its default of false, so it is a foreground thread
            // and the process waits for it to finish on exit.
            Thread online_thread = new Thread(() =>
            {
                Client_online(1);
                NoticeStepDone();
            });
            online_thread.Start();
        }
        /// <summary>
        /// Stores the accent colour and applies it to press and hover states. Retry, OK and FOV2
        /// also take it as border and text colour, while FOV1, FOV3, AutoTracking and AutoDetect
        /// only get press and hover. SetInitDisplay reads m_button_color for tracking button
        /// styling.
        /// </summary>
        private void changeButtonColor(int r, int g, int b) // gui elements with changable color should call this function in thier constructor
        {
            m_button_color = Color.FromArgb(r, g, b);

            buttonRetry.FlatAppearance.BorderColor = m_button_color;
            buttonRetry.FlatAppearance.MouseDownBackColor = m_button_color;
            buttonRetry.FlatAppearance.MouseOverBackColor = m_button_color;
            buttonRetry.ForeColor = m_button_color;
            
            roundedButtonOK.FlatAppearance.BorderColor = m_button_color;
            roundedButtonOK.FlatAppearance.MouseDownBackColor = m_button_color;
            roundedButtonOK.FlatAppearance.MouseOverBackColor = m_button_color;
            roundedButtonOK.ForeColor = m_button_color;
            
            roundedButtonFOV1.FlatAppearance.MouseDownBackColor = m_button_color;
            roundedButtonFOV1.FlatAppearance.MouseOverBackColor = m_button_color;
            
            roundedButtonFOV2.FlatAppearance.BorderColor = m_button_color;
            roundedButtonFOV2.FlatAppearance.MouseDownBackColor = m_button_color;
            roundedButtonFOV2.FlatAppearance.MouseOverBackColor = m_button_color;
            roundedButtonFOV2.ForeColor = m_button_color;

            roundedButtonFOV3.FlatAppearance.MouseDownBackColor = m_button_color;
            roundedButtonFOV3.FlatAppearance.MouseOverBackColor = m_button_color;

            roundedButtonAutoTracking.FlatAppearance.MouseDownBackColor = m_button_color;
            roundedButtonAutoTracking.FlatAppearance.MouseOverBackColor = m_button_color;

            roundedButtonAutoDetect.FlatAppearance.MouseDownBackColor = m_button_color;
            roundedButtonAutoDetect.FlatAppearance.MouseOverBackColor = m_button_color;
        }
        /// <summary>
        /// Must run after m_is_360_fov and m_beamforming_available are known, since topdown and
        /// audiofit depend on them. Calling it again rebuilds the lists and groups from scratch.
        /// </summary>
        private void SetInitDisplay()
        {
            int default_display_mode = json_handler_inst.GetDefaultDisplayMode();
            bool enable_compose = (json_handler_inst.GetEnableGridComposeMode() || json_handler_inst.GetEnableGroupComposeMode());
            bool enable_focus = json_handler_inst.GetEnableFocusMode();
            bool enable_grid = json_handler_inst.GetEnableGridMode();
            bool enable_presentation = json_handler_inst.GetEnablePresentationMode();
            // Speaker counts as enabled when either speaker flag is set. Topdown also needs a
            // 360-degree field of view, and audiofit also needs beamforming.
            bool enable_speaker = (m_enable_speaker_mode || m_enable_single_speaker_mode);
            bool enable_topdown = (json_handler_inst.GetEnableTopdownMode()) && m_is_360_fov;
            bool enable_panorama = json_handler_inst.GetEnablePanoramaMode();
            bool enable_bodyfit = json_handler_inst.GetEnableBodyfitMode();
            bool enable_audiofit = json_handler_inst.GetEnableAudiofitMode() && m_beamforming_available;
            bool determine_display_mode = false;

            // Clearing the list and all groups first stops a repeated call from adding duplicates.
            m_enabled_display_mode_list.Clear();

            m_enabled_display_mode_max_group = 0;
            m_enabled_display_mode_group1.Clear();
            m_enabled_display_mode_group2.Clear();
            m_enabled_display_mode_group3.Clear();

            // The order of these checks fixes both the list order and which group each mode lands
            // in.
            if (enable_compose)
            {
                m_enabled_display_mode_list.Add((int)MainWindowMode.Mode_Compose);
                if (default_display_mode == (int)MainWindowMode.Mode_Compose)
                {
                    // The click handler does nothing if m_currentDisplaymode already equals this
                    // mode.
                    buttonComposeMode_Click(this, new EventArgs());
                    determine_display_mode = true;
                }
            }
            if (enable_focus)
            {
                m_enabled_display_mode_list.Add((int)MainWindowMode.Mode_Focus);
                if (default_display_mode == (int)MainWindowMode.Mode_Focus)
                {
                    buttonFocusMode_Click(this, new EventArgs());
                    determine_display_mode = true;
                }
            }
            if (enable_bodyfit)
            {
                m_enabled_display_mode_list.Add((int)MainWindowMode.Mode_Bodyfit);
                if (default_display_mode == (int)MainWindowMode.Mode_Bodyfit)
                {
                    buttonDisplayModeBodyfit_Click(this, new EventArgs());
                    determine_display_mode = true;
                }
            }
            if (enable_audiofit)
            {
                m_enabled_display_mode_list.Add((int)MainWindowMode.Mode_Audiofit);
                if (default_display_mode == (int)MainWindowMode.Mode_Audiofit)
                {
                    buttonDisplayModeAudiofit_Click(this, new EventArgs());
                    determine_display_mode = true;
                }
            }
            if (enable_grid)
            {
                m_enabled_display_mode_list.Add((int)MainWindowMode.Mode_Grid);
                if (default_display_mode == (int)MainWindowMode.Mode_Grid)
                {
                    buttonGridMode_Click(this, new EventArgs());
                    determine_display_mode = true;
                }
            }
            if (enable_presentation)
            {
                m_enabled_display_mode_list.Add((int)MainWindowMode.Mode_PIP);
                if (default_display_mode == (int)MainWindowMode.Mode_PIP)
                {
                    buttonPipMode_Click(this, new EventArgs());
                    determine_display_mode = true;
                }
            }
            if (enable_speaker)
            {
                m_enabled_display_mode_list.Add((int)MainWindowMode.Mode_Speaker);
                if (default_display_mode == (int)MainWindowMode.Mode_Speaker)
                {
                    buttonSpeakerMode_Click(this, new EventArgs());
                    determine_display_mode = true;
                }
            }
            if (enable_topdown)
            {
                m_enabled_display_mode_list.Add((int)MainWindowMode.Mode_Topdown);
                if (default_display_mode == (int)MainWindowMode.Mode_Topdown)
                {
                    buttonTopdownMode_Click(this, new EventArgs());
                    determine_display_mode = true;
                }
            }
            if (enable_panorama)
            {
                m_enabled_display_mode_list.Add((int)MainWindowMode.Mode_Panorama);
                if (default_display_mode == (int)MainWindowMode.Mode_Panorama)
                {
                    button360Mode_Click(this, new EventArgs());
                    determine_display_mode = true;
                }
            }
            // Used when the configured default is disabled or matches no mode: the first enabled
            // mode in the same order is chosen. If nothing is enabled, no mode is set.
            if (!determine_display_mode)
            {
                if (enable_compose)
                {
                    buttonComposeMode_Click(this, new EventArgs());
                }
                else if (enable_focus)
                {
                    buttonFocusMode_Click(this, new EventArgs());
                }
                else if (enable_bodyfit)
                {
                    buttonDisplayModeBodyfit_Click(this, new EventArgs());
                }
                else if (enable_audiofit)
                {
                    buttonDisplayModeAudiofit_Click(this, new EventArgs());
                }
                else if (enable_grid)
                {
                    buttonGridMode_Click(this, new EventArgs());
                }
                else if (enable_presentation)
                {
                    buttonPipMode_Click(this, new EventArgs());
                }
                else if (enable_speaker)
                {
                    buttonSpeakerMode_Click(this, new EventArgs());
                }
                else if (enable_topdown)
                {
                    buttonTopdownMode_Click(this, new EventArgs());
                }
                else if (enable_panorama)
                {
                    button360Mode_Click(this, new EventArgs());
                }
            }

            // Fills group1 up to three, then group2, then group3. m_enabled_display_mode_max_group
            // ends as the highest group used, or 0 when the list is empty.
            foreach (int item in m_enabled_display_mode_list)
            {
                if (m_enabled_display_mode_group1.Count < 3)
                {
                    m_enabled_display_mode_group1.Add(item);
                    m_enabled_display_mode_max_group = 1;
                }
                else if (m_enabled_display_mode_group2.Count < 3)
                {
                    m_enabled_display_mode_group2.Add(item);
                    m_enabled_display_mode_max_group = 2;
                }
                else if (m_enabled_display_mode_group3.Count < 3)
                {
                    m_enabled_display_mode_group3.Add(item);
                    m_enabled_display_mode_max_group = 3;
                }
            }

            // Set init UI state
            if (json_handler_inst.GetDefaultSimpleUI())
            {
                // The shrink/enlarge icon is switched so it matches the simple UI state just
                // entered.
                EnterSimpleUI();
                pictureBoxSimpleUI.Image = m_resource_loader.icon_enlarge_normal;
            }

            // Set default tracking parameters
            RegistryKey key_tracking_status = Registry.CurrentUser.CreateSubKey(string.Format("Software\\PRILALOR\\{0}", typeof(Program).Assembly.GetName().Name));
            // auto_tracking defaults to 0 when the value has never been written.
            int tracking_status = (int)key_tracking_status.GetValue("auto_tracking", 0);
            key_tracking_status.Close();
            // New layout: a stored tracking status of 1 turns auto tracking on and colours it with
            // the accent. Otherwise launch detection starts auto detect. Otherwise both buttons
            // get a grey border (180) and light text (216) but keep accent press and hover
            // colours.
            if (m_new_detect_layout)
            {
                if (tracking_status == 1)
                {
                    roundedButtonAutoTracking_Click(this, new EventArgs());
                    roundedButtonAutoTracking.ForeColor = m_button_color;
                }
                else if (json_handler_inst.GetEnableLaunchDetect())
                {
                    roundedButtonAutoDetect_Click(this, new EventArgs());
                }
                else
                {
                    roundedButtonAutoDetect.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
                    roundedButtonAutoDetect.ForeColor = Color.FromArgb(216, 216, 216);
                    roundedButtonAutoDetect.FlatAppearance.MouseDownBackColor = m_button_color;
                    roundedButtonAutoDetect.FlatAppearance.MouseOverBackColor = m_button_color;
                    roundedButtonAutoTracking.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
                    roundedButtonAutoTracking.ForeColor = Color.FromArgb(216, 216, 216);

                    roundedButtonAutoTracking.FlatAppearance.MouseDownBackColor = m_button_color;
                    roundedButtonAutoTracking.FlatAppearance.MouseOverBackColor = m_button_color;
                }
            }
            else
            {
                // The old layout turns auto tracking on only when both the JSON default and the
                // stored registry status are on.
                if (json_handler_inst.GetEnableDefaultAutoDetect() && tracking_status == 1)
                {
                    pictureBoxAutoTracking_Click(this, new EventArgs());
                }
            }

            // fold lower panels
            buttonLessTools_Click(this, new EventArgs());
            // Invoking the Less handlers (this one and the one just before) folds the tools and
            // effect panels at start.
            buttonLessEffect_Click(this, new EventArgs());

            // base image fold
            OnMouseEnterBase(this, new EventArgs());
            // The base-position control is shown as if hovered, and the 3000 ms timer then runs
            // FoldBasePosition to fold it.
            m_fold_base_button_timer.Start();
        }
        /// <summary>
        /// The group-compose setting decides whether the core runs two-group mode or plain compose
        /// mode.
        /// </summary>
        private void SetComposeDisplay()
        {
            if (m_is_group_compose_mode_enabled)
            {
                IVCCoreService_inst.SetDisplaymode(DisplayMode.TwoGroupMode);
            }
            else
            {
                IVCCoreService_inst.SetDisplaymode(DisplayMode.ComposeMode);
            }
        }
        /// <summary>
        /// Compose mode enables rect drawing, the detect buttons and the 180 move icon, and leaves
        /// PIP. The core display mode is set last, through SetComposeDisplay.
        /// </summary>
        private void buttonComposeMode_Click(object sender, EventArgs e)
        {
            if (m_currentDisplaymode != (int)MainWindowMode.Mode_Compose)
            {
                // Any rect transform in progress is ended before the mode changes.
                if (m_rect_transforming)
                {
                    EndTransformRect();
                }
                m_currentDisplaymode = (int)MainWindowMode.Mode_Compose;
                // The pin option is hidden only when group compose is enabled.
                HidePinOption(m_is_group_compose_mode_enabled);
                compose_mode_layout();
                EnterFocusManaulMode(false);
                EnableAutoDetectButton();
                IVCCoreService_inst.EnableDrawRect(true);
                EnableNewDetectButtons();
                // With auto detect on and the scan timer idle, the animation restarts from frame 0
                // so the first scan image shows at once.
                if (m_auto_detect_enabled)
                {
                    if (!m_auto_detect_scan_timer.Enabled)
                    {
                        m_auto_detect_face_scan_idx = 0;
                        pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan[m_auto_detect_face_scan_idx];
                        m_auto_detect_scan_timer.Start();
                    }
                }
                m_WindowCreator.EnterPIPMode(false);
                m_WindowCreator.Enable180MoveIcon(true);
                SetComposeDisplay();
            }
        }
        /// <summary>
        /// Focus mode stops any running face-scan animation and restores the default scan image. It
        /// also disables the new detect buttons. It enters manual focus before selecting the manual
        /// focus policy in the core.
        /// </summary>
        private void buttonFocusMode_Click(object sender, EventArgs e)
        {
            if (m_currentDisplaymode != (int)MainWindowMode.Mode_Focus)
            {
                if (m_rect_transforming)
                {
                    EndTransformRect();
                }
                m_currentDisplaymode = (int)MainWindowMode.Mode_Focus;
                // The pin option is hidden in every focus-type mode, including bodyfit and
                // audiofit.
                HidePinOption(true);
                EnableAutoDetectButton();
                DisableNewDetectButtons();
                if (m_auto_detect_enabled)
                {
                    if (m_auto_detect_scan_timer.Enabled)
                    {
                        m_auto_detect_face_scan_idx = 0;
                        pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan_default;
                        m_auto_detect_scan_timer.Stop();
                    }
                }
                focus_mode_layout();
                IVCCoreService_inst.SetDisplaymode(DisplayMode.FocusMode);
                IVCCoreService_inst.EnableDrawRect(true);
                m_WindowCreator.EnterPIPMode(false);
                m_WindowCreator.Enable180MoveIcon(false);
                EnterFocusManaulMode(true);
                IVCCoreService_inst.SetFocusModePolicy(FocusMode_Pattern.Focus_Manual);
            }
        }
        /// <summary>
        /// Bodyfit uses the core's FocusMode with the BodyFit policy and leaves manual focus. It
        /// differs from audiofit only in its policy, layout and mode id.
        /// </summary>
        private void buttonDisplayModeBodyfit_Click(object sender, EventArgs e)
        {
            if (m_currentDisplaymode != (int)MainWindowMode.Mode_Bodyfit)
            {
                if (m_rect_transforming)
                {
                    EndTransformRect();
                }
                m_currentDisplaymode = (int)MainWindowMode.Mode_Bodyfit;
                HidePinOption(true);
                IVCCoreService_inst.SetDisplaymode(DisplayMode.FocusMode);
                IVCCoreService_inst.EnableDrawRect(true);
                m_WindowCreator.EnterPIPMode(false);
                m_WindowCreator.Enable180MoveIcon(false);
                EnterFocusManaulMode(false);
                IVCCoreService_inst.SetFocusModePolicy(FocusMode_Pattern.Focus_BodyFit);
                bodyfit_mode_layout();
                EnableAutoDetectButton();
                EnableNewDetectButtons();
                if (m_auto_detect_enabled)
                {
                    if (!m_auto_detect_scan_timer.Enabled)
                    {
                        m_auto_detect_face_scan_idx = 0;
                        pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan[m_auto_detect_face_scan_idx];
                        m_auto_detect_scan_timer.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Audiofit uses the core's FocusMode with the AudioFit policy. SetInitDisplay offers it
        /// only when beamforming is available.
        /// </summary>
        private void buttonDisplayModeAudiofit_Click(object sender, EventArgs e)
        {
            if (m_currentDisplaymode != (int)MainWindowMode.Mode_Audiofit)
            {
                if (m_rect_transforming)
                {
                    EndTransformRect();
                }
                m_currentDisplaymode = (int)MainWindowMode.Mode_Audiofit;
                HidePinOption(true);
                IVCCoreService_inst.SetDisplaymode(DisplayMode.FocusMode);
                IVCCoreService_inst.EnableDrawRect(true);
                m_WindowCreator.EnterPIPMode(false);
                m_WindowCreator.Enable180MoveIcon(false);
                EnterFocusManaulMode(false);
                IVCCoreService_inst.SetFocusModePolicy(FocusMode_Pattern.Focus_AudioFit);
                audiofit_mode_layout();
                EnableAutoDetectButton();
                EnableNewDetectButtons();
                if (m_auto_detect_enabled)
                {
                    if (!m_auto_detect_scan_timer.Enabled)
                    {
                        m_auto_detect_face_scan_idx = 0;
                        pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan[m_auto_detect_face_scan_idx];
                        m_auto_detect_scan_timer.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Grid mode shows the pin option, starts the face scan when auto detect is on, applies the
        /// grid layout, and sets the core's GridMode last.
        /// </summary>
        private void buttonGridMode_Click(object sender, EventArgs e)
        {
            if (m_currentDisplaymode != (int)MainWindowMode.Mode_Grid)
            {
                if (m_rect_transforming)
                {
                    EndTransformRect();
                }
                m_currentDisplaymode = (int)MainWindowMode.Mode_Grid;
                HidePinOption(false);
                EnableAutoDetectButton();
                EnableNewDetectButtons();
                if (m_auto_detect_enabled)
                {
                    if (!m_auto_detect_scan_timer.Enabled)
                    {
                        m_auto_detect_face_scan_idx = 0;
                        pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan[m_auto_detect_face_scan_idx];
                        m_auto_detect_scan_timer.Start();
                    }
                }
                grid_mode_layout();
                EnterFocusManaulMode(false);
                IVCCoreService_inst.EnableDrawRect(true);
                m_WindowCreator.EnterPIPMode(false);
                m_WindowCreator.Enable180MoveIcon(false);
                IVCCoreService_inst.SetDisplaymode(DisplayMode.GridMode);
            }
        }
    }
}
