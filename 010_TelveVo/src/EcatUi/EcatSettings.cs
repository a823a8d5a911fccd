/*
 * Exposes, through COM, a setting that switches the current thread's UI culture from a language
 * name. The getter returns the culture's DisplayName, not the string that was set.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Globalization;

namespace TelveVo.EcatUi
{
  [ComVisible(true)]
  [Guid("812BA7E6-2CD8-470a-9B5A-812361E93687")]
  [ComDefaultInterface(typeof(IEcatSettings))]
  public class EcatSettings : IEcatSettings
  {
    public string CultureName
    {
      get { return Thread.CurrentThread.CurrentUICulture.DisplayName; }
      set
      {
        // Matching ignores case, so "Deutsch" and "DEUTSCH" both select de-DE.
        string newCultureName = value.ToLowerInvariant();

        string cultureString = null;
        switch (newCultureName)
        {
          case "english":
            cultureString = "en-US";
            break;
          case "deutsch":
            cultureString = "de-DE";
            break;
          case "francais":
            cultureString = "fr-FR";
            break;
            case "suomi":
            cultureString = "fi-FI";
            break;
          case "svenska":
            cultureString = "sv-SE";
            break;
          case "nederlands":
            cultureString = "nl-NL";
            break;
          case "italiano":
            cultureString = "it-IT";
            break;
          case "espanol":
            cultureString = "es-ES";
            break;
          case "portugues":
            cultureString = "pt-PT";
            break;
        }

        // A name not in the table leaves the culture unchanged.
        if (cultureString != null)
        {
            // Only the two-letter language prefixes are compared, so setting "deutsch" while the
            // culture is de-AT keeps de-AT. It also avoids replacing a culture that already has
            // the same language.
            if (Thread.CurrentThread.CurrentUICulture.Name.Substring(0,2)!= cultureString.Substring(0,2) )
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureString);
            }
        }
      }
    }
  }
}
