// Stand-in for the host's SDK: reads one line of input into postfix terms and writes them back.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SMath.Manager
{
  /// <summary>
  /// Converts between one line of input and postfix terms: numbers, "strings", names, 'units,
  /// + - * / ^, brackets and calls name(a;b).
  /// </summary>
  public static class TermsConverter
  {
    public static Term[] ToTerms(string text)
    {
      Parser parser = new Parser(text);
      parser.Sum();
      if (parser.Peek() != '\0')
        throw new MathException("Unexpected character: " + parser.Peek());
      return parser.Terms.ToArray();
    }

    public static string ToString(Term[] terms)
    {
      // Each entry is a subexpression's text and the precedence of its outer operation.
      Stack<KeyValuePair<string, int>> stack = new Stack<KeyValuePair<string, int>>();
      foreach (Term t in terms)
      {
        var args = new KeyValuePair<string, int>[t.ArgsCount];
        for (int i = t.ArgsCount - 1; i >= 0; i--)
          args[i] = stack.Pop();
        string number = t.ArgsCount == 0 ? FormatNumber(t.Text) : null;
        if (t.ArgsCount == 0)
          stack.Push(new KeyValuePair<string, int>(number ?? t.Text, number == null ? 9 : number.StartsWith("-") ? 3 : number.Contains("*") ? 2 : 9));
        else if (t.Type == TermType.Function)
          stack.Push(new KeyValuePair<string, int>(t.Text + "(" + string.Join(";", Array.ConvertAll(args, a => a.Key)) + ")", 9));
        else if (t.ArgsCount == 1)
          stack.Push(new KeyValuePair<string, int>(t.Text + Bracket(args[0], args[0].Value < 3), 3));
        else
        {
          int p = "+-".Contains(t.Text) ? 1 : "*/".Contains(t.Text) ? 2 : 4;
          string left = Bracket(args[0], args[0].Value < p || args[0].Value == p && p == 4);
          string right = Bracket(args[1], args[1].Value < p || args[1].Value == 3 || args[1].Value == p && "-/".Contains(t.Text));
          stack.Push(new KeyValuePair<string, int>(left + t.Text + right, p));
        }
      }
      return stack.Pop().Key;
    }

    public static string DecodeText(string text)
    {
      return text.Replace("\\\"", "\"");
    }

    /// <summary>
    /// The display form of a number term, or null for any other term.
    /// </summary>
    static string FormatNumber(string text)
    {
      double d = NumberValue(text);
      if (double.IsNaN(d))
        return null;
      double size = System.Math.Abs(d);
      if (size >= 1e6 || size < 1e-4 && d != 0)
      {
        int exponent = (int)System.Math.Floor(System.Math.Log10(size));
        double mantissa = System.Math.Round(d / System.Math.Pow(10, exponent), 4);
        if (System.Math.Abs(mantissa) >= 10)
        {
          mantissa /= 10;
          exponent++;
        }
        return mantissa.ToString("0.####", CultureInfo.InvariantCulture) + "*10^" + exponent;
      }
      return d.ToString("0.####", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The value of a number term's text, else NaN; names never start with a digit or a minus.
    /// </summary>
    internal static double NumberValue(string text)
    {
      double d;
      if (text.Length > 0 && (char.IsDigit(text[0]) || text[0] == '-')
        && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
        return d;
      return double.NaN;
    }

    static string Bracket(KeyValuePair<string, int> part, bool needed)
    {
      return needed ? "{" + part.Key + "}" : part.Key;
    }

    /// <summary>
    /// A recursive descent parser that appends the postfix terms as it reads.
    /// </summary>
    class Parser
    {
      public readonly List<Term> Terms = new List<Term>();
      readonly string text;
      int pos;

      public Parser(string text)
      {
        this.text = text;
      }

      public char Peek()
      {
        while (pos < text.Length && char.IsWhiteSpace(text[pos]))
          pos++;
        return pos < text.Length ? text[pos] : '\0';
      }

      public void Sum()
      {
        Binary("+-", Product);
      }

      void Product()
      {
        Binary("*/", Unary);
      }

      void Binary(string operators, Action operand)
      {
        operand();
        for (char c = Peek(); c != '\0' && operators.IndexOf(c) >= 0; c = Peek())
        {
          pos++;
          operand();
          Terms.Add(new Term(c.ToString(), TermType.Operator, 2));
        }
      }

      void Unary()
      {
        if (Peek() != '-')
        {
          Operand();
          if (Peek() != '^')
            return;
          pos++;
          Unary();
          Terms.Add(new Term("^", TermType.Operator, 2));
          return;
        }
        pos++;
        Unary();
        Terms.Add(new Term("-", TermType.Operator, 1));
      }

      void Operand()
      {
        char c = Peek();
        int start = pos;
        if (c == '(' || c == '{')
        {
          pos++;
          Sum();
          Close(c == '(' ? ')' : '}');
        }
        else if (c == '"')
        {
          for (pos++; pos < text.Length && text[pos] != '"'; pos++)
            if (text[pos] == '\\')
              pos++;
          if (pos++ >= text.Length)
            throw new MathException("Unclosed string");
          Terms.Add(new Term(text.Substring(start, pos - start), TermType.Operand, 0));
        }
        else if (char.IsDigit(c))
        {
          while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
            pos++;
          Terms.Add(new Term(text.Substring(start, pos - start), TermType.Operand, 0));
        }
        else if (char.IsLetter(c) || c == '_' || c == '\'')
        {
          for (pos++; pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'); pos++)
          {
          }
          string name = text.Substring(start, pos - start);
          int count = 0;
          if (c != '\'' && Peek() == '(')
          {
            do
            {
              pos++;
              Sum();
              count++;
            }
            while (Peek() == ';');
            Close(')');
          }
          Terms.Add(new Term(name, count > 0 ? TermType.Function : TermType.Operand, count));
        }
        else
        {
          // A lone # and an empty operand both stand for the host's empty placeholder.
          if (c == '#')
            pos++;
          Terms.Add(new Term("#", TermType.Operand, 0));
        }
      }

      void Close(char bracket)
      {
        if (Peek() != bracket)
          throw new MathException("Missing " + bracket);
        pos++;
      }
    }
  }
}
