// Replacement for the outside framework: the namespaces that src names in a using but whose types live elsewhere (global), each kept in existence by a marker.
namespace DALTETEC.Lifetime
{
	internal class NamespaceMarker
	{
	}
}

namespace DALTETEC.Pool
{
	internal class NamespaceMarker
	{
	}
}

namespace SBS.Pool
{
	internal class NamespaceMarker
	{
	}
}
