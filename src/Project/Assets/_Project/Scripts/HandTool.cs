using UnityEngine;

public abstract class HandTool : MonoBehaviour
{
    public CInput targetInput;
    public Vector3 targetPoint;
    public GameObject targetObject;
    public HandToolManager manager;
    public float targetPointMaxDistance = 100.0f;
    public MenuItemTemplate menuItemTemplate;
    public Collider hitCollider;

    // Metoda wywoływana po ustawieniu narzędzia
    public abstract void ShowTool();

    // Metoda wywoływana przy schowaniu narzędzia
    public abstract void HideTool(bool cancel);

    // Aktualizacja działania narzędzia
    public abstract void UpdateTool();
}
