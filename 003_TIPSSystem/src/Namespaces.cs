// Namespaces that files import but use nothing from. A namespace exists only when it holds a type,
// so each holds one empty type.
namespace TIPSSystem.Drivers
{
    internal static class NamespaceHolder
    {
    }
}

namespace TIPSSystem.Xml
{
    internal static class NamespaceHolder
    {
    }
}

namespace TIPSSystem.OEM.DXM
{
    internal static class NamespaceHolder
    {
    }
}

namespace TIPSSystem.Interface
{
    internal static class NamespaceHolder
    {
    }
}

namespace TIPSSystem.Html
{
    internal static class NamespaceHolder
    {
    }
}
