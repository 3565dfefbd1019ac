/*
 * Finds which language strings of a custom text differ between an update and its previous version,
 * and lists the non-blank strings of a single text. Each result is a CustomTextChangeInfo, which
 * the entity change loggers turn into event log entries. A text is compared across all nine
 * language fields when it is localized; otherwise only en is compared.
 */
using System;
using System.Collections.Generic;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging {
	/// <summary>
	/// Language is a two-letter code for localized text or an empty string for unlocalized text.
	/// OldText is null in entries made by LogActiveStrings.
	/// </summary>
	public class CustomTextChangeInfo {
		public string Language;
		public string NewText;
		public string OldText;

		public CustomTextChangeInfo(string language, string newText, string oldText) {
			Language = language;
			NewText = newText;
			OldText = oldText;
		}
	}

	public static class CustomTextChangeLogger {
		// This returns the update custom text entries that have changed from the previous.
		public static List<CustomTextChangeInfo> LogChanges(this WcfCustomText update, WcfCustomText old) {
			var changes = new List<CustomTextChangeInfo>();
			// A null old text returns an empty list, not every string of the update.
			if(old != null) {
				// If either side is localized, all nine languages are compared. Turning a plain
				// text into a localized one can therefore log every language whose value differs,
				// even when en is unchanged.
				if (update.Localized || old.Localized) {
					// String != compares values, so null versus an empty string counts as a change
					// here.
					if (update.de != old.de) {
						changes.Add(new CustomTextChangeInfo("de", update.de, old.de));
					}
					if (update.en != old.en) {
						changes.Add(new CustomTextChangeInfo("en", update.en, old.en));
					}
					if (update.es != old.es) {
						changes.Add(new CustomTextChangeInfo("es", update.es, old.es));
					}
					if (update.fr != old.fr) {
						changes.Add(new CustomTextChangeInfo("fr", update.fr, old.fr));
					}
					if (update.it != old.it) {
						changes.Add(new CustomTextChangeInfo("it", update.it, old.it));
					}
					if (update.ja != old.ja) {
						changes.Add(new CustomTextChangeInfo("ja", update.ja, old.ja));
					}
					if (update.ko != old.ko) {
						changes.Add(new CustomTextChangeInfo("ko", update.ko, old.ko));
					}
					if (update.pt != old.pt) {
						changes.Add(new CustomTextChangeInfo("pt", update.pt, old.pt));
					}
					if (update.zh != old.zh) {
						changes.Add(new CustomTextChangeInfo("zh", update.zh, old.zh));
					}
				} else if(update.en != old.en) {
					changes.Add(new CustomTextChangeInfo(string.Empty, update.en, old.en));
				}
			}

			return changes;
		}

		/// <summary>
		/// Lists every non-blank string with a null OldText. It is used to log whole records when
		/// they are added or deleted.
		/// </summary>
		public static List<CustomTextChangeInfo> LogActiveStrings(this WcfCustomText item) {
			var changes = new List<CustomTextChangeInfo>();
			if (item.Localized) {
				// Null, empty and whitespace-only strings are skipped, so a language set to "  "
				// produces no entry.
				if (!String.IsNullOrWhiteSpace(item.de)) {
					changes.Add(new CustomTextChangeInfo("de", item.de, null));
				}
				if (!String.IsNullOrWhiteSpace(item.en)) {
					changes.Add(new CustomTextChangeInfo("en", item.en, null));
				}
				if (!String.IsNullOrWhiteSpace(item.es)) {
					changes.Add(new CustomTextChangeInfo("es", item.es, null));
				}
				if (!String.IsNullOrWhiteSpace(item.fr)) {
					changes.Add(new CustomTextChangeInfo("fr", item.fr, null));
				}
				if (!String.IsNullOrWhiteSpace(item.it)) {
					changes.Add(new CustomTextChangeInfo("it", item.it, null));
				}
				if (!String.IsNullOrWhiteSpace(item.ja)) {
					changes.Add(new CustomTextChangeInfo("ja", item.ja, null));
				}
				if (!String.IsNullOrWhiteSpace(item.ko)) {
					changes.Add(new CustomTextChangeInfo("ko", item.ko, null));
				}
				if (!String.IsNullOrWhiteSpace(item.pt)) {
					changes.Add(new CustomTextChangeInfo("pt", item.pt, null));
				}
				if (!String.IsNullOrWhiteSpace(item.zh)) {
					changes.Add(new CustomTextChangeInfo("zh", item.zh, null));
				}
			} else if(!String.IsNullOrWhiteSpace(item.en)) {
				changes.Add(new CustomTextChangeInfo(String.Empty, item.en, null));
			}
			return changes;
		}
	}
}
