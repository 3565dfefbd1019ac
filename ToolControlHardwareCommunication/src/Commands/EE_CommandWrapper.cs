/*
 * Builds an outgoing frame: a 6-byte header of two bytes from the command code and four from the
 * payload length, followed by a copy of the payload. HardwareSocketInterface parses the same
 * layout when data arrives.
 */
using System;
using Common;

namespace ToolControlHardware.Communication.Commands
{
    public static class EE_CommandWrapper
	{
		public const int EE_HEADER_SIZE = 6;

		public static byte[] CreateEECommand(HardwareCommands command, byte[] payload)
		{
			int len = payload.Length;
			byte[] outBuffer = new byte[EE_HEADER_SIZE + len];
			Int32 cmdInt = (Int32)command;
			outBuffer[0] = cmdInt.GetByte(0);
			outBuffer[1] = cmdInt.GetByte(1);
			outBuffer[2] = len.GetByte(0);
			outBuffer[3] = len.GetByte(1);
			outBuffer[4] = len.GetByte(2);
            outBuffer[5] = len.GetByte(3);
			Array.Copy(payload, 0, outBuffer, EE_HEADER_SIZE, len);
			return outBuffer;
		}
	}
}
