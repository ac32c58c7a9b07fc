// Replacement for the outside framework: the DALTETEC.ViewManagement namespace that src imports; the UI types themselves are global.
namespace DALTETEC.ViewManagement
{
	internal class ViewManagementNamespace
	{
	}
}
