using UnityEngine;

public class HandToolManager : MonoBehaviour, FocusGrabber
{
    protected HandTool currentHandTool;

    // Ustawia aktualne narzędzie (zamienia obecne)
    protected HandTool SetTool(HandToolType handToolType, GameObject targetObject = null)
    {
        // Jeżeli istniał inny tool, schowaj i usuń go
        if (currentHandTool != null)
        {
            currentHandTool.HideTool(false);
            Destroy(currentHandTool);
        }

        // Dodaj nowy komponent odpowiadający danemu typowi narzędzia
        switch (handToolType)
        {
            case HandToolType.CreatingWalls:
                currentHandTool = gameObject.AddComponent<CreatingWallsHandTool>();
                break;
            case HandToolType.PlacingObjects:
                currentHandTool = gameObject.AddComponent<PlacingObjectsHandTool>();
                break;
            case HandToolType.InteractingMode:
                currentHandTool = gameObject.AddComponent<InteractingModeHandTool>();
                break;
        }

        FocusManager.instance.SetFocus(this);
        return currentHandTool;
    }

    // Schowaj bieżące narzędzie; jeśli cancel==true - anuluj akcję
    public void HideTool(bool cancel = false)
    {
        LaserPointer.instance.Hide();
        FocusManager.instance.SetFocus(null, this);

        currentHandTool.HideTool(cancel);
        Destroy(currentHandTool);
        currentHandTool = null;
    }

    // Czy aktualnie istnieje narzędzie
    public bool HasTool()
    {
        return currentHandTool != null;
    }

    public void OnFocusLost()
    {
        HideTool();
    }
}
