/*
 * A plain data holder filled by JSONHandler.ReadLocalizedStrings through Json.NET, which matches
 * each public field to a JSON key of the same name. A key missing from the file leaves its field
 * null.
 */
namespace Cupola360_Studio
{
    /// <summary>
    /// One text per field, read from customfiles\Localization_&lt;culture&gt;.json.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// font_style is not display text; the dialogs pass it to new Font as the font family name.
        /// </summary>
        public string font_style, msg_searching, msg_no_camera, msg_camera_not_working, msg_update_available, msg_unexpected_error;
        /// <summary>
        /// Field names must match the JSON keys; renaming a field makes its lookup silently return
        /// null.
        /// </summary>
        public string render_error_description, tips_detected_rect, presentation_rect_hint, fixed_rect_hint;
        public string menu_edit, menu_detect_body, menu_auto_tracking, menu_remove_all_rois, menu_edit_save_roi, menu_load_configuration;
        public string menu_configuration_save_desc, menu_configuration_record1, menu_configuration_record2, menu_configuration_record3;
        public string menu_help, menu_about, menu_check_update, menu_issue_report, menu_manual, menu_language, menu_test_options;
        public string menu_pin, menu_transform, menu_delete, menu_restore, menu_exit;
        public string label_display_mode, label_tools, label_effect, label_ev, label_lighting, label_3dnr, label_gamma, label_flicker;
        public string label_auto_detect, label_auto_tracking, label_image_mirror, label_version, preset_custom;
        public string button_detect, button_tracking, button_retry, button_ok_name, button_cancel, button_save_name;
        public string button_50hz, button_60hz, button_auto, button_edit_base_position, button_fov1, button_fov2, button_fov3;
        public string tips_compose, tips_focus, tips_bodyfit, tips_audiofit, tips_grid, tips_presentation, tips_speaker, tips_topdown;
        public string tips_panorama, tips_reset_effect, tips_simple_ui, tips_minimize, tips_maximize, tips_close, tips_notification;
    }
}
