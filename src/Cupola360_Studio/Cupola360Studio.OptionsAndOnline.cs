/*
 * Handles the studio window's detection and tracking controls, image effects and presets, field of
 * view and base-position editing, localized texts, online notices and the m_form_backdoor
 * readings. Most methods forward a user action to IVCCoreService_inst and then show the new state
 * through button colors and images. EV and gamma slider values are queued under m_monitor and a
 * timer handler sends only the newest one; flicker uses the same deferral through a
 * current/previous pair. Effect values and the chosen preset are read from and written to a
 * per-user registry key, and m_apply_custom_value is turned off while code sets sliders so the
 * selection does not jump to Custom. Loading a configuration record turns its normalized ROIs and
 * base position into pixel values for the engine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Cupola360_Studio
{
    public partial class Cupola360Studio : Form
    {
        #region detection

        /// <summary>
        /// Switches to the new detect layout by hiding the old label, light, switch and checkbox
        /// controls and showing the two rounded buttons. Setting m_new_detect_layout_button_enable
        /// marks the buttons as already in their enabled look, so EnableNewDetectButtons leaves
        /// them alone until that flag is cleared.
        /// </summary>
        private void ChangeDetectLayout()
        {
            foreach (Control old_control in new Control[] { labelAutoDetect, pictureBoxLight, buttonAutoDetect, labelAutoTracking, pictureBoxAutoTracking })
            {
                old_control.Hide();
            }
            roundedButtonAutoDetect.Show();
            roundedButtonAutoTracking.Show();
            m_new_detect_layout_button_enable = true;
        }

        /// <summary>
        /// Re-enables only the old-layout switch and tracking checkbox; the rounded buttons of the
        /// new layout are not touched.
        /// </summary>
        private void EnableAutoDetectButton()
        {
            buttonAutoDetect.Enabled = true;
            pictureBoxAutoTracking.Enabled = true;
        }

        /// <summary>
        /// Undoes DisableNewDetectButtons: the idle look, or with tracking on the dimmed detect
        /// button beside the active tracking button.
        /// </summary>
        private void EnableNewDetectButtons()
        {
            // Acts only in the new layout and only while the buttons are marked disabled, so
            // calling it again does nothing. The flag is set first.
            if (m_new_detect_layout && !m_new_detect_layout_button_enable)
            {
                m_new_detect_layout_button_enable = true;
                if (m_auto_detect_tracking_enabled)
                {
                    // With tracking on, detect gets a dark grey border and text and tracking gets
                    // m_button_color, so the active mode stands out. Detect's hover and press
                    // colors are not set in this branch.
                    roundedButtonAutoDetect.FlatAppearance.BorderColor = Color.FromArgb(64, 64, 64);
                    roundedButtonAutoDetect.ForeColor = Color.FromArgb(64, 64, 64);
                    roundedButtonAutoTracking.FlatAppearance.BorderColor = m_button_color;
                    roundedButtonAutoTracking.ForeColor = m_button_color;
                }
                else
                {
                    // Idle look: both buttons are light grey, and detect also gets m_button_color
                    // for hover and press.
                    roundedButtonAutoDetect.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
                    roundedButtonAutoDetect.ForeColor = Color.FromArgb(216, 216, 216);
                    roundedButtonAutoDetect.FlatAppearance.MouseDownBackColor = m_button_color;
                    roundedButtonAutoDetect.FlatAppearance.MouseOverBackColor = m_button_color;
                    roundedButtonAutoTracking.FlatAppearance.BorderColor = Color.FromArgb(180, 180, 180);
                    roundedButtonAutoTracking.ForeColor = Color.FromArgb(216, 216, 216);
                }
                // Tracking's hover and press colors are set in both branches.
                roundedButtonAutoTracking.FlatAppearance.MouseDownBackColor = m_button_color;
                roundedButtonAutoTracking.FlatAppearance.MouseOverBackColor = m_button_color;
            }
        }

        private void DetectOnce()
        {
            // New layout: the face-scan animation starts, which also sets m_auto_detect_enabled,
            // before the engine is asked for a single detection.
            StartAutoDetectFaceScanAnimation();
            IVCCoreService_inst.DetectOnce();
        }

        /// <summary>Old layout: the detect switch stays on until the light animation ends.</summary>
        private void DetectBody()
        {
            buttonAutoDetect.Image = m_resource_loader.image_switch_on;
            IVCCoreService_inst.DetectOnce();
        }

        private void buttonAutoDetect_Click(object sender, EventArgs e)
        {
            DetectBody();
        }

        private void StartAutoDetectFaceScanAnimation()
        {
            // The index is reset to 0 and the first frame is shown at once, so each run begins at
            // frame 0 whatever an earlier run left behind.
            m_auto_detect_enabled = true;
            m_auto_detect_face_scan_idx = 0;
            pictureBoxFaceScan.Image = m_resource_loader.icon_face_scan[m_auto_detect_face_scan_idx];
            m_auto_detect_scan_timer.Start();
        }

        private void StopAutoDetectFaceScanAnimation()
        {
            // Clears the active flag and stamps the stop time in m_face_animation_time;
            // m_auto_detect_scan_timer is not touched here.
            m_auto_detect_enabled = false;
            m_face_animation_time = DateTime.Now;
        }

        private void StartAutoDetectLightAnimation()
        {
            // Resets the step counter, so the blink starts from the beginning even if an earlier
            // run was cut short.
            m_auto_detect_light_idx = 0;
            m_auto_detect_light_timer.Start();
        }

        /// <summary>Blinks the light m_auto_detect_light_times times, then turns it and the switch off.</summary>
        private void AutoDetectLightAnimation(object sender, EventArgs e)
        {
            // Odd steps show the light on and even steps show it off, so one blink takes two
            // ticks. For example, with m_auto_detect_light_times 3, ticks 1 to 5 show on, off, on,
            // off, on, and tick 6 reaches 3*2, stops the timer and turns the light and switch off.
            ++m_auto_detect_light_idx;
            if (m_auto_detect_light_idx >= m_auto_detect_light_times * 2)
            {
                m_auto_detect_light_timer.Stop();
                pictureBoxLight.BackgroundImage = m_resource_loader.icon_light_off;
                buttonAutoDetect.Image = m_resource_loader.image_switch_off;
                return;
            }
            pictureBoxLight.BackgroundImage = (m_auto_detect_light_idx % 2 == 1) ? m_resource_loader.icon_light_on : m_resource_loader.icon_light_off;
        }

        /// <summary>Old layout: the tracking checkbox.</summary>
        private void pictureBoxAutoTracking_Click(object sender, EventArgs e)
        {
            // The engine call and the animation follow the current state, and the flag is flipped
            // afterwards, so the images below show the new state.
            if (m_auto_detect_tracking_enabled)
            {
                StopAutoDetectFaceScanAnimation();
                IVCCoreService_inst.DisableAutoDetectTracking();
            }
            else
            {
                StartAutoDetectFaceScanAnimation();
                IVCCoreService_inst.EnableAutoDetectTracking();
            }
            m_auto_detect_tracking_enabled = !m_auto_detect_tracking_enabled;
            // The same checkbox image goes on the panel picture and on both context-menu items, so
            // all three stay in step.
            Image checkbox = m_auto_detect_tracking_enabled ? m_resource_loader.icon_checkbox_on : m_resource_loader.icon_checkbox_off;
            pictureBoxAutoTracking.BackgroundImage = checkbox;
            autoTrackingToolStripMenuItem1.Image = checkbox;
            autoTrackingToolStripMenuItem2.Image = checkbox;
            // m_auto_detect_enabled was just set to match the new tracking state by the animation
            // start or stop above.
            m_WindowCreator.IsAutoDetectOn(m_auto_detect_enabled);
        }

        /// <summary>
        /// Pass-through to the engine; the ref arguments come back holding the engine's
        /// manual-focus rectangle.
        /// </summary>
        public void GetFocusModeManualRect(ref int x, ref int y, ref int width, ref int height)
        {
            IVCCoreService_inst.GetFocusModeManualRect(ref x, ref y, ref width, ref height);
        }

        public void SetFocusModeManualRect(int x, int y, int width, int height)
        {
            IVCCoreService_inst.SetFocusModeManualRect(x, y, width, height);
        }

        /// <summary>
        /// Pass-through; the ref arguments come back holding the rectangle the engine is currently
        /// transforming.
        /// </summary>
        public void GetTransformingRect(ref int x, ref int y, ref int width, ref int height)
        {
            IVCCoreService_inst.GetTransformingRect(ref x, ref y, ref width, ref height);
        }

        public void SetTransformingRect(int x, int y, int width, int height)
        {
            IVCCoreService_inst.SetTransformingRect(x, y, width, height);
        }

        public void StartTransformRect(bool is_tracking, int idx)
        {
            // m_rect_transforming is set after the engine call and cleared in EndTransformRect, so
            // it shows whether a StartTransformRect is still open; calls are expected to pair up.
            IVCCoreService_inst.StartTransformRect(is_tracking, idx);
            m_rect_transforming = true;
        }

        public void EndTransformRect()
        {
            IVCCoreService_inst.EndTransformRect();
            m_rect_transforming = false;
        }

        private void ClearRectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClearAllRects();
        }

        /// <summary>
        /// Steps the load relief down by one level, undoing the matching OnQoSUpgrade step; false
        /// at level 0.
        /// </summary>
        public bool OnQoSDegrade()
        {
            // Level 3 to 2 turns frame drop on with a count of 5, level 2 to 1 turns frame drop
            // off, and level 1 to 0 turns reinforcement detection off. Any other level, including
            // 0, returns false and changes nothing. For example, from level 2 frame drop is
            // switched off and m_qos_level becomes 1.
            if (m_qos_level == 3)
            {
                IVCCoreService_inst.EnableFrameDrop(true);
                IVCCoreService_inst.SetFrameDropCount(5);
            }
            else if (m_qos_level == 2)
            {
                IVCCoreService_inst.EnableFrameDrop(false);
            }
            else if (m_qos_level == 1)
            {
                IVCCoreService_inst.EnableReinforcementDetect(false);
            }
            else
            {
                return false;
            }
            // The level drops only after the matching engine change, so m_qos_level stays in step
            // with the engine settings.
            m_qos_level--;
            return true;
        }

        #endregion

        #region effects and presets

        /// <summary>
        /// EV and gamma are queued for the once-a-second timer; lighting and 3DNR go to the engine
        /// at once. A change made by hand selects the Custom preset.
        /// </summary>
        private void trackBar_ValueChanged(object sender, EventArgs e)
        {
            if (sender == trackBarEV)
            {
                // The EV slider value is scaled by 1/100, so a slider value of 150 queues 1.5f.
                // The lock matches the one SetEVOnTrackbarValueChanged takes when it drains the
                // queues.
                lock (m_monitor)
                {
                    m_ev_queued_value.Enqueue(trackBarEV.Value / 100f);
                }
            }
            else if (sender == trackBarGamma)
            {
                lock (m_monitor)
                {
                    m_gamma_queued_value.Enqueue(trackBarGamma.Value);
                }
            }
            else if (sender == trackBarLighting)
            {
                IVCCoreService_inst.SetLighting(trackBarLighting.Value);
            }
            else
            {
                // Any sender other than the three named trackbars is handled as the 3DNR trackbar,
                // and the value is read from trackBar3DNR.
                IVCCoreService_inst.Set3DNR(trackBar3DNR.Value);
            }
            // Runs on every slider change, but SelectCustomPreset does nothing while
            // m_apply_custom_value is false, which is the case while a preset or saved values are
            // being applied.
            SelectCustomPreset();
        }

        private void SelectCustomPreset()
        {
            if (m_apply_custom_value)
            {
                ChangePresetSelection(m_preset_custom_id);
            }
        }

        private void SetEVOnTrackbarValueChanged(object sender, EventArgs e)
        {
            // Only the last queued value of each kind is sent, so a drag that queued many values
            // costs one engine call per tick. Both queues are emptied afterwards, and an empty
            // queue sends nothing.
            lock (m_monitor)
            {
                if (m_ev_queued_value.Count > 0)
                {
                    IVCCoreService_inst.SetEV(m_ev_queued_value.Last());
                    m_ev_queued_value.Clear();
                }
                if (m_gamma_queued_value.Count > 0)
                {
                    IVCCoreService_inst.SetGamma(m_gamma_queued_value.Last());
                    m_gamma_queued_value.Clear();
                }
            }
        }

        private void SetFlickerValue(object sender, EventArgs e)
        {
            // The flicker mode is sent only when it differs from the last one sent, so ticks
            // without a change make no engine call.
            if (m_currentFlickerSetting != m_previousFlickerSetting)
            {
                IVCCoreService_inst.SetFlicker(m_currentFlickerSetting);
                m_previousFlickerSetting = m_currentFlickerSetting;
            }
        }

        /// <summary>0 auto, 1 50 Hz, 2 60 Hz.</summary>
        private void SetFlickerSetting(int flicker)
        {
            // The button order matches the flicker codes, so button i is highlighted when i equals
            // flicker; any other value leaves all three grey. The engine is updated later by
            // SetFlickerValue.
            m_currentFlickerSetting = flicker;
            Button[] buttons = { buttonAuto, button50HZ, button60HZ };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].FlatAppearance.BorderColor = (i == flicker) ? m_button_color : Color.FromArgb(180, 180, 180);
                buttons[i].ForeColor = (i == flicker) ? m_button_color : Color.FromArgb(216, 216, 216);
            }
        }

        private void button50HZ_Click(object sender, EventArgs e)
        {
            SetFlickerSetting(1);
            SelectCustomPreset();
        }

        private void button60HZ_Click(object sender, EventArgs e)
        {
            SetFlickerSetting(2);
            SelectCustomPreset();
        }

        private void buttonAuto_Click(object sender, EventArgs e)
        {
            SetFlickerSetting(0);
            SelectCustomPreset();
        }

        private void HideAutoFlickerButton()
        {
            buttonAuto.Hide();
        }

        private void EnableMirror(bool enable)
        {
            // The field, the engine and the switch image are kept in step; buttonImageMirror_Click
            // toggles from the field.
            m_enable_mirror = enable;
            IVCCoreService_inst.SetMirror(enable);
            buttonImageMirror.Image = enable ? m_resource_loader.image_switch_on : m_resource_loader.image_switch_off;
        }

        private void buttonImageMirror_Click(object sender, EventArgs e)
        {
            EnableMirror(!m_enable_mirror);
        }

        private void ResetEffect()
        {
            // Selecting preset 0 lets the selection handler apply that preset's values.
            ChangePresetSelection(0);
        }

        private void SetPresetsComboBoxItem()
        {
            // Presets are added in list order, so a combo index equals a preset list index, which
            // customComboBoxPresets_SelectedIndexChanged relies on.
            foreach (JSONHandler.Preset preset in json_handler_inst.GetPresets())
            {
                customComboBoxPresets.Items.Add(preset.name);
            }
            // Custom is appended last, and the index returned by Add is kept as
            // m_preset_custom_id; with four presets it is 4.
            m_preset_custom_id = customComboBoxPresets.Items.Add(m_localized_strings.preset_custom);
        }

        private void ChangePresetSelection(int idx)
        {
            // An index outside the list, such as -1 or a saved index beyond the current presets,
            // is ignored and the selection stays as it was.
            if (idx >= 0 && idx < customComboBoxPresets.Items.Count)
            {
                customComboBoxPresets.SelectedIndex = idx;
            }
        }

        /// <summary>Choosing a preset other than Custom applies its values.</summary>
        private void customComboBoxPresets_SelectedIndexChanged(object sender, EventArgs e)
        {
            int idx = customComboBoxPresets.SelectedIndex;
            List<JSONHandler.Preset> presets = json_handler_inst.GetPresets();
            // Custom, or an index with no matching preset, returns without touching the sliders or
            // changing m_previous_preset_id.
            if (idx < 0 || idx == m_preset_custom_id || idx >= presets.Count)
            {
                return;
            }
            m_previous_preset_id = idx;
            // With m_apply_custom_value off, the sliders' ValueChanged handlers still send or
            // queue the new values but do not switch the selection to Custom. The flag is set back
            // on after all five values are in place.
            m_apply_custom_value = false;
            SetTrackBarValue(trackBarEV, presets[idx].ev);
            SetTrackBarValue(trackBarLighting, presets[idx].lighting);
            SetTrackBarValue(trackBar3DNR, presets[idx].noise_reduction);
            SetTrackBarValue(trackBarGamma, presets[idx].gamma);
            SetFlickerSetting(presets[idx].flicker);
            m_apply_custom_value = true;
        }

        private static void SetTrackBarValue(TrackBar track_bar, int value)
        {
            // Clamps into the trackbar range, because TrackBar.Value throws for a value outside
            // Minimum..Maximum; for example, 300 on a 0..200 bar becomes 200.
            track_bar.Value = Math.Max(track_bar.Minimum, Math.Min(track_bar.Maximum, value));
        }

        private RegistryKey StudioRegistryKey()
        {
            // CreateSubKey opens the key under the current user, creating it on first use, with a
            // name built from the assembly name. The caller must close it.
            return Registry.CurrentUser.CreateSubKey(string.Format("Software\\PRILALOR\\{0}", typeof(Program).Assembly.GetName().Name));
        }

        /// <summary>Restores the effect values and preset saved at the last close.</summary>
        private void ChangeControlValuesbyRegistry()
        {
            // The combo is rebuilt from empty so a repeated call does not duplicate items, and
            // m_preset_custom_id is worked out again.
            customComboBoxPresets.Items.Clear();
            SetPresetsComboBoxItem();
            // The first preset gives the default for any value missing from the registry.
            JSONHandler.Preset defaults = json_handler_inst.GetPresets()[0];
            RegistryKey key = StudioRegistryKey();

            m_apply_custom_value = false;
            // Values are read back as int, the type SaveControlValuesToRegistry writes.
            SetTrackBarValue(trackBarEV, (int)key.GetValue("ev", defaults.ev));
            SetTrackBarValue(trackBarLighting, (int)key.GetValue("lighting", defaults.lighting));
            SetTrackBarValue(trackBar3DNR, (int)key.GetValue("3dnr", defaults.noise_reduction));
            SetTrackBarValue(trackBarGamma, (int)key.GetValue("gamma", defaults.gamma));
            SetFlickerSetting((int)key.GetValue("flicker", defaults.flicker));
            // The preset is selected last, so for a saved preset other than Custom its handler
            // applies the preset's own values over the ones just read. Custom or an out-of-range
            // index keeps the registry values.
            ChangePresetSelection((int)key.GetValue("preset", 0));
            key.Close();
            m_apply_custom_value = true;
        }

        private void SaveControlValuesToRegistry()
        {
            RegistryKey key = StudioRegistryKey();
            key.SetValue("ev", trackBarEV.Value);
            key.SetValue("lighting", trackBarLighting.Value);
            key.SetValue("3dnr", trackBar3DNR.Value);
            key.SetValue("gamma", trackBarGamma.Value);
            key.SetValue("flicker", m_currentFlickerSetting);
            key.SetValue("preset", customComboBoxPresets.SelectedIndex);
            // auto_tracking is stored as 1 or 0; ChangeControlValuesbyRegistry does not read it.
            key.SetValue("auto_tracking", m_auto_detect_tracking_enabled ? 1 : 0);
            key.Close();
        }

        #endregion

        #region FOV and base position

        private Button[] FOVButtons()
        {
            // Fixed order: index 0 holds FOV 1, so button i stands for FOV id i + 1.
            return new[] { roundedButtonFOV1, roundedButtonFOV2, roundedButtonFOV3 };
        }

        /// <summary>
        /// For a 180 camera the base-position button gives way to the three FOV buttons, and fov_id
        /// is applied at once.
        /// </summary>
        private void ShowFovButtonFor180Camera(int fov_id)
        {
            roundedButtonEditBasePosition.Hide();
            foreach (Button button in FOVButtons())
            {
                button.Show();
            }
            SelectFOV(fov_id);
        }

        private void SelectFOV(int fov_id)
        {
            // The old setting is kept in m_pre_FOV_setting before the new one replaces it.
            m_pre_FOV_setting = m_current_FOV_setting;
            m_current_FOV_setting = fov_id;
            // FOV 1 and 3 map to their own values; any other id, including 2, uses m_FOV2_value.
            IVCCoreService_inst.SetVerticalFOV(fov_id == 1 ? m_FOV1_value : (fov_id == 3 ? m_FOV3_value : m_FOV2_value));
            Button[] buttons = FOVButtons();
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].FlatAppearance.BorderColor = (i + 1 == fov_id) ? m_button_color : Color.FromArgb(180, 180, 180);
                buttons[i].ForeColor = (i + 1 == fov_id) ? m_button_color : Color.FromArgb(216, 216, 216);
            }
        }

        private void roundedButtonFOV1_Click(object sender, EventArgs e) { SelectFOV(1); }
        private void roundedButtonFOV2_Click(object sender, EventArgs e) { SelectFOV(2); }
        private void roundedButtonFOV3_Click(object sender, EventArgs e) { SelectFOV(3); }

        private void ShowBasePositionButton(int fov_id)
        {
            // Records the FOV id without sending anything to the engine, unlike SelectFOV.
            m_current_FOV_setting = fov_id;
            foreach (Button button in FOVButtons())
            {
                button.Hide();
            }
            roundedButtonEditBasePosition.Show();
        }

        /// <summary>Unfolds the base button to icon and text; the timer folds it again.</summary>
        private void OnMouseEnterBase(object sender, EventArgs e)
        {
            roundedButtonEditBasePosition.Text = base_pos_string;
            // Width 200 leaves room for the text. The timer is stopped and started so each hover
            // restarts the countdown to folding.
            roundedButtonEditBasePosition.Width = 200;
            m_fold_base_button_timer.Stop();
            m_fold_base_button_timer.Start();
        }

        private void FoldBasePosition(object sender, EventArgs e)
        {
            // Folds back to a 32-pixel icon-only button. Stopping the timer makes each fold happen
            // once per hover.
            roundedButtonEditBasePosition.Text = "";
            roundedButtonEditBasePosition.Width = 32;
            m_fold_base_button_timer.Stop();
        }

        private void roundedButtonEditBasePosition_Click(object sender, EventArgs e)
        {
            // A second click while editing is ignored, so the saved offset is not overwritten with
            // one that is already being edited.
            if (m_enter_edit_base_mode)
            {
                return;
            }
            m_enter_edit_base_mode = true;
            // The offset before editing is kept so Cancel can restore it.
            m_previous_base_position_offset = IVCCoreService_inst.GetNewBasePositionOffset();
            m_WindowCreator.SetEditingMode(1, m_is_360_fov);
            roundedButtonOK.Show();
            roundedButtonCancel.Show();
        }

        private void roundedButtonOK_Click(object sender, EventArgs e)
        {
            m_current_base_position_offset = IVCCoreService_inst.GetNewBasePositionOffset();
            LeaveBasePositionEdit();
        }

        private void roundedButtonCancel_Click(object sender, EventArgs e)
        {
            IVCCoreService_inst.SetNewBasePositionOffset(m_previous_base_position_offset);
            // Cancel restores the engine offset and gives the window creator the same offset
            // scaled from image width to panel width. For example, 960 with m_actual_width 3840
            // and a panel 800 wide gives 200. Math.Max avoids a zero divisor, and the
            // multiplication comes first so the integer result keeps its precision.
            m_WindowCreator.SetCurrectBasePositionOffset(m_previous_base_position_offset * panelMainMiddle.Width / Math.Max(1, m_actual_width));
            LeaveBasePositionEdit();
        }

        private void LeaveBasePositionEdit()
        {
            m_enter_edit_base_mode = false;
            // Mode 2 is used when manual focus is on, otherwise 0; mode 1 is the value passed when
            // base-position editing starts.
            m_WindowCreator.SetEditingMode(m_is_manual_focus_mode ? 2 : 0, m_is_360_fov);
            roundedButtonOK.Hide();
            roundedButtonCancel.Hide();
        }

        /// <summary>
        /// Shows the edit video; for a non-360 camera the crop offset is rebuilt from the saved
        /// y offset, the inverse of ShowSaveROI.
        /// </summary>
        private void ShowEditVideoWindow(float y_offset)
        {
            m_form_navigator.panelVideo.Show();
            if (!m_is_360_fov)
            {
                // For a positive y_offset the crop is (height - width / 6) / y_offset, with width
                // / 6 done as integer division. For example, 1080 high, 3840 wide and y_offset 2
                // give (1080 - 640) / 2 = 220. Zero or a negative offset gives 0.
                m_180_crop_y_offset = (y_offset > 0) ? (int)((m_actual_height - m_actual_width / 6) / y_offset) : 0;
            }
        }

        #endregion

        #region texts

        private void ChangeControlTextName()
        {
            LocalizedStrings s = m_localized_strings;
            EditToolStripMenuItem.Text = s.menu_edit;
            // Chained assignments give the duplicate menu items in the panel and context menus the
            // same text.
            detectBodyToolStripMenuItem.Text = detectBodyToolStripMenuItem1.Text = s.menu_detect_body;
            autoTrackingToolStripMenuItem.Text = autoTrackingToolStripMenuItem1.Text = autoTrackingToolStripMenuItem2.Text = s.menu_auto_tracking;
            ClearRectToolStripMenuItem.Text = removeAllROIsToolStripMenuItem.Text = s.menu_remove_all_rois;
            SaveROItoolStripMenuItem.Text = SaveROItoolStripMenuItem1.Text = s.menu_edit_save_roi;
            loadConfigurationToolStripMenuItem.Text = s.menu_load_configuration;
            record1ToolStripMenuItem.Text = s.menu_configuration_record1;
            record2ToolStripMenuItem.Text = s.menu_configuration_record2;
            record3ToolStripMenuItem.Text = s.menu_configuration_record3;
            AboutToolStripMenuItem.Text = s.menu_help;
            aboutToolStripMenuItem1.Text = s.menu_about;
            CheckUpdateToolStripMenuItem.Text = s.menu_check_update;
            issueReportToolStripMenuItem.Text = s.menu_issue_report;
            manualToolStripMenuItem.Text = s.menu_manual;
            languageToolStripMenuItem.Text = s.menu_language;
            testOptionsToolStripMenuItem.Text = s.menu_test_options;
            pinToolStripMenuItem.Text = s.menu_pin;
            transformToolStripMenuItem.Text = s.menu_transform;
            deleteToolStripMenuItem.Text = s.menu_delete;
            restorToolStripMenuItem.Text = s.menu_restore;
            exitToolStripMenuItem.Text = s.menu_exit;
            labelDisplayMode.Text = s.label_display_mode;
            labelTools.Text = s.label_tools;
            labelEffect.Text = s.label_effect;
            labelEV.Text = s.label_ev;
            labelLighting.Text = s.label_lighting;
            label3DNR.Text = s.label_3dnr;
            labelGamma.Text = s.label_gamma;
            labelFlicker.Text = s.label_flicker;
            labelAutoDetect.Text = s.label_auto_detect;
            labelAutoTracking.Text = s.label_auto_tracking;
            labelImageMirror.Text = s.label_image_mirror;
            roundedButtonAutoDetect.Text = s.button_detect;
            roundedButtonAutoTracking.Text = s.button_tracking;
            buttonRetry.Text = s.button_retry;
            roundedButtonOK.Text = s.button_ok_name;
            roundedButtonCancel.Text = s.button_cancel;
            button50HZ.Text = s.button_50hz;
            button60HZ.Text = s.button_60hz;
            buttonAuto.Text = s.button_auto;
            roundedButtonFOV1.Text = s.button_fov1;
            roundedButtonFOV2.Text = s.button_fov2;
            roundedButtonFOV3.Text = s.button_fov3;
            // The base-position text is only stored, because the button shows text only while
            // OnMouseEnterBase has it unfolded.
            base_pos_string = s.button_edit_base_position;
        }

        private void AddButtonTips()
        {
            LocalizedStrings s = m_localized_strings;
            m_ToolTip.SetToolTip(buttonComposeMode, s.tips_compose);
            m_ToolTip.SetToolTip(buttonFocusMode, s.tips_focus);
            m_ToolTip.SetToolTip(buttonDisplayModeBodyfit, s.tips_bodyfit);
            m_ToolTip.SetToolTip(buttonDisplayModeAudiofit, s.tips_audiofit);
            m_ToolTip.SetToolTip(buttonGridMode, s.tips_grid);
            m_ToolTip.SetToolTip(buttonPipMode, s.tips_presentation);
            m_ToolTip.SetToolTip(buttonSpeakerMode, s.tips_speaker);
            m_ToolTip.SetToolTip(buttonTopdownMode, s.tips_topdown);
            m_ToolTip.SetToolTip(button360Mode, s.tips_panorama);
            m_ToolTip.SetToolTip(buttonResetEffect, s.tips_reset_effect);
            m_ToolTip.SetToolTip(pictureBoxSimpleUI, s.tips_simple_ui);
            m_ToolTip.SetToolTip(pictureBoxMinimize, s.tips_minimize);
            m_ToolTip.SetToolTip(pictureBoxMaximize, s.tips_maximize);
            m_ToolTip.SetToolTip(pictureBoxClose, s.tips_close);
            m_ToolTip.SetToolTip(buttonNotification, s.tips_notification);
        }

        /// <summary>A language menu item for a customfiles\Localization_&lt;culture&gt;.json file.</summary>
        private void AddLanguageMenuItem(string file_name)
        {
            // The culture name is what follows the prefix in the file name without its extension,
            // so Localization_fr-FR.json gives fr-FR, and the menu shows that culture's native
            // name.
            string culture_name = Path.GetFileNameWithoutExtension(file_name).Substring("Localization_".Length);
            ToolStripMenuItem item = new ToolStripMenuItem(new CultureInfo(culture_name).NativeName);
            // Each lambda captures its own culture_name, so each item switches to its own
            // language.
            item.Click += (sender, e) => ChangeFormTexts(culture_name);
            languageToolStripMenuItem.DropDownItems.Add(item);
        }

        #endregion

        #region online service, notices and diagnostics

        /// <summary>Reports this client online; a newer studio version turns the update notice on.</summary>
        private void Client_online(int status)
        {
            // Reports the status, the studio version and the current culture to the online
            // service.
            Osc_api_handler_inst.ClientOnline(status, Application.ProductVersion, m_current_culture_name);
            Version latest, current;
            // Both versions must parse, and only a strictly newer latest version sets the flag.
            // For example, 2.1.0 against 2.0.5 sets it. Nothing here clears the flag.
            if (Version.TryParse(Osc_api_handler_inst.GetLatestVersion(), out latest) && Version.TryParse(Application.ProductVersion, out current) && latest > current)
            {
                m_show_studio_update = true;
            }
        }

        /// <summary>
        /// The window was shown, or the online answer came in (or the call failed): the second of
        /// the two checks for a notice on the UI thread. The window never waits for the service.
        /// </summary>
        private void NoticeStepDone()
        {
            // Interlocked makes the count hold even if the two callers run on different threads.
            // Only the call that brings it to 2 posts CheckNotification, so the check runs once,
            // and later calls pass 2 and post nothing.
            if (Interlocked.Increment(ref m_notice_steps_done) == 2)
            {
                try
                {
                    // BeginInvoke posts the check to the UI thread. It throws
                    // InvalidOperationException when the window handle is gone, which is caught
                    // and logged.
                    BeginInvoke(new delegate_(CheckNotification));
                }
                catch (InvalidOperationException)
                {
                    DebugPrint("The window closed before the online answer came");
                }
            }
        }

        /// <summary>The bell swings for a few seconds, then rests.</summary>
        private void NotifyAnimation(object sender, EventArgs e)
        {
            ++m_NotifyAnimation_idx;
            // After 36 ticks the timer stops and the original bell image is put back.
            if (m_NotifyAnimation_idx >= 36)
            {
                m_NotifyAnimation_timer.Stop();
                buttonNotification.Image = m_resource_loader.icon_notification_bell;
                return;
            }
            // A clone is flipped so RotateFlip never mirrors the shared resource image.
            Image bell = (Image)m_resource_loader.icon_notification_bell.Clone();
            // The bell flips every three ticks: ticks 1 and 2 are normal, 3 to 5 mirrored, 6 to 8
            // normal, 9 to 11 mirrored, and so on.
            if ((m_NotifyAnimation_idx / 3) % 2 == 1)
            {
                bell.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
            buttonNotification.Image = bell;
        }

        private void buttonNotification_Click(object sender, EventArgs e)
        {
            m_NotifyAnimation_timer.Stop();
            buttonNotification.Hide();
            using (RegistryKey key = StudioRegistryKey())
            {
                // The notification time is written with en-US formatting, so the stored text does
                // not depend on the user's culture. The notification link is then opened through
                // the shell.
                key.SetValue("latest_notification_date_time", Osc_api_handler_inst.GetNotificationTime().ToString(new CultureInfo("en-US")));
            }
            Process.Start(Osc_api_handler_inst.GetNotificationLink());
        }

        private void ShowFWUpdateNotify(int kind)
        {
            // Only a Yes answer opens the update link for the current culture.
            if (MessageBox.Show(this, m_localized_strings.msg_update_available, Application.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Process.Start(json_handler_inst.GetUpdateLink(m_current_culture_name));
            }
        }

        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, string.Format("{0}\n{1} {2}", Application.ProductName, m_localized_strings.label_version, Application.ProductVersion), m_localized_strings.menu_about);
        }

        private void CheckUpdateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start(json_handler_inst.GetUpdateLink(m_current_culture_name));
        }

        private void testOptionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            m_form_backdoor.Show();
            m_form_backdoor.BringToFront();
        }

        private void SetBackdoorDefaultValues()
        {
            // Each reading shows "-" until its update method fills it in.
            foreach (Label reading in new[] { m_form_backdoor.labelLatency, m_form_backdoor.labelOutputResolution, m_form_backdoor.labelInputFPS, m_form_backdoor.labelOutputFPS })
            {
                reading.Text = "-";
            }
            m_form_backdoor.labelCameraInfo.Text = string.Format("FW {0}  VID {1}  PID {2}  {3}", camera_fw_version, camera_vid, camera_pid, customer_name);
        }

        private void updateBackdoorLatancy(long latency_ms)
        {
            // Latency is shown in milliseconds, and the FPS readings below use one decimal, so
            // 29.97 shows as "30.0".
            m_form_backdoor.labelLatency.Text = latency_ms + " ms";
        }

        private void updateBackdoorOutputResolution(int width, int height)
        {
            m_form_backdoor.labelOutputResolution.Text = width + " x " + height;
        }

        private void updateBackdoorInFPS(float fps)
        {
            m_form_backdoor.labelInputFPS.Text = fps.ToString("0.0");
        }

        private void updateBackdoorOutFPS(float fps)
        {
            m_form_backdoor.labelOutputFPS.Text = fps.ToString("0.0");
        }

        #endregion

        private static Image SetImageOpacity(Image image, float opacity)
        {
            // The image is drawn into a new bitmap through a ColorMatrix whose Matrix33 scales
            // alpha; the other diagonal entries stay at identity. For example, 0.5 halves every
            // pixel's alpha. The caller owns the returned bitmap.
            Bitmap bitmap = new Bitmap(image.Width, image.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(new ColorMatrix { Matrix33 = opacity });
                g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            return bitmap;
        }

        /// <summary>Load configuration: record n becomes the selected one and is applied now.</summary>
        private void recordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each record menu item carries its record index as an int in Tag.
            int idx = (int)((ToolStripItem)sender).Tag;
            SetSaveROIIndex(idx);

            float base_pos = 0f, y_offset = 0f;
            // GetROIRecords can overwrite these ref values; fov starts at the current setting.
            int fov = m_current_FOV_setting;
            bool mirror = false;
            List<JSONHandler.Rect_points> rois = GetROIRecords(idx, ref base_pos, ref fov, ref mirror, ref y_offset);
            // Existing rectangles are cleared first, so the record replaces them rather than
            // adding to them.
            ClearAllRects();
            foreach (JSONHandler.Rect_points roi in rois)
            {
                // ROI corners are fractions of the image. Corners 1 to 2 give the width and
                // corners 1 to 4 the height, so x1 0.25 and x2 0.5 on a 3840-wide image give x 960
                // and width 960.
                IVCCoreService_inst.AddDefaultManualRect((int)(roi.x1 * m_actual_width), (int)(roi.y1 * m_actual_height), (int)((roi.x2 - roi.x1) * m_actual_width), (int)((roi.y4 - roi.y1) * m_actual_height));
            }
            // base_pos is a fraction counted from the other side: 0.25 on 3840 gives 3840 - 960 =
            // 2880. A result equal to the full width, as from base_pos 0, wraps to 0.
            m_current_base_position_offset = m_actual_width - (int)(base_pos * m_actual_width);
            if (m_current_base_position_offset == m_actual_width)
            {
                m_current_base_position_offset = 0;
            }
            IVCCoreService_inst.SetNewBasePositionOffset(m_current_base_position_offset);
            // The same scaling from image width to panel width as in Cancel.
            m_WindowCreator.SetCurrectBasePositionOffset(m_current_base_position_offset * panelMainMiddle.Width / Math.Max(1, m_actual_width));
            // The record's mirror setting is applied last, updating the field, the engine and the
            // switch image.
            EnableMirror(mirror);
        }
    }
}
