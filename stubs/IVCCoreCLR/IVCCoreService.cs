// Stand-in for the native video engine; it does not capture or render video.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace IVCCoreCLR
{
    /// <summary>
    /// Keeps what the studio tells it and answers from that. The camera it opens is chosen by the
    /// IVC_STANDIN_CAMERA setting: uvc (360° USB camera, the default), uvc180 (180° USB camera) or
    /// none (no USB camera). Events are raised from its own threads, as the engine does; the
    /// IVC_STANDIN_EVENTS setting names error and driver events to raise when a camera opens.
    /// </summary>
    public class IVCCoreService
    {
        class Rect
        {
            public int x, y, w, h;
            public bool tracked, pinned, detected;
        }

        readonly string config_path;
        readonly bool perspective_projection;
        readonly string camera = Environment.GetEnvironmentVariable("IVC_STANDIN_CAMERA") ?? "uvc";
        readonly string events = Environment.GetEnvironmentVariable("IVC_STANDIN_EVENTS") ?? "";
        EventCallback callback;
        IntPtr display_window, edit_window;

        bool opened, is_360, vfov_adjustable, beamforming_available;
        int video_width, video_height;
        DisplayMode display_mode = DisplayMode.ComposeMode;
        FocusMode_Pattern focus_policy = FocusMode_Pattern.Focus_Manual;
        bool draw_rect, beamforming, reinforcement_detect, frame_drop, tracking, mirror;
        int frame_drop_count, voice_angle_offset, base_position_offset, vertical_fov, lighting, noise_reduction, gamma, flicker;
        float ev;
        Rectangle manual_focus_rect, present_rect;
        readonly List<Rect> rects = new List<Rect>();
        int transforming_idx = -1;
        Point drag_start;
        bool dragging;

        public IVCCoreService(string app_name, string config_path, bool perspective_projection)
        {
            this.config_path = config_path;
            this.perspective_projection = perspective_projection;
        }

        public void SetEventCallbackPtr(EventCallback callback) { this.callback = callback; }
        public bool GetOpenCLEnabled() { return false; }
        public void SetVoiceAngleOffset(int offset) { voice_angle_offset = offset; }
        public void SetDisplayWindow(IntPtr handle) { display_window = handle; }
        public void SetEditWindow(IntPtr handle) { edit_window = handle; }

        public bool OpenUVCCamera()
        {
            if (camera == "none")
            {
                return false;
            }
            Open(camera != "uvc180");
            return true;
        }

        public bool OpenLANCamera(string ip)
        {
            // The address is not used: any LAN camera opens at once, always as a 360° camera with
            // beamforming, and the call always succeeds.
            Open(true);
            return true;
        }

        void Open(bool camera_360)
        {
            is_360 = camera_360;
            beamforming_available = camera_360;
            vfov_adjustable = !camera_360;
            // The size is fixed rather than read from a device: 1920 by 960 for a 360° camera,
            // 1920 by 1080 for the 180° one.
            video_width = 1920;
            video_height = camera_360 ? 960 : 1080;
            opened = true;
            DateTime opened_at = DateTime.Now;
            Raise(() =>
            {
                callback.CurrentOutputResolution(video_width, video_height);
                callback.FirstVideoFrameArrived();
                RaiseRequestedEvents();
                // The frame rates are fixed at 30. The latency is the time from the open call to
                // this point on the event thread. When IVC_STANDIN_EVENTS names any event, that
                // time includes the 500 ms pause, so the figure is at least 500.
                callback.InputFPSUpdated(30f);
                callback.OutputFPSUpdated(30f);
                callback.LatencyUpdated((long)(DateTime.Now - opened_at).TotalMilliseconds);
            });
        }

        /// <summary>
        /// The events named in IVC_STANDIN_EVENTS, in that order, a moment after the first frame:
        /// the engine notices these while the video runs, after the open call has returned.
        /// </summary>
        void RaiseRequestedEvents()
        {
            if (events.Trim() != "")
            {
                Thread.Sleep(500);
            }
            foreach (string name in events.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                switch (name.Trim())
                {
                    case "UVCCameraNotWorking": callback.UVCCameraNotWorking(); break;
                    case "OnVideoRendererError": callback.OnVideoRendererError(); break;
                    case "IsVirtualDriverRunning": callback.IsVirtualDriverRunning(true); break;
                    case "VideoDeviceLost": callback.VideoDeviceLost(); break;
                }
            }
        }

        void Raise(Action raise)
        {
            if (callback != null)
            {
                new Thread(() => raise()) { IsBackground = true }.Start();
            }
        }

        public void GetCurrentVideoWidthHeight(ref int width, ref int height) { width = video_width; height = video_height; }
        public bool GetIs360FOV() { return is_360; }
        public bool IsBeamformingAvailable() { return beamforming_available; }
        public bool GetIsVerticalFOVAdjustable() { return vfov_adjustable; }
        public void EnableBeamforming(bool enable) { beamforming = enable; }
        public void SetDisplaymode(DisplayMode mode) { display_mode = mode; Changed(false); }
        public void SetFocusModePolicy(FocusMode_Pattern policy) { focus_policy = policy; }
        public void EnableDrawRect(bool enable) { draw_rect = enable; Changed(false); }
        public void EnableReinforcementDetect(bool enable) { reinforcement_detect = enable; }
        public void EnableFrameDrop(bool enable) { frame_drop = enable; }
        public void SetFrameDropCount(int count) { frame_drop_count = count; }
        public void SetNewBasePositionOffset(int offset) { base_position_offset = offset; Changed(false); }
        public int GetNewBasePositionOffset() { return base_position_offset; }
        public void SetVerticalFOV(int value) { vertical_fov = value; }
        public void SetEV(float value) { ev = value; }
        public void SetLighting(int value) { lighting = value; }
        public void Set3DNR(int value) { noise_reduction = value; }
        public void SetGamma(int value) { gamma = value; }
        public void SetFlicker(int value) { flicker = value; }
        public void SetMirror(bool enable) { mirror = enable; Changed(false); }

        public void SetManualFocusRectInitPlace(int x, int y, int width, int height) { manual_focus_rect = new Rectangle(x, y, width, height); }
        public void SetPresentRectInitPlace(int x, int y, int width, int height) { present_rect = new Rectangle(x, y, width, height); }

        public void GetFocusModeManualRect(ref int x, ref int y, ref int width, ref int height)
        {
            x = manual_focus_rect.X; y = manual_focus_rect.Y; width = manual_focus_rect.Width; height = manual_focus_rect.Height;
        }

        public void SetFocusModeManualRect(int x, int y, int width, int height)
        {
            manual_focus_rect = new Rectangle(x, y, width, height);
            Changed(false);
        }

        // rects
        public void AddDefaultManualRect(int x, int y, int width, int height)
        {
            rects.Add(new Rect { x = x, y = y, w = width, h = height });
            Changed(true);
        }

        public int GetRectsCount() { return rects.Count; }

        public bool GetRectParam(int idx, ref int x, ref int y, ref int width, ref int height)
        {
            if (idx < 0 || idx >= rects.Count)
            {
                return false;
            }
            x = rects[idx].x; y = rects[idx].y; width = rects[idx].w; height = rects[idx].h;
            return true;
        }

        public void RemoveRect(bool is_tracked, int idx)
        {
            if (idx >= 0 && idx < rects.Count)
            {
                rects.RemoveAt(idx);
                transforming_idx = -1;
                Changed(true);
            }
        }

        public void ClearAllRects()
        {
            rects.Clear();
            transforming_idx = -1;
            Changed(true);
        }

        public void PinRect(int idx)
        {
            if (idx >= 0 && idx < rects.Count)
            {
                rects[idx].pinned = !rects[idx].pinned;
                Changed(true);
            }
        }

        public bool IsRectPinned(int idx) { return idx >= 0 && idx < rects.Count && rects[idx].pinned; }

        public void ChangeRectTracked(bool is_tracked, int idx)
        {
            if (idx >= 0 && idx < rects.Count)
            {
                rects[idx].tracked = !is_tracked;
                Changed(true);
            }
        }

        /// <summary>In PIP mode the presenter is the rect holding the centre of the presenter rect.</summary>
        public bool IsRectFocusedInPIPMode(int idx)
        {
            if (display_mode != DisplayMode.PIPMode || idx < 0 || idx >= rects.Count)
            {
                return false;
            }
            Rect r = rects[idx];
            Point centre = new Point(present_rect.X + present_rect.Width / 2, present_rect.Y + present_rect.Height / 2);
            return new Rectangle(r.x, r.y, r.w, r.h).Contains(centre);
        }

        public void StartTransformRect(bool is_tracking, int idx) { transforming_idx = idx; Changed(false); }
        public void EndTransformRect() { transforming_idx = -1; Changed(false); }

        public void GetTransformingRect(ref int x, ref int y, ref int width, ref int height)
        {
            GetRectParam(transforming_idx, ref x, ref y, ref width, ref height);
        }

        public void SetTransformingRect(int x, int y, int width, int height)
        {
            if (transforming_idx >= 0 && transforming_idx < rects.Count)
            {
                Rect r = rects[transforming_idx];
                r.x = x; r.y = y; r.w = width; r.h = height;
                Changed(true);
            }
        }

        // detection: there is no video, so nothing is ever found
        public void DetectOnce() { Raise(() => callback.AutoDetectDone()); }
        /// <summary>
        /// With no video there is nothing to track, so AutoDetectDone comes at once and no rect is
        /// ever added or marked as detected.
        /// </summary>
        public void EnableAutoDetectTracking() { tracking = true; Raise(() => callback.AutoDetectDone()); }
        public void DisableAutoDetectTracking() { tracking = false; }

        public void SaveROISanpshot()
        {
            // The snapshot is a blank bitmap the size of the video, at least 1 by 1, because no
            // frame exists. Its path is config_path with "snapshot.jpg" appended directly, so
            // config_path must end with a separator.
            using (Bitmap snapshot = new Bitmap(Math.Max(1, video_width), Math.Max(1, video_height)))
            using (FileStream file = new FileStream(config_path + "snapshot.jpg", FileMode.Create))
            {
                snapshot.Save(file, ImageFormat.Jpeg);
            }
            Raise(() => callback.SnapShotSaved());
        }

        // windows
        public void DisplayWindowRepaint() { Paint(display_window); }
        public void EditWindowRepaint() { Paint(edit_window); }
        public void DisplayWindowResize() { Invalidate(display_window); }
        public void EditWindowResize() { Invalidate(edit_window); }

        /// <summary>A left drag on the display window pans the manual focus view.</summary>
        public void DisplayWindowMouseLDown(int x, int y) { drag_start = ToVideo(display_window, x, y); dragging = true; }

        public void DisplayWindowMouseMove(int x, int y)
        {
            if (dragging && display_mode == DisplayMode.FocusMode && focus_policy == FocusMode_Pattern.Focus_Manual)
            {
                Point p = ToVideo(display_window, x, y);
                manual_focus_rect.Offset(drag_start.X - p.X, drag_start.Y - p.Y);
                drag_start = p;
                Changed(false);
            }
        }

        public void DisplayWindowMouseLUp(int x, int y) { DisplayWindowMouseMove(x, y); dragging = false; }

        /// <summary>A left drag on the edit window draws a new manual rect.</summary>
        public void EditWindowMouseLDown(int x, int y) { drag_start = ToVideo(edit_window, x, y); dragging = true; }
        public void EditWindowMouseMove(int x, int y) { }

        public void EditWindowMouseLUp(int x, int y)
        {
            if (!dragging)
            {
                return;
            }
            dragging = false;
            Point end = ToVideo(edit_window, x, y);
            Rectangle r = Rectangle.FromLTRB(Math.Min(drag_start.X, end.X), Math.Min(drag_start.Y, end.Y), Math.Max(drag_start.X, end.X), Math.Max(drag_start.Y, end.Y));
            if (r.Width > 8 && r.Height > 8)
            {
                AddDefaultManualRect(r.X, r.Y, r.Width, r.Height);
            }
        }

        /// <summary>Hit-tests the rect list; the last rect drawn is on top.</summary>
        public bool EditWindowMouseRDown(int x, int y, ref bool is_tracked, ref bool is_detect, ref int idx)
        {
            Point p = ToVideo(edit_window, x, y);
            for (int i = rects.Count - 1; i >= 0; i--)
            {
                if (new Rectangle(rects[i].x, rects[i].y, rects[i].w, rects[i].h).Contains(p))
                {
                    is_tracked = rects[i].tracked;
                    is_detect = rects[i].detected;
                    idx = i;
                    return true;
                }
            }
            return false;
        }

        Point ToVideo(IntPtr window, int x, int y)
        {
            Control c = Control.FromHandle(window);
            if (c == null || c.ClientSize.Width == 0 || c.ClientSize.Height == 0)
            {
                return new Point(x, y);
            }
            return new Point(x * video_width / c.ClientSize.Width, y * video_height / c.ClientSize.Height);
        }

        void Changed(bool rect_list)
        {
            if (rect_list && callback != null)
            {
                callback.RectPropOrCountChanged();
            }
            Invalidate(display_window);
            Invalidate(edit_window);
        }

        void Invalidate(IntPtr window)
        {
            Control c = Control.FromHandle(window);
            if (c != null && !c.InvokeRequired)
            {
                c.Invalidate();
            }
        }

        /// <summary>Fills the window dark and outlines the rects, the transforming one in white.</summary>
        void Paint(IntPtr window)
        {
            Control c = Control.FromHandle(window);
            if (c == null || !opened)
            {
                return;
            }
            using (Graphics g = c.CreateGraphics())
            {
                g.Clear(Color.FromArgb(24, 24, 28));
                if (!draw_rect || video_width == 0)
                {
                    return;
                }
                float sx = (float)c.ClientSize.Width / video_width, sy = (float)c.ClientSize.Height / video_height;
                for (int i = 0; i < rects.Count; i++)
                {
                    using (Pen pen = new Pen(i == transforming_idx ? Color.White : Color.FromArgb(255, 107, 0), 2))
                    {
                        g.DrawRectangle(pen, rects[i].x * sx, rects[i].y * sy, rects[i].w * sx, rects[i].h * sy);
                    }
                }
            }
        }
    }
}
