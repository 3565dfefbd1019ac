using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Printer
{
	/// <summary>
	/// Draws a receipt through System.Drawing printing. Each instance keeps its print document
	/// until EndPrint, so it handles one print at a time.
	/// </summary>
	public class ReceiptMakerGeneric
	{
		private IDisplayManagerInfo mInfo;

		private string mTitleString;
		private string mPrimaryColumnHeader;
		private List<ToolDisplay> mIssuedTools;
		private List<ToolDisplay> mReturnedTools;

		private PrintDocument mPrintDocument;


		public static bool IsPrintSupported(List<PrinterConfig> printers, out string printerName)
		{
			printerName = printers.FirstOrDefault(p => p.Type.IsReceipt())?.Name;
			return !string.IsNullOrWhiteSpace(printerName);
		}

		public void PrintPortalReceipt(IDisplayManagerInfo info, string titleString, string printerName, string primaryColumnHeader, List<ToolDisplay> issuedTools, List<ToolDisplay> returnedTools)
		{
			mInfo = info;

			mTitleString = titleString;
			mPrimaryColumnHeader = primaryColumnHeader;
			// Null lists become empty ones, so the counts and loops in the layout never see null.
			mIssuedTools = issuedTools ?? new List<ToolDisplay>(0);
			mReturnedTools = returnedTools ?? new List<ToolDisplay>(0);

			PrintReceipt(printerName);

		}

		/// <summary>
		/// Lays the receipt out top to bottom by moving rect.Y down. The local functions capture
		/// rect, so every addition advances the same cursor.
		/// </summary>
		private void FormatPortalReceipt(RectangleF rect, Graphics g)
		{
			SolidBrush black = new SolidBrush(Color.Black);

			Font bigFont = new Font("Calibri", 14);
			Font detailFont = new Font("Calibri", 10);

			// Starts at 10 for the title block and changes to 6 once the detail lines begin; later
			// lines and lists use 6.
			int lineSpacing = 10;
			StringFormat leftAlignedFormat = new StringFormat() { Alignment = StringAlignment.Near };
			StringFormat centerAlignedFormat = new StringFormat() { Alignment = StringAlignment.Center };

			Pen linePen = new Pen(black, 2);
			Font currentFont;

			void addHorizontalLine()
			{
				g.DrawLine(linePen, (int)rect.Left, (int)rect.Top, (int)rect.Right, (int)rect.Top);
				rect.Y += lineSpacing;
			}

			void addLine(string text, StringFormat format)
			{
				//Need to draw on the graphics and changes to the rect, not just on a new rectangle
				g.DrawString(text, currentFont, black, rect, format);
				rect.Y += g.MeasureString(text, currentFont, rect.Size).Height + lineSpacing;
			}

			void addDetailList(List<ToolDisplay> tools, string headerText, bool printHeaderIfEmptyList = false)
			{
				// A section header is printed only when the list has tools, unless the caller asks
				// for it anyway.
				if (tools.Count > 0 || printHeaderIfEmptyList)
				{
					currentFont = bigFont;
					addLine($"{tools.Count} {headerText}", centerAlignedFormat);
				}

				if (tools.Count > 0)
				{
					currentFont = detailFont;
					addHorizontalLine();

					//Setup the first column widths
					addLine(mPrimaryColumnHeader, leftAlignedFormat);
					addHorizontalLine();

					// The first column is as wide as the widest of the header and the tool values,
					// capped at 30% of the page. For example, at a width of 280 the cap is 84.
					float firstColumnWidth = (float)Math.Min(Math.Max(g.MeasureString(mPrimaryColumnHeader, currentFont, rect.Size).Width, tools.Max(t => g.MeasureString(((AbstractToolDisplay)t).PrimaryGridData, currentFont, rect.Size).Width)), rect.Width * 0.3);

					RectangleF firstColumnRect = new RectangleF(rect.X, rect.Y, firstColumnWidth, rect.Height);
					// The other column starts at an X of firstColumnWidth + 4 measured from 0, not
					// from rect.X. The 4 gives a gap between the columns.
					RectangleF otherColumnRect = new RectangleF(firstColumnWidth + 4, rect.Y, rect.Width - (firstColumnWidth + 4), rect.Height);

					foreach (ToolDisplay tool in tools)
					{
						AbstractToolDisplay newTool = (AbstractToolDisplay)tool;
						string barcode = newTool.PrimaryGridData;
						string description = newTool.ToolDescriptionString;

						//Calculate the height of the first column first
						g.DrawString(barcode, currentFont, black, firstColumnRect, leftAlignedFormat);
						float firstColumnRowHeight = g.MeasureString(barcode, currentFont, firstColumnRect.Size).Height;

						g.DrawString(description, currentFont, black, otherColumnRect, leftAlignedFormat);
						float otherColumnRowHeight = g.MeasureString(description, currentFont, otherColumnRect.Size).Height;

						//use the max height to calculate row heights
						float maxRowHeight = Math.Max(firstColumnRowHeight, otherColumnRowHeight);

						//Draw the row offsets for both columns
						firstColumnRect.Y += maxRowHeight + lineSpacing;
						otherColumnRect.Y += maxRowHeight + lineSpacing;
						rect.Y += maxRowHeight + lineSpacing;
					}

					addHorizontalLine();
				}
			}

			//currentFont is a local used by addLine and addDetail list so that we can keep them similar and be set on a larger font if needed
			//addHorizontalline
			currentFont = bigFont;
			addHorizontalLine();
			//title
			addLine(mTitleString, centerAlignedFormat);
			addHorizontalLine();
			//current employee, location and time
			currentFont = detailFont;
			lineSpacing = 6;
			addLine(mInfo.CurrentEmployee.DisplayName, leftAlignedFormat);
			addLine(mInfo.CurrentLocation.DisplayName, leftAlignedFormat);
			addLine(DateTime.Now.ToString(), leftAlignedFormat);
			addHorizontalLine();
			//tools issued
			addDetailList(mIssuedTools, $"{(mIssuedTools.Count == 1 ? GUIStrings.Tool : GUIStrings.Tools)} {GUIStrings.Issued}");
			//tools returned
			addDetailList(mReturnedTools, $"{(mReturnedTools.Count == 1 ? GUIStrings.Tool : GUIStrings.Tools)} {GUIStrings.Returned}");
			//final horizontal lines
			addHorizontalLine();
			addHorizontalLine();
		}

		private void PrintReceipt(string printerName)
		{
			mPrintDocument = new PrintDocument();
			//Receipt printer has to be installed and functioning before you launch or you get an error
			mPrintDocument.PrinterSettings.PrinterName = printerName;
			mPrintDocument.PrintPage += OnDocumentPrintPage;
			mPrintDocument.EndPrint += OnDocumentEndPrint;

			//Start the printing process and call all of the subscribed methods
			mPrintDocument.Print();
		}

		private void OnDocumentPrintPage(object sender, PrintPageEventArgs e)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OnDocumentPrintPage_ReceiptMaker, mInfo, () =>
			{
				//Graphics is the object that defines how the printer prints on the page
				Graphics g = e.Graphics;
				// Margins set here apply to this page's settings; the layout rectangle still
				// begins at 0,0 and spans the full paper width.
				e.PageSettings.Margins = new Margins(25, 25, 25, 25);
				int width = e.PageSettings.PaperSize.Width;
				// The height of 200 only limits how far MeasureString can wrap each string;
				// drawing goes beyond it as Y grows.
				RectangleF rect = new RectangleF(0, 0, width, 200);

				FormatPortalReceipt(rect, g);
			});
		}

		//Unsubscribe from this event handler after the print is complete so this doesn't run all the time
		private void OnDocumentEndPrint(object sender, PrintEventArgs e)
		{
			ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OnDocumentEndPrint_ReceiptMaker, mInfo, () =>
			{
				if (mPrintDocument != null)
				{
					mPrintDocument.PrintPage -= OnDocumentPrintPage;
					mPrintDocument.EndPrint -= OnDocumentEndPrint;
					mPrintDocument.Dispose();
				}
				mPrintDocument = null;
			});
		}
	}
}
