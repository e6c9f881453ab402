// Stand-in for the COM and IR ports of the processor and of a DM-RMC, written from what
// ControlSystem.cs calls. They keep and print what the program makes them do; no hardware is
// reached. It is not the Crestron SDK.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Crestron.SimplSharpPro
{
    public delegate void ComPortDataReceivedEvent(ComPort receivingComPort, ComPortSerialDataEventArgs args);

    public class ComPortSerialDataEventArgs : EventArgs
    {
        public ComPortSerialDataEventArgs(string serialData)
        {
            SerialData = serialData;
        }

        public string SerialData { get; }
    }

    public class ComPort : GenericBase
    {
        public enum eComBaudRates
        {
            ComspecBaudRate300 = 300,
            ComspecBaudRate600 = 600,
            ComspecBaudRate1200 = 1200,
            ComspecBaudRate1800 = 1800,
            ComspecBaudRate2400 = 2400,
            ComspecBaudRate3600 = 3600,
            ComspecBaudRate4800 = 4800,
            ComspecBaudRate7200 = 7200,
            ComspecBaudRate9600 = 9600,
            ComspecBaudRate14400 = 14400,
            ComspecBaudRate19200 = 19200,
            ComspecBaudRate28800 = 28800,
            ComspecBaudRate38400 = 38400,
            ComspecBaudRate57600 = 57600,
            ComspecBaudRate115200 = 115200
        }

        public enum eComDataBits
        {
            ComspecDataBits7 = 7,
            ComspecDataBits8 = 8
        }

        public enum eComParityType
        {
            ComspecParityNone,
            ComspecParityEven,
            ComspecParityOdd,
            ComspecParityZeroStick
        }

        public enum eComStopBits
        {
            ComspecStopBits1 = 1,
            ComspecStopBits2 = 2
        }

        public enum eComProtocolType
        {
            ComspecProtocolRS232
        }

        public enum eComHardwareHandshakeType
        {
            ComspecHardwareHandshakeNone
        }

        public enum eComSoftwareHandshakeType
        {
            ComspecSoftwareHandshakeNone
        }

        readonly string name;

        public ComPort(uint number, string name)
            : base(number, null)
        {
            this.name = name;
        }

        public event ComPortDataReceivedEvent SerialDataReceived;

        /// <summary>
        /// Baud rate, data bits, parity and stop bits, e.g. "9600 8 None 1".
        /// </summary>
        public string Spec { get; private set; } = "not set";
        public List<string> Sent { get; } = new List<string>();

        public void SetComPortSpec(eComBaudRates baudRate, eComDataBits dataBits, eComParityType parity, eComStopBits stopBits, eComProtocolType protocol, eComHardwareHandshakeType hardwareHandshake, eComSoftwareHandshakeType softwareHandshake, bool reportCtsChanges)
        {
            Spec = (int)baudRate + " " + (int)dataBits + " " + parity.ToString().Substring("ComspecParity".Length) + " " + (int)stopBits;
        }

        public void Send(string data)
        {
            Sent.Add(data);
            Console.WriteLine("{0} sent at {1}: {2}", name, Spec, Host.Printable(data));
        }

        /// <summary>
        /// The device's side: data arrives on the port.
        /// </summary>
        public void SimulateReceive(string data)
        {
            Host.Raise(() => SerialDataReceived?.Invoke(this, new ComPortSerialDataEventArgs(data)));
        }
    }

    /// <summary>
    /// A real .ir driver is a compiled file that this stand-in does not read: it reads a plain
    /// text driver, one command name a line.
    /// </summary>
    public class IROutputPort : GenericBase
    {
        readonly string name;
        string[] commands = new string[0];

        public IROutputPort(uint number, string name)
            : base(number, null)
        {
            this.name = name;
        }

        /// <summary>
        /// What the port did, e.g. "press POWER", "release".
        /// </summary>
        public List<string> Actions { get; } = new List<string>();

        public void LoadIRDriver(string path)
        {
            commands = File.ReadAllLines(Crestron.SimplSharp.CrestronIO.Directory.LocalPath(path)).Select(line => line.Trim()).Where(line => line != "").ToArray();
            Record("load " + path);
        }

        public void UnloadAllIRDrivers()
        {
            commands = new string[0];
        }

        public string[] AvailableIRCmds()
        {
            return (string[])commands.Clone();
        }

        public void Press(string command)
        {
            Record("press " + command);
        }

        public void Release()
        {
            Record("release");
        }

        void Record(string action)
        {
            Actions.Add(action);
            Console.WriteLine("{0} {1}", name, action);
        }
    }
}
