/*
 * Checks the effect panel and the FOV and base-position tools: that sliders, buttons and presets
 * reach the engine, which values arrive late, how the rows lay out in each language, and that
 * settings survive a close and restart. Tests clear user state, connect through the Studio
 * helpers, set controls directly or invoke handlers by name, and read engine fields back by name,
 * polling with Pump where a value follows later. Drag feeds a press, a move and a release at y 10
 * to a window's handlers.
 */
using System.Windows.Forms;
using Xunit;
using static Cupola360_Studio.Tests.Studio;

namespace Cupola360_Studio.Tests
{
    public class EffectTests
    {
        [Fact]
        public void SlidersReachTheEngineAndSelectCustom()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            // EV moves twice; only the last value, 100, should reach the engine, arriving there as
            // 1.0.
            Get<TrackBar>(form, "trackBarEV").Value = 50;
            Get<TrackBar>(form, "trackBarEV").Value = 100;
            Get<TrackBar>(form, "trackBarGamma").Value = 8;
            Get<TrackBar>(form, "trackBarLighting").Value = 70;
            Get<TrackBar>(form, "trackBar3DNR").Value = 20;
            // Lighting and 3DNR reach the engine at once while EV still reads 0, and moving any
            // slider selects Custom.
            Assert.Equal(new[] { 70, 20 }, new[] { Get<int>(Engine(form), "lighting"), Get<int>(Engine(form), "noise_reduction") });
            Assert.Equal(0f, Get<float>(Engine(form), "ev"));
            Assert.Equal("Custom", Get<ComboBox>(form, "customComboBoxPresets").SelectedItem);
            // EV and gamma follow within a second, the newest value only
            Pump(() => Get<float>(Engine(form), "ev") == 1f && Get<int>(Engine(form), "gamma") == 8);
            Close(form);
        }

        [Fact]
        public void EffectRowsDoNotOverlapInAnyLanguage()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            string[] rows = { "labelEV", "trackBarEV", "labelLighting", "trackBarLighting", "label3DNR", "trackBar3DNR", "labelGamma", "trackBarGamma", "button50HZ" };
            foreach (string culture in new[] { "ja-JP", "zh-TW", "en-US" })
            {
                form.ChangeFormTexts(culture);
                // Each row's bottom must not pass the next row's top; the failure message names
                // the culture and the row.
                for (int i = 1; i < rows.Length; ++i)
                {
                    Assert.True(Panel(form, rows[i - 1]).Bottom <= Panel(form, rows[i]).Top, culture + " " + rows[i]);
                }
                Assert.True(Panel(form, "button50HZ").Bottom <= Panel(form, "panelEffect").Height);
            }
            Close(form);
        }

        [Fact]
        public void FlickerButtonsAndMirrorReachTheEngine()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Click(form, "button50HZ");
            // Flicker arrives later, so it is polled: 50 Hz as 1, then 60 Hz as 2.
            Pump(() => Get<int>(Engine(form), "flicker") == 1);
            Click(form, "button60HZ");
            Pump(() => Get<int>(Engine(form), "flicker") == 2);
            Click(form, "buttonImageMirror");
            Assert.True(Get<bool>(Engine(form), "mirror"));
            Assert.Same(Get<ResourceLoader>(form, "m_resource_loader").image_switch_on, Get<Button>(form, "buttonImageMirror").Image);
            Close(form);
        }

        [Fact]
        public void PresetAppliesItsValuesAndResetGoesBackToDefault()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            ComboBox presets = Get<ComboBox>(form, "customComboBoxPresets");
            Assert.Equal(new object[] { "Default", "Bright room", "Dim room", "Custom" }, new System.Collections.ArrayList(presets.Items).ToArray());
            // Index 2 is "Dim room": EV 100, lighting 80, 3DNR 70, gamma 7, and the preset stays
            // at index 2 rather than turning Custom.
            presets.SelectedIndex = 2;
            Assert.Equal(new[] { 100, 80, 70, 7, 2 }, new[] { Get<TrackBar>(form, "trackBarEV").Value, Get<TrackBar>(form, "trackBarLighting").Value,
                Get<TrackBar>(form, "trackBar3DNR").Value, Get<TrackBar>(form, "trackBarGamma").Value, presets.SelectedIndex });
            Assert.Equal(80, Get<int>(Engine(form), "lighting"));
            Click(form, "buttonResetEffect");
            // Reset gives EV 0, lighting 50, 3DNR 50, gamma 5 and the Default preset at index 0.
            Assert.Equal(new[] { 0, 50, 50, 5, 0 }, new[] { Get<TrackBar>(form, "trackBarEV").Value, Get<TrackBar>(form, "trackBarLighting").Value,
                Get<TrackBar>(form, "trackBar3DNR").Value, Get<TrackBar>(form, "trackBarGamma").Value, presets.SelectedIndex });
            Close(form);
        }

        [Fact]
        public void ValuesAreSavedAtCloseAndRestoredAtStart()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Get<ComboBox>(form, "customComboBoxPresets").SelectedIndex = 1;
            // Moving EV after "Bright room" turns the preset to Custom; lighting is expected back
            // at 30 from that preset.
            Get<TrackBar>(form, "trackBarEV").Value = -120;
            Click(form, "button60HZ");
            Click(form, "roundedButtonAutoTracking");
            Close(form);

            // A second form in the same test reads back what the first saved when it closed.
            form = Connected();
            Assert.Equal(-120, Get<TrackBar>(form, "trackBarEV").Value);
            Assert.Equal(30, Get<TrackBar>(form, "trackBarLighting").Value);
            // Flicker setting 2 matches the 60 Hz button, as the engine value does in the flicker
            // test.
            Assert.Equal(2, Get<int>(form, "m_currentFlickerSetting"));
            Assert.Equal("Custom", Get<ComboBox>(form, "customComboBoxPresets").SelectedItem);
            Assert.True(Get<bool>(form, "m_auto_detect_tracking_enabled"));
            Close(form);
        }

        [Fact]
        public void FovButtonsOnA180Camera()
        {
            ClearUserState();
            Cupola360Studio form = Connected("uvc180");
            Click(form, "buttonLessTools");
            // On the "uvc180" camera the FOV buttons show and the base position button is hidden;
            // vertical FOV starts at -256 and FOV button 3 sets 256.
            Assert.True(Get<Button>(form, "roundedButtonFOV1").Visible);
            Assert.False(Get<Button>(form, "roundedButtonEditBasePosition").Visible);
            Assert.Equal(-256, Get<int>(Engine(form), "vertical_fov"));
            Click(form, "roundedButtonFOV3");
            Assert.Equal(256, Get<int>(Engine(form), "vertical_fov"));
            Assert.Equal(3, Get<int>(form, "m_current_FOV_setting"));
            Close(form);
        }

        /// <summary>
        /// Only the press and release count as a click; the move carries the held left button with
        /// no click count.
        /// </summary>
        static void Drag(Control window, int from_x, int to_x)
        {
            Call(window, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from_x, 10, 0));
            Call(window, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to_x, 10, 0));
            Call(window, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to_x, 10, 0));
        }

        [Fact]
        public void BasePositionEditKeepsWithOkAndRestoresWithCancel()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Panel edit_window = Get<FormNavigator>(form, "m_form_navigator").panelVideo;
            Click(form, "roundedButtonEditBasePosition");
            Assert.Equal(1, Get<NativeWindow>(form, "m_WindowCreator").GetEditngMode());
            Drag(edit_window, 100, 150);
            // A 50-pixel drag becomes a frame offset scaled by the 1920 width: 50 * 1920 / 480 =
            // 200 for a 480-wide window; no rect is added.
            int kept = 50 * 1920 / edit_window.Width;
            Assert.Equal(kept, Engine(form).GetNewBasePositionOffset());
            Assert.Equal(0, Engine(form).GetRectsCount());
            Click(form, "roundedButtonOK");
            Assert.Equal(0, Get<NativeWindow>(form, "m_WindowCreator").GetEditngMode());

            Click(form, "roundedButtonEditBasePosition");
            Drag(edit_window, 100, 300);
            Assert.NotEqual(kept, Engine(form).GetNewBasePositionOffset());
            // Cancel brings back the offset kept at the last OK, not the one from this drag.
            Click(form, "roundedButtonCancel");
            Assert.Equal(kept, Engine(form).GetNewBasePositionOffset());
            Close(form);
        }

        [Fact]
        public void BaseButtonFoldsAfterThreeSeconds()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Button base_button = Get<Button>(form, "roundedButtonEditBasePosition");
            Assert.Equal("Edit base position", base_button.Text);
            // The button loses its text after a delay and shows it again on mouse enter.
            Pump(() => base_button.Text == "");
            Call(base_button, "OnMouseEnter", System.EventArgs.Empty);
            Assert.Equal("Edit base position", base_button.Text);
            Close(form);
        }
    }
}
