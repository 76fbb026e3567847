/*
 * Checks face detection scans, tracking toggles, rect editing through menus and keys, step-wise
 * load relief and how a saved ROI record is loaded into the engine. Each test clears user state,
 * connects a form through the Studio helpers, acts by clicks or direct handler calls and checks
 * form and engine fields read by name, then closes the form. The one test that edits the config
 * with WriteConfig rewrites it with an empty edit in a finally block, even when an assertion
 * fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static Cupola360_Studio.Tests.Studio;

namespace Cupola360_Studio.Tests
{
    public class DetectionTests
    {
        [Fact]
        public void DetectOnceScansThenEnablesTheButtonsAgain()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Click(form, "roundedButtonAutoDetect");
            // A scan disables the new-layout buttons while its timer runs.
            Assert.False(Get<bool>(form, "m_new_detect_layout_button_enable"));
            Assert.True(Get<Timer>(form, "m_auto_detect_scan_timer").Enabled);
            // the engine finds nothing and reports done; the scan stops a second later
            Pump(() => !Get<Timer>(form, "m_auto_detect_scan_timer").Enabled);
            Assert.True(Get<bool>(form, "m_new_detect_layout_button_enable"));
            Assert.Same(Get<ResourceLoader>(form, "m_resource_loader").icon_face_scan_default, Get<PictureBox>(form, "pictureBoxFaceScan").Image);
            Close(form);
        }

        [Fact]
        public void TrackingButtonAndMenuToggleEngineTracking()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            ResourceLoader images = Get<ResourceLoader>(form, "m_resource_loader");
            Click(form, "roundedButtonAutoTracking");
            // The button and the first menu item flip one engine flag; the second menu item's
            // check image follows it.
            Assert.True(Get<bool>(Engine(form), "tracking"));
            Assert.Same(images.icon_checkbox_on, Get<ToolStripMenuItem>(form, "autoTrackingToolStripMenuItem2").Image);
            Click(form, "autoTrackingToolStripMenuItem1");
            Assert.False(Get<bool>(Engine(form), "tracking"));
            Assert.Same(images.icon_checkbox_off, Get<ToolStripMenuItem>(form, "autoTrackingToolStripMenuItem2").Image);
            Close(form);
        }

        [Fact]
        public void OldLayoutDetectSwitchBlinksTheLightAndTrackingCheckboxTracks()
        {
            ClearUserState();
            // Turning the new detect layout off brings up the older grid-mode switch for
            // detection.
            WriteConfig(config => config["enable_new_detect_layout"] = false);
            try
            {
                Cupola360Studio form = Connected();
                ResourceLoader images = Get<ResourceLoader>(form, "m_resource_loader");
                Click(form, "buttonGridMode");
                Click(form, "buttonAutoDetect");
                Assert.Same(images.image_switch_on, Get<Button>(form, "buttonAutoDetect").Image);
                // Waits for the light timer to start and then to stop; the blink index is expected
                // to end at 18.
                Pump(() => Get<Timer>(form, "m_auto_detect_light_timer").Enabled);
                Pump(() => !Get<Timer>(form, "m_auto_detect_light_timer").Enabled);
                Assert.Equal(18, Get<int>(form, "m_auto_detect_light_idx"));
                Assert.Same(images.image_switch_off, Get<Button>(form, "buttonAutoDetect").Image);

                Click(form, "pictureBoxAutoTracking");
                Assert.True(Get<bool>(Engine(form), "tracking"));
                Assert.Same(images.icon_checkbox_on, Get<PictureBox>(form, "pictureBoxAutoTracking").BackgroundImage);
                Close(form);
            }
            finally
            {
                WriteConfig(config => { });
            }
        }

        [Fact]
        public void RectMenuAndKeysEditTheRects()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Panel edit_window = Get<FormNavigator>(form, "m_form_navigator").panelVideo;
            Engine(form).AddDefaultManualRect(0, 0, 480, 480);
            Engine(form).AddDefaultManualRect(960, 0, 480, 480);
            // Rects span frame x 0 to 480 and 960 to 1440; 3/5 of the window width maps to about
            // 0.6 * 1920 = 1152, inside the second one.
            int right = edit_window.Width * 3 / 5;

            // The right click selects rect 1 and opens the rect menu, closed at once so the menu
            // items can be clicked.
            form.OnSubWindowMouseRDown(right, 5, true);
            Get<ContextMenuStrip>(form, "rectContextMenu").Close();
            Click(form, "autoTrackingToolStripMenuItem");
            Click(form, "pinToolStripMenuItem");
            Assert.Equal(new[] { true, true }, new[] { Get<bool>(Get<System.Collections.IList>(Engine(form), "rects")[1], "tracked"), Engine(form).IsRectPinned(1) });

            Click(form, "transformToolStripMenuItem");
            Assert.Equal(3, Get<NativeWindow>(form, "m_WindowCreator").GetEditngMode());
            Message message = new Message();
            // In transform mode Down moves the selected rect 5 frame pixels down, from y 0 to 5,
            // keeping x at 960.
            Call(form, "ProcessCmdKey", message, Keys.Down);
            int x = 0, y = 0, w = 0, h = 0;
            Engine(form).GetRectParam(1, ref x, ref y, ref w, ref h);
            Assert.Equal(new[] { 960, 5 }, new[] { x, y });
            Call(form, "ProcessCmdKey", message, Keys.Delete);
            Assert.Equal(1, Engine(form).GetRectsCount());
            Assert.Equal(0, Get<NativeWindow>(form, "m_WindowCreator").GetEditngMode());

            Click(form, "removeAllROIsToolStripMenuItem");
            Assert.Equal(0, Engine(form).GetRectsCount());
            Engine(form).AddDefaultManualRect(0, 0, 480, 480);
            Click(form, "ClearRectToolStripMenuItem");
            Assert.Equal(0, Engine(form).GetRectsCount());
            Close(form);
        }

        [Fact]
        public void LoadReliefStepsDownAndUp()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Assert.NotNull(Get<object>(form, "m_cpu_monitor"));
            // Each OnQoSDegrade call takes one step: frame dropping with a count of 5 goes on,
            // then off again, then reinforcement detection goes off, and with nothing left it
            // returns false; OnQoSUpgrade steps back up.
            Assert.True(form.OnQoSDegrade());
            Assert.Equal(new[] { 1, 5 }, new[] { Get<bool>(Engine(form), "frame_drop") ? 1 : 0, Get<int>(Engine(form), "frame_drop_count") });
            Assert.True(form.OnQoSDegrade());
            Assert.False(Get<bool>(Engine(form), "frame_drop"));
            // Set by hand so the third step has something to turn off.
            Set(Engine(form), "reinforcement_detect", true);
            Assert.True(form.OnQoSDegrade());
            Assert.False(Get<bool>(Engine(form), "reinforcement_detect"));
            Assert.False(form.OnQoSDegrade());
            Assert.True(form.OnQoSUpgrade());
            Assert.True(Get<bool>(Engine(form), "reinforcement_detect"));
            Close(form);
        }

        [Fact]
        public void SeamCrossingRoiOfA360CameraIsKeptOnFirstConnection()
        {
            ClearUserState();
            JSONHandler records = new JSONHandler();
            records.ReadPresets(Path.Combine(user_folder, "Presets.json"));
            // The saved ROI crosses the right seam, x from 0.9 to 1.1 of the panorama width, y
            // from 0.25 to 0.5.
            JSONHandler.Rect_points roi = new JSONHandler.Rect_points { x1 = 0.9f, y1 = 0.25f, x2 = 1.1f, y2 = 0.25f, x3 = 1.1f, y3 = 0.5f, x4 = 0.9f, y4 = 0.5f };
            records.SetRecordRect1List(new List<JSONHandler.Rect_points> { roi }, 0f, 2, false, 0.5f);
            records.SetSelectedRecordROIs(1);

            Cupola360Studio form = Connected();
            int x = 0, y = 0, w = 0, h = 0;
            Engine(form).GetRectParam(0, ref x, ref y, ref w, ref h);
            // x = 0.9 * 1920 = 1728 and w = 0.2 * 1920 = 384, running past the 1920 edge instead
            // of being clipped; y and h of 240 are 0.25 of a 960-pixel height.
            Assert.Equal(new[] { 1728, 240, 384, 240 }, new[] { x, y, w, h });
            Close(form);
        }
    }
}
