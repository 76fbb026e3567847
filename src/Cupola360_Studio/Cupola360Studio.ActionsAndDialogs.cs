/*
 * Handles the main window's user actions and secondary dialogs. It steps the core service down
 * through quality levels, applies one font family to the window's controls, and lets arrow keys
 * move the active rectangle. It also opens help and report pages, shows error and notification
 * popups, and keeps the detect and tracking buttons' colours in line with the shared flags
 * m_auto_detect_tracking_enabled and m_new_detect_layout_button_enable. For saving ROIs, the
 * on-disk snapshot is shifted horizontally by the core service's base-position offset, the core's
 * rectangles are drawn over a preview copy, and after the dialog the normalized rectangles go into
 * the record index chosen through SetSaveROIIndex. GetROIRecords reads those records back.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Globalization;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Zeroconf;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cupola360_Studio
{
    public partial class Cupola360Studio : System.Windows.Forms.Form
    {
        /// <summary>
        /// Lowers quality one step per call and returns true only while a step was possible. From
        /// level 0 it enables reinforcement detection, from 1 it enables frame dropping, and from 2
        /// it disables frame dropping again. At level 3 or any other value nothing changes and
        /// false comes back, so a caller can stop asking once the ladder is used up.
        /// </summary>
        public bool OnQoSUpgrade()
        {
            bool qos_upgraded = false;
            if (m_qos_level == 0)
            {
                IVCCoreService_inst.EnableReinforcementDetect(true);
                m_qos_level = 1;
                qos_upgraded = true;
            }
            else if (m_qos_level == 1)
            {
                // Frame dropping is switched on before its count is set; both calls happen
                // together on the 1 to 2 step.
                IVCCoreService_inst.EnableFrameDrop(true);
                IVCCoreService_inst.SetFrameDropCount(5);
                m_qos_level = 2;
                qos_upgraded = true;
            }
            else if (m_qos_level == 2)
            {
                IVCCoreService_inst.EnableFrameDrop(false);
                m_qos_level = 3;
                qos_upgraded = true;
            }
            return qos_upgraded;
        }

        /// <summary>
        /// Builds a new Font from the given family for each listed control and menu item. Size is
        /// always 9 points except buttonRetry, which gets 10. Controls not listed here keep their
        /// designer font, so a new control needs a line added to follow language changes.
        /// </summary>
        private void ChangeFormsFont(string font_style)
        {
            labelDisplayMode.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            labelEffect.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            labelEV.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            labelFlicker.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            labelLighting.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            label3DNR.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            labelGamma.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            button50HZ.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            button60HZ.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            buttonAuto.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            labelAppName.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            customComboBoxPresets.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            labelAutoTracking.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            labelImageMirror.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            labelAutoDetect.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            // These few controls use the two-argument Font constructor, which gives the same 9
            // point regular result but with the default unit and charset.
            labelTools.Font = new Font(font_style, 9F);
            buttonRetry.Font = new Font(font_style, 10F);
            labelConnectionError.Font = new Font(font_style, 9F);
            roundedButtonCancel.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            roundedButtonOK.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            roundedButtonFOV1.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            buttonNotification.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            roundedButtonFOV3.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            roundedButtonEditBasePosition.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            roundedButtonFOV2.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            EditToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            ClearRectToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            AboutToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            CheckUpdateToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            issueReportToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            manualToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            languageToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            aboutToolStripMenuItem1.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            testOptionsToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            autoTrackingToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            pinToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            deleteToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            detectBodyToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            autoTrackingToolStripMenuItem1.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            detectBodyToolStripMenuItem1.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            autoTrackingToolStripMenuItem2.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            removeAllROIsToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            SaveROItoolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            loadConfigurationToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            restorToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            exitToolStripMenuItem.Font = new Font(font_style, 9F, System.Drawing.FontStyle.Regular, GraphicsUnit.Point, 0);
            roundedButtonAutoDetect.Font = new Font(font_style, 9F);
            roundedButtonAutoTracking.Font = new Font(font_style, 9F);
        }

        /// <summary>
        /// Only records the flag; other code in the class reads m_downloading_update.
        /// </summary>
        public void SetIsDownloadingUpdate(bool downloading)
        {
            m_downloading_update = downloading;
        }

        /// <summary>
        /// Intercepts keys before the focused control sees them, so arrows can move rectangles
        /// instead of moving focus. Editing mode 1 skips all special handling. Keys pressed with
        /// modifiers, such as Shift+Up, do not equal the bare Keys values and fall through to the
        /// base handler.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            // The editing mode comes from the window creator each time a key arrives, so the
            // handling always matches the current mode.
            int editing_mode = m_WindowCreator.GetEditngMode();
            if (editing_mode != 1)
            {
                int x = 0, y = 0, width = 0, height = 0;
                // Arrow keys move the manual focus rectangle in 5-pixel steps, in mode 0 only
                // while focus mode is active, and in mode 2 always. Width and height are read
                // and written back unchanged, so only the position moves.
                if ((editing_mode == 0 && m_currentDisplaymode == (int)MainWindowMode.Mode_Focus) || editing_mode == 2)
                {
                    if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right)
                    {
                        // The rectangle is read fresh before the 5-pixel shift. For example, a
                        // rectangle at x=100 pressed Left becomes x=95. No clamping is done here.
                        GetFocusModeManualRect(ref x, ref y, ref width, ref height);
                        if (keyData == Keys.Up)
                        {
                            y -= 5;
                        }
                        else if (keyData == Keys.Down)
                        {
                            y += 5;
                        }
                        else if (keyData == Keys.Left)
                        {
                            x -= 5;
                        }
                        else if (keyData == Keys.Right)
                        {
                            x += 5;
                        }
                        SetFocusModeManualRect(x, y, width, height);
                        // Returning true marks the key as consumed, so the base form never
                        // processes the arrow.
                        return true;
                    }
                } else if (editing_mode == 3)
                {
                    // In mode 3, Escape and Delete both behave like the context-menu delete item,
                    // using this form as sender.
                    if (keyData == Keys.Escape || keyData == Keys.Delete)
                    {
                        deleteToolStripMenuItem_Click(this, new EventArgs());
                        return true;
                    } else if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right)
                    {
                        // Same 5-pixel nudge as above, but applied to the transforming rectangle
                        // through its own getter and setter pair.
                        GetTransformingRect(ref x, ref y, ref width, ref height);
                        if (keyData == Keys.Up)
                        {
                            y -= 5;
                        }
                        else if (keyData == Keys.Down)
                        {
                            y += 5;
                        }
                        else if (keyData == Keys.Left)
                        {
                            x -= 5;
                        }
                        else if (keyData == Keys.Right)
                        {
                            x += 5;
                        }
                        SetTransformingRect(x, y, width, height);
                        return true;
                    }
                }
            }
            // Every key not consumed above, including all keys in editing mode 1, goes to the
            // standard form handling.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Opens the report page supplied by the API handler, or a fixed fallback page when that
        /// link is null or empty. The page is launched through the shell's default handler.
        /// </summary>
        private void issueReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string page_link = Osc_api_handler_inst.GetReportPageLink();
            if (!string.IsNullOrEmpty(page_link))
            {
                Process.Start(page_link);
            } else
            {
                Process.Start("https://www.product-site.example/contact/");
            }
        }

        /// <summary>
        /// Opens the documentation link from the API handler. When that link is null or empty, it
        /// falls back to the update link for the current culture name from the JSON handler.
        /// </summary>
        private void manualToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string doc_page_link = Osc_api_handler_inst.GetDocPageLink();
            if (!string.IsNullOrEmpty(doc_page_link))
            {
                Process.Start(doc_page_link);
            } else {
                Process.Start(json_handler_inst.GetUpdateLink(m_current_culture_name));
            }
        }

        /// <summary>
        /// Shows the error-report form only when m_show_wer_form is set. It is modeless and owned
        /// by this window, so the main window stays usable. It is positioned from this window's
        /// desktop location and size.
        /// </summary>
        private void ShowWERForm()
        {
            if (m_show_wer_form == true)
            {
                FormWer formWer = new FormWer(m_resource_loader.icon_close,
                                              m_resource_loader.icon_close_focus,
                                              m_resource_loader.icon_app);
                formWer.ChangeAboutFormPosition(this.DesktopLocation.X,
                                               this.DesktopLocation.Y,
                                               this.Width,
                                               this.Height);
                formWer.Show(this);
            }
        }

        /// <summary>
        /// Shows the render-error notice at most once. The flag is set before the modal ShowDialog
        /// call, so a second render error raised while the dialog is open does not stack another
        /// one.
        /// </summary>
        private void ShowRenderErrorNotify()
        {
            if (!m_render_error_showed)
            {
                m_render_error_showed = true;
                FormRenderErrorNotify notifyForm = new FormRenderErrorNotify(m_localized_strings.render_error_description,
                                                                             m_localized_strings.button_ok_name,
                                                                             m_localized_strings.font_style);

                // The dialog is given this window's centre point. For example, a window at
                // (100,50) sized 800x600 passes (500,350).
                notifyForm.SetParentFormCenter(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);
                notifyForm.ShowDialog();
            }
        }

        /// <summary>
        /// Acts only while tracking is off and the new-detect buttons are enabled; otherwise the
        /// click is ignored.
        /// </summary>
        private void roundedButtonAutoDetect_Click(object sender, EventArgs e)
        {
            if (!m_auto_detect_tracking_enabled && m_new_detect_layout_button_enable)
            {
                /* If clicked twice in short time, the _DONE event may happen before
                 * the "checking" process, resulting in a "checking" image */
                DisableNewDetectButtons();
                DetectOnce();
            }
        }

        /// <summary>
        /// Toggles auto tracking. The branch is chosen by m_auto_detect_enabled, while the flag
        /// flipped afterwards is m_auto_detect_tracking_enabled. The resulting
        /// m_auto_detect_enabled value is then passed to the window creator. Nothing happens while
        /// the new-detect buttons are disabled.
        /// </summary>
        private void roundedButtonAutoTracking_Click(object sender, EventArgs e)
        {
            if (m_new_detect_layout_button_enable)
            {
                if (m_auto_detect_enabled) //turn off
                {
                    StopAutoDetectFaceScanAnimation();

                    // On turning off, the scan animation stops before the core disables tracking.
                    // The detect button returns to its idle grey colours and both menu checkboxes
                    // show off.
                    IVCCoreService_inst.DisableAutoDetectTracking();

                    roundedButtonAutoDetect.FlatAppearance.MouseDownBackColor = m_button_color;
                    roundedButtonAutoDetect.FlatAppearance.MouseOverBackColor = m_button_color;
                    roundedButtonAutoDetect.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
                    roundedButtonAutoDetect.ForeColor = Color.FromArgb(216, 216, 216);

                    autoTrackingToolStripMenuItem1.Image = m_resource_loader.icon_checkbox_off;
                    autoTrackingToolStripMenuItem2.Image = m_resource_loader.icon_checkbox_off;
                }
                else //turn on
                {
                    // On turning on, the detect button is dimmed to dark grey, since it is ignored
                    // while tracking runs. The tracking button takes the accent colour and both
                    // menu items show checked.
                    StartAutoDetectFaceScanAnimation();
                    IVCCoreService_inst.EnableAutoDetectTracking();

                    roundedButtonAutoDetect.FlatAppearance.BorderColor = Color.FromArgb(64, 64, 64);
                    roundedButtonAutoDetect.ForeColor = Color.FromArgb(64, 64, 64);

                    roundedButtonAutoDetect.FlatAppearance.MouseDownBackColor = Color.FromArgb(39, 40, 45);
                    roundedButtonAutoDetect.FlatAppearance.MouseOverBackColor = Color.FromArgb(39, 40, 45);

                    roundedButtonAutoTracking.FlatAppearance.BorderColor = m_button_color;
                    roundedButtonAutoTracking.ForeColor = Color.Black;

                    autoTrackingToolStripMenuItem1.Image = m_resource_loader.icon_checkbox_on;
                    autoTrackingToolStripMenuItem2.Image = m_resource_loader.icon_checkbox_on;
                }
                m_auto_detect_tracking_enabled = !m_auto_detect_tracking_enabled;

                m_WindowCreator.IsAutoDetectOn(m_auto_detect_enabled);
            }
        }

        /// <summary>
        /// Records the hover state, then highlights the detect button only when it is actually
        /// clickable, which means tracking is off and buttons are enabled.
        /// </summary>
        private void OnMouseEnterNewDetect(object sender, EventArgs e)
        {
            m_mouse_enter_new_detect = true;

            if (!m_auto_detect_tracking_enabled && m_new_detect_layout_button_enable)
            {
                roundedButtonAutoDetect.FlatAppearance.BorderColor = m_button_color;
                roundedButtonAutoDetect.ForeColor = Color.FromArgb(39, 40, 45);
            }
        }

        /// <summary>
        /// Restores the idle grey border and text set elsewhere for the detect button, under the
        /// same conditions as the enter handler.
        /// </summary>
        private void OnMouseLeaveNewDetect(object sender, EventArgs e)
        {
            m_mouse_enter_new_detect = false;

            if (!m_auto_detect_tracking_enabled && m_new_detect_layout_button_enable)
            {
                roundedButtonAutoDetect.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
                roundedButtonAutoDetect.ForeColor = Color.FromArgb(216, 216, 216);
            }
        }

        /// <summary>
        /// Hover colours depend on state. While tracking is off, the accent border shows with dark
        /// text. While tracking is on, press and hover backgrounds become the accent colour and the
        /// text turns black.
        /// </summary>
        private void OnMouseEnterNewTracking(object sender, EventArgs e)
        {
            m_mouse_enter_new_tracking = true;

            if (m_new_detect_layout_button_enable)
            {
                if (!m_auto_detect_tracking_enabled)
                {
                    roundedButtonAutoTracking.FlatAppearance.BorderColor = m_button_color;
                    roundedButtonAutoTracking.ForeColor = Color.FromArgb(39, 40, 45);
                }
                else
                {
                    roundedButtonAutoTracking.FlatAppearance.MouseDownBackColor = m_button_color;
                    roundedButtonAutoTracking.FlatAppearance.MouseOverBackColor = m_button_color;

                    roundedButtonAutoTracking.FlatAppearance.BorderColor = m_button_color;
                    roundedButtonAutoTracking.ForeColor = Color.Black;
                }
            }
        }

        /// <summary>
        /// Reverses the enter handler. Tracking off returns to idle grey. Tracking on keeps the
        /// accent border and text but sets the press and hover backgrounds back to dark grey.
        /// </summary>
        private void OnMouseLeaveNewTracking(object sender, EventArgs e)
        {
            m_mouse_enter_new_tracking = false;
            if (m_new_detect_layout_button_enable)
            {
                if (!m_auto_detect_tracking_enabled)
                {
                    roundedButtonAutoTracking.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
                    roundedButtonAutoTracking.ForeColor = Color.FromArgb(216, 216, 216);
                }
                else
                {
                    roundedButtonAutoTracking.FlatAppearance.MouseDownBackColor = Color.FromArgb(39, 40, 45);
                    roundedButtonAutoTracking.FlatAppearance.MouseOverBackColor = Color.FromArgb(39, 40, 45);

                    roundedButtonAutoTracking.FlatAppearance.BorderColor = m_button_color;
                    roundedButtonAutoTracking.ForeColor = m_button_color;
                }
            }
        }

        /// <summary>
        /// The second menu entry forwards to the first so both menus share one implementation.
        /// </summary>
        private void detectBodyToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            detectBodyToolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Forwards to the first auto-tracking menu handler, passing the same sender and arguments.
        /// </summary>
        private void autoTrackingToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            autoTrackingToolStripMenuItem1_Click(sender, e);
        }

        /// <summary>
        /// Runs once the form is first displayed. The firmware or studio update prompt is queued
        /// with BeginInvoke, so it runs after this handler returns and the window is painted. It is
        /// skipped when direct_link is set. After that the startup step is reported, the tray icon
        /// is shown, and the video windows are created in the middle and video panels before the
        /// camera search begins.
        /// </summary>
        private void FormVC_Shown(object sender, EventArgs e)
        {
            if (m_show_studio_update && !direct_link)
            {
                BeginInvoke(delegate_show_fw_update, new object[] { 1 });
            }

            NoticeStepDone();

            // The tray icon is made visible only after the update prompt above has been queued.
            notifyIcon.Visible = true;

            m_WindowCreator.CreateWindows(panelMainMiddle, m_form_navigator.panelVideo);
            StartCameraSearch();
        }

        /// <summary>Shows the bell for a notice newer than the last one opened; runs once the online answer is in.</summary>
        private void CheckNotification()
        {
            // Nothing happens when the API handler reports no notification.
            if (Osc_api_handler_inst.HasNotification())
            {
                string latest_noti;
                // CreateSubKey opens the per-user application key, creating it if absent. A
                // missing value reads as an empty string.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(string.Format("Software\\PRILALOR\\{0}", typeof(Program).Assembly.GetName().Name)))
                {
                    latest_noti = (string)key.GetValue("latest_notification_date_time", "");
                }
                // When nothing was stored, the bell is shown unconditionally in the else branch
                // below.
                DateTime latest_noti_date_time = new DateTime();
                if (!string.IsNullOrEmpty(latest_noti))
                {
                    try
                    {
                        // The stored time is parsed with en-US rules so it reads the same on any
                        // system locale. An unparsable value jumps to the FormatException handler
                        // and no bell is shown.
                        latest_noti_date_time = DateTime.Parse(latest_noti, new CultureInfo("en-US"));
                        DateTime latest_notify_time = Osc_api_handler_inst.GetNotificationTime();
                        // Duration makes the difference positive either way. Truncating
                        // TotalSeconds to int means times less than one second apart count as
                        // equal. For example, 0.8 s becomes 0 and no bell is shown.
                        TimeSpan duration = (latest_notify_time - latest_noti_date_time).Duration();

                        if ((int)duration.TotalSeconds != 0 || string.IsNullOrEmpty(latest_noti))
                        {
                            // BeginInvoke queues the display on the form's UI thread instead of
                            // running it here.
                            BeginInvoke(delegate_show_notification);
                        }
                    }
                    catch (System.FormatException)
                    {
                        DebugPrint("Parse notification datetime got FormatException");
                    }
                }
                else
                {
                    BeginInvoke(delegate_show_notification);
                }
            }
        }

        /// <summary>
        /// Makes the bell visible and restarts its animation from the first frame by resetting the
        /// index before starting the timer.
        /// </summary>
        private void ShowNotification()
        {
            buttonNotification.Visible = true;
            m_NotifyAnimation_idx = 0;
            m_NotifyAnimation_timer.Start();
        }

        /// <summary>
        /// Opens the official link from the API handler, or a fixed fallback site when that link is
        /// null or empty.
        /// </summary>
        private void pictureBoxPoweredBy_Click(object sender, EventArgs e)
        {
            string link = Osc_api_handler_inst.GetCupolaOffcialLink();
            if (!string.IsNullOrEmpty(link))
            {
                Process.Start(link);
            } else {
                Process.Start("https://www.product-site.example/");
            }
        }

        private void buttonResetEffect_Click(object sender, EventArgs e)
        {
            ResetEffect();
        }

        /// <summary>
        /// Asks the core service to write the ROI snapshot; ShowSaveROI later reads the resulting
        /// snapshot.jpg from disk.
        /// </summary>
        private void SaveROItoolStripMenuItem_Click(object sender, EventArgs e)
        {
            IVCCoreService_inst.SaveROISanpshot();
        }

        /// <summary>
        /// The second menu item shares the first one's handler.
        /// </summary>
        private void SaveROItoolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SaveROItoolStripMenuItem_Click(sender, e);
        }

        /// <summary>
        /// Stores the record slot chosen in the save dialog. ShowSaveROI reads it back through
        /// GetSelectedRecordROIs after the dialog returns OK.
        /// </summary>
        public void SetSaveROIIndex(int idx)
        {
            json_handler_inst.SetSelectedRecordROIs(idx);
        }

        /// <summary>
        /// Builds the save-ROI preview and, on OK, stores normalized rectangles plus view settings
        /// in the selected record slot. It also writes the unmarked, shifted snapshot next to it.
        /// If snapshot.jpg is absent, only a debug message is printed.
        /// </summary>
        private void ShowSaveROI()
        {

            string appFolderPath = "";
            string appFilePath = "";
            List<JSONHandler.Rect_points> roi_list = new List<JSONHandler.Rect_points>();
            // The folder is AppData when a custom config file exists. Otherwise it is the
            // Documents folder, but only if it already contains an application folder. If neither
            // applies the folder stays empty and the file name is used on its own.
            if (System.IO.File.Exists(custom_config_path))
            {
                appFolderPath = string.Format("{0}\\{1}\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), typeof(Program).Assembly.GetName().Name);
            } else
            {
                if (Directory.Exists(string.Format("{0}\\{1}\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal), typeof(Program).Assembly.GetName().Name)))
                {
                    appFolderPath = string.Format("{0}\\{1}\\", Environment.GetFolderPath(Environment.SpecialFolder.Personal), typeof(Program).Assembly.GetName().Name);
                }
            }
            appFilePath = appFolderPath + "snapshot.jpg";

            Image img;
            if (System.IO.File.Exists(appFilePath))
            {
                // The bitmap is copied and the file-backed original disposed at once, so GDI+ does
                // not keep snapshot.jpg locked.
                using (Bitmap original = new Bitmap(appFilePath))
                {
                    img = new Bitmap(original);
                }

                // A non-zero core offset means the view was shifted horizontally. The snapshot is
                // rotated by m_actual_width minus that offset, so the image lines up with the
                // current view.
                int output_base_pos_offset = IVCCoreService_inst.GetNewBasePositionOffset();
                if (output_base_pos_offset != 0)
                {
                    output_base_pos_offset = m_actual_width - output_base_pos_offset;
                    Bitmap tmpbitmap;
                    using (Bitmap original = new Bitmap(appFilePath))
                    {
                        tmpbitmap = new Bitmap(original);
                    }
                    // For example, with width 3840 and core offset 1000, the shift is 2840. The
                    // left 1000 columns are drawn starting at x=2840 and the remaining 2840
                    // columns are drawn at x=0, which wraps the image around.
                    Bitmap left_half = tmpbitmap.Clone(new Rectangle(0, 0, img.Width - output_base_pos_offset, img.Height), img.PixelFormat);
                    Bitmap right_half = tmpbitmap.Clone(new Rectangle(img.Width - output_base_pos_offset, 0, output_base_pos_offset, img.Height), img.PixelFormat);
                    Bitmap bitmap = new Bitmap(img.Width, img.Height);
                    Graphics imgGraph = Graphics.FromImage(bitmap);
                    imgGraph.DrawImage(left_half, output_base_pos_offset, 0, left_half.Width, left_half.Height);
                    imgGraph.DrawImage(right_half, 0, 0, right_half.Width, right_half.Height);
                    imgGraph.Dispose();
                    left_half.Dispose();
                    right_half.Dispose();
                    tmpbitmap.Dispose();
                    img.Dispose();
                    img = bitmap;
                }

                // The rectangles are drawn on a clone, so the image later saved to disk carries no
                // markings.
                int rectCount = IVCCoreService_inst.GetRectsCount();
                Image img_show = (Image)img.Clone();
                for (int i = 0; i < rectCount; i++)
                {
                    int x = 0, y = 0, width = 0, height = 0;
                    // Rectangles whose parameters the core cannot return are skipped and left out
                    // of roi_list.
                    if (IVCCoreService_inst.GetRectParam(i, ref x, ref y, ref width, ref height))
                    {
                        // Each rectangle is shifted by the same amount as the image. In 360 mode
                        // positions wrap. For example, x=1500 plus 2840 is 4340, which becomes 500
                        // at width 3840. Otherwise a rectangle past the right edge is pinned so it
                        // ends at the edge, and a negative x is set to 0.
                        x += output_base_pos_offset;
                        if (x >= m_actual_width)
                        {
                            if (m_is_360_fov)
                            {
                                x %= m_actual_width;
                            } else
                            {
                                x = m_actual_width - width;
                            }
                        }
                        if (x < 0)
                        {
                            if (m_is_360_fov)
                            {
                                x += m_actual_width;
                            } else
                            {
                                x = 0;
                            }
                        }

                        // The outline is 30 pixels wide in the accent colour. DrawLineInt splits
                        // it when it crosses the right edge.
                        DrawLineInt(ref img_show, x, y, width, height, 30);
                        JSONHandler.Rect_points r_points = new JSONHandler.Rect_points();
                        // Corners are stored as fractions of the frame, going clockwise from
                        // top-left. For example, x=960 and width=960 on a 3840-wide frame give
                        // x1=0.25 and x2=0.5.
                        r_points.x1 = (float)x / m_actual_width;
                        r_points.y1 = (float)y / m_actual_height;
                        r_points.x2 = (float)(x + width) / m_actual_width;
                        r_points.y2 = r_points.y1;
                        r_points.x3 = r_points.x2;
                        r_points.y3 = (float)(y + height) / m_actual_height;
                        r_points.x4 = r_points.x1;
                        r_points.y4 = r_points.y3;
                        roi_list.Add(r_points);
                    }
                }
                // Only the preview is mirrored. The saved snapshot keeps the unmirrored
                // orientation, and mirroring is recorded as a flag instead.
                if (m_enable_mirror)
                {
                    img_show.RotateFlip(RotateFlipType.RotateNoneFlipX);
                }
                FormSaveROIs formSaveROIs = new FormSaveROIs(m_localized_strings.menu_edit_save_roi,
                                                             m_localized_strings.button_save_name,
                                                             m_localized_strings.menu_configuration_save_desc,
                                                             m_localized_strings.menu_configuration_record1,
                                                             m_localized_strings.menu_configuration_record2,
                                                             m_localized_strings.menu_configuration_record3,
                                                             m_localized_strings.font_style,
                                                             img_show,
                                                             m_resource_loader.icon_close_box_normal,
                                                             m_resource_loader.icon_close_box_focus);
                formSaveROIs.SetParentFormCenter(this.Location.X + this.Width / 2, this.Location.Y + this.Height / 2);
                // Nothing is stored unless the dialog returns OK. Cancel still falls through to
                // the disposal below.
                if (formSaveROIs.ShowDialog(this) == DialogResult.OK)
                {
                    // In 360 mode the vertical offset stays 0.5. Otherwise it is derived from the
                    // crop offset, with one sixth of the width as the minimum. For example, 3840
                    // gives 640. A crop offset of zero or less gives 0.
                    int min_width = m_actual_width / 6;
                    float y_offset = 0.5f;
                    if (!m_is_360_fov)
                    {
                        if (m_180_crop_y_offset > 0)
                        {
                            y_offset = (m_actual_height - min_width) / m_180_crop_y_offset;
                        } else
                        {
                            y_offset = 0.0f;
                        }
                    }
                    // The slot comes from SetSaveROIIndex. Values other than 1 to 3 store no
                    // rectangle list, though the snapshot file is still written under that index.
                    int rec_idx = json_handler_inst.GetSelectedRecordROIs();
                    switch (rec_idx)
                    {
                        case 1:
                            {
                                // The base position is stored normalized. For example, a shift of
                                // 2840 on a 3840-wide frame is saved as about 0.74.
                                json_handler_inst.SetRecordRect1List(roi_list, (float)output_base_pos_offset / m_actual_width, m_current_FOV_setting, m_enable_mirror, y_offset);
                                break;
                            }
                        case 2:
                            {
                                json_handler_inst.SetRecordRect2List(roi_list, (float)output_base_pos_offset / m_actual_width, m_current_FOV_setting, m_enable_mirror, y_offset);
                                break;
                            }
                        case 3:
                            {
                                json_handler_inst.SetRecordRect3List(roi_list, (float)output_base_pos_offset / m_actual_width, m_current_FOV_setting, m_enable_mirror, y_offset);
                                break;
                            }
                    }
                    // Any earlier snapshot for this slot is deleted first, then replaced by the
                    // shifted image without rectangles.
                    string ROIfilePath = appFolderPath + "saved_snapshot" + rec_idx.ToString() + ".jpg";
                    if (System.IO.File.Exists(ROIfilePath))
                    {
                        System.IO.File.Delete(ROIfilePath);
                    }
                    img.Save(ROIfilePath);

                }
                // The dialog, the preview and the source image are all disposed here, whether or
                // not the user saved.
                formSaveROIs.Dispose();
                img_show.Dispose();
                img.Dispose();
            } else
            {
                DebugPrint("Snapshot did not exists.");
            }
        }

        /// <summary>
        /// Draws a rectangle outline with the accent colour at the given pen width. A rectangle
        /// running past the right edge is drawn as two pieces, with the overflow continuing from
        /// x=0.
        /// </summary>
        public void DrawLineInt(ref Image image, int x, int y, int width, int height, int pen_width)
        {
            using (Pen dottedPen = new Pen(m_button_color, pen_width))
            using (Graphics g = Graphics.FromImage(image))
            {
                // For example, on a 3840-wide image with x=3500 and width=600, the overflow is
                // 260. The top and bottom edges run from 3500 to 3840 and from 0 to 260, the left
                // side is at 3500 and the right side at 260.
                if (x + width > image.Width)
                {
                    g.DrawLine(dottedPen, x, y, image.Width, y);
                    g.DrawLine(dottedPen, 0, y, width - (image.Width - x), y);

                    g.DrawLine(dottedPen, x, y + height, x, y);
                    g.DrawLine(dottedPen, width - (image.Width - x), y, width - (image.Width - x), y + height);

                    g.DrawLine(dottedPen, x, y + height, image.Width, y + height);
                    g.DrawLine(dottedPen, 0, y + height, width - (image.Width - x), y + height);
                } else
                {
                    // The normal case draws the four sides directly, without wrapping.
                    g.DrawLine(dottedPen, x, y, x + width, y);
                    g.DrawLine(dottedPen, x, y + height, x, y);
                    g.DrawLine(dottedPen, x + width, y, x + width, y + height);
                    g.DrawLine(dottedPen, x, y + height, x + width, y + height);
                }
            }
        }

        /// <summary>
        /// Reads one of the three stored ROI records through the JSON handler, filling the ref
        /// parameters with its saved base position, FOV, mirror flag and vertical offset.
        /// </summary>
        public List<JSONHandler.Rect_points> GetROIRecords(int id, ref float base_pos, ref int fov, ref bool mirror, ref float y_offset)
        {
            List<JSONHandler.Rect_points> roi_list = new List<JSONHandler.Rect_points>();
            // An id outside 1 to 3 returns an empty list and leaves every ref parameter as the
            // caller passed it.
            switch (id)
            {
                case 1:
                    roi_list = json_handler_inst.GetRecordRect1List(ref base_pos, ref fov, ref mirror, ref y_offset);
                    break;
                case 2:
                    roi_list = json_handler_inst.GetRecordRect2List(ref base_pos, ref fov, ref mirror, ref y_offset);
                    break;
                case 3:
                    roi_list = json_handler_inst.GetRecordRect3List(ref base_pos, ref fov, ref mirror, ref y_offset);
                    break;
            }

            return roi_list;
        }

    }
}
