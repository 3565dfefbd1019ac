/*
 * Defines how printer settings are stored and how raw commands reach a printer: the
 * XML-serializable PrinterConfig record, raw printing through the Windows spooler, the mapping of
 * printer types onto device parameters, and a builder for label-printer commands. ZplManager
 * collects fields as ^FO…^FD…^FS strings, stacks text and barcode rows downward from a running y
 * offset, and sends them as one ^XA…^XZ format through RawPrinterHelper. RawPrinterHelper turns a
 * string into an ANSI buffer and pushes it as a single RAW document of one page. The extension
 * helpers copy each configured printer into the label or receipt slot of a WcfDeviceParameters
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlGUI.Printer
{
    [Serializable]
    public class PrinterConfig
    {
        public string Name { get; set; }
        /// <summary>
        /// Type is excluded from XML, so this integer is what gets stored and read back; the setter
        /// casts any integer into the enum without checking it.
        /// </summary>
        public int TypeInt { get => (int)Type; set => Type = (SupportedPrinterTypes)value; }
        [System.Xml.Serialization.XmlIgnore]
        public SupportedPrinterTypes Type { get; set; }
    }

    public class RawPrinterHelper
    {
        // Structure and API declarions:
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public class DOCINFOA
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string? pDocName;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string? pOutputFile;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            public string? pDataType;
        }

        #region DLL Parameters
        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool OpenPrinter([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)] DOCINFOA di);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool EndDocPrinter(IntPtr hPrinter);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool StartPagePrinter(IntPtr hPrinter);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool EndPagePrinter(IntPtr hPrinter);

        [System.Runtime.InteropServices.DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);
        #endregion

        // SendBytesToPrinter()
        // When the function is given a printer name and an unmanaged array
        // of bytes, the function sends those bytes to the print queue.
        // Returns true on success, false on failure.
        public static bool SendBytesToPrinter(string szPrinterName, IntPtr pBytes, Int32 dwCount)
        {
            Int32 dwError = 0, dwWritten = 0;
            IntPtr hPrinter = new IntPtr(0);
            DOCINFOA di = new DOCINFOA();
            bool bSuccess = false; // Assume failure unless you specifically succeed.

            di.pDocName = "RAW Document";
            // The RAW data type tells the spooler to pass the bytes to the printer without
            // rendering them through the driver.
            di.pDataType = "RAW";

            // Open the printer.
            if (OpenPrinter(szPrinterName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                // Start a document.
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    // Start a page.
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write your bytes.
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        // Each stage that was started is ended in reverse order, so the page,
                        // document and handle are closed even when WritePrinter fails; the result
                        // is true only if the open, start-document, start-page and write calls all
                        // succeeded.
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
            // If you did not succeed, GetLastError may give more information
            // about why not.
            if (bSuccess == false)
            {
                dwError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
            }
            return bSuccess;
        }

        public static bool SendStringToPrinter(string szPrinterName, string szString)
        {
            IntPtr pBytes;
            Int32 dwCount;
            // How many characters are in the string?
            dwCount = szString.Length;
            // Assume that the printer is expecting ANSI text, and then convert
            // the string to ANSI text.
            pBytes = System.Runtime.InteropServices.Marshal.StringToCoTaskMemAnsi(szString);
            // Send the converted ANSI string to the printer.
            bool ret;
            try
            {
                ret = SendBytesToPrinter(szPrinterName, pBytes, dwCount);
            }
            finally
            {
                // The unmanaged ANSI buffer is freed in finally, so it is released even if the
                // send throws.
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pBytes);
            }
            return ret;
        }
    }

    public static class SupportedPrinterTypesHelpers
    {
        public static void UpdatePrinters(this ToolControlSystem.Wcf.WcfDeviceParameters parameters, List<PrinterConfig> printers)
        {
            // Entries are applied in list order, and both receipt types write the same
            // PrinterReceipt slot, so the later receipt entry wins; with GetPrinterUpdate's order,
            // a generic receipt printer overrides a Zebra one.
            printers.ForEach(p => parameters.UpdatePrinter(p.Name, p.Type));
        }

        public static void UpdatePrinter(this ToolControlSystem.Wcf.WcfDeviceParameters parameters, string name, SupportedPrinterTypes type)
        {
            // The enum value becomes the NameId's id, so the slot records which printer type
            // filled it.
            var dn = new ToolControlSystem.DisplayClasses.NameId((int)type, name);
            switch (type)
            {
                case SupportedPrinterTypes.Label_Zebra:
                    parameters.PrinterLabel = dn;
                    break;
                case SupportedPrinterTypes.Receipt_Zebra:
                case SupportedPrinterTypes.Receipt_Generic:
                    parameters.PrinterReceipt = dn;
                    break;
                // Any type outside the three handled cases throws rather than being ignored.
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// An undefined enum value already throws inside IsLabel, so the final arm is reached only
        /// if a type is neither label nor receipt.
        /// </summary>
        public static ToolControlSystem.Enums.ParameterNamesDevice GetParameterNamesDevice(this SupportedPrinterTypes type) => type switch
        {
            _ when IsLabel(type) => ToolControlSystem.Enums.ParameterNamesDevice.PrinterLabel,
            _ when IsReceipt(type) => ToolControlSystem.Enums.ParameterNamesDevice.PrinterReceipt,
            _ => throw new NotImplementedException(type.ToString()),
        };

        public static bool IsLabel(this SupportedPrinterTypes type) => type switch
        {
            SupportedPrinterTypes.Label_Zebra => true,
            SupportedPrinterTypes.Receipt_Zebra => false,

            SupportedPrinterTypes.Receipt_Generic => false,
            _ => throw new NotImplementedException(type.ToString()),
        };

        public static bool IsReceipt(this SupportedPrinterTypes type) => type switch
        {
            SupportedPrinterTypes.Label_Zebra => false,
            SupportedPrinterTypes.Receipt_Zebra => true,

            SupportedPrinterTypes.Receipt_Generic => true,
            _ => throw new NotImplementedException(type.ToString()),
        };
        
    }

    public class ZplManager
    {
        private string mPrinterName;

        /// <summary>
        /// Pending field strings; they accumulate until SendCmdAndClearFields sends and empties
        /// them.
        /// </summary>
        private List<string> mFields = new List<string>();

        private int mXOffsetDots = 30;
        private int mYOffsetDots = 150;
        /// <summary>
        /// Running y position in dots for the next row; it starts at mYOffsetDots and only grows.
        /// </summary>
        private int mLineOffset;
        private int mTextHeight = 25;
        private int mRowSpacing = 20;

        private const int MIN_RECEIPT_HEIGHT_DOTS = 500;
        private const int MAX_CHARS_LINE = 50;
        private const int RECEIPT_BAR_CODE_HEIGHT_DOTS = 50;


        public ZplManager(string printerName)
        {
            mPrinterName = printerName;
            mLineOffset = mYOffsetDots;
        }

        public void AddText(int originX, int originY, int height, string theText)
        {
            // Places text at an explicit origin and leaves the running line offset untouched.
            AddField(originX, originY, $"^A0,{height}", theText);
        }

        public void AddLine(string theLine)
        {
            // A null or blank line still prints as an empty row and advances the offset by one
            // row.
            if (string.IsNullOrWhiteSpace(theLine))
            {
                AddLineInternal(string.Empty);
                return;
            }

            // Newlines become commas, and the caret and tilde, which start commands in this
            // printer language, become spaces, so user text cannot break out of its ^FD field.
            var toWrite = theLine
                .Replace("\n", ", ")
                .Replace('^', ' ')
                .Replace('~', ' ');

            // Each wrapped piece becomes its own row.
            var lines = LineWrapper.WrapLines(toWrite, MAX_CHARS_LINE);
            foreach (var l in lines)
            {
                AddLineInternal(l);
            }
        }

        private void AddLineInternal(string theLine)
        {
            AddField(mXOffsetDots, mLineOffset, $"^A0,{mTextHeight}", theLine);
            // Each text row moves down by its height plus the spacing: starting at 150, rows land
            // at y 150, 195 and 240.
            mLineOffset += mTextHeight + mRowSpacing;
        }

        public void AddBarCodeLine(string barCodeLine)
        {
            AddBarcode(mXOffsetDots, mLineOffset, RECEIPT_BAR_CODE_HEIGHT_DOTS, barCodeLine);
            // A barcode row takes 50 + 20 = 70 dots, so after two text rows it starts at 240 and
            // the next row starts at 310.
            mLineOffset += RECEIPT_BAR_CODE_HEIGHT_DOTS + mRowSpacing;
        }

        public void SetupReceiptPrePrint()
        {
            // The height covers the used rows plus the top margin again, with a floor of 500 dots.
            // For example, after three text rows the offset is 285, and 285 + 150 = 435, so 500 is
            // sent; after six rows it is 420 + 150 = 570. Because it reads the current offset, the
            // height reflects only rows added before this call.
            var height = Math.Max(mLineOffset + mYOffsetDots, MIN_RECEIPT_HEIGHT_DOTS);
            // The length is sent as its own short format, separate from the field data.
            RawPrinterHelper.SendStringToPrinter(mPrinterName, $"^XA^LL{height}^XZ");
        }

        public void AddBarcode(int originX, int originY, int height, string barcode)
        {
            // Like AddText, this uses its own origin and does not move the running offset.
            AddField(originX, originY, $"^B3N,N,{height},Y,N", barcode);
        }

        private void AddField(int x, int y, string dataSpec, string data)
        {
            mFields.Add($"^FO{x},{y}{dataSpec}^FD{data}^FS");
        }

        public bool SendCmdAndClearFields()
        {
            var tearPosition = 0;
            var charNumber = 9;
            var formatStartIndex = 0;
            var unknown = 0;
            var unknownBool = 400;

            // All pending fields are joined in insertion order between the opening ^KV setting and
            // the closing commands, forming one format.
            var cmd = $"^XA^KV{tearPosition},{charNumber},{formatStartIndex},{unknown},{unknownBool}{string.Join(string.Empty, mFields)}^CN1^PN0^XZ";
            var toReturn = RawPrinterHelper.SendStringToPrinter(mPrinterName, cmd);
            // Fields are cleared whether or not sending succeeded, but the line offset is not
            // reset, so rows added afterwards continue below the last position.
            mFields.Clear();
            return toReturn;
        }
    }
}
