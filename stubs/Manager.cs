// Stand-in for the host's SDK: the SMath.Manager types that the plug-in and the example host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SMath.Controls;
using SMath.Drawing;

namespace SMath.Manager
{
  /// <summary>
  /// The session's settings; the language is "ENG" unless the host sets another.
  /// </summary>
  public class SessionProfile
  {
    public SessionProfile()
    {
      CurrentLanguage = new Language();
    }

    public Language CurrentLanguage { get; private set; }

    /// <summary>
    /// A language of the user interface, named by its abbreviation.
    /// </summary>
    public class Language
    {
      public string Abbr = "ENG";
    }
  }

  public enum MenuButtonBehavior
  {
    Default,
    DropDownList
  }

  public delegate void ButtonAction(MenuButtonArgs args);

  /// <summary>
  /// A menu entry; the text "-" is a separator.
  /// </summary>
  public class MenuButton
  {
    public MenuButton(string text) : this(text, null)
    {
    }

    public MenuButton(string text, ButtonAction action)
    {
      Text = text;
      Action = action;
      Children = new List<MenuButton>();
    }

    public string Text { get; private set; }
    public ButtonAction Action { get; private set; }
    public MenuButtonBehavior Behavior { get; set; }
    public BitmapWrapper Icon { get; set; }
    public bool Checked { get; set; }
    public List<MenuButton> Children { get; private set; }

    public void AppendChild(MenuButton child)
    {
      Children.Add(child);
    }
  }

  /// <summary>
  /// What a menu action gets: the session and the region it acts on or hands back.
  /// </summary>
  public class MenuButtonArgs
  {
    public MenuButtonArgs(SessionProfile sessionProfile)
    {
      SessionProfile = sessionProfile;
    }

    public SessionProfile SessionProfile { get; private set; }
    public RegionBase CurrentRegion { get; set; }
  }

  /// <summary>
  /// The selection a context menu is built for, the clicked region first.
  /// </summary>
  public class MenuContext
  {
    public MenuContext(RegionBase[] currentRegions)
    {
      CurrentRegions = currentRegions;
    }

    public RegionBase[] CurrentRegions { get; private set; }
  }

  public interface IPlugin
  {
    void Initialize();
    void Dispose();
  }

  public interface IPluginCustomRegion
  {
    RegionBase CreateNew(SessionProfile sessionProfile);
    MenuButton[] GetMenuItems(SessionProfile sessionProfile);
    MenuButton[] GetContextMenuItems(MenuContext context);
    string TagName { get; }
    DragAndDropFileType[] DragAndDropFileTypes { get; }
    string[] SupportedClipboardFormats { get; }
    Type RegionType { get; }
  }

  /// <summary>
  /// A kind of file that can be dropped on the sheet.
  /// </summary>
  public class DragAndDropFileType
  {
  }

  /// <summary>
  /// Writes the attributes of one region's element of the sheet file.
  /// </summary>
  public class StorageWriter
  {
    readonly XmlElement element;

    public StorageWriter(XmlElement element)
    {
      this.element = element;
    }

    public StorageWriter Properties { get { return this; } }

    public void SetInt32(string name, int value)
    {
      SetString(name, value.ToString(CultureInfo.InvariantCulture));
    }

    public void SetString(string name, string value)
    {
      element.SetAttribute(name, value);
    }
  }

  /// <summary>
  /// Reads the attributes of one region's element of the sheet file.
  /// </summary>
  public class StorageReader
  {
    readonly XmlElement element;

    public StorageReader(XmlElement element)
    {
      this.element = element;
    }

    public StorageReader Properties { get { return this; } }

    public int GetInt32(string name)
    {
      return int.Parse(GetString(name), CultureInfo.InvariantCulture);
    }

    public string GetString(string name)
    {
      return element.HasAttribute(name) ? element.GetAttribute(name) : null;
    }
  }

  public class FileParsingContext
  {
  }

  public enum TermType
  {
    Operand,
    Operator,
    Function,
    Error
  }

  /// <summary>
  /// One term of a postfix expression; ArgsCount is the number of operands it takes.
  /// </summary>
  public class Term
  {
    public static readonly Term Empty = new Term(string.Empty, TermType.Operand, 0);

    public Term(string text, TermType type, int argsCount)
    {
      Text = text;
      Type = type;
      ArgsCount = argsCount;
    }

    public string Text { get; private set; }
    public TermType Type { get; private set; }
    public int ArgsCount { get; private set; }
  }

  public class MathException : Exception
  {
    public MathException(string message) : base(message)
    {
    }
  }

  public static class Errors
  {
    public const string Error = "Error in the expression";
    public const string NoParameter = "A parameter is missing";
  }
}
