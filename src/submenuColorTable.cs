/*
 * Color table that gives menu items a solid gray hover with a matching border, and a darker image
 * margin.
 */
using System.Drawing;
using System.Windows.Forms;

public class submenuColorTable : ProfessionalColorTable
{
    public override Color MenuItemSelected
    {
        get { return Color.FromArgb(63, 63, 63); }
    }

    public override Color MenuItemBorder
    {
        get { return Color.FromArgb(63, 63, 63); }
    }

    /// <summary>
    /// All three margin stops share one color, so the icon column left of the items draws flat.
    /// </summary>
    public override Color ImageMarginGradientBegin
    {
        get { return Color.FromArgb(39, 40, 45); }
    }
    public override Color ImageMarginGradientMiddle
    {
        get { return Color.FromArgb(39, 40, 45); }
    }
    public override Color ImageMarginGradientEnd
    {
        get { return Color.FromArgb(39, 40, 45); }
    }
}
