// Any to tylko wymaganie (CHoverable.requiredMode), nigdy tryb do ustawienia
public enum GameMode
{
    /// <summary>
    /// Designing is 0, the default of an unset field.
    /// </summary>
    Designing,
    Interacting,
    Any
}
