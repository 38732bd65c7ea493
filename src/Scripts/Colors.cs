/*
 * Supplies three named colours as static properties, and each read builds a new Color value.
 */
using UnityEngine;

public static class Colors
{
    public static Color Red { get { return new Color(255f/255f, 0.1f, 0f/255f); } }
    public static Color Orange { get { return new Color(255f/255f, 153/255f, 0f/255f); } }
    public static Color Blue { get { return new Color(0.1f, 153f/255f, 255f/255f); } }
}
