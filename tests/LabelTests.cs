using System.Drawing;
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
    static CFLabelRegion Evaluate(string input)
    {
      Implementer plugin = new Implementer();
      plugin.Initialize();
      CFLabelRegion region = (CFLabelRegion)plugin.CreateNew(new SessionProfile());
      region.Terms = TermsConverter.ToTerms(input);
      region.OnEvaluation(new Store());
      return region;
    }

    [Fact]
    public void StringInputBecomesTheLabel()
    {
      Assert.Equal("Hello", Evaluate("\"Hello\"").Tag);
    }
  }
}
