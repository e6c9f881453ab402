// Stand-in for the touch panels (XPanel and the Crestron app) and their smart objects, written
// from what ControlSystem.cs calls. A panel keeps and reports what the program writes to it, and
// its user's side raises the program's handlers. It is not the Crestron SDK.
using System;
using System.Collections.Generic;

namespace Crestron.SimplSharpPro.DeviceSupport
{
    public delegate void SigEventHandler(GenericBase currentDevice, SigEventArgs args);

    public delegate void SmartObjectSigChangeEventHandler(GenericBase currentDevice, SmartObjectEventArgs args);

    public class SmartObject
    {
        readonly GenericBase panel;

        public SmartObject(GenericBase panel, uint id, Action<string> report)
        {
            this.panel = panel;
            BooleanInput = new SigGroup("list " + id + " bool", report);
            UShortInput = new SigGroup("list " + id + " ushort", report);
            StringInput = new SigGroup("list " + id + " string", report);
        }

        public event SmartObjectSigChangeEventHandler SigChange;

        public SigGroup BooleanInput { get; }
        public SigGroup UShortInput { get; }
        public SigGroup StringInput { get; }

        internal void Raise(eSigEvent sigEvent, Sig sig)
        {
            Host.Raise(() => SigChange?.Invoke(panel, new SmartObjectEventArgs(sigEvent, sig)));
        }
    }

    /// <summary>
    /// A panel with the smart objects of the program's panel design: 1 (IR ports), 15 (IR
    /// commands), 16 (IR drivers) and 20 (COM ports).
    /// </summary>
    public class TouchPanel : GenericBase
    {
        public TouchPanel(uint ipId, CrestronControlSystem controlSystem)
            : base(ipId, controlSystem)
        {
            BooleanInput = new SigGroup("bool", Report);
            StringInput = new SigGroup("string", Report);
            foreach (uint id in new uint[] { 1, 15, 16, 20 })
            {
                SmartObjects[id] = new SmartObject(this, id, Report);
            }
        }

        public event SigEventHandler SigChange;

        /// <summary>
        /// Each write the program makes, e.g. "bool 69 = True" or "list 20 string Set Item 1 Text = COM 1".
        /// </summary>
        public event Action<string> Written;

        public SigGroup BooleanInput { get; }
        public SigGroup StringInput { get; }
        public Dictionary<uint, SmartObject> SmartObjects { get; } = new Dictionary<uint, SmartObject>();

        public void Press(uint join)
        {
            Raise(eSigEvent.BoolChange, new Sig(join, null) { BoolValue = true });
            Raise(eSigEvent.BoolChange, new Sig(join, null) { BoolValue = false });
        }

        public void Type(uint join, string text)
        {
            Raise(eSigEvent.StringChange, new Sig(join, null) { StringValue = text });
        }

        public void Click(uint smartObject, ushort item)
        {
            SmartObjects[smartObject].Raise(eSigEvent.UShortChange, new Sig(0, "Item Clicked") { UShortValue = item });
        }

        public void Hold(uint smartObject, uint button)
        {
            SmartObjects[smartObject].Raise(eSigEvent.BoolChange, new Sig(button, null) { BoolValue = true });
        }

        public void Release(uint smartObject, uint button)
        {
            SmartObjects[smartObject].Raise(eSigEvent.BoolChange, new Sig(button, null) { BoolValue = false });
        }

        void Raise(eSigEvent sigEvent, Sig sig)
        {
            Host.Raise(() => SigChange?.Invoke(this, new SigEventArgs(sigEvent, sig)));
        }

        void Report(string write)
        {
            Written?.Invoke(write);
        }
    }
}

namespace Crestron.SimplSharpPro.UI
{
    public class XpanelForSmartGraphics : DeviceSupport.TouchPanel
    {
        public XpanelForSmartGraphics(uint ipId, CrestronControlSystem controlSystem)
            : base(ipId, controlSystem)
        {
        }
    }

    public class CrestronApp : DeviceSupport.TouchPanel
    {
        public CrestronApp(uint ipId, CrestronControlSystem controlSystem)
            : base(ipId, controlSystem)
        {
        }
    }
}
