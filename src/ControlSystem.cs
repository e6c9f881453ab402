/*
 * Runs a panel-driven tool on a Crestron processor for sending IR commands, serial strings and TCP
 * strings to devices, and for showing their replies. Two panels, an XPanel at IPID 0x03 and a
 * Crestron App at 0x04, get the same handlers, and every write to them goes through the Set
 * helpers, which update both panels alike. Typed text and button presses arrive in
 * panel_SigChange, which stores strings and acts on presses; clicks on list SmartObjects 1, 15, 16
 * and 20 go to their own handlers. The useRmc flag sends IR and COM actions either to the
 * processor's own ports or to a DmRmc100C registered at a typed IP ID. Serial and TCP replies are
 * shown as text or hex, time-stamped and appended to a log string that is pushed to the panels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
using Crestron.SimplSharpPro;                       				// For Basic SIMPL#Pro classes
using Crestron.SimplSharpPro.CrestronThread;        				// For Threading
using Crestron.SimplSharpPro.Diagnostics;		    				// For System Monitor Access
using Crestron.SimplSharpPro.DeviceSupport;                         // For Generic Device Support
using Crestron.SimplSharpPro.UI;
using Crestron.SimplSharpPro.DM;
using Crestron.SimplSharpPro.DM.Endpoints;
using Crestron.SimplSharpPro.DM.Endpoints.Receivers;
using Crestron.SimplSharpPro.Fusion;
using Crestron.SimplSharp.CrestronSockets;

namespace PD_DeviceTools
{
    /// <summary>
    /// The framework builds this class and then calls InitializeSystem; the inherited ComPorts and
    /// IROutputPorts collections are the processor's own ports, used whenever useRmc is false.
    /// </summary>
    public class ControlSystem : CrestronControlSystem
    {
        /// <summary>
        /// Both panels carry the same joins and SmartObject IDs, so every output is written to both
        /// through the Set helpers.
        /// </summary>
        readonly XpanelForSmartGraphics xPanel;
        readonly CrestronApp iPadApp;

        /// <summary>
        /// Read from ControllerPrompt in InitializeSystem and shown on string join 1.
        /// </summary>
        string processorName;

        /// <summary>
        /// The last IR port clicked for each source is kept apart from the other, so pressing join
        /// 10 after a source switch reselects that source's own port.
        /// </summary>
        ushort processorIrPort;
        /// <summary>
        /// Set only by a COM list click; while it is 0, pressing join 11 in processor mode returns
        /// without selecting a port.
        /// </summary>
        ushort processorComPort;
        /// <summary>
        /// Replaced by each successful press of join 6; stays null until the first one, and every
        /// RMC branch checks for null first.
        /// </summary>
        DmRmc100C Rmc;
        /// <summary>
        /// Raw text from string join 21, parsed as hex, so "1F" means IP ID 31.
        /// </summary>
        string RmcIpid;
        ushort rmcIrPort;
        /// <summary>
        /// The IR port that driver loads, Press and Release act on; it stays null until
        /// SelectIrPort runs from join 10 or an IR port list click.
        /// </summary>
        IROutputPort currentIr;

        /// <summary>
        /// File names without the folder prefix, in the order shown in SmartObject 16; list item n
        /// maps to index n - 1.
        /// </summary>
        readonly List<string> driverFilesInDirectory;
        /// <summary>
        /// Commands of the last loaded driver; SmartObject 15 item n shows commandList[n - 1].
        /// </summary>
        string[] commandList;

        /// <summary>
        /// The port that join 30 sends through and that SetComPortSpecs configures; it is either a
        /// processor port or the RMC's COM port 1.
        /// </summary>
        ComPort CurrentComPort;
        /// <summary>
        /// Starts null; string concatenation treats null as empty, so the first received chunk
        /// still forms a valid log.
        /// </summary>
        string comPortRx;
        string comPortTx;
        /// <summary>
        /// These four settings are changed only in the fields by the panel buttons, and reach the
        /// port only when SetComPortSpecs runs.
        /// </summary>
        ComPort.eComBaudRates ComBaudRate;
        ComPort.eComDataBits ComDataBits;
        ComPort.eComParityType ComParityType;
        ComPort.eComStopBits ComStopBits;

        /// <summary>
        /// Replaced on every press of join 101; the receive callback compares against this field to
        /// tell the current client from an older one.
        /// </summary>
        TCPClient tcpClient;
        /// <summary>
        /// Accumulated reply log for string join 43, cleared by join 103; like comPortRx, it starts
        /// null and is treated as empty by the first append.
        /// </summary>
        string TcpRx;
        string TcpTx;
        string TcpIp;
        string TcpPort;

        /// <summary>
        /// Set by joins 2 and 3; it decides whether IR lists, IR port selection and join 11 use the
        /// RMC or the processor.
        /// </summary>
        bool useRmc;
        bool EnableConsoleDebugging = false;
        bool displayHex;
        /// <summary>
        /// Written once in the constructor; InitializeSystem skips all setup when it is false.
        /// </summary>
        bool panelsReady;

        /// <summary>
        /// Builds the two mirrored panels, wires the same handlers on both and registers them.
        /// The console command "debug" turns DebugPrint on and off.
        /// </summary>
        public ControlSystem()
            : base()
        {
            // Built before any handler is wired, since RefreshIrDriverList clears and refills this
            // list.
            driverFilesInDirectory = new List<string>();

            // SmartObject 1 lists IR ports, 15 IR commands, 16 IR driver files and 20 COM ports;
            // the same IDs are wired on the app below.
            xPanel = new XpanelForSmartGraphics(0x03, this);
            xPanel.SigChange += new SigEventHandler(panel_SigChange);
            xPanel.OnlineStatusChange += new OnlineStatusChangeEventHandler(panel_OnlineStatusChange);
            xPanel.SmartObjects[1].SigChange += new SmartObjectSigChangeEventHandler(irPortList_SigChange);
            xPanel.SmartObjects[15].SigChange += new SmartObjectSigChangeEventHandler(irCommandList_SigChange);
            xPanel.SmartObjects[16].SigChange += new SmartObjectSigChangeEventHandler(irDriverList_SigChange);
            xPanel.SmartObjects[20].SigChange += new SmartObjectSigChangeEventHandler(comPortList_SigChange);

            iPadApp = new CrestronApp(0x04, this);
            iPadApp.SigChange += new SigEventHandler(panel_SigChange);
            iPadApp.OnlineStatusChange += new OnlineStatusChangeEventHandler(panel_OnlineStatusChange);
            iPadApp.SmartObjects[1].SigChange += new SmartObjectSigChangeEventHandler(irPortList_SigChange);
            iPadApp.SmartObjects[15].SigChange += new SmartObjectSigChangeEventHandler(irCommandList_SigChange);
            iPadApp.SmartObjects[16].SigChange += new SmartObjectSigChangeEventHandler(irDriverList_SigChange);
            iPadApp.SmartObjects[20].SigChange += new SmartObjectSigChangeEventHandler(comPortList_SigChange);

            // A failed registration is only logged; panelsReady below then stops InitializeSystem
            // from setting defaults.
            if (xPanel.Register() != eDeviceRegistrationUnRegistrationResponse.Success)
                ErrorLog.Error("XPanel failed registration. Cause: {0}", xPanel.DeviceRegistrationFailureReason);
            if (iPadApp.Register() != eDeviceRegistrationUnRegistrationResponse.Success)
                ErrorLog.Error("Crestron App failed registration. Cause: {0}", iPadApp.DeviceRegistrationFailureReason);
            // Both panels must be registered, because every Set helper writes to both.
            panelsReady = xPanel.Registered && iPadApp.Registered;

            // Takes the text after "debug", so "debug on" and "debug off" are the only accepted
            // arguments.
            CrestronConsole.AddNewConsoleCommand(SetConsoleDebugging, "debug", "Turns console debugging on or off: debug on|off");
        }

        public override void InitializeSystem()
        {
            // Setup runs only when the constructor registered both panels (panelsReady).
            if (panelsReady)
            {
                base.InitializeSystem();

                // Ports are 1-based, so port 1 is the first IR output on either source.
                rmcIrPort = 1;
                processorIrPort = 1;

                // Clears the driver status text before any driver is loaded.
                SetStringSigAction(16, "");

                // Each default setting is paired with its button join being raised: 69 for 9600
                // baud, 41 for 8 data bits, 44 for no parity and 46 for one stop bit. These match
                // the joins that the press handlers use for the same settings.
                ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate9600;
                SetBoolSigAction(69, true);
                ComDataBits = ComPort.eComDataBits.ComspecDataBits8;
                SetBoolSigAction(41, true);
                ComParityType = ComPort.eComParityType.ComspecParityNone;
                SetBoolSigAction(44, true);
                ComStopBits = ComPort.eComStopBits.ComspecStopBits1;
                SetBoolSigAction(46, true);

                // Fills SmartObject 20 with one entry per processor COM port, labelled "COM 1"
                // upward, so item n is ComPorts[n].
                SetSmartObjectItemCount(20, (ushort)ComPorts.Count);
                for (int i = 1; i <= ComPorts.Count; i++)
                {
                    SetSmartObjectItemText(20, i, "COM " + i);
                }

                // Replies start in text form; join 82 is the text button and 101 the TCP connected
                // state.
                displayHex = false;

                SetBoolSigAction(82, true);
                SetBoolSigAction(101, false);

                // Shows the processor's console prompt on string join 1.
                processorName = ControllerPrompt;
                SetStringSigAction(1, processorName);

                // Default TCP port until string join 41 supplies another.
                TcpPort = "23"; //Telnet Port
            }
        }


        /// <summary>
        /// Matching is exact and case-sensitive, so "ON" or an empty argument prints the usage
        /// message and leaves the flag as it was.
        /// </summary>
        void SetConsoleDebugging(string state)
        {
            if (state == "on")
            {
                EnableConsoleDebugging = true;
                CrestronConsole.PrintLine("Console debugging turned on");
            }
            else if (state == "off")
            {
                EnableConsoleDebugging = false;
                CrestronConsole.PrintLine("Console debugging turned off");
            }
            else
                CrestronConsole.PrintLine("Incorrect argument for debugging command, use on or off");
        }

        /// <summary>
        /// All DebugPrint output goes to the console only while "debug on" is set; the flag starts
        /// false.
        /// </summary>
        void DebugPrint(string message)
        {
            if (EnableConsoleDebugging)
                CrestronConsole.PrintLine(message);
        }

        /// <summary>
        /// Builds a DmRmc100C at the hex IP ID in RmcIpid, registers it and its COM port 1. Called
        /// only from join 6 after the ID has passed the range check.
        /// </summary>
        void RegisterRmc()
        {
            try
            {
                //Cleaning up the old Device for the RMC
                if (Rmc != null && !Rmc.Disposed)
                {
                    Rmc.Dispose();
                }

                // Parsed as hex, so "1F" gives IP ID 31; an unparsable value lands in the catch
                // below.
                Rmc = new DmRmc100C(uint.Parse(RmcIpid, NumberStyles.HexNumber), this);
                Rmc.Register();
                
                // On a failed registration the method returns early, so no online handler or COM
                // port is set up for this object.
                if (!Rmc.Registered)
                {
                    ErrorLog.Error("Unable to register RMC");
                    return;
                }

                CrestronConsole.PrintLine("Rmc registered at IPID {0}", RmcIpid);

                // The online handler is attached only after registration succeeds; until it first
                // fires, the status text set below reads Offline.
                Rmc.OnlineStatusChange += new OnlineStatusChangeEventHandler(Rmc_OnlineStatusChange);

                // ID.ToString("X2") formats the ID as at least two uppercase hex digits, so ID 31
                // is shown as "1F".
                SetStringSigAction(2, "DM-RMC at IP ID " + Rmc.ID.ToString("X2") + " is Offline");

                // The RMC COM port feeds the same receive handler as the processor ports, so its
                // data lands in the same log on string join 31.
                if (Rmc.ComPorts[1].Register() != eDeviceRegistrationUnRegistrationResponse.Success)
                {
                    CrestronConsole.PrintLine("Could Register RMC Com port");
                }
                else
                {
                    CrestronConsole.PrintLine("Registered RMC Com port");
                    Rmc.ComPorts[1].SerialDataReceived += ComPort_SerialDataReceived;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Error("RegisterRmc() Exception:" + ex);
                CrestronConsole.PrintLine("Set RMC IPID Exception - {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Rewrites string join 2 on each change of online state, with the ID shown as two-digit
        /// hex.
        /// </summary>
        void Rmc_OnlineStatusChange(GenericBase currentDevice, OnlineOfflineEventArgs args)
        {
            if (args.DeviceOnLine)
            {
                SetStringSigAction(2, "DM-RMC at IP ID " + Rmc.ID.ToString("X2") + " is Online");
            }
            else
            {
                SetStringSigAction(2, "DM-RMC at IP ID " + Rmc.ID.ToString("X2") + " is Offline");
            }
        }

        /// <summary>
        /// Only the online edge acts: join 1 is pulsed high and then low with 10 ms pauses. Both
        /// panels receive the pulse, whichever one came online.
        /// </summary>
        void panel_OnlineStatusChange(GenericBase currentDevice, OnlineOfflineEventArgs args)
        {
            if (args.DeviceOnLine)
            {
                CrestronEnvironment.Sleep(10);
                SetBoolSigAction(1, true);
                CrestronEnvironment.Sleep(10);
                SetBoolSigAction(1, false);
            }
        }

        /// <summary>
        /// String changes only store text for later presses. Bool changes act on rising edges only,
        /// because releases are filtered out below. Join numbers not listed fall to the default
        /// branch, which handles the baud group 61–75 and the parity group 42–45.
        /// </summary>
        void panel_SigChange(GenericBase device, SigEventArgs args)
        {
            if (args.Event == eSigEvent.StringChange)
            {
                switch (args.Sig.Number)
                {
                    case 21:
                        {
                            // Only stored here; the value is checked and used when join 6 is
                            // pressed.
                            RmcIpid = args.Sig.StringValue;
                            DebugPrint("RMC IP ID = " + RmcIpid);
                            break;
                        }
                    case 30:
                        {
                            comPortTx = args.Sig.StringValue;
                            DebugPrint("RS232 TX = " + comPortTx);
                            break;
                        }
                    case 40:
                        {
                            TcpIp = args.Sig.StringValue;
                            DebugPrint("IP Address = " + TcpIp);
                            break;
                        }
                    case 41:
                        {
                            TcpPort = args.Sig.StringValue;
                            DebugPrint("Tcp Port = " + TcpPort);
                            break;
                        }
                    case 42:
                        {
                            TcpTx = args.Sig.StringValue;
                            DebugPrint("Tcp TX = " + TcpTx);
                            break;
                        }
                }
                // Returns so that a string change is never also treated as a bool press.
                return;
            }

            // BoolValue must be true, so releases of momentary buttons do nothing here.
            if (args.Event == eSigEvent.BoolChange && args.Sig.BoolValue == true)
            {
                switch (args.Sig.Number)
                {
                    case 2:
                        {
                            useRmc = false;
                            break;
                        }
                    case 3:
                        {
                            useRmc = true;
                            break;
                        }
                    case 6:
                        {
                            try
                            {
                                // A null or non-hex ID throws here, and the catch below raises
                                // join 4 just as an out-of-range ID does.
                                uint number = uint.Parse(RmcIpid, NumberStyles.HexNumber);
                                // Only IDs 3 to 253 are accepted: "1F" (31) registers, while "02"
                                // (2) and "FE" (254) raise join 4.
                                if (number > 2 && number < 254)
                                {
                                    RegisterRmc();
                                    // On success join 4 is cleared and join 5 is pulsed high then
                                    // low.
                                    SetBoolSigAction(4, false);
                                    SetBoolSigAction(5, true);
                                    SetBoolSigAction(5, false);
                                }
                                else
                                {
                                    SetBoolSigAction(4, true);
                                }
                            }
                            catch
                            {
                                SetBoolSigAction(4, true);
                            }
                            break;
                        }
                    case 7:
                        {
                            SetBoolSigAction(19, false);
                            break;
                        }
                    case 10:
                        {
                            // Clears the driver status before the port list is rebuilt, because a
                            // new port selection makes the loaded driver's status stale.
                            SetStringSigAction(15, "");
                            SetBoolSigAction(15, false);
                            // The list is built from whichever source useRmc names. In RMC mode
                            // with no RMC registered yet, the IR list is left as it was.
                            if (useRmc == true)
                            {
                                if (Rmc != null)
                                {
                                    SetSmartObjectItemCount(1, (ushort)Rmc.IROutputPorts.Count);
                                    for (int i = 1; i <= Rmc.IROutputPorts.Count; i++)
                                    {
                                        SetSmartObjectItemText(1, i, "IR Port " + i);
                                    }
                                    // Reselects the port last clicked for this source, which also
                                    // sets currentIr.
                                    SelectIrPort(rmcIrPort);
                                }
                            }
                            else
                            {
                                SetSmartObjectItemCount(1, (ushort)IROutputPorts.Count);
                                for (int i = 1; i <= IROutputPorts.Count; i++)
                                {
                                    SetSmartObjectItemText(1, i, "IR Port " + i);
                                }
                                SelectIrPort(processorIrPort);
                            }
                            // The driver file list is reread on every press, whichever source was
                            // used.
                            RefreshIrDriverList();
                            break;
                        }

                    case 11:
                        {
                            if (useRmc == true)
                            {
                                // Switching to the RMC port applies the current serial fields at
                                // once, but only when CurrentComPort is not already that port.
                                if (Rmc != null && CurrentComPort != Rmc.ComPorts[1])
                                {
                                    CurrentComPort = Rmc.ComPorts[1];
                                    SetComPortSpecs();
                                }
                            }
                            else
                            {
                                // processorComPort is unsigned, so this fires only while it is 0,
                                // that is, before any COM list click.
                                if (processorComPort <= 0)
                                    return;
                                SelectComPort(processorComPort);
                            }
                            break;
                        }
                    case 12:
                        {
                            break;
                        }
                    case 30:
                        {
                            try
                            {
                                if (comPortTx != null)
                                {
                                    // Turns "\xNN" sequences into single characters; for example
                                    // "PWR\x0D" becomes "PWR" followed by a carriage return. A
                                    // malformed sequence throws and is printed by the catch below.
                                    string comData = ParseHexEscapes(comPortTx);

                                    DebugPrint("COM TX: " + ToPrintableString(comData));

                                    // Sends through whichever port was last selected by join 11 or
                                    // the COM list.
                                    CurrentComPort.Send(comData);
                                }
                            }
                            catch (Exception ee)
                            {
                                CrestronConsole.PrintLine(ee.ToString());
                            }
                            break;
                        }
                    case 35:
                        {
                            // Clears both the stored log and its display, so later replies start a
                            // fresh log.
                            comPortRx = "";
                            SetStringSigAction(31, "");
                            break;
                        }
                    case 36:
                        {
                            // Join 19 is raised here and on a registered COM list click, and
                            // cleared by joins 7 and 48.
                            SetBoolSigAction(19, true);
                            break;
                        }
                    case 50:
                        {
                            RefreshIrDriverList();
                            break;
                        }
                    // Data bits are a two-button group: 40 for 7 bits, 41 for 8. Only the field
                    // changes until join 48 applies it.
                    case 40:
                        {
                            SetBoolSigAction(40, true);
                            SetBoolSigAction(41, false);
                            ComDataBits = ComPort.eComDataBits.ComspecDataBits7;
                            break;
                        }
                    case 41:
                        {
                            SetBoolSigAction(40, false);
                            SetBoolSigAction(41, true);
                            ComDataBits = ComPort.eComDataBits.ComspecDataBits8;
                            break;
                        }
                    case 48:
                        {
                            // Applies the baud, data bit, parity and stop bit fields to
                            // CurrentComPort, then clears join 19.
                            SetComPortSpecs();
                            SetBoolSigAction(19, false);
                            break;
                        }
                    case 46:
                        {
                            // Stop bits are a two-button group like data bits: 46 for one, 47 for
                            // two.
                            SetBoolSigAction(46, true); //ComStopBits1
                            SetBoolSigAction(47, false);
                            ComStopBits = ComPort.eComStopBits.ComspecStopBits1;
                            break;
                        }
                    case 47:
                        {
                            SetBoolSigAction(46, false); //ComStopBits2
                            SetBoolSigAction(47, true);
                            ComStopBits = ComPort.eComStopBits.ComspecStopBits2;
                            break;
                        }
                    // Joins 81 and 82 pick hex or text display of later replies; lines already in
                    // the logs keep the form they were written in.
                    case 81:
                        {
                            displayHex = true;
                            SetBoolSigAction(81, true);
                            SetBoolSigAction(82, false);
                            break;
                        }
                    case 82:
                        {
                            displayHex = false;
                            SetBoolSigAction(81, false);
                            SetBoolSigAction(82, true);
                            break;
                        }
                    case 101:
                        {
                            try
                            {
                                // The port is parsed before the old client is let go, so an
                                // invalid port text leaves the existing client in place and goes
                                // to the catch.
                                int portNum = int.Parse(TcpPort);
                                // A new client is made on every connect press. The earlier
                                // client is let go first, so it no longer writes to the panels.
                                if (tcpClient != null)
                                {
                                    tcpClient.SocketStatusChange -= Client_SocketStatusChange;
                                    tcpClient.Dispose();
                                }
                                // The client is created with the typed address and port; the
                                // connect below runs asynchronously and reports through
                                // TcpConnectionCallback.
                                tcpClient = new TCPClient(TcpIp, portNum, 10000);
                                tcpClient.SocketStatusChange += new TCPClientSocketStatusChangeEventHandler(Client_SocketStatusChange);
                                // The socket status handler drives join 101 and string join 10,
                                // while the callback starts receiving.
                                tcpClient.ConnectToServerAsync(TcpConnectionCallback);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.Error("TCP/IP Client connection failure = {0}", ex.ToString());
                                CrestronConsole.PrintLine("TCP/IP Client connection failure = {0}. Make sure your IP Address and Port number are valid", ex.ToString());
                            }
                            break;
                        }
                    case 102:
                        {
                            try
                            {
                                // Disconnects only while connected; TcpConnectionDisconnect
                                // catches and prints its own errors.
                                TcpConnectionDisconnect();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.Error("Could not disconnect {0} due to {1}", tcpClient.AddressClientConnectedTo, ex.ToString());
                                CrestronConsole.PrintLine("Could not disconnect {0} due to {1}", tcpClient.AddressClientConnectedTo, ex.ToString());
                            }
                            
                            break;
                        }
                    case 103:
                        {
                            // Clears the TCP reply log and its display.
                            TcpRx = "";
                            SetStringSigAction(43, "");
                            break;
                        }
                    case 52:
                        {
                            try
                            {
                                if (TcpTx != null)
                                {
                                    string tcpData = ParseHexEscapes(TcpTx);

                                    DebugPrint("TCP TX: " + tcpData);

                                    // When the client is not connected nothing is sent and no
                                    // message is shown.
                                    if (tcpClient.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                                    {
                                        // Each sent character is encoded as ISO-8859-1, so values
                                        // from "\x80" to "\xFF" produced by ParseHexEscapes are sent
                                        // as the raw byte.
                                        byte[] bytes = System.Text.Encoding.GetEncoding(28591).GetBytes(tcpData);
                                        tcpClient.SendDataAsync(bytes, bytes.Length, SendTcpCallback);
                                    }
                                }
                            }
                            catch (Exception ee)
                            {
                                CrestronConsole.PrintLine(ee.ToString());
                            }
                            break;
                        }
                    default:
                        {
                            // Baud buttons form a radio group: all of 61–75 are cleared and only
                            // the pressed one is raised. For example, pressing 64 sets 1800 baud;
                            // the port is not changed until join 48 is pressed.
                            if (args.Sig.Number >= 61 && args.Sig.Number <= 75)
                            {
                                for (ushort i = 61; i <= 75; i++)
                                {
                                    SetBoolSigAction(i, false);
                                }
                                SetBoolSigAction(args.Sig.Number, true);

                                switch (args.Sig.Number)
                                {
                                    case 61:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate300;
                                            break;
                                        }
                                    case 62:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate600;
                                            break;
                                        }
                                    case 63:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate1200;
                                            break;
                                        }
                                    case 64:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate1800;
                                            break;
                                        }
                                    case 65:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate2400;
                                            break;
                                        }
                                    case 66:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate3600;
                                            break;
                                        }
                                    case 67:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate4800;
                                            break;
                                        }
                                    case 68:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate7200;
                                            break;
                                        }
                                    case 69:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate9600;
                                            break;
                                        }
                                    case 70:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate14400;
                                            break;
                                        }
                                    case 71:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate19200;
                                            break;
                                        }
                                    case 72:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate28800;
                                            break;
                                        }
                                    case 73:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate38400;
                                            break;
                                        }
                                    case 74:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate57600;
                                            break;
                                        }
                                    case 75:
                                        {
                                            ComBaudRate = ComPort.eComBaudRates.ComspecBaudRate115200;
                                            break;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }
                                // Returns so that a baud press is not also checked against the
                                // parity range.
                                return;
                            }

                            // Parity buttons 42–45 work the same way: 42 even, 43 zero stick, 44
                            // none, 45 odd. Bool joins 42–45 are distinct from the string joins
                            // 40–42 handled above.
                            if (args.Sig.Number >= 42 && args.Sig.Number <= 45)
                            {
                                for (ushort i = 42; i <= 45; i++)
                                {
                                    SetBoolSigAction(i, false);
                                }
                                SetBoolSigAction(args.Sig.Number, true);

                                switch (args.Sig.Number)
                                {
                                    case 42:
                                        {
                                            ComParityType = ComPort.eComParityType.ComspecParityEven;
                                            break;
                                        }
                                    case 43:
                                        {
                                            ComParityType = ComPort.eComParityType.ComspecParityZeroStick;
                                            break;
                                        }
                                    case 44:
                                        {
                                            ComParityType = ComPort.eComParityType.ComspecParityNone;
                                            break;
                                        }
                                    case 45:
                                        {
                                            ComParityType = ComPort.eComParityType.ComspecParityOdd;
                                            break;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Stores the clicked 1-based item as the IR port for the current source, points currentIr
        /// at it and clears the driver status text, since the new port has no driver loaded by this
        /// tool yet.
        /// </summary>
        void irPortList_SigChange(GenericBase device, SmartObjectEventArgs args)
        {
            if (args.Event == eSigEvent.UShortChange && args.Sig.Name == "Item Clicked")
            {
                if (useRmc == true)
                {
                    rmcIrPort = args.Sig.UShortValue;
                }
                else
                {
                    processorIrPort = args.Sig.UShortValue;
                }
                SelectIrPort(args.Sig.UShortValue);
                SetStringSigAction(15,"");
                SetBoolSigAction(15, false);
            }
        }

        /// <summary>
        /// Command buttons start at sig 11, so sig 11 presses commandList[0]. Press sends the
        /// command on currentIr, and Release on the falling edge stops it. A driver must have been
        /// loaded first so that commandList and currentIr are set.
        /// </summary>
        void irCommandList_SigChange(GenericBase device, SmartObjectEventArgs args)
        {
            if (args.Event == eSigEvent.BoolChange && args.Sig.Number > 10)
            {
                if (args.Sig.BoolValue == true)
                {
                    currentIr.Press(commandList[args.Sig.Number - 11]);
                    DebugPrint("IR Press = " + commandList[args.Sig.Number - 11]);

                }
                else
                {
                    currentIr.Release();
                    DebugPrint("IR Release");
                }
            }
        }

        /// <summary>
        /// Unloads every driver on currentIr, loads the clicked file (item n is
        /// driverFilesInDirectory[n - 1]), shows a success message and rebuilds SmartObject 15 from
        /// the driver's commands. Any failure, such as no port chosen yet, is printed and leaves
        /// the lists as they were.
        /// </summary>
        void irDriverList_SigChange(GenericBase device, SmartObjectEventArgs args)
        {
            if (args.Event == eSigEvent.UShortChange && args.Sig.Name == "Item Clicked")
            {
                try
                {
                    // Unloading first leaves the port with only the newly clicked driver.
                    currentIr.UnloadAllIRDrivers();
                    currentIr.LoadIRDriver(@"NVRAM\IrDrivers\"+driverFilesInDirectory[args.Sig.UShortValue-1]);
                    SetStringSigAction(15, driverFilesInDirectory[args.Sig.UShortValue-1] + " - Successfully loaded to Port - " + currentIr.ID);
                    SetBoolSigAction(15, true);
                    // The command list is read from the port after loading, so it always matches
                    // the driver just loaded.
                    commandList = currentIr.AvailableIRCmds();
                    SetSmartObjectItemCount(15, (ushort)commandList.Length);
                    for (int i = 1; i < commandList.Length + 1; i++)
                    {
                        SetSmartObjectItemText(15, i, commandList[i - 1]);
                    }
                }
                catch (Exception ex)
                {
                    CrestronConsole.PrintLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Remembers the clicked COM port so that join 11 can reselect it later, selects it, and
        /// raises join 19 only when the port ended up registered.
        /// </summary>
        void comPortList_SigChange(GenericBase device, SmartObjectEventArgs args)
        {
            if (args.Event == eSigEvent.UShortChange && args.Sig.Name == "Item Clicked")
            {
                processorComPort = args.Sig.UShortValue;
                SelectComPort(processorComPort);
                if (CurrentComPort.Registered)
                {
                    SetBoolSigAction(19, true);
                }
            }
        }

        /// <summary>
        /// Every bool output is written to both panels with the same value, which keeps them in
        /// step.
        /// </summary>
        void SetBoolSigAction(uint join, bool value)
        {
            xPanel.BooleanInput[join].BoolValue = value;
            iPadApp.BooleanInput[join].BoolValue = value;
        }

        /// <summary>
        /// String outputs are mirrored to both panels the same way.
        /// </summary>
        void SetStringSigAction(uint join, string value)
        {
            xPanel.StringInput[join].StringValue = value;
            iPadApp.StringInput[join].StringValue = value;
        }

        /// <summary>
        /// Sets how many items a list SmartObject shows, on both panels; the item text is set
        /// separately.
        /// </summary>
        void SetSmartObjectItemCount(uint smartObjectId, ushort count)
        {
            xPanel.SmartObjects[smartObjectId].UShortInput["Set Number of Items"].UShortValue = count;
            iPadApp.SmartObjects[smartObjectId].UShortInput["Set Number of Items"].UShortValue = count;
        }

        /// <summary>
        /// Items are named by 1-based number, so item 3 uses the signal "Item 3 Selected".
        /// </summary>
        void SetSmartObjectItemSelected(uint smartObjectId, int item, bool value)
        {
            xPanel.SmartObjects[smartObjectId].BooleanInput["Item " + item + " Selected"].BoolValue = value;
            iPadApp.SmartObjects[smartObjectId].BooleanInput["Item " + item + " Selected"].BoolValue = value;
        }

        /// <summary>
        /// Sets the label of 1-based item n through the signal "Set Item n Text" on both panels.
        /// </summary>
        void SetSmartObjectItemText(uint smartObjectId, int item, string text)
        {
            xPanel.SmartObjects[smartObjectId].StringInput["Set Item " + item + " Text"].StringValue = text;
            iPadApp.SmartObjects[smartObjectId].StringInput["Set Item " + item + " Text"].StringValue = text;
        }

        /// <summary>
        /// Each "\x" followed by two hex digits becomes one character with that value, and the
        /// other text is copied unchanged. For example "A\x0D\x0AB" becomes A, carriage return,
        /// line feed, B. Fewer than two characters or non-hex digits after "\x" throw, and the
        /// callers catch that.
        /// </summary>
        string ParseHexEscapes(string data)
        {
            // Text without any "\x" is returned as it was.
            if (data.Contains("\\x"))
            {
                string result = "";
                string remaining = data;
                while (remaining.Contains("\\x"))
                {
                    // Copies the text before the next "\x", then drops it together with the two
                    // marker characters.
                    result += remaining.Substring(0, remaining.IndexOf("\\x", StringComparison.Ordinal));
                    remaining = remaining.Remove(0, remaining.IndexOf("\\x", StringComparison.Ordinal) + 2);
                    // Reads exactly two hex digits, so values run from 0x00 to 0xFF; "\x4"
                    // followed by a non-hex character throws.
                    byte value = byte.Parse(remaining.Substring(0, 2), NumberStyles.HexNumber);
                    result = result + (char)value;
                    remaining = remaining.Remove(0, 2);
                }
                // Whatever follows the last escape is appended unchanged.
                result += remaining;
                return result;
            }
            return data;
        }

        /// <summary>
        /// Keeps characters from space (0x20) to tilde (0x7E) and writes every other one as "\x"
        /// with at least two uppercase hex digits; for example "OK" with a carriage return becomes
        /// "OK\x0D".
        /// </summary>
        string ToPrintableString(string data)
        {
            string result = "";
            for (int i = 0; i < data.Length; i++)
            {
                char c = data[i];
                if (c >= ' ' && c <= '~')
                {
                    result = result + c;
                }
                else
                {
                    int code = Convert.ToInt32(c);
                    result = result + "\\x" + code.ToString("X2");
                }
            }
            return result;
        }

        /// <summary>
        /// Acts only when the chosen port differs from CurrentComPort, so clicking the current port
        /// again changes nothing, list highlight included.
        /// </summary>
        void SelectComPort(ushort port)
        {
            if (CurrentComPort != ComPorts[port])
            {
                CurrentComPort = ComPorts[port];
                // The receive handler is attached and the spec applied only when this call
                // registers the port, so a port that is reselected later is not subscribed twice.
                if (!CurrentComPort.Registered)
                {
                    if (CurrentComPort.Register() != eDeviceRegistrationUnRegistrationResponse.Success)
                    {
                        ErrorLog.Error("COM Port couldn't be registered. Cause: {0}", CurrentComPort.DeviceRegistrationFailureReason);
                    }
                    else
                    {
                        DebugPrint("Registered COM port #" + port);
                        CurrentComPort.SerialDataReceived += ComPort_SerialDataReceived;
                        SetComPortSpecs();
                    }
                }
                else
                {
                    DebugPrint("Processor Com Port already registered");
                }

                // Clears every item in SmartObject 20, then highlights the chosen 1-based port.
                for (int i = 1; i <= ComPorts.Count; i++)
                {
                    SetSmartObjectItemSelected(20, i, false);
                }
                SetSmartObjectItemSelected(20, port, true);
            }
        }

        /// <summary>
        /// Applies the four stored serial fields as RS-232 with no hardware or software handshake;
        /// with no port chosen it does nothing. Exceptions from the port are printed, not thrown.
        /// </summary>
        void SetComPortSpecs()
        {
            try
            {
                if (CurrentComPort != null)
                {
                    CurrentComPort.SetComPortSpec(ComBaudRate, ComDataBits, ComParityType, ComStopBits, ComPort.eComProtocolType.ComspecProtocolRS232, ComPort.eComHardwareHandshakeType.ComspecHardwareHandshakeNone, ComPort.eComSoftwareHandshakeType.ComspecSoftwareHandshakeNone, false);
                    DebugPrint("Com Spec Set to: " + ComBaudRate + " " + ComDataBits + " " + ComParityType + " " + ComStopBits);
                }
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("Set Comspec Exception - {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Shared by the processor COM ports and the RMC COM port. Each chunk is formatted,
        /// time-stamped and appended to comPortRx, and the whole log is shown on string join 31.
        /// </summary>
        void ComPort_SerialDataReceived(ComPort port, ComPortSerialDataEventArgs args)
        {
            DebugPrint("COM RX: " + ToPrintableString(args.SerialData));

            if (args.SerialData == null)
            {
                SetStringSigAction(31, "No Data Received!!!");
                return;
            }

            string data = args.SerialData;
            string formatted;
            char[] chars = data.ToCharArray();

            // In hex mode every character is escaped, printable ones too, so "AB" shows as
            // "\x41\x42"; text mode escapes only non-printable characters.
            if (displayHex)
                formatted = chars.Select(c => (int)c).Aggregate("", (s, code) => s + "\\x" + code.ToString("X2"));
            else
                formatted = ToPrintableString(data);

            // The current time down to the millisecond, shown on a 24-hour clock.
            DateTime time = DateTime.Now;

            // Each entry reads "RX$ - " plus the data, then " - " and the HH:mm:ss.fff time with
            // "ms" after it, ending with a carriage return, so entries stack as lines.
            comPortRx = comPortRx + "RX$ - " + formatted + " - " + time.ToString("HH:mm:ss.fff") + "ms\r";
            SetStringSigAction(31, comPortRx);
        }

        /// <summary>
        /// Points currentIr at the 1-based port on the RMC when useRmc is set and an RMC exists,
        /// otherwise on the processor, and highlights only that item in SmartObject 1.
        /// </summary>
        void SelectIrPort(ushort port)
        {
            if (useRmc && Rmc != null)
            {
                currentIr = Rmc.IROutputPorts[port];
                for (int i = 1; i <= Rmc.IROutputPorts.Count; i++)
                {
                    SetSmartObjectItemSelected(1, i, false);
                }
                SetSmartObjectItemSelected(1, port, true);
                return;
            }

            currentIr = IROutputPorts[port];
            for (int i = 1; i <= IROutputPorts.Count; i++)
            {
                SetSmartObjectItemSelected(1, i, false);
            }
            SetSmartObjectItemSelected(1, port, true);
        }

        /// <summary>
        /// Rereads the driver folder, keeps only names ending in ".ir" with the folder removed and
        /// no repeats, and rebuilds SmartObject 16 so that item n is driverFilesInDirectory[n - 1].
        /// </summary>
        void RefreshIrDriverList()
        {
            // A missing driver folder lists no drivers.
            string[] files = new string[0];
            if (Crestron.SimplSharp.CrestronIO.Directory.Exists(@"NVRAM\IrDrivers\"))
                files = Crestron.SimplSharp.CrestronIO.Directory.GetFiles(@"NVRAM\IrDrivers\");
            driverFilesInDirectory.Clear();
            foreach (string file in files)
            {
                if (file.EndsWith(".ir"))
                {
                    // Removes 16 characters, the length of "NVRAM\IrDrivers\", so a path with that
                    // prefix leaves only the file name.
                    string fileName = file.Remove(0, 16);
                    // Duplicate names are skipped, which keeps list positions matched to one file
                    // each.
                    if (!driverFilesInDirectory.Contains(fileName))
                    {
                        driverFilesInDirectory.Add(fileName);
                    }
                }
            }

            // With no folder or no .ir files, the count is set to 0 and the list shows no items.
            SetSmartObjectItemCount(16, (ushort)driverFilesInDirectory.Count);
            for (int i = 1; i < driverFilesInDirectory.Count + 1; i++)
            {
                SetSmartObjectItemText(16, i, driverFilesInDirectory[i - 1]);
            }
        }

        /// <summary>
        /// Runs once per connect attempt; receiving starts only when the connect succeeded, and a
        /// failed attempt is reported only through the socket status handler.
        /// </summary>
        void TcpConnectionCallback(TCPClient client)
        {
            if (client.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                client.ReceiveDataAsync(TcpReceiveCallback);
            }
        }

        /// <summary>
        /// Acts on the current tcpClient only while it is connected; errors, including a client not
        /// yet created, are printed to the console.
        /// </summary>
        void TcpConnectionDisconnect()
        {
            try
            {
                if (tcpClient.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    tcpClient.DisconnectFromServer();
                }
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine(ex.ToString());
            }
        }

        /// <summary>
        /// Reports only the byte count of each send, and only with console debugging on.
        /// </summary>
        void SendTcpCallback(TCPClient client, int bytesSent)
        {
            DebugPrint("TCP TX$ = " + bytesSent);
        }

        /// <summary>
        /// After the first async read, this callback keeps reading synchronously on the same thread
        /// until the socket closes or a read returns zero or less. The connection is then closed
        /// from here, unless a later connect press has already let this client go.
        /// </summary>
        void TcpReceiveCallback(TCPClient client, int bytesReceived)
        {
            try
            {
                if (bytesReceived > 0)
                {
                    // Received bytes are decoded as ISO-8859-1, one character a byte, so bytes
                    // above 0x7F keep their value, as serial data does.
                    string data = System.Text.Encoding.GetEncoding(28591).GetString(client.IncomingDataBuffer, 0, bytesReceived);
                    // Each read is passed on at once, so the log grows by one time-stamped entry
                    // per read.
                    ProcessTcpResponse(data);

                    while (client.ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                    {
                        bytesReceived = client.ReceiveData();
                        if (bytesReceived <= 0)
                            break;

                        data = System.Text.Encoding.GetEncoding(28591).GetString(client.IncomingDataBuffer, 0, bytesReceived);
                        ProcessTcpResponse(data);
                    }
                }
                if (client == tcpClient)
                    TcpConnectionDisconnect();
            }
            catch (Exception ex)
            {
                ErrorLog.Exception("ClientReceiveHandler() Exception:", ex);
            }
        }

        /// <summary>
        /// Formats one received chunk as hex or printable text, the same way serial data is
        /// formatted, appends it with a timestamp to TcpRx and shows the whole log on string join
        /// 43. Exceptions are printed and the log is left as it was.
        /// </summary>
        void ProcessTcpResponse(string data)
        {
            try
            {
                DebugPrint("Tcp Data RX$ = " + ToPrintableString(data));

                if (data == null)
                {
                    SetStringSigAction(43, "No Data Received!!!");
                    return;
                }

                char[] chars = data.ToCharArray();
                string formatted = "";

                if (displayHex)
                {
                    formatted = chars.Select(c => (int)c).Aggregate("", (s, code) => s + "\\x" + code.ToString("X2"));
                }
                else
                {
                    // Same rule as ToPrintableString: characters from space to tilde are kept, and
                    // all others become "\x" plus two hex digits.
                    foreach (char c in chars)
                    {
                        if (c >= ' ' && c <= '~')
                        {
                            formatted = formatted + c;
                        }
                        else
                        {
                            int code = Convert.ToInt32(c);
                            formatted = formatted + "\\x" + code.ToString("X2");
                        }
                    }
                }

                DateTime time = DateTime.Now;

                // Entries use the same form as the serial log: "RX$ - ", the data, the
                // HH:mm:ss.fff time and "ms", ending with a carriage return.
                TcpRx = TcpRx + "RX$ - " + formatted + " - " + time.ToString("HH:mm:ss.fff") + "ms\r";
                SetStringSigAction(43, TcpRx);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("Process Response Failure = {0}", ex.ToString());
            }
        }

        /// <summary>
        /// A connected status raises join 101 and shows the remote address and port on string join
        /// 10.
        /// </summary>
        void Client_SocketStatusChange(TCPClient client, SocketStatus status)
        {
            if (status == SocketStatus.SOCKET_STATUS_CONNECTED)
            {
                SetBoolSigAction(101, true);
                SetStringSigAction(10, "TCP/IP Client Connected to - " + client.AddressClientConnectedTo + " on port - " + client.PortNumber);
                return;
            }

            // Every other status, disconnects and failed connects included, clears join 101 and
            // the connection text.
            SetBoolSigAction(101, false);
            SetStringSigAction(10, "");
        }
    }
}
