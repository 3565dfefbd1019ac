using System;
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient
{
    [Serializable]
    public class AdminServiceConnectionInfo
    {
        public string CommonName { get; set; }

        public string ComputerName { get; set; }

        public int Port { get; set; }

        public bool UseHttps { get; set; }

        /// <summary>
        /// Valid when ComputerName is a well-formed relative or absolute URI and Port is between 1
        /// and 65535. CommonName and UseHttps are not checked.
        /// </summary>
        public bool IsValid()
        {
            return Uri.IsWellFormedUriString(ComputerName, UriKind.RelativeOrAbsolute) //allow servers with a localhost connection via local server (our dev configs)
                    && Port > 0 && Port < 65536 //ranges for unsigned 16 bit int
                    ;
        }

        public string LogInfo()
        {
            return $"{nameof(CommonName)}: {CommonName}; {nameof(ComputerName)}: {ComputerName}; {nameof(Port)}: {Port};  {nameof(UseHttps)}: {UseHttps}; ";
        }
    }
}
