/*
 * Gives WinForms menus a flat dark highlight: BrowserMenuRenderer hands a BrowserColors table to
 * the professional renderer, which reads these overridden colors when painting menu items.
 */
using System.Drawing;
using System.Windows.Forms;

public class BrowserMenuRenderer : ToolStripProfessionalRenderer
{
    public BrowserMenuRenderer()
        : base(new BrowserColors())
    {

    }
}

public class BrowserColors : ProfessionalColorTable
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
    /// Begin and end match each other and the border, so a hovered or pressed item paints as one
    /// solid gray block with no gradient or outline.
    /// </summary>
    public override Color MenuItemSelectedGradientBegin
    {
        get { return Color.FromArgb(63, 63, 63); }
    }

    public override Color MenuItemSelectedGradientEnd
    {
        get { return Color.FromArgb(63, 63, 63); }
    }

    public override Color MenuItemPressedGradientBegin
    {
        get { return Color.FromArgb(63, 63, 63); }
    }

    public override Color MenuItemPressedGradientEnd
    {
        get { return Color.FromArgb(63, 63, 63); }
    }
}
