/*
 * These xUnit tests drive the label plug-in the way the host does. An Implementer is set up per
 * test instance and creates regions; each region gets terms and is evaluated against a fresh
 * Store. The region is then inspected, painted to bitmaps, saved to and read back from XML,
 * cloned, or placed in a panel. Shared helpers build and evaluate regions, reach the private
 * canvas by reflection, render with a 10-pixel margin, and round-trip through an XML element.
 * Accepting lets modal settings dialogs run by pressing OK on them from a timer.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using SMath.Controls;
using SMath.Manager;
using SMath.Math;
using Xunit;

namespace CFLabelRegion.Tests
{
  /// <summary>
  /// Runs the plug-in's jobs through Implementer and its regions, as the host calls them.
  /// </summary>
  public class LabelTests
  {
    /// <summary>
    /// xUnit makes a new LabelTests instance for each test, so each test gets its own plug-in.
    /// </summary>
    readonly Implementer plugin = new Implementer();

    public LabelTests()
    {
      // Every later call in the tests (CreateNew, menus, context menus) runs only after this call.
      plugin.Initialize();
    }

    CFLabelRegion Evaluate(string input)
    {
      CFLabelRegion region = (CFLabelRegion)plugin.CreateNew(new SessionProfile());
      // The input is parsed as the region's own math, so a literal string needs its quotes inside
      // the C# string.
      region.Terms = TermsConverter.ToTerms(input);
      // An empty Store defines no variables, so names such as x and y stay symbolic in the result.
      region.OnEvaluation(new Store());
      return region;
    }

    static CFLabelCanvas Canvas(CFLabelRegion region)
    {
      // GetField is called on the generic base type because reflection on the derived type does
      // not return a base class's private fields.
      return (CFLabelCanvas)typeof(RegionHolder<CFLabelCanvas>).GetField("canv", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(region);
    }

    /// <summary>
    /// Paints the region at (10, 10) over the given colour, as the host's sheet does.
    /// </summary>
    static Bitmap Paint(RegionBase region, Color under)
    {
      // The extra 20 pixels leave a 10-pixel border of the under colour on each side of the region
      // drawn at (10, 10).
      Bitmap bitmap = new Bitmap(region.Size.Width + 20, region.Size.Height + 20);
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        g.Clear(under);
        region.OnPaint(new PaintEventOptions(new SMath.Drawing.Graphics(g), new RectangleF(10, 10, region.Size.Width, region.Size.Height)));
      }
      return bitmap;
    }

    [Fact]
    public void StringInputBecomesTheLabel()
    {
      Assert.Equal("Hello", Evaluate("\"Hello\"").Tag);
    }

    [Fact]
    public void RegistersTheRegionType()
    {
      // The tag name here is also the element name that Save writes.
      Assert.Equal("cflabel", plugin.TagName);
      Assert.Equal(typeof(CFLabelRegion), plugin.RegionType);
      Assert.IsType<CFLabelRegion>(plugin.CreateNew(new SessionProfile()));
      Assert.Empty(plugin.DragAndDropFileTypes);
      Assert.Empty(plugin.SupportedClipboardFormats);
    }

    [Fact]
    public void InsertMenuHandsBackANewLabel()
    {
      SessionProfile italian = new SessionProfile();
      // Menu text follows the profile's language abbreviation, as the Italian check below shows.
      italian.CurrentLanguage.Abbr = "ITA";
      MenuButton controls = plugin.GetMenuItems(new SessionProfile())[0];
      MenuButton label = controls.Children[0];
      Assert.Equal("Controls", controls.Text);
      Assert.Equal("Formatted label", label.Text);
      Assert.Equal(new Size(16, 16), label.Icon.Unwrap<Bitmap>().Size);
      Assert.Equal("Etichetta formattata", plugin.GetMenuItems(italian)[0].Children[0].Text);
      MenuButtonArgs args = new MenuButtonArgs(new SessionProfile());
      // The insert action hands the new region back through args.CurrentRegion.
      label.Action(args);
      Assert.IsType<CFLabelRegion>(args.CurrentRegion);
    }

    [Fact]
    public void NumberIsShownInItsDisplayForm()
    {
      // 2^30 = 1073741824 is shown as 1.0737 with a small-capital E exponent of 9, and thin spaces
      // set off the exponent and the unit.
      Assert.Equal("1.0737\u2009ᴇ9·x·(y+1)\u2009m", Evaluate("2^30*x*(y+1)*'m").Tag);
    }

    [Fact]
    public void ParameterMatrixSetsColoursAndStyle()
    {
      // Matrix elements are text, foreground, background and style, and the trailing 4;1 gives the
      // rows and columns. Colour and style names match regardless of case.
      CFLabelRegion named = Evaluate("mat(\"Hi\";\"red\";\"Blue\";\"BUTTON3D\";4;1)");
      Assert.Equal("Hi", named.Tag);
      Assert.Equal(Color.Red.ToArgb(), named.ForegroundColor.ToArgb());
      Assert.Equal(Color.Blue.ToArgb(), named.BackgroundColor.ToArgb());
      Assert.Equal(CFLabelCanvas.TagStyleType.Button3D, named.TagStyle);

      // An empty foreground falls back to black, the non-string x gives a white background, and an
      // unknown style name gives Default.
      CFLabelRegion defaults = Evaluate("mat(\"Hi\";\"\";x;\"nostyle\";4;1)");
      Assert.Equal(Color.Black, defaults.ForegroundColor);
      Assert.Equal(Color.White, defaults.BackgroundColor);
      Assert.Equal(CFLabelCanvas.TagStyleType.Default, defaults.TagStyle);

      // Three elements omit the style, and a hex foreground with a "transparent" background are
      // both accepted.
      Assert.Equal(Color.Transparent, Evaluate("mat(\"Hi\";\"#102030\";\"transparent\";3;1)").BackgroundColor);

      // With only two elements, the text is still taken but the region reports NoParameter.
      CFLabelRegion two = Evaluate("mat(\"Hi\";\"red\";2;1)");
      Assert.Equal("Hi", two.Tag);
      Assert.Equal(Errors.NoParameter, two.Error);
    }

    [Fact]
    public void MathLabelIsLaidOutAsMath()
    {
      FieldInfo math = typeof(CFLabelCanvas).GetField("MR", BindingFlags.NonPublic | BindingFlags.Instance);
      // The "S:" prefix makes the canvas parse the rest of the text as math into its private MR
      // region.
      MathRegion read = (MathRegion)math.GetValue(Canvas(Evaluate("\"S:x^2\"")));
      Assert.Equal("x^2", TermsConverter.ToString(read.Terms));

      MathRegion unread = (MathRegion)math.GetValue(Canvas(Evaluate("\"S:(1+\"")));
      // Text that cannot be parsed leaves a "#" placeholder, and the error marked is term 0.
      Assert.Equal("#", unread.Terms[0].Text);
      Assert.Equal(0, unread.ErrorTerm);
    }

    [Fact]
    public void ErrorsClearTheLabelAndAreShown()
    {
      CFLabelRegion region = Evaluate("\"Hi\"");
      region.Terms = TermsConverter.ToTerms("2+");
      // Re-evaluating a region that once showed "Hi" must clear it, not keep the old label.
      region.OnEvaluation(new Store());
      Assert.Equal(string.Empty, region.Tag);
      Assert.Equal(Errors.Error, region.Error);

      // An exception raised while evaluating becomes the region's error text.
      CFLabelRegion thrown = Evaluate("1/0");
      Assert.Equal(string.Empty, thrown.Tag);
      Assert.Equal("Division by zero", thrown.Error);
    }

    [Fact]
    public void PaintsPlaceholderStylesAndMarks()
    {
      Bitmap empty = Paint(plugin.CreateNew(new SessionProfile()), Color.White);
      // An empty region paints a four-colour placeholder. Offset by the 10-pixel margin, these
      // four pixels sit at (6, 6), (16, 6), (6, 16) and (16, 16) inside the region.
      Assert.Equal(Color.Red.ToArgb(), empty.GetPixel(16, 16).ToArgb());
      Assert.Equal(Color.Yellow.ToArgb(), empty.GetPixel(26, 16).ToArgb());
      Assert.Equal(Color.LimeGreen.ToArgb(), empty.GetPixel(16, 26).ToArgb());
      Assert.Equal(Color.Blue.ToArgb(), empty.GetPixel(26, 26).ToArgb());

      CFLabelRegion button = Evaluate("mat(\"Hi\";\"\";\"\";\"button3d\";4;1)");
      // The y value 11 + height − 2 is the canvas's last row after the 10-pixel offset. The 3D
      // button shades it below 230 red on a white sheet.
      Assert.True(Paint(button, Color.White).GetPixel(13, 11 + Canvas(button).Size.Height - 2).R < 230);

      // A transparent background lets the lime sheet show through 3 pixels inside the label.
      Assert.Equal(Color.Lime.ToArgb(), Paint(Evaluate("mat(\"Hi\";\"\";\"transparent\";3;1)"), Color.Lime).GetPixel(13, 13).ToArgb());

      CFLabelRegion off = Evaluate("\"Hi\"");
      off.Evaluable = false;
      // x = 10 + width − 2 is the region's second-to-last column. A label that is not evaluable
      // shows a black mark there in its top row.
      Assert.Equal(Color.Black.ToArgb(), Paint(off, Color.White).GetPixel(10 + off.Size.Width - 2, 11).ToArgb());
    }

    [Fact]
    public void ShowBorderTogglesAndFollowsTheFirstRegion()
    {
      CFLabelRegion first = Evaluate("\"a\"");
      CFLabelRegion second = Evaluate("\"b\"");
      // Item 0 of the context menu is the border toggle, and its check state is read from the
      // first region in the selection.
      MenuButton border = plugin.GetContextMenuItems(new MenuContext(new RegionBase[] { first, second }))[0];
      Assert.True(border.Checked);
      MenuButtonArgs args = new MenuButtonArgs(new SessionProfile());
      args.CurrentRegion = first;
      // The action changes only args.CurrentRegion, so the second label keeps its border.
      border.Action(args);
      Assert.False(first.TagBorder);
      Assert.True(second.TagBorder);
      Assert.False(plugin.GetContextMenuItems(new MenuContext(new RegionBase[] { first, second }))[0].Checked);
    }

    [Fact]
    public void UndoBringsTheEarlierFontBack()
    {
      CFLabelRegion region = Evaluate("\"Hi\"");
      // The history step is taken before the font change, so Undo returns to this state.
      region.CreateHistoryStep("Insert");
      Font earlier = region.TagFont;
      Size size = region.picBox.Size;
      region.TagFont = new Font(FontFamily.GenericSerif, 32, FontStyle.Bold, GraphicsUnit.Pixel);
      region.UpdateSize();
      Assert.NotEqual(size, region.picBox.Size);
      // The dialog, accepted as shown, keeps that font and sets its point size, which the undo
      // must bring back too.
      Accepting(delegate { region.SettingsDialog(); });
      region.Undo();
      Assert.Equal(earlier, region.TagFont);
      Assert.Equal(size, region.picBox.Size);
      // After undo, the saved font attribute carries the earlier 10pt size.
      Assert.Contains("10pt", Save(region).GetAttribute("font"));
    }

    [Fact]
    public void SettingsGivesTheAcceptedFontToTheOtherLabels()
    {
      CFLabelRegion first = Evaluate("\"a\"");
      first.TagFont = new Font(FontFamily.GenericSerif, 16, FontStyle.Bold, GraphicsUnit.Pixel);
      CFLabelRegion other = Evaluate("\"b\"");
      RegionBase[] selection = { first, new MathRegion(new SessionProfile()), other };
      // Item 2 is the settings entry. The selection includes a plain MathRegion, so the action is
      // also run on a region that is not a label.
      MenuButton settings = plugin.GetContextMenuItems(new MenuContext(selection))[2];
      Accepting(delegate
        {
          foreach (RegionBase region in selection)
          {
            MenuButtonArgs args = new MenuButtonArgs(new SessionProfile());
            args.CurrentRegion = region;
            settings.Action(args);
          }
        });
      Assert.Equal(first.TagFont, other.TagFont);
      // The first label's 16-pixel bold font reaches the other label, checked to three decimal
      // places.
      Assert.Equal(16, other.TagFont.Size, 3);
    }

    /// <summary>
    /// Runs open while a timer presses OK on the modal dialog it shows, as a user who accepts the
    /// dialog as it opens.
    /// </summary>
    static void Accepting(Action open)
    {
      // This is the Windows Forms timer, which ticks on the UI thread. The modal dialog's message
      // loop keeps pumping those ticks while open blocks.
      using (Timer timer = new Timer())
      {
        timer.Interval = 100;
        timer.Tick += delegate
        {
          // Only a modal form with an AcceptButton is clicked, so other open forms are left alone.
          foreach (Form form in Application.OpenForms)
            if (form.Modal && form.AcceptButton != null)
            {
              // The timer stops before the click, so one Accepting call presses OK on at most one
              // dialog.
              timer.Stop();
              form.AcceptButton.PerformClick();
              return;
            }
        };
        timer.Start();
        // If open shows no dialog, it returns normally and the timer is disposed without ever
        // clicking.
        open();
      }
    }

    [Fact]
    public void SaveAndOpenKeepTheLabel()
    {
      CFLabelRegion region = Evaluate("mat(\"Hi\";\"red\";\"#102030\";\"whiteframe\";4;1)");
      region.TagFont = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold, GraphicsUnit.Pixel);
      // The border is turned off so the test can check that a non-default value survives
      // reopening.
      region.TagBorder = false;
      CFLabelRegion opened = Reopen(region);
      Assert.Equal("Hi", opened.Tag);
      Assert.Equal(region.ForegroundColor.ToArgb(), opened.ForegroundColor.ToArgb());
      Assert.Equal(region.BackgroundColor.ToArgb(), opened.BackgroundColor.ToArgb());
      Assert.Equal(CFLabelCanvas.TagStyleType.WhiteFrame, opened.TagStyle);
      Assert.Equal(region.TagFont.Name, opened.TagFont.Name);
      // The pixel size and unit are restored exactly, not rounded through points.
      Assert.Equal(16, opened.TagFont.Size, 3);
      Assert.Equal(GraphicsUnit.Pixel, opened.TagFont.Unit);
      Assert.Equal(FontStyle.Bold, opened.TagFont.Style);
      Assert.False(opened.TagBorder);
      Assert.Equal(TermsConverter.ToString(region.Terms), TermsConverter.ToString(opened.Terms));
      // The attribute also gives the size in points. 16 px gives 12pt, which matches 72 points per
      // 96 pixels.
      Assert.Contains("12pt", Save(opened).GetAttribute("font"));

      // The default border, which is on, also survives a save and reopen.
      Assert.True(Reopen(Evaluate("\"x\"")).TagBorder);
    }

    static XmlElement Save(RegionBase region)
    {
      XmlElement element = new XmlDocument().CreateElement("cflabel");
      region.ToXml(new StorageWriter(element), new FileParsingContext());
      return element;
    }

    CFLabelRegion Reopen(RegionBase region)
    {
      XmlElement element = Save(region);
      CFLabelRegion opened = (CFLabelRegion)plugin.CreateNew(new SessionProfile());
      // The reader is loaded into a fresh region from CreateNew, as the host does when opening a
      // sheet.
      opened.FromXml(new StorageReader(element), new FileParsingContext());
      return opened;
    }

    [Fact]
    public void CopyIsIndependent()
    {
      CFLabelRegion region = Evaluate("mat(\"Hi\";\"red\";\"blue\";\"buttonglossy\";4;1)");
      region.TagFont = new Font(FontFamily.GenericSerif, 20, FontStyle.Italic, GraphicsUnit.Pixel);
      // The checks that follow show that changing the copy's font, terms and tag leaves the
      // original's values as they were.
      CFLabelRegion copy = (CFLabelRegion)region.Clone();
      Assert.Equal(region.Tag, copy.Tag);
      Assert.Equal(region.ForegroundColor, copy.ForegroundColor);
      Assert.Equal(region.BackgroundColor, copy.BackgroundColor);
      Assert.Equal(region.TagStyle, copy.TagStyle);
      Assert.Equal(region.TagFont, copy.TagFont);
      copy.TagFont = new Font(FontFamily.GenericSerif, 30, GraphicsUnit.Pixel);
      copy.Terms = TermsConverter.ToTerms("\"Other\"");
      copy.OnEvaluation(new Store());
      Assert.Equal("Hi", region.Tag);
      Assert.NotEqual(region.TagFont, copy.TagFont);
      Assert.Equal(Color.Blue, region.BackgroundColor);
    }

    [Fact]
    public void ViewerShowsAPictureOnlyForAnEvaluableLabel()
    {
      CFLabelRegion region = Evaluate("\"Hi\"");
      Panel panel = new Panel();
      bool showOrdinal = true;
      // An evaluable label returns true, leaves showOrdinal set, and adds picBox with a rendered
      // background image to the panel.
      Assert.True(region.CreateControlContent(panel, ref showOrdinal));
      Assert.True(showOrdinal);
      Assert.Same(region.picBox, panel.Controls[0]);
      Assert.NotNull(region.picBox.BackgroundImage);

      CFLabelRegion off = Evaluate("\"Hi\"");
      off.Evaluable = false;
      // The checks below cover both an empty new region and a non-evaluable one.
      foreach (CFLabelRegion hidden in new[] { (CFLabelRegion)plugin.CreateNew(new SessionProfile()), off })
      {
        Panel empty = new Panel();
        bool shown = true;
        // Each of these clears showOrdinal and adds no control.
        hidden.CreateControlContent(empty, ref shown);
        Assert.False(shown);
        Assert.Empty(empty.Controls);
      }
    }

    [Fact]
    public void DrawLabelDrawsOntoTheCallersGraphics()
    {
      Bitmap bitmap = new Bitmap(100, 40);
      using (Graphics g = Graphics.FromImage(bitmap))
        Canvas(Evaluate("mat(\"Hi\";\"\";\"red\";3;1)")).DrawLabel(g, new PointF(5, 5));
      Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(7, 7).ToArgb());
      // A new Bitmap starts fully transparent, so alpha 0 at (2, 2) shows that nothing was drawn
      // outside the label.
      Assert.Equal(0, bitmap.GetPixel(2, 2).A);
    }
  }
}
