// Does the processor's part on the stand-in host in stubs/: builds ControlSystem, starts it,
// brings both panels online, prints every write to the XPanel, and reads typed lines until the
// input ends (the README lists them).
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.DeviceSupport;
using Crestron.SimplSharpPro.DM.Endpoints.Receivers;
using PD_DeviceTools;

ControlSystem controlSystem = new ControlSystem();
TouchPanel xPanel = (TouchPanel)controlSystem.Devices[0x03];
xPanel.Written += write => Console.WriteLine("XPanel " + write.Replace("\r", "\\r"));
controlSystem.InitializeSystem();
xPanel.SetOnline(true);
controlSystem.Devices[0x04].SetOnline(true);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 3);
    try
    {
        switch (words[0])
        {
            case "press": xPanel.Press(uint.Parse(words[1])); break;
            case "text": xPanel.Type(uint.Parse(words[1]), words.Length > 2 ? words[2] : ""); break;
            case "click": xPanel.Click(uint.Parse(words[1]), ushort.Parse(words[2])); break;
            case "hold": xPanel.Hold(uint.Parse(words[1]), uint.Parse(words[2])); break;
            case "release": xPanel.Release(uint.Parse(words[1]), uint.Parse(words[2])); break;
            case "rx": Port(words[1]).SimulateReceive(Regex.Unescape(words[2])); break;
            case "online": Device(words[1]).SetOnline(true); break;
            case "offline": Device(words[1]).SetOnline(false); break;
            default: CrestronConsole.RunCommand(line); break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine("Could not run \"" + line + "\": " + ex.Message);
    }
}

// "2" is the processor's COM 2; "1A:1" is COM 1 of the DM-RMC at IP ID 1A.
ComPort Port(string name)
{
    string[] parts = name.Split(':');
    if (parts.Length == 1)
        return controlSystem.ComPorts[uint.Parse(parts[0])];
    return ((DmRmc100C)Device(parts[0])).ComPorts[uint.Parse(parts[1])];
}

GenericBase Device(string ipId)
{
    return controlSystem.Devices[uint.Parse(ipId, NumberStyles.HexNumber)];
}
