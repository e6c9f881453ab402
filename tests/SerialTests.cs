/*
 * Tests drive a Rig through both panels, the XPanel and the App, and check the serial side of the
 * program. Typing an IP ID on join 21 and pressing 6 creates a DM-RMC-100-C on the control system,
 * and list 20 picks one of the processor's COM ports. Each test reads back panel joins, the ports'
 * sent text and spec, and the receive log on string join 31. The log lines are matched against the
 * timestamp pattern in Time.
 */
using System.Linq;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.DM.Endpoints.Receivers;
using Xunit;

namespace PD_DeviceTools.Tests
{
    public class SerialTests
    {
        /// <summary>
        /// Each log entry ends with " - " and a time such as 12:03:45.120ms plus a carriage return,
        /// so anchored patterns with Time also count the entries.
        /// </summary>
        const string Time = @" - \d\d:\d\d:\d\d\.\d{3}ms\r";

        /// <summary>
        /// Both presses come from different panels, so the IP ID typed on the XPanel is shared
        /// state that the App's button 6 acts on.
        /// </summary>
        static Rig WithRmc(string ipId)
        {
            Rig rig = new Rig();
            rig.XPanel.Type(21, ipId);
            rig.App.Press(6);
            return rig;
        }

        [Fact]
        public void RmcRegistersAtTheTypedHexIpIdWithItsComPortLogged()
        {
            Rig rig = WithRmc("FD");

            DmRmc100C rmc = (DmRmc100C)rig.ControlSystem.Devices[0xFD];
            Assert.True(rmc.Registered);
            Assert.False(rig.Bool(4));
            // The last two writes show bool 5 going high and then low: a pulse that follows
            // registering.
            Assert.Equal(new[] { "bool 5 = True", "bool 5 = False" }, rig.Writes.GetRange(rig.Writes.Count - 2, 2));
            Assert.Equal("DM-RMC at IP ID FD is Offline", rig.Text(2));
            Assert.True(rmc.ComPorts[1].Registered);
            rmc.ComPorts[1].SimulateReceive("hi");
            // RX$ on the COM port of the RMC lands in the same log as the processor ports.
            Assert.Matches("^RX\\$ - hi" + Time + "$", rig.Text(31));
        }

        [Theory]
        [InlineData("FE")]
        [InlineData("zz")]
        public void RmcIpIdOutsideTheRangeOrNotHexLightsJoin4(string ipId)
        {
            Rig rig = WithRmc(ipId);

            Assert.True(rig.Bool(4));
            Assert.DoesNotContain(rig.ControlSystem.Devices.Values, device => device is DmRmc100C);
        }

        [Fact]
        public void RmcOnlineStatusShowsOnString2()
        {
            Rig rig = WithRmc("1A");

            rig.ControlSystem.Devices[0x1A].SetOnline(true);
            Assert.Equal("DM-RMC at IP ID 1A is Online", rig.Text(2));
            rig.ControlSystem.Devices[0x1A].SetOnline(false);
            Assert.Equal("DM-RMC at IP ID 1A is Offline", rig.Text(2));
        }

        [Fact]
        public void SourceButtonsAndButton11PickTheRmcOrTheProcessorPort()
        {
            Rig rig = WithRmc("1A");
            ComPort rmcPort = ((DmRmc100C)rig.ControlSystem.Devices[0x1A]).ComPorts[1];
            // COM 2 is selected first, so pressing 2 and then 11 must fall back to that processor
            // port rather than to the RMC.
            rig.XPanel.Click(20, 2);
            rig.XPanel.Type(30, "A");

            rig.App.Press(3);
            rig.App.Press(11);
            rig.XPanel.Press(30);
            rig.App.Press(2);
            rig.App.Press(11);
            rig.XPanel.Press(30);

            Assert.Equal(new[] { "A" }, rmcPort.Sent);
            // The RMC port gets the same default spec that processor ports get.
            Assert.Equal("9600 8 None 1", rmcPort.Spec);
            Assert.Equal(new[] { "A" }, rig.ControlSystem.ComPorts[2].Sent);
        }

        [Fact]
        public void ComListItemRegistersSelectsAndWiresThatPortOnce()
        {
            Rig rig = new Rig();

            rig.XPanel.Click(20, 3);
            // The XPanel clicks COM 3, then the App clicks COM 2. The list then marks COM 2 with
            // an asterisk on both panels, and join 19 goes high.
            rig.App.Click(20, 2);

            Assert.True(rig.ControlSystem.ComPorts[2].Registered);
            Assert.Equal("9600 8 None 1", rig.ControlSystem.ComPorts[2].Spec);
            Assert.Equal(new[] { "COM 1", "COM 2*", "COM 3" }, rig.List(20));
            Assert.True(rig.Bool(19));
            // COM 3 is now clicked a second time. The anchored pattern requires exactly one log
            // entry, so a second click must not attach a second receive handler.
            rig.XPanel.Click(20, 3);
            rig.ControlSystem.ComPorts[3].SimulateReceive("x");
            Assert.Matches("^RX\\$ - x" + Time + "$", rig.Text(31));
        }

        [Fact]
        public void SettingsGroupsAreExclusiveAndButton48AppliesThem()
        {
            Rig rig = new Rig();
            rig.XPanel.Click(20, 1);

            foreach (uint join in new uint[] { 63, 40, 42, 47 })
                rig.XPanel.Press(join);

            // The four presses replace the start defaults 41, 44, 46 and 69 in their groups. Only
            // the pressed joins stay lit, one per group.
            Assert.Equal(new uint[] { 40, 42, 47, 63 }, new uint[] { 40, 41, 42, 43, 44, 45, 46, 47, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75 }.Where(rig.Bool));
            // Picking settings alone leaves the port at its old spec until 48 applies them.
            Assert.Equal("9600 8 None 1", rig.ControlSystem.ComPorts[1].Spec);
            rig.XPanel.Press(48);
            Assert.Equal("1200 7 Even 2", rig.ControlSystem.ComPorts[1].Spec);
            // Join 19 drops after applying, rises on 36 and drops again on 7.
            Assert.False(rig.Bool(19));
            rig.XPanel.Press(36);
            Assert.True(rig.Bool(19));
            rig.XPanel.Press(7);
            Assert.False(rig.Bool(19));
        }

        [Fact]
        public void SendTurnsEachTwoDigitHexEscapeIntoOneByte()
        {
            Rig rig = new Rig();
            rig.XPanel.Click(20, 1);

            // Each \x escape takes exactly two hex digits. So \x0D becomes a carriage return, the
            // following 1 stays literal, and \xff becomes the single char U+00FF.
            rig.XPanel.Type(30, @"PWR\x0D1\xff");
            rig.XPanel.Press(30);

            Assert.Equal(new[] { "PWR\r1\u00ff" }, rig.ControlSystem.ComPorts[1].Sent);
        }

        [Fact]
        public void SendWithNoPortOrABadEscapePrintsTheException()
        {
            Rig rig = new Rig();

            // With no COM port selected, sending prints a NullReferenceException instead of
            // sending.
            rig.XPanel.Type(30, "PWR");
            rig.XPanel.Press(30);
            Assert.Contains("NullReferenceException", rig.Printed);

            rig.XPanel.Click(20, 1);
            // \xZZ is not hex, so a FormatException is printed and nothing reaches COM 1.
            rig.XPanel.Type(30, @"A\xZZ");
            rig.XPanel.Press(30);
            Assert.Contains("FormatException", rig.Printed);
            Assert.Empty(rig.ControlSystem.ComPorts[1].Sent);
        }

        [Fact]
        public void ReceiveLogShowsTextOrHexUntilCleared()
        {
            Rig rig = new Rig();
            rig.XPanel.Click(20, 1);
            ComPort port = rig.ControlSystem.ComPorts[1];

            // Text mode is the default, and in it control characters are shown as escapes, so
            // "OK\r" logs as OK\x0D. Pressing 81 switches to hex, so "A" logs as \x41; the App's
            // 82 switches back.
            port.SimulateReceive("OK\r");
            rig.XPanel.Press(81);
            port.SimulateReceive("A");
            rig.App.Press(82);
            port.SimulateReceive("B");

            Assert.Matches(@"^RX\$ - OK\\x0D" + Time + @"RX\$ - \\x41" + Time + @"RX\$ - B" + Time + "$", rig.Text(31));
            // Join 35 clears the log to an empty string.
            rig.XPanel.Press(35);
            Assert.Equal("", rig.Text(31));
        }
    }
}
