/*
 * Checks how the studio connects to a camera and how the video area behaves once connected. Most
 * tests clear user state, build a form with Connected or Create, then call handlers and read
 * fields by name through the Studio helpers, waiting with Pump where a change lands later, and
 * finish with Close. The last two instead start the built program in a network namespace of its
 * own through RunIsolated, in one case beside the ZeroconfResponder program, and judge the run by
 * one line of its output.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using static Cupola360_Studio.Tests.Studio;

namespace Cupola360_Studio.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void UsbCameraConnectsAndRunsInitFocusModeParam()
        {
            ClearUserState();
            Cupola360Studio form = Connected("uvc");
            // The "uvc" connection is expected to give a 1920-pixel-wide 360-degree picture, an
            // enabled tool panel, the UVC picture box and an input rate shown as 30.0.
            Assert.Equal(1920, Get<int>(form, "m_actual_width"));
            Assert.True(Get<bool>(form, "m_is_360_fov"));
            Assert.True(Panel(form, "panelTools").Enabled);
            Assert.True(Panel(form, "pictureBoxUVC").Visible);
            Assert.Equal("30.0", Get<FormBackdoor>(form, "m_form_backdoor").labelInputFPS.Text);
            Close(form);
        }

        /// <summary>
        /// Invokes the control's protected mouse handler by name with one click and no wheel delta,
        /// so no real pointer is needed.
        /// </summary>
        static void Mouse(Control window, string what, MouseButtons button, int x, int y)
        {
            Call(window, what, new MouseEventArgs(button, 1, x, y, 0));
        }

        [Fact]
        public void DragOnEditWindowMakesRectThatRightClickFinds()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            Panel edit_window = Get<FormNavigator>(form, "m_form_navigator").panelVideo;
            Mouse(edit_window, "OnMouseDown", MouseButtons.Left, 10, 10);
            Mouse(edit_window, "OnMouseUp", MouseButtons.Left, 60, 40);
            Assert.Equal(1, Engine(form).GetRectsCount());
            int x = 0, y = 0, w = 0, h = 0;
            Engine(form).GetRectParam(0, ref x, ref y, ref w, ref h);
            // Window x is scaled to the 1920-pixel frame with integer division: in a 480-wide
            // window the press at 10 gives x = 40 and the release at 60 gives a right edge of 240.
            Assert.Equal(10 * 1920 / edit_window.Width, x);
            Assert.Equal(60 * 1920 / edit_window.Width, x + w);

            // hovering the rect shows its tip
            Mouse(edit_window, "OnMouseMove", MouseButtons.None, 30, 20);
            Assert.Equal(0, Get<int>(Get<NativeWindow>(form, "m_WindowCreator"), "hovered_rect"));

            Mouse(edit_window, "OnMouseDown", MouseButtons.Right, 30, 20);
            ContextMenuStrip rect_menu = Get<ContextMenuStrip>(form, "rectContextMenu");
            Assert.True(rect_menu.Visible);
            // Mode 3 is the transform mode that a right click on a rect enters; the general menu
            // below leaves it at 0.
            Assert.Equal(3, Get<NativeWindow>(form, "m_WindowCreator").GetEditngMode());
            rect_menu.Close();

            // a right click beside every rect ends the transform and opens the general menu
            Mouse(edit_window, "OnMouseDown", MouseButtons.Right, edit_window.Width - 5, 20);
            ContextMenuStrip global_menu = Get<ContextMenuStrip>(form, "globalContextMenu");
            Assert.True(global_menu.Visible);
            Assert.Equal(0, Get<NativeWindow>(form, "m_WindowCreator").GetEditngMode());
            global_menu.Close();
            Close(form);
        }

        [Fact]
        public void NavigatorSplitsMergesAndChangesSize()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            FormNavigator navigator = Get<FormNavigator>(form, "m_form_navigator");
            Control video_panel = Panel(form, "panelMainLower");
            Point docked = video_panel.PointToScreen(Point.Empty);
            // Docked, the navigator sits at the panel's top-left corner on screen and is a quarter
            // of its width tall, 240 for a 960-wide panel; the size button makes it an eighth,
            // 120.
            Assert.Equal(docked, navigator.Location);
            Assert.Equal(video_panel.Width / 4, navigator.Height);

            Click(navigator, "buttonLargeSmall");
            Assert.Equal(video_panel.Width / 8, navigator.Height);

            Click(navigator, "buttonSplitMerge");
            Assert.Equal(FormBorderStyle.SizableToolWindow, navigator.FormBorderStyle);
            navigator.Location = new Point(docked.X + 100, docked.Y + 100);
            form.Left += 10;
            // Split, the navigator is a sizable tool window that stays put when the main form
            // moves.
            Assert.NotEqual(video_panel.PointToScreen(Point.Empty), navigator.Location);

            Click(navigator, "buttonSplitMerge");
            Assert.Equal(FormBorderStyle.None, navigator.FormBorderStyle);
            // Merging docks it back at the panel's current screen corner, which includes the
            // 10-pixel move of the form.
            Assert.Equal(video_panel.PointToScreen(Point.Empty), navigator.Location);
            Close(form);
        }

        [Fact]
        public void CameraNotWorkingShowsErrorWithRetry()
        {
            ClearUserState();
            Cupola360Studio form = Create(engine_events: "UVCCameraNotWorking");
            // The UVCCameraNotWorking event is expected to lead to the error panel with a retry
            // button once the first frame flag is set.
            Pump(() => Get<bool>(form, "m_first_frame_arrived") && Panel(form, "buttonRetry").Visible);
            Assert.Equal("The camera is not working. Reconnect it, then retry.", Panel(form, "labelConnectionError").Text);
            // the message shows below the navigator docked over the panel
            Assert.True(Panel(form, "labelConnectionError").PointToScreen(Point.Empty).Y >= Get<FormNavigator>(form, "m_form_navigator").Bottom);
            Assert.False(Panel(form, "panelTools").Enabled);
            Close(form);
        }

        [Fact]
        public void RetrySearchesAgain()
        {
            ClearUserState();
            Cupola360Studio form = Connected("none");
            Call(form, "UVCEntryUpdateUI", 2);
            Assert.True(Panel(form, "buttonRetry").Visible);
            Assert.Equal("No camera found. Check the USB cable or the network, then retry.", Panel(form, "labelConnectionError").Text);

            Click(form, "buttonRetry");
            Pump(() => !Panel(form, "buttonRetry").Visible);
            // the direct-mode address is this machine, which answers the ping
            Pump(() => !Panel(form, "panelConnectionError").Visible);
            Assert.Equal("127.0.0.1", Get<string>(form, "m_lan_camera_ip"));
            Close(form);
        }

        /// <summary>
        /// Starts the program in a network namespace of its own, where only what the script starts
        /// answers, and returns the first output line that holds the text.
        /// </summary>
        static string RunIsolated(string setup, string wanted)
        {
            string script = setup + "; MONO_IOMAP=all IVC_STANDIN_CAMERA=none exec timeout 40 mono Cupola360_Studio.exe";
            // setsid gives the shell a process group of its own and unshare -n an empty network
            // namespace; the script sits in single quotes, so setup must contain none.
            ProcessStartInfo start = new ProcessStartInfo("setsid", "unshare -n sh -c '" + script + "'")
            {
                WorkingDirectory = exe_folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process program = Process.Start(start))
            {
                try
                {
                    for (string line = program.StandardOutput.ReadLine(); line != null; line = program.StandardOutput.ReadLine())
                    {
                        if (line.Contains(wanted))
                        {
                            return line;
                        }
                    }
                    return null;
                }
                finally
                {
                    // Signals the whole process group that setsid made, so mono and any responder
                    // started by the script stop too, whether a line was found or not.
                    Process.Start("kill", "-TERM -- -" + program.Id).WaitForExit();
                }
            }
        }

        // loopback only (Mono's X11 backend needs it), where nothing answers a ping
        const string no_answer = "ip link set lo up; echo 1 > /proc/sys/net/ipv4/icmp_echo_ignore_all";

        [Fact]
        public void LanCameraFoundByMdnsConnects()
        {
            string line = RunIsolated(no_answer + "; timeout 40 mono ZeroconfResponder.exe \"Meeting Room\" 127.0.0.2 & sleep 1", "Connected");
            Assert.EndsWith("Connected over LAN to Meeting Room at 127.0.0.2", line);
        }

        [Fact]
        public void NoCameraReachableShowsNotFound()
        {
            string line = RunIsolated(no_answer, "camera found");
            Assert.EndsWith("No camera found", line);
        }
    }
}
