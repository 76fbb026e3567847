/*
 * Tests how the main form works with a local online service. StartService loads the service data
 * from the repository's stubs folder and lets a test edit it. It then writes the data next to the
 * binaries and starts a listener on the port that WriteConfig points the form at. xUnit makes a
 * new instance for each test, and Dispose closes that test's listener. The tests cover the
 * client-online report and notification bell, the update notice, help links with no service, the
 * About box and the diagnostics readings.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using static Cupola360_Studio.Tests.Studio;

namespace Cupola360_Studio.Tests
{
    public class OnlineTests : IDisposable
    {
        readonly string service_data = Path.Combine(exe_folder, "service.json");
        /// <summary>
        /// This stays null until StartService runs, so tests that never start a service leave
        /// Dispose nothing to close.
        /// </summary>
        HttpListener service;

        void StartService(Action<JObject> change)
        {
            // Goes five folders up from the binaries to reach the repository's stubs folder.
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(exe_folder, "..", "..", "..", "..", "..", "stubs", "online-service", "service.json")));
            change(data);
            string file = Path.Combine(exe_folder, "test-service.json");
            File.WriteAllText(file, data.ToString());
            // The listener is kept so that Dispose can close it and free the fixed port for the
            // next test.
            service = global::OnlineService.OnlineService.Start(online_service_port, file);
        }

        public void Dispose()
        {
            if (service != null)
            {
                service.Close();
            }
        }

        /// <summary>
        /// Clicks a control that opens a web page. Mono here cannot open one and raises
        /// Win32Exception, which shows that a named page was asked for.
        /// </summary>
        static bool ClickOpensPage(Cupola360Studio form, string control)
        {
            try
            {
                Click(form, control);
                return true;
            }
            catch (Exception e) when (e is Win32Exception || e.InnerException is Win32Exception)
            {
                // Both outcomes count as opening a page. Any other exception, such as
                // InvalidOperationException from an empty page name, propagates and fails the
                // test.
                return true;
            }
        }

        [Fact]
        public void ClientReportsOnlineAndTheNoticeShowsUntilOpened()
        {
            ClearUserState();
            StartService(data => { });
            // shown at once, as Program does; the bell comes when the answer is in
            Cupola360Studio form = Create();
            Button bell = Get<Button>(form, "buttonNotification");
            // The bell appears only after the online answer is handled, so messages are pumped
            // until it is visible.
            Pump(() => bell.Visible);
            // The first recorded client_online call must carry status 1 followed by the client
            // version.
            Assert.StartsWith("status=1 version=", global::OnlineService.OnlineService.client_online_calls[0]);
            // The bell animation timer runs while the notice is still unopened.
            Assert.True(Get<Timer>(form, "m_NotifyAnimation_timer").Enabled);
            Assert.True(ClickOpensPage(form, "buttonNotification"));
            Assert.False(bell.Visible);
            // Opening the notice stores its date in the registry, and the second start below shows
            // no bell for that same notice.
            Assert.Equal("12/1/2026 9:00:00 AM", Registry.CurrentUser.OpenSubKey(registry_path).GetValue("latest_notification_date_time"));
            Close(form);

            // the next start, once the same notice has come in again, shows no bell
            form = Create();
            // Waits until the API handler holds the notification, then pumps another 300 ms so the
            // form has had time to act on it.
            Pump(() => (bool)Call(Get<object>(form, "Osc_api_handler_inst"), "HasNotification"));
            Pump(300);
            Assert.False(Get<Button>(form, "buttonNotification").Visible);
            Close(form);
        }

        static bool IsMessageBox(Form window)
        {
            // Message boxes are told apart from other forms by their runtime type name.
            return window.GetType().Name == "MessageBoxForm";
        }

        [Fact]
        public void NewerVersionShowsTheUpdateNotice()
        {
            ClearUserState();
            // A latest_version far above the client's version makes the service report a newer
            // release.
            StartService(data => data["latest_version"] = "999.0");
            string text = null;
            // Answer closes each message box as it shows and keeps its caption, so a modal box
            // cannot stall the pumping.
            int notices = Answer<Form>(notice => { text = notice.Text; notice.Close(); }, () =>
            {
                // Built hidden, so the update flag and direct_link are set before the form is
                // shown.
                Cupola360Studio form = Create(show: false);
                Pump(() => Get<bool>(form, "m_show_studio_update"));
                // nothing in the program clears direct_link; a start that is not a direct link is assumed
                Set(form, "direct_link", false);
                form.Show();
                Pump(500);
                Close(form);
            }, IsMessageBox);
            // Exactly one box means the notice did not repeat during the 500 ms of pumping.
            Assert.Equal(1, notices);
            Assert.Equal("Cupola360 Studio", text);
        }

        [Fact]
        public void HelpLinksFallBackToFixedPagesWithoutService()
        {
            ClearUserState();
            // No service is started here, so the form has no online links and must fall back to
            // fixed pages.
            Cupola360Studio form = Connected();
            // with no link and no fallback Process.Start would get an empty name and throw
            // InvalidOperationException instead
            foreach (string item in new[] { "issueReportToolStripMenuItem", "manualToolStripMenuItem", "pictureBoxPoweredBy", "CheckUpdateToolStripMenuItem" })
            {
                Assert.True(ClickOpensPage(form, item), item);
            }
            Close(form);
        }

        [Fact]
        public void AboutShowsProductAndVersion()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            string caption = null;
            // The IsMessageBox filter keeps other forms that open during the click out of the
            // count.
            int boxes = Answer<Form>(box => { caption = box.Text; box.Close(); }, () => Click(form, "aboutToolStripMenuItem1"), IsMessageBox);
            Assert.Equal(1, boxes);
            Assert.Equal("About", caption);
            Close(form);
        }

        [Fact]
        public void DiagnosticsWindowShowsTheReadings()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            FormBackdoor backdoor = Get<FormBackdoor>(form, "m_form_backdoor");
            // The latency label reads "-" until the first measurement arrives.
            Pump(() => backdoor.labelLatency.Text != "-");
            Click(form, "testOptionsToolStripMenuItem");
            Assert.True(backdoor.Visible);
            // Exact label texts, including one decimal place for both frame rates.
            Assert.Equal(new[] { "1920 x 960", "30.0", "30.0" }, new[] { backdoor.labelOutputResolution.Text, backdoor.labelInputFPS.Text, backdoor.labelOutputFPS.Text });
            Assert.EndsWith(" ms", backdoor.labelLatency.Text);
            // Studio.Close still reads this window's latency label after it is closed here.
            backdoor.Close();
            Assert.False(backdoor.Visible);
            Close(form);
        }
    }
}
