// Stand-in for the DalveBex Revit add-in, which is another program's build: only the class that
// PRIDEVEX.GFA.Plugin.addin names, empty, because Revit's API is not here.
namespace PridevexGfaRhino.Revit;

public class App
{
}
