/*
 * Tests the program's TCP client against a real loopback listener that each test owns. Connect
 * types the address on join 40 and the port on join 41, then presses 101 on the App. It waits for
 * the accepted server-side socket and for join 101 to go high. The tests then check the send path
 * on joins 42 and 52, the receive log on join 43, and each way the connection can end. xUnit
 * builds a new instance per test, so each test has its own listener and Rig.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace PD_DeviceTools.Tests
{
    /// <summary>
    /// The program connects as a client to a listener on 127.0.0.1 that the test starts.
    /// </summary>
    public class TcpTests : IDisposable
    {
        const string Time = @" - \d\d:\d\d:\d\d\.\d{3}ms\r";
        /// <summary>
        /// Port 0 makes the OS pick a free port, read back through Port after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Rig rig = new Rig();

        public TcpTests()
        {
            listener.Start();
        }

        int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        /// <summary>
        /// The accept is started after the press, but the listener's backlog holds the pending
        /// connection. The 5 second waits keep a failed connect from hanging the test.
        /// </summary>
        TcpClient Connect()
        {
            rig.XPanel.Type(40, "127.0.0.1");
            rig.XPanel.Type(41, Port.ToString());
            rig.App.Press(101);
            Task<TcpClient> accept = listener.AcceptTcpClientAsync();
            Assert.True(accept.Wait(5000));
            Rig.WaitFor(() => rig.Bool(101));
            return accept.Result;
        }

        [Fact]
        public void ConnectShowsTheServerAndARefusedOrBadPortTurnsItOff()
        {
            using (Connect())
            {
                Assert.Equal("TCP/IP Client Connected to - 127.0.0.1 on port - " + Port, rig.Text(10));

                // A listener is started and stopped only to get a port that refuses connections.
                // Connecting there must clear join 101 and string 10.
                TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                rig.XPanel.Type(41, ((IPEndPoint)closed.LocalEndpoint).Port.ToString());
                closed.Stop();
                rig.XPanel.Press(101);
                Rig.WaitFor(() => !rig.Bool(101) && rig.Text(10) == "");
            }

            // A non-numeric port prints a failure message to the console.
            rig.XPanel.Type(41, "abc");
            rig.XPanel.Press(101);
            Assert.Contains("TCP/IP Client connection failure", rig.Printed);
        }

        [Fact]
        public void SendPutsTheEscapedBytesOnTheWire()
        {
            using (TcpClient server = Connect())
            {
                // The escapes become 0x0D and 0x81. The expected five bytes show that 0x81 goes
                // out as one raw byte.
                rig.XPanel.Type(42, @"PWR\x0D\x81");
                rig.XPanel.Press(52);

                byte[] received = new byte[5];
                server.ReceiveTimeout = 5000;
                // Read may return fewer bytes than asked, so the loop keeps reading until all five
                // arrive.
                for (int count = 0; count < 5;)
                    count += server.GetStream().Read(received, count, 5 - count);
                Assert.Equal(new byte[] { 0x50, 0x57, 0x52, 0x0D, 0x81 }, received);
            }
        }

        [Fact]
        public void ReceiveLogShowsTextOrHexUntilClearedAndTheServerClosingEndsIt()
        {
            using (TcpClient server = Connect())
            {
                // In text mode, \r and the non-ASCII 0xFF both appear as escapes in the log.
                server.GetStream().Write(new byte[] { 0x4F, 0x4B, 0x0D, 0xFF });
                Rig.WaitFor(() => rig.Text(43).Length > 0);
                rig.XPanel.Press(81);
                server.GetStream().Write(new byte[] { 0x41 });
                Rig.WaitFor(() => rig.Text(43).Contains("x41"));

                Assert.Matches(@"^RX\$ - OK\\x0D\\xFF" + Time + @"RX\$ - \\x41" + Time + "$", rig.Text(43));
                // Join 103 clears the TCP log, kept apart from the serial log on 31.
                rig.XPanel.Press(103);
                Assert.Equal("", rig.Text(43));
            }
            // Disposing the server socket closes the connection, which must turn join 101 off and
            // clear string 10.
            Rig.WaitFor(() => !rig.Bool(101) && rig.Text(10) == "");
        }

        [Fact]
        public void Button102Disconnects()
        {
            using (TcpClient server = Connect())
            {
                rig.XPanel.Press(102);

                Assert.False(rig.Bool(101));
                Assert.Equal("", rig.Text(10));
                server.ReceiveTimeout = 5000;
                // Read returning 0 means the program closed its side after button 102.
                Assert.Equal(0, server.GetStream().Read(new byte[1], 0, 1));
            }
        }
    }
}
