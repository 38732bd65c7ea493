using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the current menu level as a grid of items under this transform and holds focus while any
/// item exists.
/// </summary>
public class DesktopMenu : MonoBehaviour, FocusGrabber
{
    public Camera desktopCamera;
    public float distBetweenItems = 0.20f;

    // Lista tworzonych przycisków ustawionych na ekranie
    private List<CIOP.MenuItem> spawnedMenuItems = new List<CIOP.MenuItem>();

    void Update()
    {
        // Jeżeli nie jest ustawiony żaden rodzic (poziom 0) - pokaż menu, jeżeli użytkownik wciśnie PPM.
        // Jeżeli aktualnie menu jest rozwinięte, schowaj je.
        if (spawnedMenuItems.Count == 0 && CPlayer.DesktopInput.MenuButtonDown())
        {
            ShowMenu();
        }
        else if (CPlayer.DesktopInput.MenuButtonDown())
        {
            HideMenu();
        }
        else
        {
            UpdateMenu();
        }
    }

    void ShowMenu(List<MenuItemTemplate> usedMenuItems = null)
    {
        // Ustawanie tego menu jako aktualnie skupiony element
        FocusManager.instance.SetFocus(this);

        // Jeżeli menuItems == null, to użyj listy z menu manager
        if (usedMenuItems == null)
            usedMenuItems = MenuManager.instance.rootMenuItems;
        
        // Oblicz ilość przedmiotów do wyświetlenia, a następnie szukana ilośc prostokątów
        int count = usedMenuItems.Count;
        int columns = 4;
        // cols is the widest row and rows uses ceiling division. For example, 6 items give cols 4
        // and rows 2, and 0 items give 0 and 0.
        int cols = count > columns ? columns : count;
        int rows = (count + columns - 1) / columns;

        // This centres the grid on the parent. With cols 4 and rows 2 the offset is (1.5, 0.5), so
        // x runs from -1.5 to 1.5, or -0.3 to 0.3 after scaling by 0.20. A short last row starts
        // at the left edge instead of being centred.
        Vector3 sizeOffset = new Vector3(cols * 0.5f - 0.5f, rows * 0.5f - 0.5f, 0.0f);

        Debug.Log("Count: " + count + " Cols: " + cols + " Rows:" + rows);

        // Tworzenie obiektu
        for (int i = 0; i < usedMenuItems.Count; i++)
        {
            // Obliczenie pozycji button
            Vector3 targetPosition = new Vector3(i % columns, i / columns, 0.0f);
            
            // Aktualizacja pozycji na podstawie siatki
            targetPosition -= sizeOffset;
            targetPosition *= distBetweenItems;

            // Tworzenie obiektu menuItem
            GameObject obj = new GameObject("MenuItem");
            obj.transform.parent = transform;
            obj.transform.localPosition = targetPosition;
            obj.transform.localScale = Vector3.one;
            // The label below is turned another 180° about Y, so relative to the menu it faces
            // forward with only its 15° tilt.
            obj.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);

            // Aktualizacja fizycznego obiektu, a także nanoszenie outline
            MenuItemTemplate temp = usedMenuItems[i];

            GameObject target = Instantiate(temp.TargetObject, obj.transform);
            target.transform.localPosition = Vector3.zero;
            // This initial scale is replaced every frame by UpdateMenu.
            target.transform.localScale = Vector3.one * 0.05f;
            target.transform.localRotation = Quaternion.identity;

            // Ustawienie warstwy "MenuItems"
            Renderer[] rends = target.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in rends)
            {
                // The layer goes on every renderer's GameObject, including nested children.
                rend.gameObject.layer = LayerMask.NameToLayer("MenuItems");
            }

            // Aktualizacja teskutu przycisku
            TextMesh textMesh = new GameObject("Text Label")
            {
                transform =
                {
                    parent = obj.transform,
                    localPosition = new Vector3(0.0f, -0.05f, 0.0f),
                    localScale = Vector3.one,
                    localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f) * Quaternion.Euler(15, 0, 0),
                }
            }.AddComponent<TextMesh>();
            textMesh.characterSize = 0.005f;
            textMesh.fontSize = 48;
            textMesh.anchor = TextAnchor.MiddleCenter;
            textMesh.text = temp.Name;

            // Dodaj komponent MenuItem do głównego obiektu
            CIOP.MenuItem menuItem = obj.AddComponent<CIOP.MenuItem>();
            menuItem.template = temp;
            menuItem.outline = Outline.AddOutline(target);
            menuItem.spawnedPrefab = target;

            // Zapisz do tablicy otrzymanych przedmiotów
            spawnedMenuItems.Add(menuItem);
        }
    }

    void HideMenu()
    {
        // Usuwanie focusa od managera
        FocusManager.instance.SetFocus(null, this);

        // Usuwanie utworzonych przycisków
        for (int i = spawnedMenuItems.Count - 1; i >= 0; i--)
        {
            // Destroying the item root also removes its prefab instance and label. Unity defers
            // Destroy to the end of the frame, so the components stay readable until then.
            Destroy(spawnedMenuItems[i].gameObject);
        }

        // Clearing the list makes the next menu press show the root level again.
        spawnedMenuItems.Clear();
    }

    void UpdateMenu()
    {
        CIOP.MenuItem hoveredObject = null;
        for (int i = 0; i < spawnedMenuItems.Count; i++)
        {
            CIOP.MenuItem btnObj = spawnedMenuItems[i];

            // Uzyskaj pozycję danego obiektu na ekranie
            Vector3 position = desktopCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, desktopCamera.WorldToScreenPoint(btnObj.transform.position).z));
            float dist = Vector3.Distance(btnObj.transform.position, position);

            // Skalowanie obiektu zależnie od odległości kursora
            float t = Utils.Map(dist, 0.15f, 0.5f, 0.08f, 0.065f);
            btnObj.spawnedPrefab.transform.localScale = Vector3.one * t;

            // Ustaw focus i wyświetl outline jeżeli element jest najechany
            if (dist < 0.07f)
            {
                btnObj.outline.Show();
                hoveredObject = btnObj;
            }
            else
            {
                btnObj.outline.Hide();
            }
        }

        // Jeżeli najechany obiekt nie jest nullem (najechanym obiektem jest przycisk) i kliknięto
        if (hoveredObject != null && CPlayer.DesktopInput.PrimaryButtonUp())
        {
            if (hoveredObject.template.Childrens.Count > 0)
            {
                // Hiding first clears the list, because ShowMenu only appends to it.
                HideMenu();
                ShowMenu(hoveredObject.template.Childrens);
            }
            else
            {
                hoveredObject.outline.Hide();

                Renderer[] rends = hoveredObject.spawnedPrefab.GetComponentsInChildren<Renderer>();
                // Zdejmij warstwę "MenuItems"
                foreach (Renderer rend in rends)
                {
                    rend.gameObject.layer &= ~LayerMask.NameToLayer("MenuItems");
                }

                // Odczep pozycję w świecie
                hoveredObject.spawnedPrefab.transform.parent = null;

                // Schowaj menu i aktywnuj narzędzie
                HideMenu();
                // hoveredObject is still readable here because its Destroy has not run yet.
                HandToolManagerDesktop.instance.SetTool(hoveredObject.template.Tool, hoveredObject.spawnedPrefab, hoveredObject.template);
            }
        }
    }

    public void OnFocusLost()
    {
        HideMenu();
    }
}
