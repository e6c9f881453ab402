// ControlSystem.cs names these namespaces in its usings but calls nothing in them; each holds an
// empty marker so that the namespace exists. It is not the Crestron SDK.
namespace Crestron.SimplSharpPro.CrestronThread
{
    static class NamespaceMarker
    {
    }
}

namespace Crestron.SimplSharpPro.Diagnostics
{
    static class NamespaceMarker
    {
    }
}

namespace Crestron.SimplSharpPro.DM
{
    static class NamespaceMarker
    {
    }
}

namespace Crestron.SimplSharpPro.DM.Endpoints
{
    static class NamespaceMarker
    {
    }
}

namespace Crestron.SimplSharpPro.Fusion
{
    static class NamespaceMarker
    {
    }
}
