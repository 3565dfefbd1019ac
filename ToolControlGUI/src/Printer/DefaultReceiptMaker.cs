/*
 * Builds receipt text and sends it to the first receipt-type printer as ZPL. PrintReceipt fixes
 * the order of steps: it resolves the printer name, writes the caller's header lines, lets a
 * callback add the body, prepares the receipt and then sends it. It throws a ToolControlException
 * when no printer is configured or the send fails. PrintToolDetailsReceipt supplies a body that
 * lists the non-personal tools first, then the personal tools under a count line. LineWrapper is a
 * standalone helper that splits text into lines at spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Printer
{
	public static class LineWrapper
	{
		/// <summary>
		/// Text no longer than maxCharsLine, or text with no spaces, comes back as one line. Words
		/// are never split, so a word longer than the limit stays on an over-long line.
		/// </summary>
		public static IEnumerable<String> WrapLines(string target, int maxCharsLine)
		{
			if (target.Length <= maxCharsLine)
			{
				yield return target;
			}
			else
			{
				var words = target.Split(' ');

				if (words.Length == 1)
				{
					yield return target;
				}
				else
				{
					var line = new StringBuilder(words[0]);
					foreach (var word in words.Skip(1))
					{
						// The +1 counts the joining space. For example, with a limit of 5, "ab"
						// plus "cd" gives 2+2+1=5, which fits, so the line becomes "ab cd".
						if (line.Length + word.Length + 1 > maxCharsLine)
						{
							yield return line.ToString();
							line.Clear();
						}
						line.Append(' ');
						line.Append(word);
					}
					yield return line.ToString();
				}
			}
		}
	}

	public static class ReceiptMaker
	{
		/// <summary>
		/// The first printer whose Type.IsReceipt() is true wins. A missing or whitespace name
		/// counts as unsupported.
		/// </summary>
		public static bool IsPrintSupported(List<PrinterConfig> printers, out string printerName)
		{
			printerName = GetPrinterName(printers);
			return !string.IsNullOrWhiteSpace(printerName);
		}

		private static string GetPrinterName(List<PrinterConfig> printers)
		{
			return printers.FirstOrDefault(p => p.Type.IsReceipt())?.Name;
		}

		public static void PrintReceipt(IDisplayManagerInfo info, IEnumerable<string> headerLines, Action<ZplManager> createReceiptBody)
		{
			// The work runs inside the handler that ErrorHandlerFactory builds for
			// BtnClick_PrintReceipt, and only when execute() is called at the end. Each exception
			// thrown here goes through that handler.
			var execute = info.ErrorHandlerFactory.Get(() =>
			{
				// Initialize Printer
				if (!IsPrintSupported(info.Printers, out string printerName))
				{
					throw new ToolControlException(new ConditionInfo(ConditionCodes.PrinterNotConfigured,
						ConditionLocations.BtnClick_PrintReceipt, null));
				}


				ZplManager mgr = new ZplManager(printerName);

				// Header
				foreach (var line in headerLines)
				{
					mgr.AddLine(line);
				}

				// Print Receipt Body
				createReceiptBody(mgr);

				// Print Receipt
				mgr.SetupReceiptPrePrint();

				// Send ZPL Command to printer
				if (!mgr.SendCmdAndClearFields())
				{
					throw new ToolControlException(new ConditionInfo(ConditionCodes.PrinterCommunicationError, 
						ConditionLocations.BtnClick_PrintReceipt, null));
				}

				// The take-your-receipt sound is published only after the command was sent
				// successfully.
				info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PleaseTakeYourReceipt));
			}, ConditionLocations.BtnClick_PrintReceipt);
			execute();
		}

		public static void PrintToolDetailsReceipt(IDisplayManagerInfo info, IEnumerable<string> headerLines, IEnumerable<IToolDisplay> items)
		{
			PrintReceipt(info, headerLines, mgr =>
			{
				void additems(IToolDisplay item)
				{
					mgr.AddLine(string.Empty);
					mgr.AddLine(item.PrimaryGridData + ",  " + item.ToolDescriptionString);

					if ((item as IDropOffToolDisplay) is IDropOffToolDisplay dropOffs)
					{
						var str = dropOffs.StatusChangesString;
						if (!string.IsNullOrWhiteSpace(str))
						{
							mgr.AddLine(str);
						}

						if (dropOffs.InProcessId.HasValue)
						{
							// D8 zero-pads the id to eight digits, so an id of 42 prints as the
							// barcode "00000042".
							mgr.AddBarCodeLine($"{dropOffs.InProcessId.Value:D8}");
						}
					}
				}

				// Not Personal Tools
				foreach (var item in items.Where(i => !i.IsPersonalTool).ToList())
				{
					additems(item);
				}

				// Personal Tools
				var personalTools = items.Where(i => i.IsPersonalTool).ToList();
				// The personal-tool section, with its blank line and count header, appears only
				// when at least one personal tool exists.
				if (personalTools.Count > 0)
				{
					mgr.AddLine(string.Empty);
					mgr.AddLine($"{GUIStrings.PersonalTool}: {personalTools.Count}");

					foreach (var item in personalTools)
					{
						additems(item);
					}
				}
			});
		}
	}
}
