/*
 * Wraps one TCP socket over IPv4 that either listens and accepts a peer or connects out to a fixed
 * endpoint, then keeps an asynchronous receive loop running on it. StartConnecting picks the mode
 * from the isServer flag, and the connect or accept callback starts reading. Each read is copied
 * out of one shared buffer into a new array and raised through DataReceived. Connection results go
 * through ConnectionChangedEvent. A zero-byte read or a socket error closes the data socket and
 * reports false, and nothing here starts connecting again; StartConnecting must be called again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Common;

namespace ToolControlHardware.Communication.Sockets
{
    public class HardwareSocket
    {
        public event Action<byte[]> DataReceived;
        public event Action<bool> ConnectionChangedEvent;
        /// <summary>
        /// False when no data socket is held, including after CloseSocket has cleared it.
        /// </summary>
        public bool Connected
        {
            get
            {
                return mSocket?.Connected ?? false;
            }
        }

        private string mIdentifier;
        private Socket mListenerSocket;
        private Socket mSocket;
        private readonly IPEndPoint mSocketEndPoint;
        private int mReceiveBufferSize;
        /// <summary>
        /// One buffer is reused by every receive, which is why each read is copied into a fresh
        /// array before DataReceived fires.
        /// </summary>
        private byte[] mReceiveBuffer;
        private bool mIsServer;
        /// <summary>
        /// Set while a BeginConnect or BeginAccept is outstanding, and cleared at the start of
        /// either completion callback.
        /// </summary>
        private bool mMakingConnection = false;

        public HardwareSocket(string identity, string IpAddress, int port, int receiveBufferSize, bool isServer)
        {
            mIdentifier = identity;
            mReceiveBufferSize = receiveBufferSize;
            mReceiveBuffer = new byte[receiveBufferSize];
            mIsServer = isServer;
            // IPAddress.Parse throws FormatException for text that is not an IP address, so a bad
            // address fails here at construction rather than at connect time.
            mSocketEndPoint = new IPEndPoint(IPAddress.Parse(IpAddress), port);
        }

        /// <summary>
        /// The data socket is shut down and released only while it is still connected. Closing the
        /// listener completes a pending BeginAccept, whose EndAccept then throws
        /// ObjectDisposedException, which OnAcceptComplete handles.
        /// </summary>
        public void Dispose()
        {
            if (mSocket != null)
            {
                if (mSocket.Connected)
                {
                    mSocket.Shutdown(SocketShutdown.Both);
                    mSocket.Close();
                    mSocket = null;
                }
            }
            if (mListenerSocket != null)
            {
                mListenerSocket.Close();
            }
        }

        public void StartConnecting()
        {
            if (mIsServer)
            {
                BeginListening();
            }
            else
            {
                BeginConnecting();
            }
        }

        private void BeginConnecting()
        {
            if (!this.Connected)
            {
                //cancel out the existing attempt if we're already making one
                if (mSocket != null && mMakingConnection)
                {
                    mSocket.Close();
                }
                //start a new attempt
                else
                {
                    mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { Blocking = false };
                    mMakingConnection = true;
                    // The socket is passed as the async state so the callback works with the
                    // socket this attempt used.
                    mSocket.BeginConnect(mSocketEndPoint, OnConnectComplete, mSocket);
                }
            }
        }

        private void OnConnectComplete(IAsyncResult iar)
        {
            bool connected = false;
            try
            {
                mMakingConnection = false;
                mSocket = (Socket)iar.AsyncState;
                // EndConnect throws if the attempt failed; the catch logs it and the event below
                // still fires with false.
                mSocket.EndConnect(iar);
                connected = mSocket.Connected;
                if (connected)
                {
                    SocketRead();
                }
            }
            catch (Exception e)
            {
                Log.Write($"{mIdentifier}: {e}");
            }

            // Raised on success and on failure alike, unlike OnAcceptComplete, which raises the
            // event only on success.
            if(ConnectionChangedEvent != null)
            {
                ConnectionChangedEvent(connected);
            }
        }

        private void BeginListening()
        {
            if (mListenerSocket == null)
            {
                mListenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ExclusiveAddressUse = false };
                mListenerSocket.Bind(mSocketEndPoint);
                mListenerSocket.Listen(100);
                // Listener setup runs once, and the listener is kept across connections. It is set
                // back to null only when an accept ends with ObjectDisposedException.
                mListenerSocket.LingerState = new LingerOption(false, 0);
            }
            // An accept starts only when no data socket is held, so one peer is served at a time.
            if (mSocket == null)
            {
                mMakingConnection = true;
                mListenerSocket.BeginAccept(OnAcceptComplete, mSocket);
            }
        }

        private void OnAcceptComplete(IAsyncResult iar)
        {
            bool connected = false;
            try
            {
                mMakingConnection = false;
                mSocket = mListenerSocket.EndAccept(iar);
                if (mSocket != null)
                {
                    connected = mSocket.Connected;
                }

                if (connected)
                {
                    SocketRead();
                    if (ConnectionChangedEvent != null)
                    {
                        ConnectionChangedEvent(connected);
                    }
                }
                else
                {
                    // An accepted socket that is not connected is dropped, and a new accept begins
                    // without raising any event.
                    mListenerSocket.BeginAccept(OnAcceptComplete, mSocket);
                }
            }
            catch (ObjectDisposedException)
            {
                // this is expected when shutting down socket
                Log.Write("debug - expected objectdisposedexception");
                // Clearing the listener lets a later BeginListening create and bind a new one.
                mListenerSocket = null;
            }
            catch (Exception e)
            {
                Log.Write($"{mIdentifier}: {e}");
            }
        }

        public void Send(byte[] buffer)
        {
            // Sends the whole buffer asynchronously; the completion only logs errors and reports
            // nothing back to the caller.
            mSocket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, OnSocketSendComplete, null);
        }

        void OnSocketSendComplete(IAsyncResult result)
        {
            try
            {
                if (mSocket != null)
                {
                    int bytes = mSocket.EndSend(result);
                }
            }
            catch (Exception e)
            {
                Log.Write($"{mIdentifier}: {e}");
            }
        }

        private void SocketRead()
        {
            if(mSocket?.Connected??false)
            {
                // Each read takes at most the buffer size given to the constructor, so a longer
                // message arrives over several callbacks; HardwareSocketInterface reassembles
                // them.
                mSocket.BeginReceive(mReceiveBuffer, 0, mReceiveBufferSize, SocketFlags.None, OnSocketDataReceived, null);
            }
        }

        private void OnSocketDataReceived(IAsyncResult result)
        {
            bool readAgain = false;
            try
            {
                int bytesRead = mSocket.EndReceive(result);
                // A zero-byte read means the peer closed its side, so the socket is closed and
                // false is reported, and no further read is started.
                if(bytesRead == 0)
                {
                    Log.Write($"{mIdentifier}: closed our socket nicely.");
                    ResetConnection();
                    ConnectionChangedEvent?.Invoke(false);
                }
                else
                {
                    readAgain = true;
                    byte[] b = new byte[bytesRead];
                    Array.Copy(mReceiveBuffer, b, bytesRead);
                    DataReceived?.Invoke(b);
                }
            }
            catch (SocketException e)
            {
                Log.Write($"{mIdentifier}: {e}");
                if(e.ErrorCode == 10054)
                {
                    Log.Write("got that error code");
                }
                ResetConnection();
                ConnectionChangedEvent?.Invoke(false);
            }
            catch (Exception e2)
            {
                // Other exceptions, including any thrown by a DataReceived handler, are logged,
                // and the loop keeps reading. Only socket errors end the connection.
                Log.Write($"{mIdentifier}: {e2}");
                readAgain = true;
            }
            finally
            {
                // Reading is re-armed from finally, so it continues even when a handler threw.
                if (readAgain)
                {
                    SocketRead();
                }
            }
        }

        private void ResetConnection()
        {
            // Only in server mode is the data socket shut down before closing. Both branches end
            // by closing the socket and clearing the reference.
            if (mListenerSocket != null)
            {
                if(mSocket.Connected)
                {
                    mSocket.Shutdown(SocketShutdown.Both);
                }
                CloseSocket();
            }
            else
            {
                CloseSocket();
            }
        }

        private void CloseSocket()
        {
            mSocket?.Close();
            mSocket = null;
        }
    }
}
