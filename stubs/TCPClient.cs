// Stand-in for the processor's TCP client, written from what ControlSystem.cs calls. It does the
// real work on .NET's own sockets. It is not the Crestron SDK.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Crestron.SimplSharpPro;

namespace Crestron.SimplSharp.CrestronSockets
{
    /// <summary>
    /// Wraps a .NET TcpClient in the SDK's callback shape: the connect, receive and send callbacks
    /// run on thread-pool tasks through Host.Raise, so a handler that throws is logged and the task
    /// goes on, and every status change goes through SetStatus. This stub has only three statuses,
    /// so a connection closed by the peer is never reported as a status; it shows only as
    /// ReceiveData returning 0.
    /// </summary>
    public enum SocketStatus
    {
        SOCKET_STATUS_NO_CONNECT,
        SOCKET_STATUS_CONNECTED,
        SOCKET_STATUS_CONNECT_FAILED
    }

    public delegate void TCPClientSocketStatusChangeEventHandler(TCPClient client, SocketStatus clientSocketStatus);

    public delegate void TCPClientConnectCallback(TCPClient client);

    public delegate void TCPClientReceiveCallback(TCPClient client, int numberOfBytesReceived);

    public delegate void TCPClientSendCallback(TCPClient client, int numberOfBytesSent);

    public class TCPClient
    {
        readonly string address;
        readonly TcpClient client = new TcpClient();

        public TCPClient(string addressToConnectTo, int portNumber, int bufferSize)
        {
            address = addressToConnectTo;
            PortNumber = portNumber;
            IncomingDataBuffer = new byte[bufferSize];
        }

        public event TCPClientSocketStatusChangeEventHandler SocketStatusChange;

        public SocketStatus ClientStatus { get; private set; }
        public string AddressClientConnectedTo { get; private set; } = "";
        public int PortNumber { get; }
        public byte[] IncomingDataBuffer { get; }

        /// <summary>
        /// Connects in the background, reports the new status, then calls back.
        /// </summary>
        public void ConnectToServerAsync(TCPClientConnectCallback callback)
        {
            Task.Run(() =>
            {
                try
                {
                    client.Connect(address, PortNumber);
                    IPAddress server = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                    AddressClientConnectedTo = (server.IsIPv4MappedToIPv6 ? server.MapToIPv4() : server).ToString();
                    SetStatus(SocketStatus.SOCKET_STATUS_CONNECTED);
                }
                catch (Exception)
                {
                    SetStatus(SocketStatus.SOCKET_STATUS_CONNECT_FAILED);
                }
                Host.Raise(() => callback(this));
            });
        }

        public void ReceiveDataAsync(TCPClientReceiveCallback callback)
        {
            Task.Run(() =>
            {
                int count = ReceiveData();
                Host.Raise(() => callback(this, count));
            });
        }

        /// <summary>
        /// Waits for data; 0 once the connection is closed from either side.
        /// </summary>
        public int ReceiveData()
        {
            try
            {
                return client.GetStream().Read(IncomingDataBuffer, 0, IncomingDataBuffer.Length);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void SendDataAsync(byte[] data, int count, TCPClientSendCallback callback)
        {
            client.GetStream().Write(data, 0, count);
            Task.Run(() => Host.Raise(() => callback(this, count)));
        }

        public void DisconnectFromServer()
        {
            ClientStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            client.Close();
            SetStatus(SocketStatus.SOCKET_STATUS_NO_CONNECT);
        }

        /// <summary>
        /// Closes the socket in whatever state it is, with no status change reported.
        /// </summary>
        public void Dispose()
        {
            ClientStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            client.Close();
        }

        void SetStatus(SocketStatus status)
        {
            ClientStatus = status;
            Host.Raise(() => SocketStatusChange?.Invoke(this, status));
        }
    }
}
