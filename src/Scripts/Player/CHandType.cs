/// <summary>
/// Hand flags; Left | Right (3) selects both hands.
/// </summary>
[System.Flags]
public enum CHandType {
	Left = 1,
	Right = 2
}
