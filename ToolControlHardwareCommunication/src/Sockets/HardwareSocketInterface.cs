/*
 * Turns a HardwareSocket into a stream of framed commands. Outgoing data is wrapped by
 * EE_CommandWrapper, and incoming byte chunks are split back into command and payload pairs that
 * are raised through MessageReceived. A subclass implements StartConnecting and must hand its
 * socket to AtSocketCreated before any send or receive, because that call subscribes to the
 * socket's events. Parsing state lasts across chunks: a partial header is held in mPendingHeader
 * and a partial payload in mCurrentDataSet.
 */
using System;
using ToolControlHardware.Communication.Commands;
using Common;

namespace ToolControlHardware.Communication.Sockets
{
    public abstract class HardwareSocketInterface : IDisposable
    {
        public event Action<HardwareCommands, byte[]> MessageReceived;
        public event Action<object, bool> ConnectionChangedEvent;
        public bool Connected
        {
            get
            {
                return mHardwareSocket?.Connected??false;
            }
        }

        protected HardwareSocket mHardwareSocket;
        private CurrentDataSet mCurrentDataSet;
        /// <summary>
        /// Holds fewer than 6 header bytes left over at the end of a chunk. It is non-null only
        /// between chunks.
        /// </summary>
        private byte[] mPendingHeader;

        public abstract void StartConnecting();

        protected void AtSocketCreated(HardwareSocket socket)
        {
            mHardwareSocket = socket;
            mHardwareSocket.ConnectionChangedEvent += OnHardwareSocketConnectionChanged;
            mHardwareSocket.DataReceived += OnSocketDataReceived;
        }

        public void Dispose()
        {
            // Detaches both handlers before disposing the socket and dropping the reference.
            mHardwareSocket.ConnectionChangedEvent -= OnHardwareSocketConnectionChanged;
            mHardwareSocket.DataReceived -= OnSocketDataReceived;
            mHardwareSocket.Dispose();
            mHardwareSocket = null;
        }

        private void OnHardwareSocketConnectionChanged(bool connected)
        {
            ConnectionChangedEvent?.Invoke(this, connected);
        }

        public void CommandSend(HardwareCommands command, byte[] data)
		{
			mHardwareSocket.Send(EE_CommandWrapper.CreateEECommand(command, data));
		}

		private void OnSocketDataReceived(byte [] data)
        {
			try
			{
				// Header bytes kept from the previous chunk are placed in front of this one.
				if (mPendingHeader != null)
				{
					byte[] joined = new byte[mPendingHeader.Length + data.Length];
					Array.Copy(mPendingHeader, 0, joined, 0, mPendingHeader.Length);
					Array.Copy(data, 0, joined, mPendingHeader.Length, data.Length);
					data = joined;
					mPendingHeader = null;
				}
				int offset;
				for (offset = 0; offset < data.Length; )
				{
					if (mCurrentDataSet != null)
					{
						// Continues a message whose payload spans chunks. If the rest fits, the
						// message is completed and raised, and the loop goes on to parse any
						// following message in the same chunk.
						int remaining = mCurrentDataSet.PayloadSize - mCurrentDataSet.PayloadBytesRead;
						if (remaining <= (data.Length - offset))
						{
							int writeData = remaining;
							mCurrentDataSet.Append(data, offset, writeData);
							offset += writeData;
							MessageReceived?.Invoke(mCurrentDataSet.Command, mCurrentDataSet.Payload);
							mCurrentDataSet = null;
						}
						else
						{
							int writeData = data.Length - offset;
							mCurrentDataSet.Append(data, offset, writeData);
							offset += writeData;
						}
					}
					else
					{
						// start a new message
						// A header cut off by the end of the chunk is kept until the next chunk.
						if (data.Length - offset < EE_CommandWrapper.EE_HEADER_SIZE)
						{
							mPendingHeader = new byte[data.Length - offset];
							Array.Copy(data, offset, mPendingHeader, 0, mPendingHeader.Length);
							break;
						}
						// Header fields are read low byte first. Bytes 05 00 07 00 00 00 give
						// command 5 with a 7-byte payload.
						int command = data[offset++] | (data[offset++] << 8);
						int commandPayloadSize = data[offset++] | (data[offset++] << 8) | (data[offset++] << 16) | (data[offset++] << 24);
						// A length with its top bit set becomes negative as an int. The rest of
						// the chunk is then dropped, while both pending fields stay null for the
						// next chunk.
						if (commandPayloadSize < 0)
						{
							Log.Write(Log.Type.ERROR, "Invalid payload size " + commandPayloadSize + " for command " + command);
							break;
						}
						// A payload that fits entirely is copied and raised at once, including one
						// of zero length.
						if (commandPayloadSize <= (data.Length - offset))
						{
							byte[] commandPayload = new byte[commandPayloadSize];
							Array.Copy(data, offset, commandPayload, 0, commandPayloadSize);
							MessageReceived?.Invoke((HardwareCommands)command, commandPayload);
							offset += commandPayloadSize;
						}
						else
						{
							int writeData = data.Length - offset;
							// Otherwise the rest of the chunk starts a partial message, which
							// later chunks complete through the branch above.
							mCurrentDataSet = new CurrentDataSet((HardwareCommands)command, commandPayloadSize);
							mCurrentDataSet.Append(data, offset, writeData);
							offset += writeData;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any exception, including one from a MessageReceived handler, is logged, and the
				// rest of this chunk is not parsed.
				Log.Write(e);
			}
		}

		/// <summary>
		/// Collects one payload that arrives over several chunks, until PayloadBytesRead reaches
		/// PayloadSize.
		/// </summary>
		private class CurrentDataSet
		{
			public HardwareCommands Command;
			public int PayloadSize;
			public int PayloadBytesRead;
			public byte[] Payload;

			public CurrentDataSet(HardwareCommands command, int commandPayloadSize)
			{
				Command  = command;
				PayloadSize = commandPayloadSize;
				Payload = new byte[0];
				PayloadBytesRead = 0;
			}

			public void Append(byte[] data, int offset, int count)
			{
				int required = PayloadBytesRead + count;
				if (required > Payload.Length)
				{
					// The buffer grows by doubling but never past PayloadSize. With PayloadSize
					// 1000, appends of 100 and then 50 resize it from 0 to 100 to 200. The long
					// arithmetic keeps 2 × Length from overflowing.
					int newSize = (int)Math.Min(PayloadSize, Math.Max((long)required, 2L * Payload.Length));
					Array.Resize(ref Payload, newSize);
				}
				Array.Copy(data, offset, Payload, PayloadBytesRead, count);
				PayloadBytesRead += count;
			}
		}
	}
}
