/*
 * Turns a SoundFiles value into localized text for a culture. It uses the supplied TypeConverter
 * or, when none is given, the one registered for SoundFiles.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Resources;

using Common;

using ToolControlSystem.LocalizedText;

using static ToolControlSystem.Enums.LanguagesExtensions;

namespace ToolControlSystem.Enums
{
	public static class SoundFilesExtensions
	{
		public static string GetLocalizedText(this SoundFiles soundFile, System.Globalization.CultureInfo cultureInfo, TypeConverter typeConverter)
		{
			if (typeConverter == null)
				typeConverter = TypeDescriptor.GetConverter(typeof(SoundFiles));

			return typeConverter.ConvertToString(null, cultureInfo, soundFile);
		}

		public static string GetLocalizedText(this SoundFiles soundFile, Languages cultureInfo, TypeConverter typeConverter = null)
		{
			// The Languages value becomes a culture name through ToCultureString and then a
			// CultureInfo. The CultureInfo constructor throws if that name is not a known culture.
			return soundFile.GetLocalizedText(new System.Globalization.CultureInfo(cultureInfo.ToCultureString()), typeConverter);
		}
	}
}
