/*
 * Each test runs in a fresh temporary folder set as the current directory, with NVRAM/IrDrivers
 * holding two plain-text drivers and one file that is not a driver. It then builds a Rig and
 * drives both panels through the IR page, checking the port list (smart object 1), the driver list
 * (16), the command list and status text (15), and what the IR port recorded. Dispose first
 * switches back to the starting directory and then deletes the temporary folder with its files.
 */
using System;
using System.IO;
using Xunit;

namespace PD_DeviceTools.Tests
{
    /// <summary>
    /// Runs in a folder of its own with two plain text drivers in NVRAM/IrDrivers.
    /// </summary>
    public class IrTests : IDisposable
    {
        readonly string startFolder = Directory.GetCurrentDirectory();
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly Rig rig;

        public IrTests()
        {
            // This must come first, because every relative path below and in the stub's file calls
            // resolves against the current directory.
            Directory.SetCurrentDirectory(folder);
            Directory.CreateDirectory(Path.Combine("NVRAM", "IrDrivers"));
            File.WriteAllText(Path.Combine("NVRAM", "IrDrivers", "tv.ir"), "POWER\nVOL UP\n");
            File.WriteAllText(Path.Combine("NVRAM", "IrDrivers", "bluray.ir"), "PLAY\n");
            // The test at 916 expects this file to be left out of the driver list.
            File.WriteAllText(Path.Combine("NVRAM", "IrDrivers", "notes.txt"), "not a driver\n");
            rig = new Rig();
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(startFolder);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void IrPageListsTheSourcesPortsAndTheDriverFiles()
        {
            rig.XPanel.Press(10);
            rig.XPanel.Click(16, 2);
            rig.App.Press(10);

            Assert.Equal(8, rig.List(1).Length);
            Assert.Equal("IR Port 1*", rig.List(1)[0]);
            Assert.Equal(new[] { "bluray.ir", "tv.ir" }, rig.List(16));
            Assert.Equal("", rig.Text(15));
            Assert.False(rig.Bool(15));

            rig.XPanel.Type(21, "1A");
            rig.XPanel.Press(6);
            rig.XPanel.Press(3);
            rig.XPanel.Press(10);
            // After these steps the list shows only the single IR port that DmRmc100C builds for
            // the receiver at IP ID 1A.
            Assert.Equal(new[] { "IR Port 1*" }, rig.List(1));
        }

        [Fact]
        public void IrPortChoiceIsRememberedPerSourceAndButton50ListsDriversAgain()
        {
            rig.XPanel.Type(21, "1A");
            rig.XPanel.Press(6);
            rig.XPanel.Press(10);
            rig.App.Click(1, 3);
            rig.XPanel.Press(3);
            rig.XPanel.Press(10);
            rig.XPanel.Press(2);
            rig.XPanel.Press(10);

            // Port 3, clicked at 933, is still selected after the steps switch away from this
            // source and back.
            Assert.Equal("IR Port 3*", rig.List(1)[2]);
            File.WriteAllText(Path.Combine("NVRAM", "IrDrivers", "amp.ir"), "MUTE\n");
            // amp.ir appears only after button 50 lists the files again, and ordinal sorting puts
            // it first, so item 1 at 943 selects it.
            rig.XPanel.Press(50);
            Assert.Equal(new[] { "amp.ir", "bluray.ir", "tv.ir" }, rig.List(16));
            rig.XPanel.Click(16, 1);
            Assert.Equal("amp.ir - Successfully loaded to Port - 3", rig.Text(15));
        }

        [Fact]
        public void DriverClickLoadsThatFileAndListsItsCommands()
        {
            rig.XPanel.Press(10);

            rig.App.Click(16, 2);

            Assert.Equal("tv.ir - Successfully loaded to Port - 1", rig.Text(15));
            Assert.True(rig.Bool(15));
            Assert.Equal(new[] { "POWER", "VOL UP" }, rig.List(15));
            File.Delete(Path.Combine("NVRAM", "IrDrivers", "tv.ir"));
            rig.XPanel.Click(16, 2);
            // The missing file does not fail the test as an exception; it shows up only as text
            // printed to the console that Rig captures.
            Assert.Contains("FileNotFoundException", rig.Printed);
        }

        [Fact]
        public void HoldingACommandButtonPressesItUntilLetGo()
        {
            rig.XPanel.Press(10);
            rig.XPanel.Click(16, 2);

            rig.App.Hold(15, 12);
            rig.App.Release(15, 12);

            // The load entry keeps the backslash path as Directory.GetFiles built it.
            Assert.Equal(new[] { @"load NVRAM\IrDrivers\tv.ir", "press VOL UP", "release" }, rig.ControlSystem.IROutputPorts[1].Actions);
        }
    }
}
