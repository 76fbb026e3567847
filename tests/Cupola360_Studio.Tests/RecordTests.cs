/*
 * Covers saving and reloading rectangle records, and two error notices. The first test adds two
 * manual rects and turns mirror on, then saves through the save dialog into Records.json in the
 * user folder. It checks that the stored corners are fractions of the frame. It then reconnects
 * and checks that the record is applied at connection and again from the record menu. The other
 * tests count render-error notices for repeated engine errors, and error notices for an exception
 * thrown in a paint handler.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using static Cupola360_Studio.Tests.Studio;

namespace Cupola360_Studio.Tests
{
    public class RecordTests
    {
        [Fact]
        public void SavedRecordIsKeptAndLoadedAgain()
        {
            ClearUserState();
            // Deleted first, so the wait for the snapshot file cannot be met by a file left from
            // an earlier run.
            File.Delete("saved_snapshot1.jpg");
            Cupola360Studio form = Connected();
            // On a 1920 x 960 frame this rect is stored as x1 = 480/1920 = 0.25, y1 = 240/960 =
            // 0.25, x2 = (480+480)/1920 = 0.5 and y4 = (240+240)/960 = 0.5.
            Engine(form).AddDefaultManualRect(480, 240, 480, 240);
            // Starts at x = 1800 and is 240 wide, so it runs past 1920, the frame's right edge.
            Engine(form).AddDefaultManualRect(1800, 0, 240, 480);
            Click(form, "buttonImageMirror");
            int dialogs = Answer<FormSaveROIs>(dialog =>
            {
                // Saves into the first record slot, which the file later reports as selected = 1.
                dialog.radioButtonRecords[0].Checked = true;
                dialog.buttonSave.PerformClick();
            }, () =>
            {
                Click(form, "SaveROItoolStripMenuItem");
                // The snapshot file appearing shows that the save has finished.
                Pump(() => File.Exists("saved_snapshot1.jpg"));
            });
            Assert.Equal(1, dialogs);
            JObject records = JObject.Parse(File.ReadAllText(Path.Combine(user_folder, "Records.json")));
            Assert.Equal(1, (int)records["selected"]);
            Assert.Equal(new[] { 0.25f, 0.25f, 0.5f, 0.5f }, new[] { (float)records["records"][0]["rects"][0]["x1"], (float)records["records"][0]["rects"][0]["y1"],
                (float)records["records"][0]["rects"][0]["x2"], (float)records["records"][0]["rects"][0]["y4"] });
            Assert.Equal(2, ((JArray)records["records"][0]["rects"]).Count);
            Assert.True((bool)records["records"][0]["mirror"]);
            Close(form);

            // the selected record comes back at the next connection, a rect across the 360 seam unclamped,
            // and Load configuration applies it at once
            form = Connected();
            // Index 1 is the second rect added, and it comes back with width 240 even though 1800
            // + 240 passes 1920.
            Assert.Equal(2, Engine(form).GetRectsCount());
            int x = 0, y = 0, w = 0, h = 0;
            Engine(form).GetRectParam(1, ref x, ref y, ref w, ref h);
            Assert.Equal(new[] { 1800, 0, 240, 480 }, new[] { x, y, w, h });
            Assert.True(Get<bool>(Engine(form), "mirror"));
            // Removing the rects and turning mirror off first proves that the record menu item
            // restores both.
            Click(form, "removeAllROIsToolStripMenuItem");
            Click(form, "buttonImageMirror");
            Click(form, "record1ToolStripMenuItem");
            Engine(form).GetRectParam(1, ref x, ref y, ref w, ref h);
            Assert.Equal(new[] { 1800, 0, 240, 480 }, new[] { x, y, w, h });
            Assert.True(Get<bool>(Engine(form), "mirror"));
            Close(form);
        }

        [Fact]
        public void RenderErrorNoticeShowsOnceARun()
        {
            ClearUserState();
            Cupola360Studio form = null;
            // The form is assigned inside the lambda, so it can still be closed after Answer
            // returns.
            int notices = Answer<FormRenderErrorNotify>(notice => notice.Close(), () =>
            {
                // The engine raises the renderer error twice, yet only one notice may show.
                form = Connected(engine_events: "OnVideoRendererError,OnVideoRendererError");
                Pump(500);
            });
            Assert.Equal(1, notices);
            Close(form);
        }

        [Fact]
        public void UnhandledErrorShowsTheErrorNotice()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            // Program's handler is attached only for this test and removed in finally, so it does
            // not stay attached for later tests.
            Application.ThreadException += Program.OnThreadException;
            try
            {
                int notices = Answer<FormWer>(notice => notice.Close(), () =>
                {
                    // an error in a window's event handler, once
                    Control title = Panel(form, "panelTitle");
                    PaintEventHandler failing = null;
                    failing = (sender, e) =>
                    {
                        // The handler unhooks itself before throwing, so the next repaint does not
                        // throw again and only one notice is counted.
                        title.Paint -= failing;
                        throw new InvalidOperationException("unexpected");
                    };
                    title.Paint += failing;
                    // Invalidate queues a paint that Pump delivers, so the exception is raised
                    // inside the message loop, where ThreadException receives it.
                    title.Invalidate();
                    Pump(500);
                });
                Assert.Equal(1, notices);
            }
            finally
            {
                Application.ThreadException -= Program.OnThreadException;
            }
            Close(form);
        }
    }
}
