// Stand-in for the native video engine; it does not capture or render video.
namespace IVCCoreCLR
{
    public enum DisplayMode
    {
        Combo = 0,
        ComposeMode = 1,
        TwoGroupMode = 2,
        GridMode = 3,
        PIPMode = 4,
        FocusMode = 5,
        SpeakerMode = 6,
        Geometric = 7,
        Equirectangular = 8,
        SingleSpeakerMode = 9
    }

    public enum FocusMode_Pattern
    {
        Focus_Manual,
        Focus_BodyFit,
        Focus_AudioFit
    }
}
