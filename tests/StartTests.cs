/*
 * Checks what the program shows right after starting, its online pulse, and the "debug" console
 * command. Every check goes through a fresh Rig.
 */
using Crestron.SimplSharp;
using Xunit;

namespace PD_DeviceTools.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheDefaultsOnBothPanels()
        {
            Rig rig = new Rig();

            Assert.Equal("", rig.Text(16));
            // Defaults: joins 41, 44, 46 and 69 in the serial settings groups, and join 82 for
            // text mode, are lit; the TCP connect join 101 starts low.
            foreach (uint join in new uint[] { 69, 41, 44, 46, 82 })
                Assert.True(rig.Bool(join), "join " + join);
            Assert.False(rig.Bool(101));
            Assert.Equal(new[] { "COM 1", "COM 2", "COM 3" }, rig.List(20));
            // String join 1 shows the controller's own prompt.
            Assert.Equal(rig.ControlSystem.ControllerPrompt, rig.Text(1));
        }

        [Fact]
        public void APanelComingOnlinePulsesJoin1()
        {
            Rig rig = new Rig();

            rig.App.SetOnline(true);

            // A panel coming online pulses bool 1 high and then low as its last two writes.
            Assert.Equal(new[] { "bool 1 = True", "bool 1 = False" }, rig.Writes.GetRange(rig.Writes.Count - 2, 2));
        }

        [Fact]
        public void DebugCommandTurnsDebugPrintOnAndOff()
        {
            Rig rig = new Rig();

            // With debug on, typing an IP ID prints it. After "debug off" the second ID, 1B,
            // prints nothing, and any other argument prints the usage line.
            CrestronConsole.RunCommand("debug on");
            rig.XPanel.Type(21, "1A");
            CrestronConsole.RunCommand("debug off");
            rig.XPanel.Type(21, "1B");
            CrestronConsole.RunCommand("debug maybe");

            Assert.Equal("Console debugging turned on\nRMC IP ID = 1A\nConsole debugging turned off\nIncorrect argument for debugging command, use on or off\n", rig.Printed);
        }
    }
}
