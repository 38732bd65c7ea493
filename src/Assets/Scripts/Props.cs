/*
 * Keeps the scene's registry of spawned props and the list of available templates behind static
 * methods that go through the instance set in Awake. Props spawned through SpawnProp or
 * SpawnPropSave are added to spawnedProps, and the query, bulk and snapshot methods work only on
 * that list. LoadPropTransforms restores what SavePropTransforms recorded, and only if a save ran
 * since the last load.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Props : MonoBehaviour
{
    public static Props instance;

    void Awake()
    {
        instance = this;
    }

    public static Prop SpawnProp(PropTemplate propTemplate)
    {
        var instantiated = Instantiate(propTemplate.prefab);
        // Uses the template asset's name, replacing the name Instantiate gives the clone.
        instantiated.transform.name = propTemplate.name;

        //We want to have a Prop component attached to the spawned prop by default. Try to get it or create it
        var prop = instantiated.GetComponent<Prop>();
        if (prop == null)
            prop = instantiated.AddComponent<Prop>();

        prop.propTemplate = propTemplate;
        // Registering here is what makes the prop visible to the queries, bulk calls and snapshots
        // below.
        instance.spawnedProps.Add(prop);
        return prop;
    }

    public static void DestroyProp(Prop prop)
    {
        instance.spawnedProps.Remove(prop);
        Destroy(prop.gameObject);
    }

    public static List<PropTemplate> GetPropTemplates()
    {
        return instance.propTemplates;
    }

    public static Prop SpawnPropSave(PropSave save)
    {
        PropTemplate template = GetTemplateByIdentifier(save.templateIdentifier);
        // An unknown identifier is logged and yields null, so callers must check the result.
        if (template == null)
        {
            Debug.LogError("Template not found for id: " + save.templateIdentifier);
            return null;
        }

        var instantiated = Props.SpawnProp(template);
        instantiated.transform.position = save.position;
        instantiated.transform.rotation = save.rotation;
        instantiated.transform.localScale = save.scale;
        instantiated.disability = save.disability;

        return instantiated;
    }

    public static PropTemplate GetTemplateByIdentifier(string identifier)
    {
        // Linear search returning the first template whose identifier matches, or null.
        foreach (var template in instance.propTemplates)
            if (template.uniqueIdentifier == identifier)
                return template;

        return null;
    }

    public static void MakeAllDynamic()
    {
        foreach (var prop in instance.spawnedProps)
            prop.MakeDynamic();
    }

    public static void MakeAllStatic()
    {
        foreach (var prop in instance.spawnedProps)
            prop.MakeStatic();
    }

    public static void DestroyAllProps()
    {
        foreach (var prop in instance.spawnedProps)
        {
            Destroy(prop.gameObject);
        }
        // Cleared after the loop, since removing from the list while iterating it would throw.
        instance.spawnedProps.Clear();
    }

    public static IOrderedEnumerable<KeyValuePair<float, Prop>> GetNearestSpawnedPropByType(PropType type, Vector3 pointInWorld, Disability disabilities)
    {
        var propsWithDistances = new List<KeyValuePair<float, Prop>>();
        foreach (var prop in instance.spawnedProps)
        {
            // A prop matches when the requested and its own disability flags share at least one
            // set bit; e.g. requested bits 011 and prop bits 010 match, while 100 would not.
            if (prop.propTemplate.propType == type && (disabilities & prop.disability) != 0)
            {
                float distance = Vector3.Distance(prop.transform.position, pointInWorld);
                propsWithDistances.Add(new KeyValuePair<float, Prop>(distance, prop));
            }
        }
        // Sorting is deferred until enumeration; ties keep spawnedProps order, and no match gives
        // an empty sequence.
        return from pair in propsWithDistances orderby pair.Key ascending select pair;
    }

    public static IOrderedEnumerable<KeyValuePair<float, Prop>> GetNearestSpawnedPropBySpecialType(SpecialPropType type, Vector3 pointInWorld, Disability disabilities)
    {
        var propsWithDistances = new List<KeyValuePair<float, Prop>>();
        foreach (var prop in instance.spawnedProps)
        {
            if (prop.propTemplate.specialPropType == type && (disabilities & prop.disability) != 0)
            {
                float distance = Vector3.Distance(prop.transform.position, pointInWorld);
                propsWithDistances.Add(new KeyValuePair<float, Prop>(distance, prop));
            }
        }
        return from pair in propsWithDistances orderby pair.Key ascending select pair;
    }

    public static Prop GetSpawnedPropByType(PropType type, Disability disabilities)
    {
        // Returns the first match in spawn order, not the nearest, using the same flag test as
        // above.
        foreach (var prop in instance.spawnedProps)
            if (prop.propTemplate.propType == type && (disabilities & prop.disability) != 0)
                return prop;

        return null;
    }

    public static Prop GetSpawnedPropBySpecialType(SpecialPropType type, Disability disabilities)
    {
        foreach (var prop in instance.spawnedProps)
            if (prop.propTemplate.specialPropType == type && (disabilities & prop.disability) != 0)
                return prop;

        return null;
    }

    /// <summary>
    /// Transforms recorded for each prop, filled by SavePropTransforms and emptied by
    /// LoadPropTransforms.
    /// </summary>
    private Dictionary<Prop, STransform> savedPropTransforms = new Dictionary<Prop, STransform>();

    public static void SavePropTransforms()
    {
        instance.savedPropTransforms.Clear();
        foreach (var prop in instance.spawnedProps)
        {
            instance.savedPropTransforms.Add(prop, new STransform(prop.transform));
        }
    }

    public static void LoadPropTransforms()
    {
        foreach (var pair in instance.savedPropTransforms)
        {
            pair.Value.ApplyTo(pair.Key.transform);
        }
        // Clearing means a second load without a new save changes nothing.
        instance.savedPropTransforms.Clear();
    }

    public List<PropTemplate> propTemplates = new List<PropTemplate>();
    public List<Prop> spawnedProps = new List<Prop>();
}
