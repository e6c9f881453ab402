using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Crestron.SimplSharpPro.DeviceSupport;
using PD_DeviceTools;
using Xunit;

// The console and the current directory are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PD_DeviceTools.Tests
{
    /// <summary>
    /// Starts ControlSystem as the example does and reads both panels.
    /// </summary>
    class Rig
    {
        readonly StringWriter console = new StringWriter();

        public Rig()
        {
            Console.SetOut(console);
            XPanel = (TouchPanel)ControlSystem.Devices[0x03];
            App = (TouchPanel)ControlSystem.Devices[0x04];
            XPanel.Written += Writes.Add;
            ControlSystem.InitializeSystem();
        }

        public ControlSystem ControlSystem { get; } = new ControlSystem();
        public TouchPanel XPanel { get; }
        public TouchPanel App { get; }
        public List<string> Writes { get; } = new List<string>();

        public string Printed
        {
            get { return console.ToString(); }
        }

        /// <summary>
        /// Boolean join J, the same on both panels.
        /// </summary>
        public bool Bool(uint join)
        {
            Assert.Equal(XPanel.BooleanInput[join].BoolValue, App.BooleanInput[join].BoolValue);
            return XPanel.BooleanInput[join].BoolValue;
        }

        public string Text(uint join)
        {
            Assert.Equal(XPanel.StringInput[join].StringValue, App.StringInput[join].StringValue);
            return XPanel.StringInput[join].StringValue;
        }

        /// <summary>
        /// The items of list S, the same on both panels.
        /// </summary>
        public string[] List(uint smartObject)
        {
            SmartObject x = XPanel.SmartObjects[smartObject], app = App.SmartObjects[smartObject];
            string[] items = new string[x.UShortInput["Set Number of Items"].UShortValue];
            for (int i = 1; i <= items.Length; i++)
            {
                Assert.Equal(x.BooleanInput["Item " + i + " Selected"].BoolValue, app.BooleanInput["Item " + i + " Selected"].BoolValue);
                items[i - 1] = x.StringInput["Set Item " + i + " Text"].StringValue + (x.BooleanInput["Item " + i + " Selected"].BoolValue ? "*" : "");
            }
            Assert.Equal(items.Length, app.UShortInput["Set Number of Items"].UShortValue);
            return items;
        }

        /// <summary>
        /// Waits up to 5 s for what a background thread writes.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !Holds(condition); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        static bool Holds(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
