/// <summary>
/// The tool a menu item switches the hands to.
/// </summary>
public enum HandToolType
{
    CreatingWalls,
    PlacingObjects,
    InteractingMode
}
