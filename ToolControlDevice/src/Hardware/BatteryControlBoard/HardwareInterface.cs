using System;
using System.IO.Ports;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    public class HardwareInterface : Interfaces.IHardwareInterface
    {
        public event Action<HardwareCommands, byte[]> MessageReceived;
        public event Action<object, bool> ConnectionChangedEvent;

        private SerialPort mSerialPort;

        private const int BATTERY_CONTROL_READ_BUFFER_SIZE = 512;
        private const int CBUFF_INDEX_MASK = (BATTERY_CONTROL_READ_BUFFER_SIZE - 1);

        // circular buffer
        private byte[] mReadBuffer = new byte[BATTERY_CONTROL_READ_BUFFER_SIZE];
        private int mBufferedBytes = 0;
        private int mPutIndex = 0;
        private int mGetIndex = 0;

        // packet decoding related constants
        private const byte BATTERY_CONTROL_SERIAL_START_BYTE = 0xAA;
        private const byte BATTERY_CONTROL_SERIAL_STOP_BYTE = 0x55;
        private const byte BATTERY_CONTROL_HEADER_SIZE = 1;
        private const byte BATTERY_CONTROL_FOOTER_SIZE = 2;
        private const int MINIMUM_PACKET_SIZE = 9; // ** This is the current minimum response for a command with no subsequent command and no payload.

        public HardwareInterface(string portName)
        {
            SerialPortInit(portName);
        }

        public void Dispose()
        {
            if (mSerialPort != null)
            {
                mSerialPort.DataReceived -= OnDataReceived;
                mSerialPort.Close();
                mSerialPort = null;
            }
        }

        public void CommandSend(HardwareCommands command, byte[] data)
        {
            byte[] encapsulatedCommand = EE_CommandWrapper.CreateEECommand(command, data);
            byte[] commandToSend = new byte[BATTERY_CONTROL_HEADER_SIZE +
                                            encapsulatedCommand.Length +
                                            BATTERY_CONTROL_FOOTER_SIZE];
            int index = 0;
            commandToSend[index++] = BATTERY_CONTROL_SERIAL_START_BYTE;
            Array.Copy(encapsulatedCommand, 0, commandToSend, index, encapsulatedCommand.Length);
            index += encapsulatedCommand.Length;
            commandToSend[index++] = CalculateInternalPacketChecksum(encapsulatedCommand);
            commandToSend[index++] = BATTERY_CONTROL_SERIAL_STOP_BYTE;

            try
            {
                mSerialPort.Write(commandToSend, 0, commandToSend.Length);
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
            }
        }

        private void SerialPortInit(string portName)
        {
            mSerialPort = new SerialPort
            {
                ReceivedBytesThreshold = 1, // Trigger the OnDataReceived delegate for every received byte
                StopBits = StopBits.One,
                Parity = Parity.None,
                BaudRate = 57600,
                DataBits = 8,
                PortName = portName
            };
            mSerialPort.DataReceived += OnDataReceived;
            mSerialPort.Open();
        }

        private void ResetCircularBuffer()
        {
            mBufferedBytes = 0;
            mPutIndex = 0;
            mGetIndex = 0;
        }

        private byte CalculateInternalPacketChecksum(byte[] packet)
        {
            int checksum = 0;
            for (int i = 0; i < packet.Length; i++)
            {
                checksum += packet[i];
            }

            return (byte)(checksum & 0xff);
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int bytesToRead = mSerialPort.BytesToRead;
                if (bytesToRead > BATTERY_CONTROL_READ_BUFFER_SIZE)
                    bytesToRead = BATTERY_CONTROL_READ_BUFFER_SIZE;

                mBufferedBytes += bytesToRead;
                if (mBufferedBytes > BATTERY_CONTROL_READ_BUFFER_SIZE)
                    mBufferedBytes = BATTERY_CONTROL_READ_BUFFER_SIZE;

                while (mPutIndex + bytesToRead > BATTERY_CONTROL_READ_BUFFER_SIZE)
                {
                    try
                    {
                        mSerialPort.Read(mReadBuffer, mPutIndex, BATTERY_CONTROL_READ_BUFFER_SIZE - mPutIndex);
                    }
                    catch (Exception ex)
                    {
                        Common.Log.Write(Common.Log.Type.Warn,
                                         "Failed trying to read battery control serial port to end of read buffer: {0}",
                                         ex);
                    }
                    bytesToRead -= BATTERY_CONTROL_READ_BUFFER_SIZE - mPutIndex;
                    mPutIndex = 0;
                }

                try
                {
                    mSerialPort.Read(mReadBuffer, mPutIndex, bytesToRead);
                }
                catch (Exception ex)
                {
                    Common.Log.Write(Common.Log.Type.Warn,
                                     "Failed trying to read serial buffer: size {0} putIndex {1} : {2}",
                                     bytesToRead, mPutIndex, ex);
                }
                mPutIndex = ((mPutIndex + bytesToRead) & CBUFF_INDEX_MASK);

                SearchCircularBufferForValidPackets();
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
            }
        }

        private void SearchCircularBufferForValidPackets()
        {
            int originalBuffered = mBufferedBytes;
            int oldestUseableBufferedByte = (mPutIndex - mBufferedBytes - 1) & CBUFF_INDEX_MASK;

            if (mBufferedBytes < MINIMUM_PACKET_SIZE)
            {
                // We have some bytes, but not enough to be a packet.
                mGetIndex = mPutIndex;
                return;
            }

            while (mGetIndex != mPutIndex)
            {
                if (mReadBuffer[mGetIndex] == BATTERY_CONTROL_SERIAL_STOP_BYTE)
                {
                    // We found a potential stop byte, now to verify if it is a valid packet or not.
                    int checksumIndex = (mGetIndex - 1) & CBUFF_INDEX_MASK;
                    int receivedServerChecksum = mReadBuffer[checksumIndex];

                    checksumIndex = (checksumIndex - 1) & CBUFF_INDEX_MASK;
                    int calculatedServerChecksum = 0;
                    int bytesFollowing = BATTERY_CONTROL_FOOTER_SIZE;

                    for (; checksumIndex != oldestUseableBufferedByte; checksumIndex = (checksumIndex - 1) & CBUFF_INDEX_MASK)
                    {
                        bytesFollowing++;

                        if (mReadBuffer[checksumIndex] == BATTERY_CONTROL_SERIAL_START_BYTE &&
                            bytesFollowing >= MINIMUM_PACKET_SIZE)
                        {
                            if ((calculatedServerChecksum & 0xff) == receivedServerChecksum)
                            {
                                // We found a valid packet. Decode and send it up the chain.
                                int length = BytesToInt(mReadBuffer[(checksumIndex + 6) & CBUFF_INDEX_MASK],
                                                        mReadBuffer[(checksumIndex + 5) & CBUFF_INDEX_MASK],
                                                        mReadBuffer[(checksumIndex + 4) & CBUFF_INDEX_MASK],
                                                        mReadBuffer[(checksumIndex + 3) & CBUFF_INDEX_MASK]);

                                if (length == (((mGetIndex - checksumIndex + 1) & CBUFF_INDEX_MASK) - MINIMUM_PACKET_SIZE))
                                {
                                    int commandId = BytesToInt(0, 0,
                                                               mReadBuffer[(checksumIndex + 2) & CBUFF_INDEX_MASK],
                                                               mReadBuffer[(checksumIndex + 1) & CBUFF_INDEX_MASK]); // Message ID and Command ID are idendical from EE/hardware perspective
                                    byte[] data = new byte[length];

                                    if (length > 0)
                                    {
                                        int start = (checksumIndex + 1 + 6) & CBUFF_INDEX_MASK;
                                        int end = (mGetIndex - 2) & CBUFF_INDEX_MASK;
                                        int offset = 0;

                                        if (start > end)
                                        {
                                            // Wrap around at the end of the read buffer.
                                            Array.Copy(mReadBuffer, start, data, offset, BATTERY_CONTROL_READ_BUFFER_SIZE - start);
                                            offset = (BATTERY_CONTROL_READ_BUFFER_SIZE - start);
                                            start = 0;
                                            length -= offset;
                                        }

                                        Array.Copy(mReadBuffer, start, data, offset, length);
                                    }

                                    MessageReceived?.Invoke((HardwareCommands)commandId, data);

                                    mBufferedBytes = (mPutIndex - 1 - mGetIndex) & CBUFF_INDEX_MASK;
                                    oldestUseableBufferedByte = mGetIndex;
                                    break;
                                }
                            }
                        }

                        calculatedServerChecksum += mReadBuffer[checksumIndex];
                    }
                }

                mGetIndex = (mGetIndex + 1) & CBUFF_INDEX_MASK;
            }
        }

        private int BytesToInt(byte high, byte highmed, byte medlow, byte low)
        {
            return (low + (medlow << 8) + (highmed << 16) + (high << 24));
        }
    }
}
