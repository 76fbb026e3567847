// Stand-in for the native video engine; it does not capture or render video.
using System;

/// <summary>
/// Engine notifications; the program derives from this and hands the object to
/// IVCCoreService.SetEventCallbackPtr.
/// </summary>
public abstract class EventCallback
{
    public virtual void EnableOneClickDetect() { }
    public virtual void AutoDetectDone() { }
    public virtual void VideoDeviceLost() { }
    public virtual void FirstVideoFrameArrived() { }
    public virtual void UVCCameraNotWorking() { }
    public virtual void HasRects() { }
    public virtual void NomoreRects() { }
    public virtual void RectPropOrCountChanged() { }
    public virtual void LatencyUpdated(Int64 latency_ms) { }
    public virtual void CurrentOutputResolution(int width, int height) { }
    public virtual void InputFPSUpdated(float fps) { }
    public virtual void OutputFPSUpdated(float fps) { }
    public virtual void IsVirtualDriverRunning(bool running) { }
    public virtual void OnVideoRendererError() { }
    public virtual void SnapShotSaved() { }
}
