using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ToolControlHardware;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;
using Xunit;

namespace Tests
{
    public class ToolControlHardwareTests : IDisposable
    {
        /// <summary>
        /// Joins a HardwareSocket to the interface as the device's hardware interfaces do, as the
        /// client of a board listening on the loopback address.
        /// </summary>
        private class LoopbackHardwareInterface : HardwareSocketInterface
        {
            public LoopbackHardwareInterface(int port)
            {
                AtSocketCreated(new HardwareSocket("loopback", "127.0.0.1", port, 4096, false));
            }

            public override void StartConnecting()
            {
                mHardwareSocket.StartConnecting();
            }
        }

        private readonly TcpListener mBoard;
        private readonly LoopbackHardwareInterface mInterface;
        private readonly TcpClient mBoardSide;
        private readonly NetworkStream mBoardStream;
        private readonly BlockingCollection<Tuple<HardwareCommands, byte[]>> mMessages = new BlockingCollection<Tuple<HardwareCommands, byte[]>>();
        private readonly BlockingCollection<bool> mConnectionChanges = new BlockingCollection<bool>();

        public ToolControlHardwareTests()
        {
            mBoard = new TcpListener(IPAddress.Loopback, 0);
            mBoard.Start();
            int port = ((IPEndPoint)mBoard.LocalEndpoint).Port;

            mInterface = new LoopbackHardwareInterface(port);
            mInterface.MessageReceived += (command, payload) => mMessages.Add(Tuple.Create(command, payload));
            mInterface.ConnectionChangedEvent += (sender, connected) => mConnectionChanges.Add(connected);
            mInterface.StartConnecting();

            mBoardSide = mBoard.AcceptTcpClient();
            mBoardStream = mBoardSide.GetStream();
            mBoardStream.ReadTimeout = 5000;
            Assert.True(mConnectionChanges.TryTake(out bool connected, 5000));
            Assert.True(connected);
        }

        public void Dispose()
        {
            mInterface.Dispose();
            mBoardSide.Close();
            mBoard.Stop();
        }

        private byte[] ReadFromBoardSide(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = mBoardStream.Read(buffer, read, count - read);
                Assert.True(n > 0);
                read += n;
            }
            return buffer;
        }

        [Fact]
        public void BootStatusQuery_IsFramedSentAndItsSplitReplyParsed()
        {
            mInterface.CommandSend(HardwareCommands.GetBootStatus, new byte[0]);

            // 6-byte header: command 89 (0x59) then payload length 0, little-endian.
            Assert.Equal(new byte[] { 0x59, 0x00, 0x00, 0x00, 0x00, 0x00 }, ReadFromBoardSide(6));

            // Boot status reply 0x8059: application mode, version 0x0236, calculated and stored
            // checksum 0xABE0; it arrives in two pieces, the second followed by a whole ack frame.
            byte[] reply = { 0x59, 0x80, 7, 0, 0, 0, 0x00, 0x36, 0x02, 0xE0, 0xAB, 0xE0, 0xAB };
            byte[] ack = { 0xFE, 0xFF, 2, 0, 0, 0, 0x01, 0x00 };
            mBoardStream.Write(reply, 0, 9);
            mBoardStream.Flush();
            Thread.Sleep(200);
            byte[] rest = new byte[reply.Length - 9 + ack.Length];
            Array.Copy(reply, 9, rest, 0, reply.Length - 9);
            Array.Copy(ack, 0, rest, reply.Length - 9, ack.Length);
            mBoardStream.Write(rest, 0, rest.Length);

            Assert.True(mMessages.TryTake(out var first, 5000));
            Assert.Equal(HardwareCommands.ReportBootStatus, first.Item1);
            var status = new BootStatusResponse(first.Item2);
            Assert.Equal(BootStatusResponse.BootModeStatusValues.ApplicationMode, status.BootModeStatus);
            Assert.Equal(FirmwareConsts.CameraVersion, status.Version);
            Assert.Equal(FirmwareConsts.CameraChecksum, status.CalculatedChecksum);
            Assert.Equal(FirmwareConsts.CameraChecksum, status.StoredChecksum);

            Assert.True(mMessages.TryTake(out var second, 5000));
            Assert.Equal(HardwareCommands.ResponseCmd, second.Item1);
            Assert.Equal(new byte[] { 0x01, 0x00 }, second.Item2);
        }

        [Fact]
        public void FrameWhoseHeaderIsSplitAcrossReads_IsParsedWithTheFramesAfterIt()
        {
            byte[] ack = { 0xFE, 0xFF, 2, 0, 0, 0, 0x01, 0x00 };
            mBoardStream.Write(ack, 0, 3);
            mBoardStream.Flush();
            Thread.Sleep(200);
            mBoardStream.Write(ack, 3, ack.Length - 3);
            mBoardStream.Write(ack, 0, ack.Length);

            for (int i = 0; i < 2; i++)
            {
                Assert.True(mMessages.TryTake(out var message, 5000));
                Assert.Equal(HardwareCommands.ResponseCmd, message.Item1);
                Assert.Equal(new byte[] { 0x01, 0x00 }, message.Item2);
            }
        }

        [Fact]
        public void BadLengthFrame_IsDroppedAndBoardHangUpReported()
        {
            // A length with the top bit set reads as negative: the chunk is dropped, not delivered.
            byte[] bad = { 0x59, 0x80, 0x00, 0x00, 0x00, 0x80, 0x00, 0x36, 0x02 };
            mBoardStream.Write(bad, 0, bad.Length);
            mBoardStream.Flush();
            Thread.Sleep(200);
            mBoardSide.Close();

            Assert.True(mConnectionChanges.TryTake(out bool connected, 5000));
            Assert.False(connected);
            Assert.False(mInterface.Connected);
            Assert.Empty(mMessages);
        }
    }
}
