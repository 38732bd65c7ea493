/*
 * Switches the game into interacting mode while this tool is held, and back to designing mode when
 * it is hidden.
 */
using UnityEngine;

public class InteractingModeHandTool : HandTool
{
    public override void ShowTool()
    {
        GameStateManager.instance.SetMode(GameMode.Interacting);
        Destroy(targetObject);
    }

    public override void HideTool(bool cancel)
    {
        GameStateManager.instance.SetMode(GameMode.Designing);
    }

    public override void UpdateTool()
    {
    }
}
