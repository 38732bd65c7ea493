/// <summary>
/// Four states for showing a background path search's progress.
/// </summary>
public enum AsyncDisplayPathStatus
{
    Idle,
    Working,
    Found,
    NotFound
}
