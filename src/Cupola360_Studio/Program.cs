/*
 * Starts the studio. If another copy already runs, Main signals that copy and exits. Otherwise it
 * picks the UI culture, loads the images, the config and the localized strings, then runs the main
 * form. After the form closes it releases the single-instance mutex. Exceptions on the UI thread
 * are logged and a report form is shown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Cupola360_Studio
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            if (!SingleInstance.Start())
            {
                SingleInstance.ShowFirstInstance();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string exe_folder = AppDomain.CurrentDomain.BaseDirectory;
            // The culture must be known before the localization file name can be built.
            string culture_name = GetCultureName(exe_folder);

            // Every image is loaded here, so a missing resource file throws before any form
            // exists.
            ResourceLoader loader = new ResourceLoader();
            JSONHandler json_handler = new JSONHandler();
            json_handler.ReadConfig(Path.Combine(exe_folder, "customfiles", "Config.json"));
            json_handler.ReadLocalizedStrings(Path.Combine(exe_folder, "customfiles", "Localization_" + culture_name + ".json"));

            // The handler needs static_inst; exceptions thrown before the form sets it only go to
            // the console.
            Application.ThreadException += OnThreadException;
            Application.Run(new Cupola360Studio(loader, json_handler, culture_name));

            SingleInstance.Stop();
        }

        /// <summary>
        /// The culture saved by ChangeFormTexts, else the system's; en-US when there is no
        /// localization file for it.
        /// </summary>
        public static string GetCultureName(string exe_folder)
        {
            // CreateSubKey opens the per-user key named after the assembly, creating it if it is
            // absent.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(string.Format("Software\\PRILALOR\\{0}", typeof(Program).Assembly.GetName().Name));
            string culture_name = (string)key.GetValue("culture_name", CultureInfo.CurrentUICulture.Name);
            key.Close();
            // For example, a saved "fr-FR" with no Localization_fr-FR.json falls back to en-US.
            if (!File.Exists(Path.Combine(exe_folder, "customfiles", "Localization_" + culture_name + ".json")))
            {
                culture_name = "en-US";
            }
            return culture_name;
        }

        public static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Cupola360Studio form = Cupola360Studio.static_inst;
            if (form != null)
            {
                form.DebugPrint(e.Exception.ToString());
                // BeginInvoke posts the report form to the UI message loop instead of opening it
                // inside the exception handler.
                form.BeginInvoke(form.delegate_show_wer_form);
            }
            else
            {
                Console.WriteLine(e.Exception);
            }
        }
    }
}
