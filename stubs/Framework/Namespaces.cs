// Stand-in for the maker's framework, which cannot be had: namespaces that callers import but use
// nothing from. A namespace exists only when it holds a type, so each holds one empty type.
namespace Tsg.UI
{
    internal static class NamespaceHolder
    {
    }
}

namespace Tsg.Exceptions
{
    internal static class NamespaceHolder
    {
    }
}

namespace Tsg.Core.Xml
{
    internal static class NamespaceHolder
    {
    }
}

namespace Tsg.XmlSerializer
{
    internal static class NamespaceHolder
    {
    }
}

namespace Tsg.XmlCommunication
{
    internal static class NamespaceHolder
    {
    }
}
