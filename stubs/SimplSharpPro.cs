// Stand-in for the processor itself, its devices and their signals, written from what
// ControlSystem.cs calls. It is not the Crestron SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

namespace Crestron.SimplSharpPro
{
    /// <summary>
    /// A small processor: 3 COM ports, 8 IR ports, and the devices registered on it by IP ID.
    /// </summary>
    public class CrestronControlSystem
    {
        public CrestronControlSystem()
        {
            ComPorts = new PortCollection<ComPort>(3, number => new ComPort(number, "COM " + number));
            IROutputPorts = new PortCollection<IROutputPort>(8, number => new IROutputPort(number, "IR " + number));
        }

        public PortCollection<ComPort> ComPorts { get; }
        public PortCollection<IROutputPort> IROutputPorts { get; }
        public Dictionary<uint, GenericBase> Devices { get; } = new Dictionary<uint, GenericBase>();

        public string ControllerPrompt
        {
            get { return Environment.MachineName; }
        }

        public virtual void InitializeSystem()
        {
        }
    }

    /// <summary>
    /// Ports numbered from 1, as on the processor.
    /// </summary>
    public class PortCollection<T>
    {
        readonly T[] ports;

        public PortCollection(int count, Func<uint, T> create)
        {
            ports = Enumerable.Range(1, count).Select(number => create((uint)number)).ToArray();
        }

        public int Count
        {
            get { return ports.Length; }
        }

        public T this[uint number]
        {
            get { return ports[number - 1]; }
        }
    }

    public enum eDeviceRegistrationUnRegistrationResponse
    {
        Success,
        Failure
    }

    public delegate void OnlineStatusChangeEventHandler(GenericBase currentDevice, OnlineOfflineEventArgs args);

    public class OnlineOfflineEventArgs : EventArgs
    {
        public OnlineOfflineEventArgs(bool deviceOnLine)
        {
            DeviceOnLine = deviceOnLine;
        }

        public bool DeviceOnLine { get; }
    }

    public class GenericBase
    {
        readonly CrestronControlSystem controlSystem;

        public GenericBase(uint id, CrestronControlSystem controlSystem)
        {
            ID = id;
            this.controlSystem = controlSystem;
        }

        public event OnlineStatusChangeEventHandler OnlineStatusChange;

        public uint ID { get; }
        public bool Registered { get; private set; }
        public bool Disposed { get; private set; }
        public eDeviceRegistrationUnRegistrationResponse DeviceRegistrationFailureReason { get; private set; }

        /// <summary>
        /// Takes the device's IP ID on the control system; fails while another device holds it.
        /// A port, built without a control system, always registers.
        /// </summary>
        public eDeviceRegistrationUnRegistrationResponse Register()
        {
            GenericBase holder;
            if (controlSystem != null && controlSystem.Devices.TryGetValue(ID, out holder) && holder != this)
            {
                DeviceRegistrationFailureReason = eDeviceRegistrationUnRegistrationResponse.Failure;
                return DeviceRegistrationFailureReason;
            }
            if (controlSystem != null)
                controlSystem.Devices[ID] = this;
            Registered = true;
            DeviceRegistrationFailureReason = eDeviceRegistrationUnRegistrationResponse.Success;
            return DeviceRegistrationFailureReason;
        }

        public void Dispose()
        {
            if (Registered && controlSystem != null)
                controlSystem.Devices.Remove(ID);
            Registered = false;
            Disposed = true;
        }

        /// <summary>
        /// The device's side: it connects to the processor or drops off.
        /// </summary>
        public void SetOnline(bool online)
        {
            Host.Raise(() => OnlineStatusChange?.Invoke(this, new OnlineOfflineEventArgs(online)));
        }
    }

    public enum eSigEvent
    {
        BoolChange,
        UShortChange,
        StringChange
    }

    /// <summary>
    /// One join: a panel input that the program writes, or a panel output that the user changed.
    /// </summary>
    public class Sig
    {
        readonly Action<object> written;
        bool boolValue;
        ushort uShortValue;
        string stringValue = "";

        public Sig(uint number, string name, Action<object> written = null)
        {
            Number = number;
            Name = name;
            this.written = written;
        }

        public uint Number { get; }
        public string Name { get; }

        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; written?.Invoke(value); }
        }

        public ushort UShortValue
        {
            get { return uShortValue; }
            set { uShortValue = value; written?.Invoke(value); }
        }

        public string StringValue
        {
            get { return stringValue; }
            set { stringValue = value; written?.Invoke(value); }
        }
    }

    /// <summary>
    /// A panel's inputs of one kind, by join number or by name; each write is reported.
    /// </summary>
    public class SigGroup
    {
        readonly Dictionary<string, Sig> sigs = new Dictionary<string, Sig>();
        readonly string kind;
        readonly Action<string> report;

        public SigGroup(string kind, Action<string> report)
        {
            this.kind = kind;
            this.report = report;
        }

        public Sig this[uint join]
        {
            get { return Get(join, join.ToString()); }
        }

        public Sig this[string name]
        {
            get { return Get(0, name); }
        }

        Sig Get(uint join, string key)
        {
            lock (sigs)
            {
                Sig sig;
                if (!sigs.TryGetValue(key, out sig))
                {
                    sig = new Sig(join, key, value => report(kind + " " + key + " = " + value));
                    sigs[key] = sig;
                }
                return sig;
            }
        }
    }

    public class SigEventArgs : EventArgs
    {
        public SigEventArgs(eSigEvent sigEvent, Sig sig)
        {
            Event = sigEvent;
            Sig = sig;
        }

        public eSigEvent Event { get; }
        public Sig Sig { get; }
    }

    public class SmartObjectEventArgs : SigEventArgs
    {
        public SmartObjectEventArgs(eSigEvent sigEvent, Sig sig)
            : base(sigEvent, sig)
        {
        }
    }

    static class Host
    {
        /// <summary>
        /// Runs the program's handler as the processor does: what it throws is logged, and the
        /// program goes on.
        /// </summary>
        internal static void Raise(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                ErrorLog.Exception("Unhandled exception in an event handler:", ex);
            }
        }

        internal static string Printable(string data)
        {
            return string.Concat(data.Select(c => c >= ' ' && c <= '~' ? c.ToString() : "\\x" + ((int)c).ToString("X2")));
        }
    }
}
