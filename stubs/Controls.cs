// Stand-in for the host's SDK: the SMath.Controls region types and SMath.Controls.Rendering.
using System;
using System.Collections.Generic;
using System.Drawing;
using SMath.Drawing;
using SMath.Manager;
using SMath.Math;
using Graphics = SMath.Drawing.Graphics;

namespace SMath.Controls
{
  public enum ElementPosition
  {
    Below
  }

  public interface IRegionForViewer
  {
    bool CreateControlContent(System.Windows.Forms.Control control, ref bool showOrdinal);
  }

  /// <summary>
  /// What a region paints on: the graphics and the region's rectangle on the sheet.
  /// </summary>
  public class PaintEventOptions
  {
    public PaintEventOptions(Graphics graphics, RectangleF clipRectangle)
    {
      Graphics = graphics;
      ClipRectangle = clipRectangle;
    }

    public Graphics Graphics { get; private set; }
    public RectangleF ClipRectangle { get; private set; }
  }

  /// <summary>
  /// A mouse click, relative to the region's top left.
  /// </summary>
  public class MouseEventOptions
  {
    public MouseEventOptions(PointF location)
    {
      Location = location;
    }

    public PointF Location { get; private set; }
  }

  /// <summary>
  /// One undo step of a region; steps of the same type for the same region are equal.
  /// </summary>
  public class HistoryStepBase
  {
    readonly RegionBase region;

    public HistoryStepBase(RegionBase region)
    {
      this.region = region;
    }

    public virtual void Apply(RegionBase region)
    {
    }

    public override bool Equals(object obj)
    {
      HistoryStepBase step = obj as HistoryStepBase;
      return step != null && step.GetType() == GetType() && step.region == region;
    }

    public override int GetHashCode()
    {
      return region.GetHashCode() ^ GetType().GetHashCode();
    }
  }

  /// <summary>
  /// A region of the sheet: its place, size, font, error and undo history.
  /// </summary>
  public abstract class RegionBase
  {
    readonly List<HistoryStepBase> history = new List<HistoryStepBase>();
    Size size;
    internal Action SizeChanged;

    /// <summary>
    /// Raised when the region asks the host to repaint it.
    /// </summary>
    public event EventHandler Invalidated;

    protected RegionBase(SessionProfile sessionProfile)
    {
      SessionProfile = sessionProfile;
      Font = new FontInfo("Arial", 10, FontStyle.Regular);
      Border = true;
      Evaluable = true;
    }

    protected RegionBase(RegionBase region)
    {
      SessionProfile = region.SessionProfile;
      size = region.size;
      Location = region.Location;
      Font = region.Font;
      Border = region.Border;
      Evaluable = region.Evaluable;
      DescriptionLocation = region.DescriptionLocation;
      FixedLayout = region.FixedLayout;
    }

    public SessionProfile SessionProfile { get; private set; }
    public Point Location { get; set; }
    public FontInfo Font { get; set; }
    public bool Border { get; set; }
    public bool Evaluable { get; set; }
    public ElementPosition DescriptionLocation { get; set; }
    public bool FixedLayout { get; set; }

    /// <summary>
    /// The message ShowError keeps for the host to show under the region.
    /// </summary>
    public string Error { get; set; }

    public Size Size
    {
      get { return size; }
      set
      {
        if (size == value)
          return;
        size = value;
        Resize();
        if (SizeChanged != null)
          SizeChanged();
      }
    }

    protected virtual void Resize()
    {
    }

    public abstract RegionBase Clone();

    public virtual void OnPaint(PaintEventOptions e)
    {
      RectangleF r = e.ClipRectangle;
      if (Border)
        e.Graphics.Unwrap<System.Drawing.Graphics>().DrawRectangle(Pens.Gray, r.X - 1, r.Y - 1, r.Width + 1, r.Height + 1);
    }

    public virtual void OnMouseDown(MouseEventOptions e)
    {
    }

    public virtual void PrePainter()
    {
    }

    public virtual void FromXml(StorageReader storage, FileParsingContext parsingContext)
    {
    }

    public virtual void ToXml(StorageWriter storage, FileParsingContext parsingContext)
    {
    }

    public virtual HistoryStepBase GetHistoryStep()
    {
      return null;
    }

    public void Invalidate()
    {
      if (Invalidated != null)
        Invalidated(this, EventArgs.Empty);
    }

    public void ShowError(Exception exception, Term term)
    {
      Error = exception.Message;
    }

    /// <summary>
    /// Appends the region's current step to its history unless it equals the last one.
    /// </summary>
    public void CreateHistoryStep(string name)
    {
      HistoryStepBase step = GetHistoryStep();
      if (step != null && (history.Count == 0 || !step.Equals(history[history.Count - 1])))
        history.Add(step);
    }

    /// <summary>
    /// Drops the last step and applies the one before it.
    /// </summary>
    public void Undo()
    {
      if (history.Count < 2)
        return;
      history.RemoveAt(history.Count - 1);
      history[history.Count - 1].Apply(this);
    }
  }

  public abstract class RegionEvaluable : RegionBase
  {
    protected RegionEvaluable(SessionProfile sessionProfile) : base(sessionProfile)
    {
    }

    protected RegionEvaluable(RegionBase region) : base(region)
    {
    }

    public virtual void OnEvaluation(Store store)
    {
    }
  }

  /// <summary>
  /// The input expression, shown as one line of text in place of the host's typesetting.
  /// </summary>
  public class MathRegion : RegionBase
  {
    public MathRegion(SessionProfile sessionProfile) : base(sessionProfile)
    {
      Terms = new[] { new Term("#", TermType.Operand, 0) };
      ErrorTerm = -1;
      TextColor = Color.Black;
      PrePainter();
    }

    public MathRegion(MathRegion region) : base(region)
    {
      Terms = region.Terms;
      ErrorTerm = region.ErrorTerm;
      TextColor = region.TextColor;
      BaseSize = region.BaseSize;
    }

    public Term[] Terms { get; set; }
    public int ErrorTerm { get; set; }
    public Color TextColor { get; set; }
    public Size BaseSize { get; set; }

    public override RegionBase Clone()
    {
      return new MathRegion(this);
    }

    public override void PrePainter()
    {
      using (Font font = new Font(Font.Name, Font.Size, Font.Style))
      using (Bitmap bitmap = new Bitmap(1, 1))
      using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
        BaseSize = Size.Ceiling(g.MeasureString(TermsConverter.ToString(Terms), font));
      Size = BaseSize;
    }

    public void DrawToBitmap(Graphics graphics, Point point)
    {
      using (Font font = new Font(Font.Name, Font.Size, Font.Style))
      using (Brush brush = new SolidBrush(TextColor))
        graphics.Unwrap<System.Drawing.Graphics>().DrawString(TermsConverter.ToString(Terms), font, brush, point);
    }

    public override void OnPaint(PaintEventOptions e)
    {
      DrawToBitmap(e.Graphics, Point.Round(e.ClipRectangle.Location));
    }
  }

  /// <summary>
  /// A region that shows a canvas of type T with its input expression below it.
  /// </summary>
  public abstract class RegionHolder<T> : RegionEvaluable where T : RegionBase
  {
    protected T canv;
    protected MathRegion math;

    protected RegionHolder(SessionProfile sessionProfile) : base(sessionProfile)
    {
      canv = (T)Activator.CreateInstance(typeof(T), sessionProfile);
      math = new MathRegion(sessionProfile);
      InputDataVisibility = true;
      Join();
    }

    protected RegionHolder(RegionHolder<T> region) : base(region)
    {
      canv = (T)region.canv.Clone();
      math = (MathRegion)region.math.Clone();
      InputDataVisibility = region.InputDataVisibility;
      Join();
    }

    public Term[] Terms
    {
      get { return math.Terms; }
      set
      {
        math.Terms = value;
        math.PrePainter();
      }
    }

    public bool InputDataVisibility { get; set; }

    public override void OnPaint(PaintEventOptions e)
    {
      PointF p = e.ClipRectangle.Location;
      canv.OnPaint(new PaintEventOptions(e.Graphics, new RectangleF(p.X + 1, p.Y + 1, canv.Size.Width, canv.Size.Height)));
      if (InputDataVisibility)
        math.OnPaint(new PaintEventOptions(e.Graphics, new RectangleF(p + new Size(math.Location), math.Size)));
    }

    public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
    {
      storage.Properties.SetString("input", TermsConverter.ToString(Terms));
    }

    public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
    {
      Terms = TermsConverter.ToTerms(storage.Properties.GetString("input"));
    }

    void Join()
    {
      canv.SizeChanged = Layout;
      math.SizeChanged = Layout;
      Layout();
    }

    /// <summary>
    /// Keeps the input below the canvas and the region around both.
    /// </summary>
    void Layout()
    {
      math.Location = new Point(1, canv.Size.Height + 3);
      Size = new Size(System.Math.Max(canv.Size.Width, math.Size.Width) + 2, math.Location.Y + math.Size.Height);
    }
  }
}

namespace SMath.Controls.Rendering
{
  public static class ColorBrushes
  {
    public static readonly Brush Black = Brushes.Black;
  }
}
