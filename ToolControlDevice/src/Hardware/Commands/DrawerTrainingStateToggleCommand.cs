/*
 * Starts or stops drawer ROI training for one drawer; starting allows 12 seconds for the reply,
 * stopping allows 4.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public class DrawerTrainingStateToggleCommand : AbstractCommandProvider
	{
		public DrawerTrainingStateToggleCommand(int drawerNumber, bool startTraining, Action<CommandResults> callback) :
			base(HardwareCommands.TrainDrawerROIs, callback, timeoutMillisecs: startTraining ? 12000 : 4000)
		{
			var index = 0;
			mPayload = new byte[2];
			mPayload[index++] = drawerNumber.GetByte(0);
			// Inverted from the flag: 0x00 starts training, 0x01 stops it.
			mPayload[index++] = (byte)(startTraining ? 0x00 : 0x01);
		}
	}
}
