/*
 * Requires 14 drawers of six offsets each and packs every offset as two bytes, drawer by drawer in
 * list order, into a 168-byte payload.
 */
using System;
using Common;
using System.Collections.Generic;
using System.Linq;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
	public class SetCanvasOffsetsCommand : AbstractCommandProvider
	{
		public SetCanvasOffsetsCommand(List<int[]> offsets, Action<CommandResults> callback = null) :
			base(HardwareCommands.SetCanvasOffsets, callback, true, HardwareTimeouts.LONG) // long timeout due to erase flash
		{
			// Both checks run before the payload is built, so bad input throws ArgumentException
			// and leaves no payload.
			if (offsets.Count != 14)
			{
				throw new ArgumentException("Incorrect number of drawer positions");
			}

			if (offsets.Any(off => off.Length != 6))
			{
				throw new ArgumentException("Incorrect number of cameras");
			}

			mPayload = new byte[168];

			int i = 0;

			foreach (int[] drawer in offsets)
			{
				foreach(int offset in drawer)
				{
					mPayload[i++] = offset.GetByte(0);
					mPayload[i++] = offset.GetByte(1);
				}
			}
		}
	}
}
