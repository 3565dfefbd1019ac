using System.Globalization;
using System.Threading;

using ToolControlSystem.Enums;

namespace ToolControlGUI
{
    /// <summary>
    /// Puts a language into effect for the screens: the localized strings and enum texts read the
    /// UI culture, on the calling (UI) thread and on every thread started later.
    /// </summary>
    public static class CultureManager
    {
        public static void SetGuiCulture(Languages language)
        {
            CultureInfo culture = new CultureInfo(language.ToCultureString());
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
