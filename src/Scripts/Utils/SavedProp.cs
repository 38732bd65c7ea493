/*
 * Serializable record of a placed prop: its identifier, transform, parent name, and per-part
 * positions keyed by part name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SavedProp {
    public string identifier;
    public STransform transform;
    public string parent;

	public Dictionary<string, SVector3> propPartPositions = new Dictionary<string, SVector3>();
}
