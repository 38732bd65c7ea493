/// <summary>
/// Three enums with no named values; Disability combines as bit flags.
/// </summary>
[System.Flags]
public enum Disability
{
}

public enum DisabilityProblemSeverity
{
}

public enum DisabilityProblemEvent
{
}
