// Stand-in for a DM-RMC-100-C receiver, written from what ControlSystem.cs calls: one COM port and
// one IR port, registered at an IP ID. No device is reached. It is not the Crestron SDK.
namespace Crestron.SimplSharpPro.DM.Endpoints.Receivers
{
    public class DmRmc100C : GenericBase
    {
        public DmRmc100C(uint ipId, CrestronControlSystem controlSystem)
            : base(ipId, controlSystem)
        {
            string name = "RMC " + ipId.ToString("X2");
            ComPorts = new PortCollection<ComPort>(1, number => new ComPort(number, name + " COM " + number));
            IROutputPorts = new PortCollection<IROutputPort>(1, number => new IROutputPort(number, name + " IR " + number));
        }

        public PortCollection<ComPort> ComPorts { get; }
        public PortCollection<IROutputPort> IROutputPorts { get; }
    }
}
