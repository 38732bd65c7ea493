/*
 * Three Standard-shader materials, made once at the class's first use; every renderer given one
 * shares that instance, so a colour change reaches all of them.
 */
using UnityEngine;

// Shared materials; Room saves and loads their colours
public static class Materials
{
    public static Material Walls = new Material(Shader.Find("Standard")) { color = new Color(0.9f, 0.9f, 0.85f) };
    public static Material Floors = new Material(Shader.Find("Standard")) { color = new Color(0.55f, 0.45f, 0.35f) };
    public static Material Accent = new Material(Shader.Find("Standard")) { color = new Color(0.1f, 0.6f, 1f) };
}
