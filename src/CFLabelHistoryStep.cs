/*
 * Undo record that stores the label font alongside the base step. Apply restores the font,
 * recomputes the size, prepares the painter and repaints before the base step is applied. Equals
 * compares the fonts before running the base comparison.
 */
using SMath.Controls;
using SMath.Manager;
using System.Drawing;

namespace CFLabelRegion
{
  public class CFLabelHistoryStep : HistoryStepBase
  {
    Font TagFont;

    public CFLabelHistoryStep(CFLabelRegion region) : base(region)
    {
      this.TagFont = region.TagFont;
    }

    public override void Apply(RegionBase region)
    {
      (region as CFLabelRegion).TagFont = this.TagFont;
      (region as CFLabelRegion).UpdateSize();
      region.PrePainter();
      region.Invalidate();
      base.Apply(region);
    }

    public override bool Equals(object obj)
    {
      if (!(obj as CFLabelHistoryStep).TagFont.Equals(TagFont))
        return false;
      return base.Equals(obj);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
