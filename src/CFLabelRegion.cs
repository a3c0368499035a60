/*
 * A worksheet region that evaluates its math input into label text and shows that text through an
 * embedded CFLabelCanvas. OnEvaluation turns the result, or a matrix holding text, foreground
 * colour, background colour and style, into Tag and colours. UpdateSize then resizes the canvas
 * and redraws the viewer picture. Property setters forward to the canvas, and the TagFont setter
 * also records a history step. A second click on the label within the system double-click time
 * opens a font dialog. ToXml and FromXml save and load size, text, colours, font in points, style
 * and border.
 */
using System;
using System.Windows.Forms;
using SMath.Controls;
using SMath.Controls.Rendering;
using SMath.Drawing;
using SMath.Manager;
using SMath.Math;
using System.Drawing;
using SMath;
using Specifics = SMath.Drawing.Graphics.Specifics;

namespace CFLabelRegion
{
  public class CFLabelRegion : RegionHolder<CFLabelCanvas>, IRegionForViewer
  {
    #region Properties

    public string Tag
    {
      get { return canv.Tag; }
      set { canv.Tag = value; }
    }

    public Font TagFont
    {
      get { return canv.TagFont; }
      set
      {
        canv.TagFont = value;
        // The point size that is saved and copied follows the font, also when undo or another
        // region sets it.
        canv.TagFontSizeInPoints = value.Unit == GraphicsUnit.Pixel ? value.Size * 72f / 96f : value.SizeInPoints;
        CreateHistoryStep("TagFont");
      }
    }

    public Color ForegroundColor
    {
      get { return canv.ForegroundColor; }
      set { canv.ForegroundColor = value; }
    }

    public Color BackgroundColor
    {
      get { return canv.BackgroundColor; }
      set { canv.BackgroundColor = value; }
    }

    public CFLabelCanvas.TagStyleType TagStyle
    {
      get { return canv.TagStyle; }
      set { canv.TagStyle = value; }
    }

    public bool TagBorder
    {
      get { return canv.Border; }
      set { canv.Border = value; }
    }

    #endregion

    /// <summary>
    /// Picture shown in the viewer; UpdateLayout fills it with a bitmap of the canvas.
    /// </summary>
    public PictureBox picBox = new PictureBox();

    /// <summary>
    /// Runs for one double-click time after a click on the label; a click while it runs opens the
    /// font dialog.
    /// </summary>
    Timer dblclick = CreateDoubleClickTimer();

    /// <summary>
    /// The Tick handler switches the timer off after one interval, so Enabled reports whether the
    /// last click is still within the double-click time.
    /// </summary>
    static Timer CreateDoubleClickTimer()
    {
      Timer timer = new Timer();
      timer.Interval = SystemInformation.DoubleClickTime;
      timer.Tick += delegate { timer.Enabled = false; };
      return timer;
    }

    public CFLabelRegion(SessionProfile sessionProfile) : base(sessionProfile)
    {
      DescriptionLocation = ElementPosition.Below;
      FixedLayout = true;
    }

    public CFLabelRegion(CFLabelRegion region) : base(region)
    {
    }

    #region Methods override a region

    public override RegionBase Clone()
    {
      return new CFLabelRegion(this);
    }

    public override void OnEvaluation(SMath.Math.Store store)
    {
      // If the input holds a bare "#" term with no arguments, the label is emptied and an error is
      // shown at that term, and nothing is evaluated.
      for (int i = 0; i < Terms.Length; i++)
      {
        if (Terms[i].ArgsCount == 0 && Terms[i].Text == "#")
        {
          Tag = string.Empty;
          UpdateSize();
          PrePainter();
          Invalidate();
          ShowError(new MathException(Errors.Error), Terms[i]);
          return;
        }
      }

      // Defaults are reset on every evaluation, so leaving out an argument does not keep an
      // earlier colour or style.
      ForegroundColor = Color.Black;
      BackgroundColor = Color.White;
      TagStyle = CFLabelCanvas.TagStyleType.Default;
      string tag = string.Empty;
      try
      {
        Term[] terms = Computation.Preprocessing(Terms, ref store);
        // A result ending in a matrix supplies text, foreground, background and style in parts 0
        // to 3. With 4 split parts a missing-parameter error is shown; with 5 or more the two
        // colours are read; with exactly 6 the style is read too.
        if (terms[terms.Length - 1].Text == Functions.Mat)
        {
          Term[][] param = Expression.Split(terms, terms.Length - 1);
          tag = TermsConverter.ToString(param[0]);
          if (param.Length == 4)
          {
            ShowError(new MathException(Errors.NoParameter), Term.Empty);
          }
          else if (param.Length > 4)
          {
            Term[] argument = Computation.Preprocessing(param[1], ref store);
            // An argument that is not a quoted string, or is the empty string "" (length 2), keeps
            // the default colour. Otherwise the quotes are stripped and the name is looked up, so
            // "\"red\"" becomes "red".
            if (!argument[0].Text.StartsWith("\"") || argument[0].Text.Length == 2)
            {
              ForegroundColor = Color.Black;
            }
            else
            {
              string s = argument[0].Text.Substring(1, argument[0].Text.Length - 2);
              ForegroundColor = GetColorByName(s);
            }
            argument = Computation.Preprocessing(param[2], ref store);
            if (!argument[0].Text.StartsWith("\"") || argument[0].Text.Length == 2)
            {
              BackgroundColor = Color.White;
            }
            else
            {
              string s = argument[0].Text.Substring(1, argument[0].Text.Length - 2);
              BackgroundColor = GetColorByName(s);
            }
            if (param.Length == 6)
            {
              argument = Computation.Preprocessing(param[3], ref store);
              if (argument[0].Text.StartsWith("\"") && argument[0].Text.Length > 2)
              {
                try
                {
                  string s = argument[0].Text.Substring(1, argument[0].Text.Length - 2);
                  // The style name is matched ignoring case; an unknown name is swallowed and the
                  // style stays Default.
                  TagStyle = (CFLabelCanvas.TagStyleType)Enum.Parse(typeof(CFLabelCanvas.TagStyleType), s, true);
                }
                catch { }
              }
            }
          }
        }
        else
        {
          try
          {
            // A result that is not a matrix becomes the text. If that conversion throws, a
            // symbolic calculation of the original terms is used instead.
            tag = TermsConverter.ToString(terms);
          }
          catch
          {
            tag = TermsConverter.ToString(Computation.SymbolicCalculation(Terms, ref store));
          }
        }

        // Quoted results only lose their quotes. Other results are reformatted, for example
        // "2.5*10^3" becomes "2.5", a thin space and "ᴇ3". The "*10^" and "*'" sequences must be
        // replaced before any lone "*" turns into "·".
        if (tag.StartsWith("\""))
        {
          tag = tag.Substring(1, tag.Length - 2);
        }
        else
        {
          tag = tag.Replace("*10^", "\u2009ᴇ");
          tag = tag.Replace("*'", "\u2009");
          tag = tag.Replace("*{'", "\u2009{");
          tag = tag.Replace("'", "");
          tag = tag.Replace("*", "·");
          tag = tag.Replace("{", "(");
          tag = tag.Replace("}", ")");
        }
        tag = TermsConverter.DecodeText(tag);
      }
      catch (Exception e)
      {
        ShowError(e, Term.Empty);
      }

      Tag = tag;
      UpdateSize();

      try
      {
        // Width is the canvas width plus 10, or the input's width when the input is shown and
        // wider. Height runs to the bottom of the input when it is shown, otherwise to 6 px below
        // its top.
        Size = new Size(Math.Max(canv.Size.Width + 10, InputDataVisibility ? math.Size.Width : 0), math.Location.Y + (InputDataVisibility ? math.Size.Height : 3 * 2));
        Invalidate();
      }
      catch (Exception e)
      {
        ShowError(e, Term.Empty);
      }

      base.OnEvaluation(store);
    }

    public override void OnMouseDown(MouseEventOptions e)
    {
      base.OnMouseDown(e);

      // The hit box starts at 1,1. The first click starts the timer, and a second click before it
      // ticks opens the dialog and stops the timer.
      RectangleF rc = new RectangleF(1, 1, canv.Size.Width, canv.Size.Height);
      if (rc.Contains(e.Location))
      {
        if (!dblclick.Enabled)
        {
          dblclick.Enabled = true;
        }
        else
        {
          SettingsDialog();
          dblclick.Enabled = false;
        }
      }
    }

    public override void OnPaint(PaintEventOptions e)
    {
      base.OnPaint(e);

      // A region that is not evaluable gets a 6×6 black square at the top-right corner of its clip
      // rectangle.
      if (!Evaluable)
        e.Graphics.FillRectangle(ColorBrushes.Black, e.ClipRectangle.Right - 4, e.ClipRectangle.Y - 2, 6, 6);
    }

    #endregion

    #region Dialog settings

    /// <summary>
    /// Returns true only when the user confirms, and returns false if the dialog throws. The chosen
    /// point size is converted to pixels, so 12 pt becomes 16 px, and is also kept as
    /// TagFontSizeInPoints.
    /// </summary>
    public bool SettingsDialog()
    {
      FontDialog fd = new FontDialog();
      fd.Font = TagFont;

      try
      {
        if (fd.ShowDialog() == DialogResult.OK)
        {
          TagFont = new Font(fd.Font.FontFamily, fd.Font.Size * 96f / 72f, fd.Font.Style, GraphicsUnit.Pixel);
          canv.TagFontSizeInPoints = fd.Font.Size;
          UpdateSize();
          PrePainter();
          Invalidate();

          return true;
        }
      }
      catch
      { }
      finally
      {
        fd.Dispose();
      }

      return false;
    }

    #endregion

    #region Save/Load

    /// <summary>
    /// Width and height go straight into EffectiveSize. A font saved in points is converted to
    /// pixel units with its point size kept, and a missing border value leaves the current border
    /// setting unchanged.
    /// </summary>
    public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
    {
      int w = storage.Properties.GetInt32("width");
      int h = storage.Properties.GetInt32("height");
      canv.EffectiveSize = new Size(w, h);
      Tag = storage.Properties.GetString("tag");
      ForegroundColor = ColorTranslator.FromHtml(storage.Properties.GetString("color"));
      BackgroundColor = ColorTranslator.FromHtml(storage.Properties.GetString("bgcolor"));
      FontConverter fc = new FontConverter();
      TagFont = (Font)fc.ConvertFromInvariantString(storage.Properties.GetString("font"));
      if (TagFont.Unit == GraphicsUnit.Point)
      {
        canv.TagFontSizeInPoints = TagFont.Size;
        TagFont = new Font(TagFont.FontFamily, TagFont.Size * 96f / 72f, TagFont.Style, GraphicsUnit.Pixel);
      }
      else
      {
        canv.TagFontSizeInPoints = TagFont.SizeInPoints;
      }
      TagStyle = (CFLabelCanvas.TagStyleType)Enum.Parse(typeof(CFLabelCanvas.TagStyleType), storage.Properties.GetString("style"));
      string border = storage.Properties.GetString("border");
      if (!string.IsNullOrEmpty(border))
        TagBorder = bool.Parse(border);

      base.FromXml(storage, parsingContext);
    }

    public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
    {
      storage.Properties.SetInt32("width", canv.EffectiveSize.Width);
      storage.Properties.SetInt32("height", canv.EffectiveSize.Height);
      storage.Properties.SetString("tag", Tag);
      // Border is written only when it is off, so a file without it loads with the current
      // default.
      if (!TagBorder)
      {
        storage.Properties.SetString("border", TagBorder.ToString().ToLowerInvariant());
      }
      storage.Properties.SetString("color", ColorTranslator.ToHtml(ForegroundColor));
      storage.Properties.SetString("bgcolor", ColorTranslator.ToHtml(BackgroundColor));
      // The font is saved in points, rebuilt from TagFontSizeInPoints, and disposed once it has
      // been converted to a string.
      using (Font f = new Font(canv.TagFont.FontFamily, canv.TagFontSizeInPoints, canv.TagFont.Style, GraphicsUnit.Point))
      {
        FontConverter conv = new FontConverter();
        storage.Properties.SetString("font", conv.ConvertToInvariantString(f));
      }
      storage.Properties.SetString("style", TagStyle.ToString());
      base.ToXml(storage, parsingContext);
    }
    #endregion

    public override HistoryStepBase GetHistoryStep()
    {
      return new CFLabelHistoryStep(this);
    }

    /// <summary>
    /// Resizes the canvas first and then redraws the viewer picture at the new size.
    /// </summary>
    public void UpdateSize()
    {
      canv.UpdateSize();
      UpdateLayout();
    }

    /// <summary>
    /// "transparent" is recognised here, ignoring case; any other name is decoded and passed to the
    /// SMath colour lookup.
    /// </summary>
    Color GetColorByName(string color)
    {
      if (color.Equals("transparent", StringComparison.OrdinalIgnoreCase))
        return Color.Transparent;
      return SMath.Drawing.Graphics.GetColorByName(TermsConverter.DecodeText(color));
    }

    /// <summary>
    /// Viewer content is added only for an evaluable, non-empty label; otherwise showOrdinal is
    /// cleared. The control's height follows the picture box, and each later image change resizes
    /// the control to the picture box.
    /// </summary>
    public bool CreateControlContent(System.Windows.Forms.Control control, ref bool showOrdinal)
    {
      if (Evaluable && Tag != string.Empty)
      {
        picBox.BorderStyle = BorderStyle.FixedSingle;
        picBox.SizeMode = PictureBoxSizeMode.CenterImage;
        picBox.BackgroundImageLayout = ImageLayout.Center;
        UpdateLayout();
        control.Size = new Size(control.Size.Width, picBox.Size.Height);
        control.Controls.Add(picBox);
        picBox.BackgroundImageChanged += delegate(object sender, EventArgs e)
        {
          control.Size = picBox.Size;
        };
      }
      else
      {
        showOrdinal = false;
      }

      return true;
    }

    /// <summary>
    /// Renders the canvas into a new bitmap of EffectiveSize by calling its OnPaint with a clip
    /// rectangle at 0,0, so drawing starts at the bitmap's corner.
    /// </summary>
    public void UpdateLayout()
    {
      if (Evaluable && Tag != string.Empty)
      {
        picBox.Size = canv.EffectiveSize;
        var bm = Specifics.CreateBitmap(canv.EffectiveSize.Width, canv.EffectiveSize.Height);
        using (var g = Specifics.GraphicsFromBitmap(bm))
        {
          var e = new PaintEventOptions(g, new RectangleF(0, 0, canv.EffectiveSize.Width, canv.EffectiveSize.Height));
          canv.OnPaint(e);
        }
        // The picture it replaces is released once the new one is shown.
        Image old = picBox.BackgroundImage;
        picBox.BackgroundImage = bm.Unwrap<Bitmap>();
        if (old != null)
          old.Dispose();
      }
    }
  }
}
