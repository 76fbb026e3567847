/*
 * Checks language switching in the main form that the Studio helpers build. Picking a language
 * from the menu relabels labels, menu items, combo entries and tooltips, and stores the culture
 * where Program.GetCultureName finds it again. A localization file that is missing or cannot be
 * parsed leaves the English texts and the stored culture as they were. A config key that turns a
 * display mode off removes that mode from the enabled list and hides its button in every mode
 * group.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static Cupola360_Studio.Tests.Studio;

namespace Cupola360_Studio.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void LanguageMenuSwitchesTextsAndIsKept()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            ToolStripMenuItem language = Get<ToolStripMenuItem>(form, "languageToolStripMenuItem");
            // The menu holds three languages, and the Japanese entry is found by its display text.
            Assert.Equal(3, language.DropDownItems.Count);
            language.DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == "日本語 (日本)").PerformClick();

            Assert.Equal("ツール", Get<Label>(form, "labelTools").Text);
            Assert.Equal("編集", Get<ToolStripMenuItem>(form, "EditToolStripMenuItem").Text);
            Assert.Equal("カスタム", Get<ComboBox>(form, "customComboBoxPresets").Items[3]);
            Assert.Equal("構成: 全員をタイル表示", Get<ToolTip>(form, "m_ToolTip").GetToolTip(Get<Button>(form, "buttonComposeMode")));
            Assert.Equal("ja-JP", Registry.CurrentUser.OpenSubKey(registry_path).GetValue("culture_name"));
            // GetCultureName returning ja-JP shows that the choice would be used at the next
            // start.
            Assert.Equal("ja-JP", Program.GetCultureName(exe_folder));
            Close(form);
            // Clearing again removes the stored ja-JP culture, so later tests start in English.
            ClearUserState();
        }

        [Fact]
        public void MissingOrBrokenLocalizationChangesNothing()
        {
            ClearUserState();
            Cupola360Studio form = Connected();
            string broken = Path.Combine(exe_folder, "customfiles", "Localization_xx-XX.json");
            // Writes a truncated JSON object, so the xx-XX file exists but cannot be parsed; de-DE
            // is tried without the test writing any file for it.
            File.WriteAllText(broken, "{ \"menu_edit\": ");
            try
            {
                form.ChangeFormTexts("xx-XX");
                form.ChangeFormTexts("de-DE");
            }
            finally
            {
                // Deleted in finally, so the broken file cannot reach other tests even if a call
                // throws.
                File.Delete(broken);
            }
            Assert.Equal("Tools", Get<Label>(form, "labelTools").Text);
            Assert.Equal("en-US", Get<string>(form, "m_current_culture_name"));
            // With no culture_name value, neither failed switch was stored.
            Assert.Null(Registry.CurrentUser.OpenSubKey(registry_path).GetValue("culture_name"));
            Close(form);
        }

        [Fact]
        public void ConfigDisablingAModeRemovesItsButton()
        {
            ClearUserState();
            // Config.json is rewritten before the form is built, because Create reads the config.
            WriteConfig(config => config["enable_grid_mode"] = false);
            try
            {
                Cupola360Studio form = Connected();
                int[] modes = Get<System.Collections.Generic.List<int>>(form, "m_enabled_display_mode_list").ToArray();
                Assert.Equal(new[] { 1, 5, 9, 10, 4, 6, 7, 8 }, modes);
                // Each of the three groups is positioned in turn, so the grid button has to stay
                // hidden on every page, not only the first.
                for (int group = 1; group <= 3; group++)
                {
                    Set(form, "m_current_simple_display_mode_group", group);
                    Call(form, "ChangeDisplayModePos");
                    Assert.False(Get<Button>(form, "buttonGridMode").Visible);
                }
                Close(form);
            }
            finally
            {
                // Rewrites the shipped config with no changes, so the tests that follow see the
                // default modes.
                WriteConfig(config => { });
            }
        }
    }
}
