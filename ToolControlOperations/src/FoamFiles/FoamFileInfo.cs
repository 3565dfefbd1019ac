/*
 * Holds the six header fields of a foam file as strings that default to empty, and each setter
 * raises a property-change notification through the base class. The parser fills one instance from
 * the header lines before the first object block. The writer emits LogInfo's text as the file
 * header. Because of that, the labels in LogInfo must stay spelled exactly like the keys the
 * header reader switches on, or a written file will not read back.
 */
using System.Text;
using Common;

namespace ToolControlOperations.FoamFiles
{
    public class FoamFileInfo : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Every field starts as an empty string rather than null, so LogInfo never concatenates
        /// null and an unset field comes out as just its label followed by a space.
        /// </summary>
        private string mCUSTOMER = string.Empty;
        public string CUSTOMER
        {
            get { return mCUSTOMER; }
            set
            {
                mCUSTOMER = value;
                OnPropertyChanged("CUSTOMER");
            }
        }

        private string mGO_ORDER = string.Empty;
        public string GO_ORDER
        {
            get { return mGO_ORDER; }
            set
            {
                mGO_ORDER = value;
                OnPropertyChanged("GO_ORDER");
            }
        }
        private string mEQP_ORDER = string.Empty;
        public string EQP_ORDER
        {
            get { return mEQP_ORDER; }
            set
            {
                mEQP_ORDER = value;
                OnPropertyChanged("EQP_ORDER");
            }
        }
        private string mSTORAGE = string.Empty;
        public string STORAGE
        {
            get { return mSTORAGE; }
            set
            {
                mSTORAGE = value;
                OnPropertyChanged("STORAGE");
            }
        }
        private string mKIT_NAME = string.Empty;
        public string KIT_NAME
        {
            get { return mKIT_NAME; }
            set
            {
                mKIT_NAME = value;
                OnPropertyChanged("KIT_NAME");
            }
        }
        private string mVERSION = string.Empty;
        public string VERSION
        {
            get { return mVERSION; }
            set
            {
                mVERSION = value;
                OnPropertyChanged("VERSION");
            }
        }

        /// <summary>
        /// Assigns through the public setters, so each of the six assignments raises a change
        /// notification on the new instance before any caller could have subscribed to it.
        /// </summary>
        public FoamFileInfo Copy()
        {
            return new FoamFileInfo
            {
                CUSTOMER = CUSTOMER,
                EQP_ORDER = EQP_ORDER,
                GO_ORDER = GO_ORDER,
                KIT_NAME = KIT_NAME,
                STORAGE = STORAGE,
                VERSION = VERSION
            };
        }

        /// <summary>
        /// Writes one "LABEL value" line per field in a fixed order, each ending in a newline. A
        /// value that itself contains a line break would spill onto extra lines.
        /// </summary>
        public string LogInfo()
        {
            var bldr = new StringBuilder();
            bldr.AppendLine("CUSTOMER " + CUSTOMER);
            bldr.AppendLine("GO_ORDER " + GO_ORDER);
            bldr.AppendLine("EQP_ORDER " + EQP_ORDER);
            bldr.AppendLine("STORAGE " + STORAGE);
            bldr.AppendLine("KIT_NAME " + KIT_NAME);
            bldr.AppendLine("VERSION " + VERSION);

            return bldr.ToString();
        }
    }
}
