using System;

namespace ToolControlSystem.Enums
{
    public static class LanguagesExtensions
    {
        /// <summary>
        ///  Extension to convert the <see cref="Languages"/> to the culture code.
        /// </summary>
        /// <param name="language">The <see cref="Languages"/> value to convert.</param>
        /// <returns>The culture code (locale) for the language.</returns>
        public static string ToCultureString(this Languages language)
        {
            // Returns two-letter neutral codes such as "pt" or "zh", not region-specific cultures
            // like "pt-BR".
            switch (language)
            {
                case Languages.English:
                    return "en";
                case Languages.French:
                    return "fr";
                case Languages.German:
                    return "de";
                case Languages.Italian:
                    return "it";
                case Languages.Portuguese:
                    return "pt";
                case Languages.Spanish:
                    return "es";
                case Languages.Korean:
                    return "ko";
                case Languages.Japanese:
                    return "ja";
                case Languages.Chinese:
                    return "zh";
                default:
                    throw new NotImplementedException(string.Format("Language {0} not implemented", language));
            }
        }
    }
}
