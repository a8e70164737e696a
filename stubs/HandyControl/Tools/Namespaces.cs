// Stand-in for the HandyControl package: namespaces that the suite's files import but take
// nothing from; each needs one type to exist.
namespace HandyControl.Tools.Extension
{
    internal static class NamespaceMarker
    {
    }
}

namespace HandyControl.Properties.Langs
{
    internal static class NamespaceMarker
    {
    }
}
