/*
 * Serializable record of one prop, keyed by its template's identifier.
 */
using System;

[Serializable]
public class PropSave
{
    public string templateIdentifier;
    public SVector3 position;
    public SQuaternion rotation;
    public SVector3 scale;
    public Disability disability;
}
