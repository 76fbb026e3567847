namespace Cupola360_Studio
{
    /// <summary>
    /// The studio's display modes; the values match the engine's DisplayMode numbers.
    /// </summary>
    public enum MainWindowMode
    {
        Mode_Compose = 1,
        Mode_Grid = 3,
        Mode_PIP = 4,
        Mode_Focus = 5,
        Mode_Speaker = 6,
        Mode_Topdown = 7,
        Mode_Panorama = 8,
        Mode_Bodyfit = 9,
        Mode_Audiofit = 10
    }
}
