// Stand-in for the host's EthernetComms library (not in this repository): the plug-in imports the
// namespace but uses none of its types, so it holds only a marker that makes the namespace exist.
namespace EthernetComms
{
    internal static class NamespaceMarker { }
}
