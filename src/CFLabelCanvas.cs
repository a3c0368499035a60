/*
 * Draws a label box for a worksheet region and works out how big it is. UpdateSize picks one of
 * two ways to show the text: a tag starting with "S:" is parsed into math terms and laid out by a
 * MathRegion, and any other tag is measured as plain text. The result goes into EffectiveSize and
 * Size. OnPaint and DrawLabel fill the background, add the style effect and draw the text inside
 * that EffectiveSize rectangle, so UpdateSize has to run after Tag or TagFont changes and before
 * painting. An empty tag is drawn as a placeholder of four coloured squares.
 */
using System;
using SMath.Controls;
using SMath.Manager;
using SMath.Drawing;
using System.Drawing;
using System.Drawing.Drawing2D;
using Graphics = System.Drawing.Graphics;

namespace CFLabelRegion
{
  public class CFLabelCanvas : RegionEvaluable
  {
    /// <summary>
    /// Size used while Tag is empty: the placeholder's 2×2 grid of 10 px squares, drawn from offset
    /// 0.5, ends at 20.5 px and fits inside it.
    /// </summary>
    internal Size EmptySize = new Size(22, 22);
    /// <summary>
    /// The size is in pixels: 10 points × 96/72 ≈ 13.33 px at 96 dpi, which matches the default
    /// TagFontSizeInPoints of 10.
    /// </summary>
    internal Font TagFont = new Font(FontFamily.GenericMonospace, 10 * 96 / 72f, GraphicsUnit.Pixel);

    public enum TagStyleType
    {
      Default,
      WhiteFrame,
      Button3D,
      ButtonGlossy
    }

    /// <summary>
    /// UpdateSize creates this for "S:" tags and clears it for plain text; while it is set, OnPaint
    /// draws it in place of the text string.
    /// </summary>
    MathRegion MR;

    internal string Tag { get; set; }
    internal Color ForegroundColor { get; set; }
    internal Color BackgroundColor { get; set; }
    /// <summary>
    /// Box the label is painted in; UpdateSize keeps it current, and loading a saved region also
    /// sets it directly.
    /// </summary>
    internal Size EffectiveSize { get; set; }
    internal float TagFontSizeInPoints { get; set; }
    internal TagStyleType TagStyle { get; set; }

    /// <summary>
    /// MeasureTrailingSpaces makes trailing spaces count when UpdateSize measures the text;
    /// centering and trimming are added in the first constructor.
    /// </summary>
    internal StringFormat SF = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);

    public CFLabelCanvas(SessionProfile sessionProfile) : base(sessionProfile)
    {
      Tag = string.Empty;
      TagStyle = TagStyleType.Default;
      TagFontSizeInPoints = 10f;
      EffectiveSize = EmptySize;

      Size = EmptySize;
      SF.Alignment = StringAlignment.Center;
      SF.LineAlignment = StringAlignment.Center;
      SF.Trimming = StringTrimming.Character;
    }
    /// <summary>
    /// The font is rebuilt from the source's point size instead of being shared. EffectiveSize and
    /// MR are not copied but recomputed by UpdateSize. SF is assigned last, so the copy and the
    /// source end up holding the same StringFormat object.
    /// </summary>
    public CFLabelCanvas(CFLabelCanvas region) : base(region)
    {
      Tag = region.Tag;
      TagFontSizeInPoints = region.TagFontSizeInPoints;
      TagFont = new Font(region.TagFont.FontFamily, TagFontSizeInPoints * 96 / 72f, region.TagFont.Style, GraphicsUnit.Pixel);
      TagStyle = region.TagStyle;
      BackgroundColor = region.BackgroundColor;
      ForegroundColor = region.ForegroundColor;
      UpdateSize();
      SF = region.SF;
    }

    /// <summary>
    /// Paints in this order: background, then style overlay, then text. The gradients therefore
    /// tint the background and the text stays on top. The origin is the clip rectangle's location.
    /// </summary>
    public override void OnPaint(PaintEventOptions e)
    {
      base.OnPaint(e);
      var g = e.Graphics.Unwrap<Graphics>();
      PointF pos = e.ClipRectangle.Location;
      // Placeholder for an empty tag: a white box with four 10 px squares in a 2×2 grid, each
      // offset by half a pixel.
      if (Tag == string.Empty)
      {
        g.FillRectangle(Brushes.White, pos.X, pos.Y, EffectiveSize.Width, EffectiveSize.Height);

        g.FillRectangle(Brushes.Red, pos.X + 0.5f, pos.Y + 0.5f, 10, 10);
        g.FillRectangle(Brushes.LimeGreen, pos.X + 0.5f, pos.Y + 10.5f, 10, 10);
        g.FillRectangle(Brushes.Yellow, pos.X + 10.5f, pos.Y + 0.5f, 10, 10);
        g.FillRectangle(Brushes.Blue, pos.X + 10.5f, pos.Y + 10.5f, 10, 10);

        return;
      }

      RectangleF r = new RectangleF(pos.X, pos.Y, EffectiveSize.Width, EffectiveSize.Height);

      // A fully transparent background, such as the "transparent" colour name, has alpha 0 and
      // skips the fill.
      if (BackgroundColor.A > 0)
      {
        using (SolidBrush brush = new SolidBrush(BackgroundColor))
          g.FillRectangle(brush, r);
      }

      if (TagStyle == TagStyleType.Button3D)
      {
        // Button3D: a vertical gradient from faint white at the top to translucent black at the
        // bottom.
        using (LinearGradientBrush lgb = new LinearGradientBrush(r, Color.FromArgb(40, 255, 255, 255), Color.FromArgb(60, 0, 0, 0), LinearGradientMode.Vertical))
          g.FillRectangle(lgb, r);
      }
      else if (TagStyle == TagStyleType.ButtonGlossy)
      {
        using (LinearGradientBrush lgb1 = new LinearGradientBrush(r, Color.FromArgb(0, 255, 255, 255), Color.FromArgb(50, 0, 0, 0), LinearGradientMode.Vertical))
          g.FillRectangle(lgb1, r);
        // The glossy highlight starts 1 px above the label and covers the top half plus one pixel;
        // for a 30 px high label it is 16 px tall.
        RectangleF r2 = new RectangleF(pos.X, pos.Y - 1, EffectiveSize.Width, EffectiveSize.Height / 2 + 1);
        using (LinearGradientBrush lgb2 = new LinearGradientBrush(r2, Color.FromArgb(80, 255, 255, 255), Color.FromArgb(30, 255, 255, 255), LinearGradientMode.Vertical))
          g.FillRectangle(lgb2, r2);
      }
      else if (TagStyle == TagStyleType.WhiteFrame)
      {
        // Subtracting 1 from width and height keeps the 1 px frame inside the label's bounds.
        using (Pen pen = new Pen(Color.White, 1f))
          g.DrawRectangle(pen, pos.X, pos.Y, EffectiveSize.Width - 1, EffectiveSize.Height - 1);
      }
      // A math tag draws itself 2 px inside the top-left corner in the foreground colour; a plain
      // tag is drawn centered in r through SF.
      if (MR != null)
      {
        MR.TextColor = ForegroundColor;
        MR.DrawToBitmap(e.Graphics, new Point((int)pos.X + 2, (int)pos.Y + 2));
      }
      else
        using (SolidBrush brush = new SolidBrush(ForegroundColor))
          g.DrawString(Tag, TagFont, brush, r, SF);
    }

    /// <summary>
    /// The size is recomputed before the base resize runs, so the base sees the new Size.
    /// </summary>
    protected override void Resize()
    {
      UpdateSize();
      base.Resize();
    }

    /// <summary>
    /// Example: plain text measuring 50×16 px (including the "###" added below) gives a 58×24 box.
    /// An empty or null tag falls back to EmptySize.
    /// </summary>
    public void UpdateSize()
    {
      Size size = EmptySize;
      if (!string.IsNullOrEmpty(Tag))
      {
        // The "S:" prefix is matched case-insensitively and only the text after it is parsed; for
        // "s:x^2" that is "x^2".
        if (Tag.StartsWith("S:", StringComparison.InvariantCultureIgnoreCase))
        {
          MR = new MathRegion(SessionProfile);
          MR.Font = new FontInfo(TagFont.FontFamily.Name, TagFont.SizeInPoints, TagFont.Style);
          try
          {
            MR.Terms = TermsConverter.ToTerms(Tag.Substring(2, Tag.Length - 2));
            MR.PrePainter();
          }
          catch
          {
            // When parsing fails, a single "#" error term is shown and marked as the error, so a
            // bad expression still gets laid out and sized.
            MR.Terms = new Term[] { new Term("#", TermType.Error, 0) };
            MR.ErrorTerm = 0;
            MR.PrePainter();
          }
          size = MR.BaseSize;
        }
        else
        {
          using (Bitmap bitmap = new Bitmap(1, 1))
          using (Graphics g = Graphics.FromImage(bitmap))
          {
            // Three "#" characters are appended before measuring, which widens the box beyond the
            // text itself. An int.MaxValue width stops wrapping, and 8 px is then added to each
            // dimension.
            Size textSize = g.MeasureString(Tag + "###", TagFont, int.MaxValue, SF).ToSize();
            size = new Size(textSize.Width + 8, textSize.Height + 8);
            MR = null;
          }
        }
      }
      EffectiveSize = size;
      // Size is assigned only when it actually differs.
      if (Size != size)
      {
        Size = size;
      }
    }

    public override RegionBase Clone()
    {
      return new CFLabelCanvas(this);
    }

    public override void OnEvaluation(SMath.Math.Store store)
    {
    }

    /// <summary>
    /// Draws the same box as OnPaint, but on a Graphics and position chosen by the caller, and it
    /// always draws Tag as plain text, even when a MathRegion is set.
    /// </summary>
    public void DrawLabel(Graphics g, PointF position)
    {
      if (Tag == string.Empty)
      {
        g.FillRectangle(Brushes.White, position.X, position.Y, EffectiveSize.Width, EffectiveSize.Height);

        g.FillRectangle(Brushes.Red, position.X + 0.5f, position.Y + 0.5f, 10, 10);
        g.FillRectangle(Brushes.LimeGreen, position.X + 0.5f, position.Y + 10.5f, 10, 10);
        g.FillRectangle(Brushes.Yellow, position.X + 10.5f, position.Y + 0.5f, 10, 10);
        g.FillRectangle(Brushes.Blue, position.X + 10.5f, position.Y + 10.5f, 10, 10);

        return;
      }

      RectangleF r = new RectangleF(position.X, position.Y, EffectiveSize.Width, EffectiveSize.Height);

      if (BackgroundColor.A > 0)
      {
        using (SolidBrush brush = new SolidBrush(BackgroundColor))
          g.FillRectangle(brush, r);
      }

      if (TagStyle == TagStyleType.Button3D)
      {
        using (LinearGradientBrush lgb = new LinearGradientBrush(r, Color.FromArgb(40, 255, 255, 255), Color.FromArgb(60, 0, 0, 0), LinearGradientMode.Vertical))
          g.FillRectangle(lgb, r);
      }
      else if (TagStyle == TagStyleType.ButtonGlossy)
      {
        using (LinearGradientBrush lgb1 = new LinearGradientBrush(r, Color.FromArgb(0, 255, 255, 255), Color.FromArgb(50, 0, 0, 0), LinearGradientMode.Vertical))
          g.FillRectangle(lgb1, r);
        RectangleF r2 = new RectangleF(position.X, position.Y - 1, EffectiveSize.Width, EffectiveSize.Height / 2 + 1);
        using (LinearGradientBrush lgb2 = new LinearGradientBrush(r2, Color.FromArgb(80, 255, 255, 255), Color.FromArgb(30, 255, 255, 255), LinearGradientMode.Vertical))
          g.FillRectangle(lgb2, r2);
      }
      else if (TagStyle == TagStyleType.WhiteFrame)
      {
        using (Pen pen = new Pen(Color.White, 1f))
          g.DrawRectangle(pen, position.X, position.Y, EffectiveSize.Width - 1, EffectiveSize.Height - 1);
      }

      using (SolidBrush brush = new SolidBrush(ForegroundColor))
        g.DrawString(Tag, TagFont, brush, r, SF);
    }
  }
}
