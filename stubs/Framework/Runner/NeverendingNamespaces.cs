// Replacement for the outside framework: the namespaces the game imports for the runner; its types are global, as both families reach them.
namespace DALTETEC.Neverending
{
	internal class NamespaceMarker
	{
	}
}

namespace SBS.Neverending
{
	internal class NamespaceMarker
	{
	}
}
