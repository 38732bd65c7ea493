/*
 * Keeps the scene's registered props, switches between designing and interacting modes, and saves
 * props to a binary file. Entering interacting mode records every prop and part transform, and
 * returning to designing puts them back, so moves made while interacting are undone. Start loads
 * the default save, and quitting leaves interacting mode before writing it. Loading rebuilds each
 * prop from its menu template and restores part positions by identifier. Once all props exist, it
 * reattaches props to parts of other loaded props. Deserialization goes through a binder that
 * admits only a fixed set of types.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;

public class GameStateManager : Singleton<GameStateManager>
{
    [System.NonSerialized]
    public GameMode currentMode = GameMode.Designing;

    // Lista wszystkich propsów na scenie
    private List<PropDeprecated> spawnedProps = new List<PropDeprecated>();

    // Zapamiętane transformy propsów i ich części
    private Dictionary<PropDeprecated, STransform> savedPropTransforms = new Dictionary<PropDeprecated, STransform>();
    private Dictionary<PropPart, STransform> savedPropPartTransforms = new Dictionary<PropPart, STransform>();

    // Delegat i event do notyfikacji zmiany trybu gry
    public delegate void ModeChangedDelegate(GameMode mode);
    public event ModeChangedDelegate onModeChanged;

    // Ustawia tryb gry i obsługuje przejścia między trybami
    public void SetMode(GameMode mode)
    {
        // Any is rejected with an error and nothing changes. Every other value is stored and
        // announced to subscribers before any snapshot is taken or restored, but only Interacting
        // and Designing do transform work.
        if (mode == GameMode.Any)
        {
            Debug.LogError("Cannot change mode to 'Any' value");
            return;
        }

        currentMode = mode;
        onModeChanged?.Invoke(mode);

        // Entering Interacting again replaces the snapshot with the current transforms, because
        // SavePropTransforms clears it first.
        if (mode == GameMode.Interacting)
        {
            // przejście w tryb interakcji
            DynamicGI.UpdateEnvironment();
            SavePropTransforms();
            Tooltip.DisplayTooltip("Tryb interaktywny włączony");
        }
        else if (mode == GameMode.Designing)
        {
            // przejście w tryb projektowania
            LoadPropTransforms();
            Tooltip.DisplayTooltip("Tryb interaktywny wyłączony");
        }
    }

    private void Start()
    {
        // ładowanie zapisanych propsów ze startu
        LoadPropsFromFile("default_save");
    }

    /// <summary>
    /// Switching back first restores the snapshot, so positions changed during interaction are not
    /// written to the file.
    /// </summary>
    private void OnApplicationQuit()
    {
        // przy wyjściu zapisujemy propsy i ewentualnie wychodzimy z trybu interakcji
        if (currentMode == GameMode.Interacting)
            SetMode(GameMode.Designing);

        SavePropsToFile("default_save");
    }

    // Rejestracja propsa w zarządzie
    public void RegisterProp(PropDeprecated prop)
    {
        // There is no duplicate check, so a prop registered twice is written to the save file
        // twice.
        spawnedProps.Add(prop);
    }

    // Zapis propsów do pliku binarnego (w persistentDataPath/Saves)
    public void SavePropsToFile(string saveName = "default_save")
    {
        string savePath = Path.Combine(Application.persistentDataPath, "Saves");
        if (!Directory.Exists(savePath))
            Directory.CreateDirectory(savePath);

        string filePath = Path.Combine(savePath, saveName + ".bin");
        List<SavedProp> savedProps = new List<SavedProp>();

        foreach (var prop in spawnedProps)
        {
            // Unity's null check also skips props destroyed after registering. Props without a
            // template are not saved, because their identifier comes from it.
            if (prop != null && prop.template != null)
            {
                SavedProp sp = new SavedProp();
                sp.identifier = prop.template.uniqueIdentifier;
                sp.transform = new STransform(prop.transform);

                // jeśli prop ma rodzica będącego jedną z jego części - zapisujemy id rodzica
                if (prop.transform.parent)
                {
                    // GetComponentInParent searches from the parent upward, so the stored link is
                    // the nearest enclosing PropPart, not only the direct parent.
                    PropPart parentPart = prop.transform.parent.GetComponentInParent<PropPart>();
                    if (parentPart)
                    {
                        Debug.Log("Saved prop " + prop.name + " parent " + parentPart.name);
                        sp.parent = parentPart.uniqueIdentifier;
                    }
                }

                // lokalne pozycje każdej części propsa
                sp.propPartPositions = new Dictionary<string, SVector3>();
                foreach (PropPart part in prop.parts)
                {
                    // Part identifiers must be unique within one prop, because Dictionary.Add
                    // throws on a repeated key and aborts the whole save.
                    sp.propPartPositions.Add(part.uniqueIdentifier, part.transform.localPosition);
                }

                savedProps.Add(sp);
            }
        }

        Debug.Log("Saved " + savedProps.Count + " props from " + spawnedProps.Count + " spawned props");

        using (FileStream file = new FileStream(filePath, FileMode.Create))
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(file, savedProps);
        }
    }

    // Wczytanie propsów z pliku i odtworzenie ich na scenie
    public void LoadPropsFromFile(string saveName = "default_save")
    {
        string savePath = Path.Combine(Application.persistentDataPath, "Saves");
        // The folder is created even when loading. A missing file then returns early and leaves
        // the scene untouched.
        if (!Directory.Exists(savePath))
            Directory.CreateDirectory(savePath);

        string filePath = Path.Combine(savePath, saveName + ".bin");

        if (!File.Exists(filePath))
            return;

        List<SavedProp> savedProps;
        using (FileStream file = new FileStream(filePath, FileMode.Open))
        {
            BinaryFormatter bf = new BinaryFormatter();
            // Every type named in the stream is resolved through SaveFileBinder, which throws on
            // anything outside its allowed set and so stops the load.
            bf.Binder = new SaveFileBinder();
            savedProps = bf.Deserialize(file) as List<SavedProp>;
        }

        Debug.Log("Loading " + savedProps.Count + " props");

        List<PropDeprecated> loadedProps = new List<PropDeprecated>();
        Dictionary<PropDeprecated, string> loadedParents = new Dictionary<PropDeprecated, string>();
        foreach (var savedProp in savedProps)
        {
            // szukanie szablonu w MenuManager dla danego id
            MenuItemTemplate template = MenuManager.instance.FindMenuItemTemplate(savedProp.identifier);
            // An entry whose identifier has no template is logged and skipped, and the rest of the
            // file still loads.
            if (template == null)
            {
                Debug.LogError("Nie znaleziono MenuItem z ID: " + savedProp.identifier);
                continue;
            }

            // instancjonowanie modelu propsa
            GameObject obj = Instantiate(template.TargetObject);
            savedProp.transform.ApplyTo(obj.transform);

            // dodanie komponentu PropDeprecated i przypisanie szablonu
            PropDeprecated prop = obj.AddComponent<PropDeprecated>();
            // Parts are collected from the new instance's hierarchy, which is the list
            // FindPartByIdentifier searches. Saved identifiers with no matching part are ignored.
            prop.targetTool = HandToolType.PlacingObjects;
            prop.template = template;
            prop.parts = new List<PropPart>(prop.transform.GetComponentsInChildren<PropPart>());

            // ustawienie pozycji dla każdej części propsa
            foreach (var partDat in savedProp.propPartPositions)
            {
                var part = FindPartByIdentifier(prop, partDat.Key);
                if (part)
                {
                    part.transform.localPosition = partDat.Value;
                }
            }

            loadedProps.Add(prop);
            // Parent links wait until every prop exists, because the parent prop may come later in
            // the file.
            if (savedProp.parent != null)
                loadedParents.Add(prop, savedProp.parent);
        }

        // przypięcie propsów do części innych propsów, na których stały
        foreach (var parentDat in loadedParents)
        {
            // The first loaded prop that owns a part with the stored identifier becomes the
            // parent. If none matches, the prop stays at the scene root.
            foreach (var parentProp in loadedProps)
            {
                var part = FindPartByIdentifier(parentProp, parentDat.Value);
                if (part)
                {
                    // Assigning transform.parent keeps the current world pose, so the prop does
                    // not jump when it is attached.
                    parentDat.Key.transform.parent = part.transform;
                    break;
                }
            }
        }
    }

    // Zapisuje aktualne transformy propsów (dla wyjścia/przywrócenia z trybu interakcji)
    private void SavePropTransforms()
    {
        savedPropTransforms.Clear();
        savedPropPartTransforms.Clear();

        foreach (var prop in spawnedProps)
        {
            if (prop == null)
                continue;
            savedPropTransforms.Add(prop, new STransform(prop.transform));

            foreach (var part in prop.parts)
            {
                // The ContainsKey guard stores a part listed by several props only once.
                if (!savedPropPartTransforms.ContainsKey(part))
                    savedPropPartTransforms.Add(part, new STransform(part.transform));
            }
        }
    }

    // Ładuje zapisane transformy (cofa do poprzedniego stanu)
    private void LoadPropTransforms()
    {
        foreach (var propData in savedPropTransforms)
        {
            propData.Value.ApplyTo(propData.Key.transform);
        }

        foreach (var propData in savedPropPartTransforms)
        {
            propData.Value.ApplyTo(propData.Key.transform);
        }

        // Emptied after restoring, so a second switch to Designing without a new snapshot changes
        // nothing.
        savedPropTransforms.Clear();
        savedPropPartTransforms.Clear();
    }

    // Pomocnicza: znajdź część propsa po unikalnym identyfikatorze
    private PropPart FindPartByIdentifier(PropDeprecated prop, string identifier)
    {
        foreach (var part in prop.parts)
        {
            if (part.uniqueIdentifier == identifier)
                return part;
        }
        return null;
    }

    // Ogranicza typy odczytywane z pliku zapisu do typów gry i kolekcji generycznych
    internal sealed class SaveFileBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves the name as an assembly-qualified type. An unknown name, or a type that fails
        /// IsAllowed, throws and stops Deserialize.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
                throw new SerializationException("Niedozwolony typ w pliku zapisu: " + typeName);
            return type;
        }

        private static bool IsAllowed(System.Type type)
        {
            // Arrays are judged by their element type, so an array passes only if its element type
            // would.
            if (type.IsArray)
                return IsAllowed(type.GetElementType());

            // Every generic argument must pass, and then the open definition is checked. For
            // example, List<SavedProp> checks SavedProp (game assembly, allowed) and then List<>
            // (core library, System.Collections.Generic, allowed).
            if (type.IsGenericType)
            {
                foreach (System.Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                        return false;
                }
                type = type.GetGenericTypeDefinition();
            }

            if (type.Assembly == typeof(SavedProp).Assembly)
                return true;

            if (type.IsPrimitive || type == typeof(string))
                return true;

            // Other core-library types pass only from System.Collections.Generic, and every
            // remaining type is refused.
            return type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic";
        }
    }
}
