// Stand-in for the host's SDK: the SMath.Drawing wrappers over System.Drawing.
using System;
using System.Drawing;

namespace SMath.Drawing
{
  /// <summary>
  /// Wraps a System.Drawing.Graphics for the regions' painting.
  /// </summary>
  public class Graphics : IDisposable
  {
    readonly System.Drawing.Graphics native;

    public Graphics(System.Drawing.Graphics native)
    {
      this.native = native;
    }

    public T Unwrap<T>()
    {
      return (T)(object)native;
    }

    public void FillRectangle(Brush brush, float x, float y, float width, float height)
    {
      native.FillRectangle(brush, x, y, width, height);
    }

    public void Dispose()
    {
      native.Dispose();
    }

    /// <summary>
    /// A known colour name, without regard to case, or #RRGGBB.
    /// </summary>
    public static Color GetColorByName(string name)
    {
      if (name.StartsWith("#"))
        return ColorTranslator.FromHtml(name);
      return Color.FromKnownColor((KnownColor)Enum.Parse(typeof(KnownColor), name, true));
    }

    /// <summary>
    /// Bitmaps and the graphics that draw on them.
    /// </summary>
    public static class Specifics
    {
      public static BitmapWrapper CreateBitmap(int width, int height)
      {
        return new BitmapWrapper(new Bitmap(width, height));
      }

      public static Graphics GraphicsFromBitmap(BitmapWrapper bitmap)
      {
        return new Graphics(System.Drawing.Graphics.FromImage(bitmap.Unwrap<Image>()));
      }

      public static BitmapWrapper BitmapFromNativeImage<T>(T image)
      {
        return new BitmapWrapper((Image)(object)image);
      }
    }
  }

  /// <summary>
  /// Wraps a System.Drawing image.
  /// </summary>
  public class BitmapWrapper
  {
    readonly Image image;

    public BitmapWrapper(Image image)
    {
      this.image = image;
    }

    public T Unwrap<T>()
    {
      return (T)(object)image;
    }
  }

  /// <summary>
  /// A font by name, size in points and style.
  /// </summary>
  public class FontInfo
  {
    public FontInfo(string name, float size, FontStyle style)
    {
      Name = name;
      Size = size;
      Style = style;
    }

    public string Name { get; private set; }
    public float Size { get; private set; }
    public FontStyle Style { get; private set; }
  }
}
