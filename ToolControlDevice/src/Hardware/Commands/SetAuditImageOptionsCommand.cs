using System;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Commands
{
	/// <summary>
	/// Sends 16 bytes: 14 resolution flags, then the tool-image flag and the repair-image flag.
	/// </summary>
	public class SetAuditImageOptionsCommand : AbstractCommandProvider
	{
		public SetAuditImageOptionsCommand(ImageStorageOptions imageOptions, bool isFullResolution, Action<CommandResults> callback = null) : 
			base(HardwareCommands.SetAuditImageOptions, callback, true, HardwareTimeouts.MEDIUM)
		{

			mPayload = new byte[16];
			int iV = 0;

			// Camera options are 0 for full resolution and non-zero for skip resolution
			for (int i = 0; i < 14; i++)
			{
				mPayload[iV++] = (byte) (isFullResolution ? 0 : 1);
			}

			// Tool images option flags
			bool saveToolImages = (imageOptions == ImageStorageOptions.Both) ||
				(imageOptions == ImageStorageOptions.Close);
			// Both sets both flags; the other options set at most one.
			bool saveRepairImages = (imageOptions == ImageStorageOptions.Both) ||
				(imageOptions == ImageStorageOptions.Open);

			// Camera payload options:   
			mPayload[iV++] = (byte) (saveToolImages ? 1 : 0);
			mPayload[iV++] = (byte) (saveRepairImages ? 1 : 0);
		}
	}
}
