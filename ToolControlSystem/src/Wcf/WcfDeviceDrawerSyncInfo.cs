/*
 * Bundles one drawer's synchronization data for a device location, namely its pocket and pallet
 * lists and its drawer data, and LogInfo summarizes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfDeviceDrawerSyncInfo
    {
        [DataMember]
        public List<WcfPocketSyncData> PocketInfo { get; set; }

        [DataMember]
        public List<WcfPallet> PalletInfo { get; set; }

        [DataMember]
        public int Drawer { get; set; }

        [DataMember]
        public int DeviceLocationID { get; set; }

        [DataMember]
        public WcfDrawerData DrawerData { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(DeviceLocationID)} = {DeviceLocationID}; ");
            sb.Append($"{nameof(Drawer)} = {Drawer}; ");
            // Lists are reduced to their counts. A null list or null drawer data prints 'null'
            // instead of an empty value, so a missing part is visible in the log.
            sb.Append($"{nameof(PocketInfo)} count = {PocketInfo?.Count.ToString() ?? "null"}; ");
            sb.Append($"{nameof(PalletInfo)} count = {PalletInfo?.Count.ToString() ?? "null"}; ");
            sb.Append($"{nameof(DrawerData)} = {DrawerData?.LogInfo() ?? "null"}; ");
            return sb.ToString();
        }
    }
}
