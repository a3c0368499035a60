// Stand-in for the host program: a small window that loads the plug-in as the host would.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using CFLabelRegion;
using SMath.Controls;
using SMath.Manager;
using SMath.Math;

namespace Example
{
  /// <summary>
  /// Plays the host's part: creates Implementer and runs each job of the plug-in from its own menus
  /// and mouse. Usage: Example.exe [sheet file] [language].
  /// </summary>
  public class HostForm : Form
  {
    /// <summary>
    /// The one plug-in instance. The constructor initializes it, the menus are built from it, and
    /// Open and Save use its TagName and CreateNew.
    /// </summary>
    readonly Implementer plugin = new Implementer();
    readonly SessionProfile profile = new SessionProfile();
    /// <summary>
    /// Kept in insertion order, which is also paint order. MouseDownSheet hit-tests with
    /// LastOrDefault, so a later region wins where regions overlap.
    /// </summary>
    readonly List<RegionBase> regions = new List<RegionBase>();
    /// <summary>
    /// Order matters: selection[0] is the region that Undo, Copy, Evaluable and the input box act
    /// on, and a right-click moves the clicked region to the front.
    /// </summary>
    readonly List<RegionBase> selection = new List<RegionBase>();
    readonly Panel sheet = new Panel();
    readonly TextBox input = new TextBox();
    readonly Label status = new Label();
    /// <summary>
    /// Kept as a field so that Select and WithSelected can set its check mark from
    /// selection[0].Evaluable.
    /// </summary>
    readonly ToolStripMenuItem evaluable;

    /// <summary>
    /// Windows Forms common dialogs such as OpenFileDialog need a single-threaded apartment.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      Application.Run(new HostForm(args));
    }

    HostForm(string[] args)
    {
      Text = "Example host";
      Size = new Size(640, 480);
      // The language is set before Initialize and GetMenuItems run, so both calls see it.
      if (args.Length > 1)
        profile.CurrentLanguage.Abbr = args[1];
      plugin.Initialize();

      MenuStrip menu = new MenuStrip();
      // Created before the Edit menu so the same item can sit there and still be re-checked later;
      // the action flips the first selected region's flag.
      evaluable = Entry("Evaluable", () => WithSelected(r => r.Evaluable = !r.Evaluable));
      menu.Items.Add(TopMenu("File", Entry("Open...", Open), Entry("Save...", Save)));
      // Copy adds a clone of the first selected region below the others, and Add selects the
      // clone.
      menu.Items.Add(TopMenu("Edit", Entry("Undo", () => WithSelected(r => r.Undo())),
        Entry("Copy", () => WithSelected(r => Add(r.Clone()))), evaluable));
      // Clicking one of these items runs Insert, which adds whatever region the plug-in's action
      // hands back.
      menu.Items.Add(TopMenu("Insert", plugin.GetMenuItems(profile).Select(b => MenuItem(b, Insert)).ToArray()));
      menu.Items.Add(TopMenu("View", Entry("Viewer", ShowViewer)));

      sheet.Dock = DockStyle.Fill;
      sheet.BackColor = Color.White;
      sheet.Paint += PaintSheet;
      sheet.MouseDown += MouseDownSheet;
      input.Dock = DockStyle.Top;
      input.KeyDown += (sender, e) =>
      {
        if (e.KeyCode != Keys.Enter)
          return;
        // Keeps Enter from reaching the TextBox as a keystroke once the text has been committed.
        e.SuppressKeyPress = true;
        EnterInput();
      };
      status.Dock = DockStyle.Bottom;
      // Windows Forms docks from the last control in the collection to the first. The menu, status
      // bar and input box therefore take their edges before the sheet fills what is left.
      Controls.AddRange(new Control[] { sheet, input, status, menu });
      MainMenuStrip = menu;
      // This runs last because Open calls Select, which writes to input and evaluable.
      if (args.Length > 0 && File.Exists(args[0]))
        Open(args[0]);
    }

    static ToolStripMenuItem TopMenu(string text, params ToolStripItem[] items)
    {
      ToolStripMenuItem menu = new ToolStripMenuItem(text);
      menu.DropDownItems.AddRange(items);
      return menu;
    }

    static ToolStripMenuItem Entry(string text, Action action)
    {
      ToolStripMenuItem item = new ToolStripMenuItem(text);
      item.Click += delegate { action(); };
      return item;
    }

    /// <summary>
    /// A menu item for a plug-in's button and its children; run carries out the button's action.
    /// </summary>
    static ToolStripItem MenuItem(MenuButton button, Action<ButtonAction> run)
    {
      // A button whose text is "-" becomes a separator, and its children and action are ignored.
      if (button.Text == "-")
        return new ToolStripSeparator();
      ToolStripMenuItem item = new ToolStripMenuItem(button.Text, button.Icon == null ? null : button.Icon.Unwrap<Image>());
      item.Checked = button.Checked;
      foreach (MenuButton child in button.Children)
        item.DropDownItems.Add(MenuItem(child, run));
      // A button without an action gets no click handler, so it only opens its submenu.
      if (button.Action != null)
        item.Click += delegate { run(button.Action); };
      return item;
    }

    void Insert(ButtonAction action)
    {
      // The action gets fresh args holding only the profile; if it leaves CurrentRegion null,
      // nothing is added.
      MenuButtonArgs args = new MenuButtonArgs(profile);
      action(args);
      if (args.CurrentRegion != null)
        Add(args.CurrentRegion);
    }

    void RunForSelection(ButtonAction action)
    {
      // Loops over a copy, so an action that changes the selection cannot break the loop. Only a
      // repaint follows, with no evaluation.
      foreach (RegionBase region in selection.ToArray())
      {
        MenuButtonArgs args = new MenuButtonArgs(profile);
        args.CurrentRegion = region;
        action(args);
      }
      sheet.Invalidate();
    }

    void WithSelected(Action<RegionBase> action)
    {
      // With nothing selected nothing happens. Otherwise the check mark is re-read and the whole
      // sheet is evaluated again.
      if (selection.Count == 0)
        return;
      action(selection[0]);
      evaluable.Checked = selection[0].Evaluable;
      Evaluate();
    }

    /// <summary>
    /// Puts a region on the sheet below the others, selected, with its first history step.
    /// </summary>
    void Add(RegionBase region)
    {
      // The first region goes to (10,10); each later one goes 24 px below the lowest bottom edge.
      // With bottoms at 40 and 90, the new Y is 114.
      region.Location = new Point(10, regions.Count == 0 ? 10 : regions.Max(r => r.Location.Y + r.Size.Height) + 24);
      // Any region's Invalidate repaints the whole panel.
      region.Invalidated += delegate { sheet.Invalidate(); };
      region.CreateHistoryStep("Insert");
      regions.Add(region);
      Select(region, false);
    }

    void Select(RegionBase region, bool add)
    {
      // Ctrl-click passes add as true and keeps the existing selection; the Contains check stops
      // the region being listed twice.
      if (!add)
        selection.Clear();
      if (!selection.Contains(region))
        selection.Add(region);
      // Every region must have a public Term[] property named Terms. GetProperty returns null for
      // a region without one, and this call then throws.
      input.Text = TermsConverter.ToString((Term[])TermsOf(region).GetValue(region, null));
      evaluable.Checked = region.Evaluable;
      sheet.Invalidate();
    }

    static PropertyInfo TermsOf(RegionBase region)
    {
      return region.GetType().GetProperty("Terms");
    }

    void EnterInput()
    {
      if (selection.Count == 0)
        return;
      // A parse error puts its message in the status bar and leaves the region's terms unchanged.
      try
      {
        TermsOf(selection[0]).SetValue(selection[0], TermsConverter.ToTerms(input.Text), null);
      }
      catch (MathException e)
      {
        status.Text = e.Message;
        return;
      }
      status.Text = string.Empty;
      Evaluate();
    }

    void Evaluate()
    {
      // Only evaluable regions are run. Error is cleared first, so any message shown comes from
      // this pass, and each region gets its own new Store.
      foreach (RegionEvaluable region in regions.OfType<RegionEvaluable>().Where(r => r.Evaluable))
      {
        region.Error = null;
        region.OnEvaluation(new Store());
      }
      sheet.Invalidate();
    }

    void PaintSheet(object sender, PaintEventArgs e)
    {
      SMath.Drawing.Graphics graphics = new SMath.Drawing.Graphics(e.Graphics);
      foreach (RegionBase region in regions)
      {
        // The rectangle is in panel coordinates. A region at (10,10) of size 100×20 gets its
        // selection frame at (6,6), size 108×28, and any error text at y = 35.
        Rectangle r = new Rectangle(region.Location, region.Size);
        region.OnPaint(new PaintEventOptions(graphics, r));
        if (selection.Contains(region))
          e.Graphics.DrawRectangle(Pens.CornflowerBlue, r.X - 4, r.Y - 4, r.Width + 8, r.Height + 8);
        if (region.Error != null)
          e.Graphics.DrawString(region.Error, Font, Brushes.Red, r.X, r.Bottom + 5);
      }
    }

    void MouseDownSheet(object sender, MouseEventArgs e)
    {
      // Clicks on empty space are ignored.
      RegionBase region = regions.LastOrDefault(r => new Rectangle(r.Location, r.Size).Contains(e.Location));
      if (region == null)
        return;
      if (e.Button == MouseButtons.Right)
      {
        // Right-clicking an unselected region replaces the selection. Either way the clicked
        // region moves to index 0, so MenuContext and RunForSelection see it first.
        if (!selection.Contains(region))
          Select(region, false);
        selection.Remove(region);
        selection.Insert(0, region);
        ContextMenuStrip menu = new ContextMenuStrip();
        foreach (MenuButton button in plugin.GetContextMenuItems(new MenuContext(selection.ToArray())))
          menu.Items.Add(MenuItem(button, RunForSelection));
        menu.Show(sheet, e.Location);
        return;
      }
      Select(region, (ModifierKeys & Keys.Control) != 0);
      // The click is passed relative to the region: a click at (50,30) on a region at (10,20)
      // arrives as (40,10).
      region.OnMouseDown(new MouseEventOptions(new PointF(e.X - region.Location.X, e.Y - region.Location.Y)));
    }

    void Open()
    {
      using (OpenFileDialog dialog = new OpenFileDialog())
        if (dialog.ShowDialog(this) == DialogResult.OK)
          Open(dialog.FileName);
    }

    /// <summary>
    /// Opens a sheet: each element named by TagName becomes a region through CreateNew and FromXml.
    /// </summary>
    void Open(string path)
    {
      XmlDocument document = new XmlDocument();
      // Load comes before the lists are cleared, so a file that fails to load leaves the current
      // sheet as it was.
      document.Load(path);
      regions.Clear();
      selection.Clear();
      // GetElementsByTagName matches elements at any depth, in document order.
      foreach (XmlElement element in document.DocumentElement.GetElementsByTagName(plugin.TagName))
      {
        RegionBase region = plugin.CreateNew(profile);
        region.FromXml(new StorageReader(element), new FileParsingContext());
        // Add sets Location after FromXml, so regions are always restacked from the top in file
        // order.
        Add(region);
      }
      Evaluate();
    }

    void Save()
    {
      using (SaveFileDialog dialog = new SaveFileDialog())
      {
        if (dialog.ShowDialog(this) != DialogResult.OK)
          return;
        XmlDocument document = new XmlDocument();
        // Writes a "sheet" root with one TagName element per region, in sheet order, which is the
        // shape Open reads back.
        XmlElement root = (XmlElement)document.AppendChild(document.CreateElement("sheet"));
        foreach (RegionBase region in regions)
          region.ToXml(new StorageWriter((XmlElement)root.AppendChild(document.CreateElement(plugin.TagName))), new FileParsingContext());
        document.Save(dialog.FileName);
      }
    }

    /// <summary>
    /// Shows each IRegionForViewer region in a panel, numbered where showOrdinal stays true.
    /// </summary>
    void ShowViewer()
    {
      Form viewer = new Form();
      viewer.Text = "Viewer";
      FlowLayoutPanel list = new FlowLayoutPanel();
      list.Dock = DockStyle.Fill;
      list.FlowDirection = FlowDirection.TopDown;
      list.AutoScroll = true;
      // Only regions that leave showOrdinal true take a number. If the second of three regions
      // clears it, the labels are "1.", "" and "2.".
      int ordinal = 0;
      foreach (IRegionForViewer region in regions.OfType<IRegionForViewer>())
      {
        Panel panel = new Panel();
        panel.Size = new Size(200, 24);
        bool showOrdinal = true;
        region.CreateControlContent(panel, ref showOrdinal);
        Label number = new Label();
        number.Text = showOrdinal ? ++ordinal + "." : string.Empty;
        number.AutoSize = true;
        FlowLayoutPanel row = new FlowLayoutPanel();
        row.AutoSize = true;
        row.Controls.AddRange(new Control[] { number, panel });
        list.Controls.Add(row);
      }
      viewer.Controls.Add(list);
      // A new viewer is built on every call from the regions present at that moment; it is
      // modeless and owned by the host form.
      viewer.Show(this);
    }
  }
}
