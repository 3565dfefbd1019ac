/*
 * Builds a DefineROI payload from a silhouette rotated 90 degrees clockwise. The payload holds the
 * region id, corner, width and height, then each run code as a strip count, its strips and a zero
 * terminator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlHardware.Communication.Commands;
using ToolControlOperations.FoamFiles;

namespace ToolControlDevice.Hardware.Commands
{
	public class DefineCameraRoiCommand : AbstractCommandProvider
	{
		public DefineCameraRoiCommand(int cameraRegionID, SilData silData, Action<CommandResults> callback) :
			base(HardwareCommands.DefineROI, callback, logSuccessResponse: false)
		{

			// The rotated copy, not silData, supplies every field written below.
			var rotatedSilData = SilRotater.RotateSil90DegCW(silData);
			// Ten header bytes, four per run code (count plus terminator) and four per strip; e.g.
			// two run codes with 3 and 1 strips give 10 + 8 + 16 = 34 bytes.
			int commandLength = 10 + rotatedSilData.RunCodes.Count * 4 + rotatedSilData.RunCodes.SelectMany(rc => rc).Count() * 4;

			int index = 0;
			mPayload = new byte[commandLength];
			mPayload[index++] = cameraRegionID.GetByte(0);
			mPayload[index++] = cameraRegionID.GetByte(1);
			mPayload[index++] = rotatedSilData.Ulc.X.GetByte(0);
			mPayload[index++] = rotatedSilData.Ulc.X.GetByte(1);
			mPayload[index++] = rotatedSilData.Ulc.Y.GetByte(0);
			mPayload[index++] = rotatedSilData.Ulc.Y.GetByte(1);
			mPayload[index++] = rotatedSilData.Width.GetByte(0);
			mPayload[index++] = rotatedSilData.Width.GetByte(1);
			mPayload[index++] = rotatedSilData.Height.GetByte(0);
			mPayload[index++] = rotatedSilData.Height.GetByte(1);
			foreach (List<Strip> runCode in rotatedSilData.RunCodes)
			{
				var count = runCode.Count;
				mPayload[index++] = count.GetByte(0);
				mPayload[index++] = count.GetByte(1);
				foreach (var strip in runCode)
				{
					mPayload[index++] = strip.Offset.GetByte(0);
					mPayload[index++] = strip.Offset.GetByte(1);
					mPayload[index++] = strip.Length.GetByte(0);
					mPayload[index++] = strip.Length.GetByte(1);
				}

				mPayload[index++] = 0;
				mPayload[index++] = 0;
			}
		}
	}
}
