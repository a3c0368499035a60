/*
 * Returns the display text for a UI tag, in Italian when the session language abbreviation is
 * exactly "ITA" and in English otherwise.
 */
using SMath.Manager;
using System.Collections.Generic;

namespace CFLabelRegion {
  public static class Translator {
    public static string GetString(string Tag, SessionProfile sessionProfile) {
      Dictionary<string, string> dictionary = new Dictionary<string, string>();
      dictionary["MenuButton"] = "Formatted label";
      if (sessionProfile.CurrentLanguage.Abbr == "ITA") {
        dictionary["MenuButton"] = "Etichetta formattata";
      }
      // Only "MenuButton" is stored, so any other tag throws KeyNotFoundException.
      return dictionary[Tag];
    }
  }
}
