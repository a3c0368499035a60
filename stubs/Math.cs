// Stand-in for the host's SDK: the SMath.Math types that the plug-in calls; its evaluation only
// folds arithmetic on numbers and keeps everything else as it is.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SMath.Manager;

namespace SMath.Math
{
  /// <summary>
  /// The host's variable store; the stand-in keeps no variables.
  /// </summary>
  public class Store
  {
  }

  public static class Functions
  {
    public const string Mat = "mat";
  }

  /// <summary>
  /// Evaluates postfix terms: arithmetic on numbers folds into one number, the rest stays.
  /// </summary>
  public static class Computation
  {
    public static Term[] Preprocessing(Term[] terms, ref Store store)
    {
      Stack<Term[]> stack = new Stack<Term[]>();
      foreach (Term t in terms)
      {
        Term[][] args = new Term[t.ArgsCount][];
        for (int i = t.ArgsCount - 1; i >= 0; i--)
          args[i] = stack.Pop();
        double[] values = args.Select(Number).ToArray();
        if (t.Type == TermType.Operator && values.All(v => !double.IsNaN(v)))
          stack.Push(new[] { new Term(Calculate(t.Text, values).ToString("R", CultureInfo.InvariantCulture), TermType.Operand, 0) });
        else
          stack.Push(args.SelectMany(a => a).Concat(new[] { t }).ToArray());
      }
      return stack.Reverse().SelectMany(a => a).ToArray();
    }

    public static Term[] SymbolicCalculation(Term[] terms, ref Store store)
    {
      return Preprocessing(terms, ref store);
    }

    /// <summary>
    /// The value of a subexpression that is one number, else NaN.
    /// </summary>
    static double Number(Term[] part)
    {
      return part.Length == 1 ? TermsConverter.NumberValue(part[0].Text) : double.NaN;
    }

    static double Calculate(string op, double[] v)
    {
      double r = v.Length == 1 ? -v[0] : op == "+" ? v[0] + v[1] : op == "-" ? v[0] - v[1]
        : op == "*" ? v[0] * v[1] : op == "/" ? v[0] / v[1] : System.Math.Pow(v[0], v[1]);
      if (double.IsNaN(r) || double.IsInfinity(r))
        throw new MathException(op == "/" && v[1] == 0 ? "Division by zero" : Errors.Error);
      return r;
    }
  }

  public static class Expression
  {
    /// <summary>
    /// The operands of terms[index], each as its own postfix array, in order.
    /// </summary>
    public static Term[][] Split(Term[] terms, int index)
    {
      Term[][] parts = new Term[terms[index].ArgsCount][];
      int end = index;
      for (int i = parts.Length - 1; i >= 0; i--)
      {
        int start = end;
        for (int need = 1; need > 0; need += terms[start].ArgsCount - 1)
          start--;
        parts[i] = terms.Skip(start).Take(end - start).ToArray();
        end = start;
      }
      return parts;
    }
  }
}
