using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cupola360_Studio;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cupola360_Studio.Tests
{
    /// <summary>
    /// Builds the main form the way Program does, against the engine stand-in, with every address
    /// setting pointed at this machine.
    /// </summary>
    static class Studio
    {
        public const int online_service_port = 18931;
        public static readonly string exe_folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string config_path = Path.Combine(exe_folder, "customfiles", "Config.json");
        public static readonly string user_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cupola360_Studio");
        public const string registry_path = "Software\\PRILALOR\\Cupola360_Studio";

        static Studio()
        {
            // an exe's base directory ends with a separator, which the form's paths rely on; the
            // test host's does not
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            setup.ApplicationBase = exe_folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            WriteConfig(config => { });
        }

        /// <summary>Config.json as shipped, addresses on 127.0.0.1, then the test's changes.</summary>
        public static void WriteConfig(Action<JObject> change)
        {
            JObject config = JObject.Parse(File.ReadAllText(Path.Combine(exe_folder, "..", "..", "..", "..", "..", "src", "Cupola360_Studio", "customfiles", "Config.json")));
            config["direct_mode_camera_ip"] = "127.0.0.1";
            config["online_service_url"] = string.Format("http://127.0.0.1:{0}/api/", online_service_port);
            change(config);
            File.WriteAllText(config_path, config.ToString());
        }

        /// <summary>A fresh start: no saved registry values, presets or records.</summary>
        public static void ClearUserState()
        {
            Registry.CurrentUser.DeleteSubKeyTree(registry_path, false);
            if (Directory.Exists(user_folder))
            {
                Directory.Delete(user_folder, true);
            }
        }

        public static Cupola360Studio Create(string camera = "uvc", bool show = true, string engine_events = null)
        {
            Environment.SetEnvironmentVariable("IVC_STANDIN_CAMERA", camera);
            Environment.SetEnvironmentVariable("IVC_STANDIN_EVENTS", engine_events);
            // the form keeps its state in static fields; each test starts from their initial values
            typeof(Cupola360Studio).TypeInitializer.Invoke(null, null);
            string culture_name = Program.GetCultureName(exe_folder);
            ResourceLoader loader = new ResourceLoader();
            JSONHandler json_handler = new JSONHandler();
            json_handler.ReadConfig(config_path);
            json_handler.ReadLocalizedStrings(Path.Combine(exe_folder, "customfiles", "Localization_" + culture_name + ".json"));
            Cupola360Studio form = new Cupola360Studio(loader, json_handler, culture_name);
            if (show)
            {
                form.Show();
            }
            return form;
        }

        /// <summary>Shows the form and waits for the stand-in's USB camera to be connected.</summary>
        public static Cupola360Studio Connected(string camera = "uvc", string engine_events = null)
        {
            Cupola360Studio form = Create(camera, engine_events: engine_events);
            Pump(() => Get<bool>(form, "m_first_frame_arrived") && !Panel(form, "panelConnectionError").Visible && Get<int>(form, "m_enabled_display_mode_max_group") > 0);
            Pump(200);
            return form;
        }

        /// <summary>Closes the form once the camera search and the engine's first events are over.</summary>
        public static void Close(Cupola360Studio form)
        {
            Pump(() => Get<Control>(form, "buttonRetry").Visible || Get<FormBackdoor>(form, "m_form_backdoor").labelLatency.Text != "-");
            StopTimers(form);
            Set(form, "m_true_exit", true);
            form.Close();
            form.Dispose();
        }

        /// <summary>A closed form's timers would go on acting on the static state that the next form shares.</summary>
        public static void StopTimers(Cupola360Studio form)
        {
            foreach (object owner in new[] { form, Get<object>(form, "m_cpu_monitor") })
            {
                foreach (FieldInfo field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    if (field.FieldType == typeof(System.Windows.Forms.Timer) && field.GetValue(owner) != null)
                    {
                        ((System.Windows.Forms.Timer)field.GetValue(owner)).Stop();
                    }
                }
            }
        }

        /// <summary>Runs the message loop until the condition holds; fails after the timeout.</summary>
        public static void Pump(Func<bool> until, int timeout_ms = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until())
            {
                Assert.True(watch.ElapsedMilliseconds < timeout_ms, "timed out waiting for the form");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// While during runs, hands every window of type T that shows (a modal one included) to
        /// answer, once; returns how many showed.
        /// </summary>
        public static int Answer<T>(Action<T> answer, Action during, Func<T, bool> which = null) where T : Form
        {
            List<Form> seen = new List<Form>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (sender, e) =>
            {
                foreach (T window in Application.OpenForms.OfType<T>().ToList())
                {
                    if (window.Visible && !seen.Contains(window) && (which == null || which(window)))
                    {
                        seen.Add(window);
                        answer(window);
                    }
                }
            };
            timer.Start();
            try
            {
                during();
            }
            finally
            {
                timer.Dispose();
            }
            return seen.Count;
        }

        public static void Pump(int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Pump(() => watch.ElapsedMilliseconds >= ms);
        }

        static FieldInfo Field(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(name);
        }

        public static T Get<T>(object target, string name)
        {
            return (T)Field(target.GetType(), name).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            Field(target.GetType(), name).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return method.Invoke(target, args);
        }

        /// <summary>Clicks a control of the form by name, as a user would.</summary>
        public static void Click(object form, string control)
        {
            object item = Get<object>(form, control);
            if (item is ToolStripItem)
            {
                ((ToolStripItem)item).PerformClick();
            }
            else
            {
                Call(item, "OnClick", EventArgs.Empty);
            }
        }

        public static Control Panel(Cupola360Studio form, string name)
        {
            return Get<Control>(form, name);
        }

        public static IVCCoreCLR.IVCCoreService Engine(Cupola360Studio form)
        {
            return form.IVCCoreService_inst;
        }
    }
}
