/*
 * Holds one user-facing text in nine languages so it can cross the WCF boundary as a single data
 * contract. An instance is filled in one of three ways: one string copied into every language, a
 * ResourceManager lookup made once per language culture, or a shared format string applied
 * language by language to other instances. Readers pick a language with ToString, which falls back
 * to English, and LogInfo writes every language only when Localized is set. TextEqual requires all
 * nine texts to match another instance, while IsNotUnique stops at the first language that
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfCustomText: ILoggable
    {
        public const int MAXIMUM_TEXT_LENGTH_DEFAULT = 255;

        /// <summary>
        /// A reference to the CustomText row in the database that is stored in this WcfCustomText object.
        /// A default value of -1 can be used if no DB record exists.
        /// </summary>
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Indicates whether this class contains text in multiple languages, or just one language (English).
        /// </summary>
        [DataMember]
        public bool Localized { get; set; }

        /// <summary>
        /// There is one field per supported language. ToString(string) maps the two-letter code of
        /// the same name onto each field, and the single-string constructors copy one value into
        /// all nine.
        /// </summary>
        [DataMember]
        public string en { get; set; }

        [DataMember]
        public string fr { get; set; }

        [DataMember]
        public string de { get; set; }

        [DataMember]
        public string it { get; set; }

        [DataMember]
        public string pt { get; set; }

        [DataMember]
        public string es { get; set; }

        [DataMember]
        public string ja { get; set; }

        [DataMember]
        public string ko { get; set; }

        [DataMember]
        public string zh { get; set; }

        public WcfCustomText() { }
        /// <summary>
        /// Leaves Id at its default of 0 rather than -1. A null text leaves every language null,
        /// and ToString then returns null.
        /// </summary>
        public WcfCustomText(string text) // create custom text with the same language for all supported languages. Non-localized.
        {
            Localized = false;
            en = text;
            fr = text;
            de = text;
            it = text;
            pt = text;
            es = text;
            ja = text;
            ko = text;
            zh = text;
        }

        /// <summary>
        /// Runs the single-string constructor first, so Id is the only value set here.
        /// </summary>
        public WcfCustomText(int id, string text): this(text) // see non-localized constructor above
        {
            Id = id;
        }

        /// <summary>
        /// ResourceManager.GetString falls back from the specific culture to the neutral resources
        /// when a language has no entry. It returns null when the key is missing everywhere, so a
        /// language can end up null here.
        /// </summary>
        public WcfCustomText(ResourceManager rm, string key) // create custom text with localized strings for all languages
        {
            Id = -1;
            Localized = true;

            en = rm.GetString(key, new CultureInfo(Languages.English.ToCultureString()));
            fr = rm.GetString(key, new CultureInfo(Languages.French.ToCultureString()));
            de = rm.GetString(key, new CultureInfo(Languages.German.ToCultureString()));
            it = rm.GetString(key, new CultureInfo(Languages.Italian.ToCultureString()));
            pt = rm.GetString(key, new CultureInfo(Languages.Portuguese.ToCultureString()));
            es = rm.GetString(key, new CultureInfo(Languages.Spanish.ToCultureString()));
            ja = rm.GetString(key, new CultureInfo(Languages.Japanese.ToCultureString()));
            ko = rm.GetString(key, new CultureInfo(Languages.Korean.ToCultureString()));
            zh = rm.GetString(key, new CultureInfo(Languages.Chinese.ToCultureString()));
        }

        public WcfCustomText(ResourceManager rm, string key, string prependText, string appendText) // create custom text with localized strings for all languages and prepend/append arbitrary strings
        {
            Id = -1;
            Localized = true;

            en = GetCustomResourceString(rm, key, prependText, appendText, Languages.English);
            fr = GetCustomResourceString(rm, key, prependText, appendText, Languages.French);
            de = GetCustomResourceString(rm, key, prependText, appendText, Languages.German);
            it = GetCustomResourceString(rm, key, prependText, appendText, Languages.Italian);
            pt = GetCustomResourceString(rm, key, prependText, appendText, Languages.Portuguese);
            es = GetCustomResourceString(rm, key, prependText, appendText, Languages.Spanish);
            ja = GetCustomResourceString(rm, key, prependText, appendText, Languages.Japanese);
            ko = GetCustomResourceString(rm, key, prependText, appendText, Languages.Korean);
            zh = GetCustomResourceString(rm, key, prependText, appendText, Languages.Chinese);
        }

        /// <summary>
        /// String concatenation treats null as empty, so a missing resource still yields the prefix
        /// and suffix. For example, prepend "* ", resource "Drawer" and append ":" give "*
        /// Drawer:".
        /// </summary>
        private string GetCustomResourceString(ResourceManager rm, string key, string prependText, string appendText, Languages lang)
        {
            return prependText + rm.GetString(key, new CultureInfo(lang.ToCultureString())) + appendText;
        }

        /// <summary>
        /// Formats each language separately, taking the same-language text from every argument.
        /// With format "{0} - {1}", args whose en are "Drill" and "Bay 2" and whose fr are
        /// "Perceuse" and "Baie 2" give en "Drill - Bay 2" and fr "Perceuse - Baie 2". All
        /// languages share the one format string, and string.Format throws FormatException when the
        /// format references more arguments than the list holds.
        /// </summary>
        public static WcfCustomText CreateWcfCustomText(int id, string format, List<WcfCustomText> args)
        {
            WcfCustomText text = new WcfCustomText
            {
                Id = id,
                Localized = true,
                en = string.Format(format, args.Select(a => a.en).ToArray()),
                fr = string.Format(format, args.Select(a => a.fr).ToArray()),
                de = string.Format(format, args.Select(a => a.de).ToArray()),
                it = string.Format(format, args.Select(a => a.it).ToArray()),
                pt = string.Format(format, args.Select(a => a.pt).ToArray()),
                es = string.Format(format, args.Select(a => a.es).ToArray()),
                ja = string.Format(format, args.Select(a => a.ja).ToArray()),
                ko = string.Format(format, args.Select(a => a.ko).ToArray()),
                zh = string.Format(format, args.Select(a => a.zh).ToArray())
            };
            return text;
        }

        /// <summary>
        /// A non-localized instance logs only English, since the single-string constructor puts the
        /// same string in every language.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Localized)} = {Localized}; ");
            sb.Append("en = " + en + "; ");

            if (Localized)
            {
                sb.Append("fr = " + fr + "; ");
                sb.Append("de = " + de + "; ");
                sb.Append("it = " + it + "; ");
                sb.Append("pt = " + pt + "; ");
                sb.Append("es = " + es + "; ");
                sb.Append("ja = " + ja + "; ");
                sb.Append("ko = " + ko + "; ");
                sb.Append("zh = " + zh + "; ");
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            // Uses the UI culture's neutral two-letter code, so a UI culture such as fr-CA selects
            // the French text and an unlisted one such as nl selects English.
            return ToString(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// Get the string for the given language. English is the default, if the given language is not configured.
        /// </summary>
        /// <param name="twoLetterLanguageName">two letter name for the language, e.g., "fr" for French. <see cref="Languages"/></param>
        /// <returns></returns>
        public string ToString(string twoLetterLanguageName)
        {
            // Matching is case-sensitive, so "FR" falls to the default and returns English. The
            // selected text is returned as stored and may be null.
            switch (twoLetterLanguageName)
            {
                case "fr": // French
                    return fr;
                case "de": // German
                    return de;
                case "it": // Italian
                    return it;
                case "pt": // Portuguese
                    return pt;
                case "es": // Spanish
                    return es;
                case "en": // English
                    return en;
                case "ko": // Korean
                    return ko;
                case "ja": // Japanese
                    return ja;
                case "zh": // Chinese
                    return zh;
                default:
                    return en;
            }
        }

        public bool TextEqual(WcfCustomText other)
        {
            // Compares the nine texts with ordinal string equality and ignores Id and Localized,
            // so two instances with different ids but identical texts are equal.
            if (other == null) return false;

            return
                de == other.de &&
                en == other.en &&
                es == other.es &&
                fr == other.fr &&
                it == other.it &&
                ja == other.ja &&
                ko == other.ko &&
                pt == other.pt &&
                zh == other.zh;
        }

        /// <summary>
        ///  Compares all text interlingually 
        /// </summary>
        /// <param name="other"></param>
        /// <param name="matchedLanguage"></param>
        /// <returns></returns>
        public bool IsNotUnique(WcfCustomText other, out Languages matchedLanguage)
        {
            // Checks languages in the order English, German, Spanish, Italian, French, Portuguese,
            // Korean, Japanese, Chinese and reports only the first match. Two null texts in the
            // same language count as a match.
            if (en == other.en)
            {
                matchedLanguage = Languages.English;
                return true;
            }
            if (de == other.de)
            {
                matchedLanguage = Languages.German;
                return true;
            }
            if (es == other.es)
            {
                matchedLanguage = Languages.Spanish;
                return true;
            }
            if (it == other.it)
            {
                matchedLanguage = Languages.Italian;
                return true;
            }
            if (fr == other.fr)
            {
                matchedLanguage = Languages.French;
                return true;
            }
            if (pt == other.pt)
            {
                matchedLanguage = Languages.Portuguese;
                return true;
            }
            if (ko == other.ko)
            {
                matchedLanguage = Languages.Korean;
                return true;
            }
            if (ja == other.ja)
            {
                matchedLanguage = Languages.Japanese;
                return true;
            }
            if (zh == other.zh)
            {
                matchedLanguage = Languages.Chinese;
                return true;
            }
            // English is only a placeholder here, so the return value must be checked before
            // matchedLanguage means anything.
            matchedLanguage = Languages.English;
            return false;
        }
    }
}
