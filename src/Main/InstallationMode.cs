/*
 * Startup mode chosen by Program from the first command-line argument.
 */
namespace QualeZa.Main;

public enum InstallationMode
{
    Gui = 0,
    Console = 1
}
