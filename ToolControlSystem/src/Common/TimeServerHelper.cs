/*
 * Asks a time server over NTP for its transmit time and returns it as local time, or null when the
 * host name does not resolve or a socket error occurs. Name lookup keeps only IPv4 addresses and
 * uses the first one. Other failures are logged and raised as ToolControlException. The reply's
 * 64-bit timestamp is byte-swapped from network order and scaled to milliseconds after the 1900
 * epoch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ToolControlSystem;
using Enums = ToolControlSystem.Enums;

namespace Common
{
    public static class TimeServerHelper
    {
        /// <summary>
        /// Reverses the four bytes of the low 32 bits. BitConverter reads in machine order, so on a
        /// little-endian machine this turns a big-endian wire field into its value: bytes 00 00 00
        /// 01 read as 0x01000000 become 1.
        /// </summary>
        private static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }
        public static DateTime? GetTimeServerTime(string url)
        {
            DateTime? result;

            try
            {
                var ntpData = new byte[48];

                ntpData[0] = 0x1B;

                IEnumerable<IPAddress> addresses;
                try
                {
                    addresses = Dns.GetHostEntry(url).AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork);
                }
                catch (SocketException ex1)
                {
                    if (ex1.ErrorCode == 11001) // no such host
                    {
                        Log.Write("Unreachable time server");
                        result = null;
                        return result;
                    }

                    Log.Write(ex1);
                    throw new ToolControlException(new ConditionInfo(Enums.ConditionCodes.UnknownSocketError, Enums.ConditionLocations.TimeServerHelper_GetTimeServerTime, ex1.Message));
                }
                catch (Exception ex2)
                {
                    Log.Write(ex2);
                    throw new ToolControlException(new ConditionInfo(Enums.ConditionCodes.UnhandledException, Enums.ConditionLocations.TimeServerHelper_GetTimeServerTime, ex2.Message));
                }

                // First() throws when the name resolves only to non-IPv4 addresses, and that
                // exception reaches the outer general catch.
                var ipEndPoint = new IPEndPoint(addresses.First(), 123);

                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(ipEndPoint);
                    // Must be set before Receive, so that a lost UDP reply ends after 3000 ms with
                    // a SocketException (which yields null) instead of blocking.
                    socket.ReceiveTimeout = 3000;
                    socket.Send(ntpData);
                    socket.Receive(ntpData);
                    socket.Close();
                }

                const byte offsetTransmitTime = 40;
                ulong intPart = BitConverter.ToUInt32(ntpData, offsetTransmitTime);
                ulong fractPart = BitConverter.ToUInt32(ntpData, offsetTransmitTime + 4);

                intPart = SwapEndianness(intPart);
                fractPart = SwapEndianness(fractPart);

                // The timestamp is whole seconds plus a 32-bit binary fraction. For example,
                // fractPart 0x80000000 gives 2147483648*1000/4294967296 = 500 ms. Multiplying
                // before dividing keeps the sub-second part.
                var milliseconds = (intPart * 1000) + (fractPart * 1000) / 0x100000000L;

                var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);
                result = networkDateTime.ToLocalTime();
            }
            catch (SocketException)
            {
                result = null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw new ToolControlException(new ConditionInfo(Enums.ConditionCodes.UnhandledException, Enums.ConditionLocations.TimeServerHelper_GetTimeServerTime, null));
            }

            return result;
        }
    }
}
