/*
 * Fills every public Image field by reflection from a PNG named exactly like the field. The
 * face-scan frames are loaded separately from numbered files. Adding an Image field therefore
 * requires adding a matching file, or the constructor throws.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Cupola360_Studio
{
    /// <summary>
    /// Loads every image the forms use from resources\&lt;field name&gt;.png beside the executable.
    /// </summary>
    public class ResourceLoader
    {
        public Image icon_app, icon_audiofit_normal, icon_base_position, icon_bodyfit_normal;
        public Image icon_checkbox_off, icon_checkbox_on, icon_close, icon_close_box_focus, icon_close_box_normal, icon_close_focus;
        public Image icon_compose_focus, icon_compose_normal, icon_enlarge_normal, icon_error, icon_expand_less, icon_expand_more;
        public Image icon_face_scan_default, icon_grid_normal, icon_light_off, icon_light_on, icon_manualfit_normal, icon_maximize;
        public Image icon_merge_window, icon_minimize, icon_notification_back, icon_notification_bell, icon_panorama_normal;
        public Image icon_present_normal, icon_reset, icon_restore, icon_shrink_normal, icon_singlespeaker_multiple_normal;
        public Image icon_singlespeaker_normal, icon_speaker_multiple_normal, icon_speaker_normal, icon_split_window;
        public Image icon_topdown_normal, icon_uvc, image_powered_by, image_switch_off, image_switch_on;
        public Image[] icon_face_scan = new Image[24];

        public ResourceLoader()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources");
            // GetFields returns only public instance fields, and icon_face_scan is Image[] rather
            // than Image, so the type check skips it.
            foreach (FieldInfo field in GetType().GetFields())
            {
                if (field.FieldType == typeof(Image))
                {
                    // Image.FromFile keeps each file locked for as long as the image exists.
                    field.SetValue(this, Image.FromFile(Path.Combine(folder, field.Name + ".png")));
                }
            }
            for (int i = 0; i < icon_face_scan.Length; i++)
            {
                // The format pads to two digits, so i = 5 reads icon_face_scan_05.png and the 24
                // frames are 00 to 23.
                icon_face_scan[i] = Image.FromFile(Path.Combine(folder, string.Format("icon_face_scan_{0:00}.png", i)));
            }
        }
    }
}
