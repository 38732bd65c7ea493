// Any is only a requirement (CHoverable.requiredMode), never a mode to set
public enum GameMode
{
    Designing,
    Interacting,
    Any
}
