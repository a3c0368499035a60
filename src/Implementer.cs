/*
 * Plugin entry that registers the label region with the host. It creates regions, offers an insert
 * button under a "Controls" menu, and builds a context menu with a border toggle and a settings
 * entry that can apply one font to several selected regions.
 */
using System;
using SMath.Controls;
using SMath.Manager;
using SMath.Drawing;
using System.Drawing;
using Res = CFLabelRegion.Resources;
using Specifics = SMath.Drawing.Graphics.Specifics;

namespace CFLabelRegion
{
  public class Implementer : IPluginCustomRegion, IPlugin
  {
    public RegionBase CreateNew(SessionProfile sessionProfile)
    {
      return new CFLabelRegion(sessionProfile);
    }

    public MenuButton[] GetMenuItems(SessionProfile sessionProfile)
    {
      // The button's action creates a new region and hands it back through args.CurrentRegion.
      MenuButton mb = new MenuButton(Translator.GetString("MenuButton", sessionProfile), new ButtonAction(AddRegion));
      mb.Behavior = MenuButtonBehavior.DropDownList;
      mb.Icon = Specifics.BitmapFromNativeImage<Bitmap>(Res.icon);

      MenuButton mbc = new MenuButton("Controls");
      mbc.AppendChild(mb);

      return new MenuButton[] { mbc };
    }

    public MenuButton[] GetContextMenuItems(MenuContext context)
    {
      bool fontChanged = false;
      FontInfo fi = context.CurrentRegions[0].Font;
      // Starting font taken from the first selected region; it is applied to other regions only
      // after the dialog has changed it.
      Font font = new Font(fi.Name, fi.Size, fi.Style);

      MenuButton border = new MenuButton("Show border", delegate(MenuButtonArgs args)
        {
          CFLabelRegion clr = args.CurrentRegion as CFLabelRegion;
          if (clr == null)
            return;

          clr.TagBorder = !clr.TagBorder;
          clr.Invalidate();
        });
      // The check mark shows the first selected region's border setting.
      border.Checked = ((CFLabelRegion)context.CurrentRegions[0]).TagBorder;
      // The settings action runs once per selected region. For the first region it opens the
      // dialog and remembers the font chosen; for the others it applies that font only if the
      // dialog was confirmed. The first region therefore has to be handled before the rest.
      MenuButton settings = new MenuButton("Settings...", delegate(MenuButtonArgs args)
        {
          if (args.CurrentRegion != context.CurrentRegions[0])
          {
            if (fontChanged)
            {
              CFLabelRegion clr = args.CurrentRegion as CFLabelRegion;
              if (clr == null)
                return;

              clr.TagFont = font;

              clr.UpdateSize();
              clr.PrePainter();
              clr.Invalidate();
            }
            return;
          }
          CFLabelRegion cr = args.CurrentRegion as CFLabelRegion;
          if (cr != null)
            if (cr.SettingsDialog())
            {
              fontChanged = true;
              font = cr.TagFont;
            }
        });
      return new MenuButton[] { border, new MenuButton("-"), settings };
    }

    public string TagName { get { return "cflabel"; } }

    private DragAndDropFileType[] dragAndDropFileTypes;
    public DragAndDropFileType[] DragAndDropFileTypes { get { return dragAndDropFileTypes; } }

    public string[] SupportedClipboardFormats { get { return new string[0]; } }

    public Type RegionType
    {
      get { return typeof(CFLabelRegion); }
    }

    public void Initialize()
    {
      // No drag-and-drop file types are registered.
      dragAndDropFileTypes = new DragAndDropFileType[0];
    }

    public void Dispose()
    {
    }

    private void AddRegion(MenuButtonArgs args)
    {
      args.CurrentRegion = new CFLabelRegion(args.SessionProfile);
    }
  }
}
