/*
 * Passes each event from the base EventCallback on to the shared Cupola360Studio.static_inst. Some
 * handlers call its methods directly on whatever thread raises the event. The others post a stored
 * delegate and the event's values through BeginInvoke. Three overrides are left empty.
 */
using System;

namespace Cupola360_Studio
{
    class EventCallbackImpl : EventCallback
    {
        /// <summary>
        /// Empty override: this notification is accepted and ignored.
        /// </summary>
        public override void EnableOneClickDetect()
        {
        }

        public override void AutoDetectDone()
        {
            Cupola360Studio.static_inst.OnAutoDetectDone();
        }

        public override void VideoDeviceLost()
        {
            Cupola360Studio.static_inst.DebugPrint("VideoDeviceLost");
        }

        public override void FirstVideoFrameArrived()
        {
            Cupola360Studio.static_inst.DebugPrint("FirstVideoFrameArrived");
            // Focus-mode parameters are set up only after the debug print, once the first frame
            // has arrived.
            Cupola360Studio.static_inst.InitFocusModeParam();
        }

        public override void UVCCameraNotWorking()
        {
            Cupola360Studio.static_inst.DebugPrint("UVCCameraNotWorking");
            Cupola360Studio.static_inst.OnUVCCameraErrorOccur();
        }

        /// <summary>
        /// HasRects and NomoreRects do nothing here; only RectPropOrCountChanged reaches the main
        /// instance.
        /// </summary>
        public override void HasRects()
        {
        }

        public override void NomoreRects()
        {
        }

        public override void RectPropOrCountChanged()
        {
            Cupola360Studio.static_inst.RectsGotChanged();
        }

        public override void LatencyUpdated(Int64 latency_ms)
        {
            // The latency is boxed into BeginInvoke's argument array and handed to the stored
            // delegate, unlike the direct calls above.
            Cupola360Studio.static_inst.BeginInvoke(Cupola360Studio.static_inst.delegate_update_latency, latency_ms);
        }

        public override void CurrentOutputResolution(int width, int height)
        {
            Cupola360Studio.static_inst.BeginInvoke(Cupola360Studio.static_inst.delegate_update_output_resolution, width, height);
        }

        public override void InputFPSUpdated(float fps)
        {            
            Cupola360Studio.static_inst.BeginInvoke(Cupola360Studio.static_inst.delegate_update_input_fps, fps);
        }

        public override void OutputFPSUpdated(float fps)
        {            
            Cupola360Studio.static_inst.BeginInvoke(Cupola360Studio.static_inst.delegate_update_output_fps, fps);
        }

        public override void IsVirtualDriverRunning(bool running)
        {
            // Called directly rather than through BeginInvoke, with the running flag passed on
            // unchanged.
            Cupola360Studio.static_inst.ChangeUIStateWithHWStatus(running);
        }

        public override void OnVideoRendererError()
        {
            Cupola360Studio.static_inst.BeginInvoke(Cupola360Studio.static_inst.delegate_show_render_error_notify);
        }

        public override void SnapShotSaved()
        {
            // Nothing about the snapshot is passed; the stored delegate is invoked with no
            // arguments.
            Cupola360Studio.static_inst.BeginInvoke(Cupola360Studio.static_inst.delegate_show_save_roi);
        }
    }

}
