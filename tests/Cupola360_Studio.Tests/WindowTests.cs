/*
 * Drives the main form's window controls with reflection-based clicks and checks the results on
 * the engine and on the form. Mode buttons set the engine's display mode, focus policy and rect
 * drawing, and the scroll buttons page through the mode groups. Arrow keys nudge the manual focus
 * rect, and the simple UI hides panels and later restores the layout. Borders, maximize,
 * close-to-tray and the single-instance message all act on the window. Every test starts from
 * cleared user state and a connected form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IVCCoreCLR;
using Xunit;
using static Cupola360_Studio.Tests.Studio;

namespace Cupola360_Studio.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Clicks a mode button, then reads the engine's private display_mode, focus_policy and
        /// draw_rect fields, so each check shows what the engine actually received.
        /// </summary>
        static void AssertMode(Cupola360Studio form, string button, DisplayMode mode, FocusMode_Pattern policy, bool draw_rect)
        {
            Click(form, button);
            Assert.Equal(mode, Get<DisplayMode>(Engine(form), "display_mode"));
            Assert.Equal(policy, Get<FocusMode_Pattern>(Engine(form), "focus_policy"));
            Assert.Equal(draw_rect, Get<bool>(Engine(form), "draw_rect"));
        }

        [Fact]
        public void ModeButtonsSetTheEngineDisplayMode()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            // From a cleared state, the form connects in compose mode.
            Assert.Equal(DisplayMode.ComposeMode, Get<DisplayMode>(Engine(form), "display_mode"));
            AssertMode(form, "buttonFocusMode", DisplayMode.FocusMode, FocusMode_Pattern.Focus_Manual, true);
            Assert.Equal(2, Get<NativeWindow>(form, "m_WindowCreator").GetEditngMode());
            AssertMode(form, "buttonDisplayModeBodyfit", DisplayMode.FocusMode, FocusMode_Pattern.Focus_BodyFit, true);
            AssertMode(form, "buttonDisplayModeAudiofit", DisplayMode.FocusMode, FocusMode_Pattern.Focus_AudioFit, true);
            // Grid and PIP keep the audiofit policy set by the previous button, so the focus
            // policy carries over between modes.
            AssertMode(form, "buttonGridMode", DisplayMode.GridMode, FocusMode_Pattern.Focus_AudioFit, true);
            AssertMode(form, "buttonPipMode", DisplayMode.PIPMode, FocusMode_Pattern.Focus_AudioFit, true);
            Assert.False(Get<ToolStripMenuItem>(form, "pinToolStripMenuItem").Available);
            // leaving PIP for bodyfit or audiofit ends the presenter tips
            Click(form, "buttonDisplayModeBodyfit");
            Assert.False(Get<bool>(Get<NativeWindow>(form, "m_WindowCreator"), "pip_mode"));
            Click(form, "buttonPipMode");
            Click(form, "buttonDisplayModeAudiofit");
            Assert.False(Get<bool>(Get<NativeWindow>(form, "m_WindowCreator"), "pip_mode"));
            AssertMode(form, "buttonSpeakerMode", DisplayMode.SpeakerMode, FocusMode_Pattern.Focus_AudioFit, true);
            // a second click with both speaker variants enabled switches to the single speaker
            AssertMode(form, "buttonSpeakerMode", DisplayMode.SingleSpeakerMode, FocusMode_Pattern.Focus_AudioFit, true);
            // Top-down and 360 draw no rects. Top-down also turns off the detect-layout button
            // until compose mode turns it back on.
            AssertMode(form, "buttonTopdownMode", DisplayMode.Geometric, FocusMode_Pattern.Focus_AudioFit, false);
            Assert.False(Get<bool>(form, "m_new_detect_layout_button_enable"));
            AssertMode(form, "button360Mode", DisplayMode.Equirectangular, FocusMode_Pattern.Focus_AudioFit, false);
            AssertMode(form, "buttonComposeMode", DisplayMode.ComposeMode, FocusMode_Pattern.Focus_AudioFit, true);
            Assert.True(Get<bool>(form, "m_new_detect_layout_button_enable"));
            Close(form);
        }

        [Fact]
        public void ScrollButtonsPageTheModeGroups()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            // The default config gives three groups of mode buttons, and only the current group's
            // buttons are visible.
            Assert.Equal(3, Get<int>(form, "m_enabled_display_mode_max_group"));
            Assert.True(Get<Button>(form, "buttonComposeMode").Visible);
            Assert.False(Get<Button>(form, "buttonGridMode").Visible);
            Click(form, "buttonScrollDown");
            Assert.False(Get<Button>(form, "buttonComposeMode").Visible);
            Assert.True(Get<Button>(form, "buttonGridMode").Visible);
            // Audiofit is placed at (30, 15), the same spot compose mode holds in the full layout.
            Assert.Equal(new Point(30, 15), Get<Button>(form, "buttonDisplayModeAudiofit").Location);
            Click(form, "buttonScrollDown");
            Click(form, "buttonScrollDown");
            Assert.True(Get<Button>(form, "button360Mode").Visible);
            // Scroll down is disabled on the last group, so no further click can page past it.
            Assert.False(Get<Button>(form, "buttonScrollDown").Enabled);
            Click(form, "buttonScrollUp");
            Assert.True(Get<Button>(form, "buttonGridMode").Visible);
            Close(form);
        }

        [Fact]
        public void ArrowKeysMoveTheManualFocusRect()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Click(form, "buttonFocusMode");
            int x = 0, y = 0, w = 0, h = 0;
            // The rect is read before the keys are sent, so the change can be compared.
            form.GetFocusModeManualRect(ref x, ref y, ref w, ref h);
            Message message = new Message();
            // True means the form handled the key itself instead of passing it on.
            Assert.True((bool)Call(form, "ProcessCmdKey", message, Keys.Right));
            Assert.True((bool)Call(form, "ProcessCmdKey", message, Keys.Up));
            int x2 = 0, y2 = 0, w2 = 0, h2 = 0;
            form.GetFocusModeManualRect(ref x2, ref y2, ref w2, ref h2);
            // Right adds 5 to x and Up subtracts 5 from y, leaving the size alone; for example x =
            // 100, y = 100 becomes 105, 95.
            Assert.Equal(new[] { x + 5, y - 5, w, h }, new[] { x2, y2, w2, h2 });
            Close(form);
        }

        [Fact]
        public void SimpleUIHidesAndRestores()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Size normal = form.Size;
            int option_width = Panel(form, "panelOptions").Width;
            Click(form, "pictureBoxSimpleUI");
            Assert.False(Panel(form, "panelOptions").Visible);
            Assert.False(Panel(form, "menuStrip").Visible);
            Assert.False(Panel(form, "panelRightBorder").Visible);
            Assert.True(form.Height < normal.Height);
            // In the simple UI, compose sits at (5, 14) instead of (30, 15).
            Assert.Equal(new Point(5, 14), Get<Button>(form, "buttonComposeMode").Location);
            // the border panels do not resize the simple UI
            Call(form, "OnMouseDownRightborder", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Call(form, "OnMouseUpRightborder", null, new MouseEventArgs(MouseButtons.Left, 1, 50, 0, 0));
            Assert.Equal(300, form.Width);

            Click(form, "pictureBoxSimpleUI");
            Assert.True(Panel(form, "panelOptions").Visible);
            // Toggling back restores the exact earlier size and the options panel width.
            Assert.Equal(normal, form.Size);
            Assert.Equal(option_width, Panel(form, "panelOptions").Width);
            Assert.Equal(new Point(30, 15), Get<Button>(form, "buttonComposeMode").Location);
            Close(form);
        }

        [Fact]
        public void VirtualDriverRunningEntersSimpleUI()
        {
            ClearUserState();
            // The engine reports the virtual driver as running, and the form enters the simple UI
            // without a click.
            Cupola360Studio form = Connected(engine_events: "IsVirtualDriverRunning");
            // Pumped because the switch follows an engine event rather than happening at once.
            Pump(() => !Panel(form, "panelOptions").Visible);
            Assert.True(Get<bool>(form, "m_is_simple_UI"));
            Assert.False(Panel(form, "menuStrip").Visible);
            Close(form);
        }

        [Fact]
        public void SectionsFoldAndUnfold()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            // Tools starts folded, and each section's Less button unfolds and folds it in turn.
            Assert.False(Panel(form, "panelTools").Visible);
            Click(form, "buttonLessTools");
            Assert.True(Panel(form, "panelTools").Visible);
            Click(form, "buttonLessEffect");
            Assert.True(Panel(form, "panelEffect").Visible);
            Click(form, "buttonLessEffect");
            Assert.False(Panel(form, "panelEffect").Visible);
            Close(form);
        }

        [Fact]
        public void BordersResizeAndMaximizeButtonAsksToMaximize()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            int width = form.Width;
            Control border = Panel(form, "panelRightBorder");
            // Mouse down at x = 1 and up at x = 41 on the right border widen the form by 41 - 1 =
            // 40.
            Call(border, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            Call(border, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 41, 1, 0));
            Assert.Equal(width + 40, form.Width);

            // without a window manager (Xvfb) the window state stays as it is; the button shows restore
            Click(form, "pictureBoxMaximize");
            // Compared by reference with the loader's restore icon.
            Assert.Same(Get<ResourceLoader>(form, "m_resource_loader").icon_restore, Get<PictureBox>(form, "pictureBoxMaximize").Image);
            Close(form);
        }

        [Fact]
        public void CloseGoesToTrayUntilExit()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            // The close button hides the form but keeps it alive for the tray menu.
            Click(form, "pictureBoxClose");
            Pump(100);
            Assert.False(form.Visible);
            Assert.False(form.IsDisposed);

            Click(form, "restorToolStripMenuItem");
            Assert.True(form.Visible);

            Click(form, "exitToolStripMenuItem");
            Pump(100);
            // Exit disposes the form, so Studio.Close cannot be used; only the timers are stopped,
            // so they do not act on shared static state.
            Assert.True(form.IsDisposed);
            StopTimers(form);
        }

        [Fact]
        public void SecondStartBringsTheFirstToTheFront()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            form.Hide();
            // Builds the message the single-instance check sends to the running window, and
            // delivers it straight to WndProc while the form is hidden.
            Message message = Message.Create(form.Handle, SingleInstance.WM_SHOWFIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
            Call(form, "WndProc", message);
            Assert.True(form.Visible);
            // The id lies in the range the platform hands out for registered window messages.
            Assert.InRange(SingleInstance.WM_SHOWFIRSTINSTANCE, 0xC000, 0xFFFF);
            Close(form);
        }
    }
}
