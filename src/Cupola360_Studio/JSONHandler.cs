/*
 * Holds three pieces of JSON-backed state. The first is a config object, loaded by ReadConfig and
 * queried through typed getters that fall back to a default when a key is absent. The second is
 * the localized strings. The third is the user's presets together with up to three saved ROI
 * records. ReadPresets must run before any record is saved, because it sets the folder
 * Records.json is written to. Every record setter and the selected-record setter rewrites that
 * whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cupola360_Studio
{
    /// <summary>
    /// Reads Config.json, the localized strings and the presets, and keeps the saved ROI records.
    /// Presets.json and Records.json live in the same per-user folder.
    /// </summary>
    public class JSONHandler
    {
        /// <summary>
        /// Four corner points of one rectangle as loose floats; the field names double as the JSON
        /// keys read from config and Records.json.
        /// </summary>
        public class Rect_points
        {
            public float x1, y1, x2, y2, x3, y3, x4, y4;
        }

        public class Preset
        {
            public string name;
            /// <summary>
            /// Filled field by field from Presets.json; a key missing from an entry leaves its int
            /// at 0.
            /// </summary>
            public int ev, lighting, noise_reduction, gamma, flicker;
        }

        class Record
        {
            public List<Rect_points> rects = new List<Rect_points>();
            public float base_pos, y_offset;
            public int fov;
            public bool mirror;
        }

        class Records
        {
            public int selected;
            /// <summary>
            /// Starts as three null slots for records 1 to 3; after Records.json is read, the array
            /// is whatever the file holds.
            /// </summary>
            public Record[] records = new Record[3];
        }

        private JObject m_config = new JObject();
        private LocalizedStrings m_localized_strings = new LocalizedStrings();
        private List<Preset> m_presets = new List<Preset>();
        private Records m_records = new Records();
        /// <summary>
        /// Empty until ReadPresets sets it; SaveRecords writes to this path.
        /// </summary>
        private string m_records_path = "";

        private static string ExePath(string file_name)
        {
            // Shipped files live in a customfiles folder under the executable's base directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "customfiles", file_name);
        }

        private static string LocalPath(string path)
        {
            // Only backslashes are translated, so on Linux a\b.json becomes a/b.json, while on
            // Windows the string is unchanged.
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public void ReadConfig(string path)
        {
            // A missing or malformed file throws and leaves m_config as it was; until a read
            // succeeds, every getter returns its fallback.
            m_config = JObject.Parse(File.ReadAllText(LocalPath(path)));
        }

        private T Get<T>(string key, T fallback)
        {
            // Only an absent key uses the fallback. A present key is converted with ToObject, so a
            // value of an unconvertible type throws instead of falling back.
            JToken value = m_config[key];
            return value == null ? fallback : value.ToObject<T>();
        }

        public bool GetEnablePerspectiveProjection() { return Get("enable_perspective_projection", false); }
        public int GetDOAoffset() { return Get("doa_offset", 0); }
        public bool GetEnableSystemTray() { return Get("enable_system_tray", false); }
        public bool GetEnableSpeakerMode() { return Get("enable_speaker_mode", true); }
        public bool GetEnableSingleSpeakerMode() { return Get("enable_single_speaker_mode", true); }
        public bool GetIsSingleSpeakerMode() { return Get("is_single_speaker_mode", false); }
        public bool GetShowIssueReport() { return Get("show_issue_report", true); }
        public bool GetEnableTooltips() { return Get("enable_tooltips", true); }
        public bool GetDisableAutoFlicker() { return Get("disable_auto_flicker", false); }
        public bool GetEnableNewDetectLayout() { return Get("enable_new_detect_layout", true); }
        /// <summary>
        /// The default mode is stored as the enum's integer value.
        /// </summary>
        public int GetDefaultDisplayMode() { return Get("default_display_mode", (int)MainWindowMode.Mode_Compose); }
        public bool GetEnableGridComposeMode() { return Get("enable_grid_compose_mode", true); }
        public bool GetEnableGroupComposeMode() { return Get("enable_group_compose_mode", false); }
        public bool GetEnableFocusMode() { return Get("enable_focus_mode", true); }
        public bool GetEnableGridMode() { return Get("enable_grid_mode", true); }
        public bool GetEnablePresentationMode() { return Get("enable_presentation_mode", true); }
        public bool GetEnableTopdownMode() { return Get("enable_topdown_mode", true); }
        public bool GetEnablePanoramaMode() { return Get("enable_panorama_mode", true); }
        public bool GetEnableBodyfitMode() { return Get("enable_bodyfit_mode", true); }
        public bool GetEnableAudiofitMode() { return Get("enable_audiofit_mode", true); }
        public bool GetDefaultSimpleUI() { return Get("default_simple_ui", false); }
        public bool GetEnableLaunchDetect() { return Get("enable_launch_detect", false); }
        public bool GetEnableDefaultAutoDetect() { return Get("enable_default_auto_detect", false); }
        public string GetDirectModeCameraIP() { return Get("direct_mode_camera_ip", ""); }
        public string GetOnlineServiceUrl() { return Get("online_service_url", ""); }
        public bool GetShowWERForm() { return Get("show_wer_form", true); }

        public void GetVFOVvalues(ref int fov1, ref int fov2, ref int fov3)
        {
            // The values passed in serve as the fallback, so they come back unchanged when
            // vfov_values is absent. A present array needs at least three entries, or the indexing
            // below throws.
            int[] values = Get("vfov_values", new[] { fov1, fov2, fov3 });
            fov1 = values[0];
            fov2 = values[1];
            fov3 = values[2];
        }

        /// <summary>The update page for the culture, else the en-US one.</summary>
        public string GetUpdateLink(string culture_name)
        {
            Dictionary<string, string> links = Get("update_link", new Dictionary<string, string>());
            string link;
            // A null culture is looked up as the empty key. For example, for fr-FR with only en-US
            // listed, the en-US link is returned; with neither listed, the result is an empty
            // string.
            if (links.TryGetValue(culture_name ?? "", out link))
            {
                return link;
            }
            return links.TryGetValue("en-US", out link) ? link : "";
        }

        private void GetRect(string key, int i, ref float x1, ref float y1, ref float x2, ref float y2, ref float x3, ref float y3, ref float x4, ref float y4)
        {
            List<Rect_points> rects = Get(key, new List<Rect_points>());
            // An index outside the list leaves all eight ref values as the caller passed them, so
            // the caller's initial values act as the default.
            if (i >= 0 && i < rects.Count)
            {
                Rect_points r = rects[i];
                x1 = r.x1; y1 = r.y1; x2 = r.x2; y2 = r.y2; x3 = r.x3; y3 = r.y3; x4 = r.x4; y4 = r.y4;
            }
        }

        public void GetManualFocusRect(int i, ref float x1, ref float y1, ref float x2, ref float y2, ref float x3, ref float y3, ref float x4, ref float y4)
        {
            GetRect("manual_focus_rects", i, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref x4, ref y4);
        }

        public void GetPresentRect(int i, ref float x1, ref float y1, ref float x2, ref float y2, ref float x3, ref float y3, ref float x4, ref float y4)
        {
            GetRect("present_rects", i, ref x1, ref y1, ref x2, ref y2, ref x3, ref y3, ref x4, ref y4);
        }

        /// <summary>False, with nothing changed, when the file cannot be read or parsed.</summary>
        public bool ReadLocalizedStrings(string path)
        {
            try
            {
                LocalizedStrings strings = JsonConvert.DeserializeObject<LocalizedStrings>(File.ReadAllText(LocalPath(path)));
                // A file that holds only null deserializes to null; this counts as a failure, so
                // the previous strings stay in use.
                if (strings == null)
                {
                    return false;
                }
                m_localized_strings = strings;
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
                return false;
            }
        }

        public LocalizedStrings GetLocalizedStrings()
        {
            return m_localized_strings;
        }

        /// <summary>
        /// Reads the user's presets, first copying the shipped Presets.json there when the user has
        /// none; the saved records beside it are read too.
        /// </summary>
        public void ReadPresets(string path)
        {
            path = LocalPath(path);
            // On first run, the user's folder is created and seeded from the shipped copy; an
            // existing user file is never overwritten.
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.Copy(ExePath("Presets.json"), path);
            }
            // Replaces the presets list wholesale; GetPresets hands out this list itself, not a
            // copy.
            m_presets = JsonConvert.DeserializeObject<List<Preset>>(File.ReadAllText(path));

            // Records.json sits beside Presets.json. If it does not exist yet, m_records keeps its
            // current contents until the first save creates the file.
            m_records_path = Path.Combine(Path.GetDirectoryName(path), "Records.json");
            if (File.Exists(m_records_path))
            {
                m_records = JsonConvert.DeserializeObject<Records>(File.ReadAllText(m_records_path));
            }
        }

        public List<Preset> GetPresets()
        {
            return m_presets;
        }

        private void SaveRecords()
        {
            // Each save writes all three records and the selection. Before ReadPresets has run,
            // the path is empty and the write throws.
            File.WriteAllText(m_records_path, JsonConvert.SerializeObject(m_records, Formatting.Indented));
        }

        public void SetSelectedRecordROIs(int idx)
        {
            // The index is stored as given, with no range check.
            m_records.selected = idx;
            SaveRecords();
        }

        public int GetSelectedRecordROIs()
        {
            return m_records.selected;
        }

        private void SetRecord(int idx, List<Rect_points> rects, float base_pos, int fov, bool mirror, float y_offset)
        {
            // idx is 1-based, so records 1 to 3 map to slots 0 to 2 and any other value throws.
            // The caller's list is stored by reference, so the caller's later changes to it show
            // up in the next save.
            m_records.records[idx - 1] = new Record { rects = rects, base_pos = base_pos, fov = fov, mirror = mirror, y_offset = y_offset };
            SaveRecords();
        }

        private List<Rect_points> GetRecord(int idx, ref float base_pos, ref int fov, ref bool mirror, ref float y_offset)
        {
            Record record = m_records.records[idx - 1];
            // An unsaved slot returns a new empty list and leaves the ref settings as the caller
            // passed them.
            if (record == null)
            {
                return new List<Rect_points>();
            }
            base_pos = record.base_pos;
            fov = record.fov;
            mirror = record.mirror;
            y_offset = record.y_offset;
            // Returns the stored list itself, so changes made to it alter the record in memory and
            // are written out by the next save.
            return record.rects;
        }

        public void SetRecordRect1List(List<Rect_points> rects, float base_pos, int fov, bool mirror, float y_offset) { SetRecord(1, rects, base_pos, fov, mirror, y_offset); }
        public void SetRecordRect2List(List<Rect_points> rects, float base_pos, int fov, bool mirror, float y_offset) { SetRecord(2, rects, base_pos, fov, mirror, y_offset); }
        public void SetRecordRect3List(List<Rect_points> rects, float base_pos, int fov, bool mirror, float y_offset) { SetRecord(3, rects, base_pos, fov, mirror, y_offset); }
        public List<Rect_points> GetRecordRect1List(ref float base_pos, ref int fov, ref bool mirror, ref float y_offset) { return GetRecord(1, ref base_pos, ref fov, ref mirror, ref y_offset); }
        public List<Rect_points> GetRecordRect2List(ref float base_pos, ref int fov, ref bool mirror, ref float y_offset) { return GetRecord(2, ref base_pos, ref fov, ref mirror, ref y_offset); }
        public List<Rect_points> GetRecordRect3List(ref float base_pos, ref int fov, ref bool mirror, ref float y_offset) { return GetRecord(3, ref base_pos, ref fov, ref mirror, ref y_offset); }
    }
}
