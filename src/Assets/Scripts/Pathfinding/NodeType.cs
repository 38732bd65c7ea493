/*
 * Bit flags for a grid cell; Free means no flag is set.
 */
namespace BELVONO.Pathfinding
{
    [System.Flags]
    public enum NodeType
    {
        Free = 0,
        Path = 1,
        Obstruction = 2,
        Ocuppied = 4,
        ForceAllowPathfinding = 8
    }
}
