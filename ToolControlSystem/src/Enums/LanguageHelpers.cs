/*
 * Maps the current UI culture's two-letter language code onto the nine codes the application
 * supports, the same set LanguagesExtensions.ToCultureString produces.
 */
using System.Globalization;

namespace ToolControlSystem.Enums
{
    public static class LanguageHelpers
    {
        /// <summary>
        /// Safely determines the current UI language by
        /// falling back to English (en) if the current UI language is
        /// missing or not supported.
        /// </summary>
        public static string GetCurrentUITwoLetterISOLanguageName_Safe()
        {
            string lang;

            // The culture is read from CultureInfo.CurrentUICulture on each call, so the result
            // follows the calling thread's UI culture. For example, nl-NL yields "en", zh-CN and
            // zh-TW both yield "zh", and the invariant culture's "iv" yields "en".
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "fr":
                    lang = "fr";
                    break;
                case "de":
                    lang = "de";
                    break;
                case "it":
                    lang = "it";
                    break;
                case "pt":
                    lang = "pt";
                    break;
                case "es":
                    lang = "es";
                    break;
                case "en":
                    lang = "en";
                    break;
                case "ko":
                    lang = "ko";
                    break;
                case "ja":
                    lang = "ja";
                    break;
                case "zh":
                    lang = "zh";
                    break;
                default:
                    lang = "en";
                    break;
            }

            return lang;
        }
    }
}
