namespace ToolControlDevice.Hardware.DrawerState
{
	public class DrawerStateChangeData
	{
		public int DrawerNumber { get; }
		public bool IsOpen { get; }
		public bool IsGoodScan { get; }
		public int LastLineSeen { get; }

		/// <summary>
		/// The first byte chooses the layout. Zero means a 5-byte scan record; any other value is
		/// itself the drawer number of an open drawer.
		/// </summary>
		public DrawerStateChangeData(byte[] payload)
		{
			var index = 0;
			var statusByte = payload[index++];
			if (statusByte == 0)
			{
				//This indicates data from the drawer scan.
				IsGoodScan = (payload[index++] == 0x00);
				// The board counts drawers from zero and this code counts from one, so a raw 0
				// becomes drawer 1.
				DrawerNumber = payload[index++] + 1;
				// Little-endian 16-bit value: bytes 0x34, 0x12 give 0x1234, which is 4660.
				LastLineSeen = payload[index++] | (payload[index++] << 8);
			}
			else
			{
				//It could be from a stray light sensor opening or the drawer scan resulted in a bad scan
				//and consequently the sensor info.
				DrawerNumber = (int)statusByte;
				IsOpen = true;
			}
		}

		public DrawerStateChangeData(int drawerNumber, bool isOpen, bool isGoodScan, int lastLineSeen = 0)
		{
			DrawerNumber = drawerNumber;
			IsOpen = isOpen;
			IsGoodScan = isGoodScan;
			LastLineSeen = lastLineSeen;
		}

		public DrawerStateChangeData()
		{
			IsOpen = false;
			IsGoodScan = false;
			LastLineSeen = 0;
			DrawerNumber = 0;
		}

		public string LogInfo()
		{
			return IsOpen ?
				$"{nameof(DrawerNumber)} {DrawerNumber} open" :
				$"{nameof(DrawerNumber)} {DrawerNumber} closed. {nameof(IsGoodScan)} = {IsGoodScan} {nameof(LastLineSeen)} = {LastLineSeen} from back.";
		}
	}
}
