// Stand-in for the UnityEngine.Rendering, UnityEngine.UIElements and Unity.Collections namespaces: scripts only name them in using directives, no type is used.
namespace UnityEngine.Rendering
{
    internal static class BasicsNamespaceMarker
    {
    }
}

namespace UnityEngine.UIElements
{
    internal static class BasicsNamespaceMarker
    {
    }
}

namespace Unity.Collections
{
    internal static class BasicsNamespaceMarker
    {
    }
}
