using Common;
using ToolControlSystem.Enums;

namespace ToolControlSystem.DisplayClasses
{
	/// <summary>
	/// Settings of the user at this machine that views bind to; a view's Language follows
	/// Settings.Language.
	/// </summary>
	public class UserData : NotifyPropertyChangedBase
	{
		public static UserData Settings { get; } = new UserData();

		private Languages mLanguage;

		public Languages Language
		{
			get { return mLanguage; }
			set
			{
				mLanguage = value;
				OnPropertyChanged();
			}
		}
	}
}
