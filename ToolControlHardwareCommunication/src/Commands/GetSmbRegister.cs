namespace ToolControlHardware.Communication.Commands
{
    public class GetSmbRegister
    {
        public enum SmbTargetDevices
        {
            /// <summary>
            /// Devices addressed by an SMB register read.
            /// </summary>
            ChargingChip = 0x00,

            //Battery slot 1/2 register are not same.
            //This register catalog is for the Power_Control1, Battery slot1
            BatterySlot1 = 0x01,

            //Battery slot 2
            BatterySlot2 = 0x02
        };

        public enum ChargeCircuit
        {
            Charger01 = 0x00,
            Charger02 = 0x01,
            Charger03 = 0x02,
            /// <summary>
            /// The UPS charger uses 0x10, apart from the numbered chargers 0x00 to 0x02.
            /// </summary>
            ChargerUPS = 0x10,
        };
    }
}
