// Builds the scene that the Unity editor holds for the room designer, with the fields its inspector
// sets. Scenes and art are not in the project: objects are plain primitives (blank placeholders).
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;

public static class Scene
{
    public static void Build()
    {
        Host.Clear();

        // Prefabs and assets stay out of the scene, as in Unity: under an inactive root
        var prefabs = new GameObject("Prefabs");
        // Inactive root: its children are inactive in the hierarchy, and Commands.Dump leaves them
        // out.
        prefabs.SetActive(false);
        // A box 0.2 m thick, 1 m high and 1 m long, used as the walls menu item's target object.
        var wallItem = Box("Wall", prefabs.transform, Vector3.zero, new Vector3(0.2f, 1f, 1f));
        var furnitureItem = Box("Furniture", prefabs.transform, Vector3.zero, Vector3.one);
        var interactItem = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        interactItem.transform.parent = prefabs.transform;
        var desk = new GameObject("Desk");
        desk.transform.parent = prefabs.transform;
        // The top is centred at 0.72 and is 0.05 thick, so its surface is at 0.745, close to the
        // 0.75 height in the desk's prop template.
        Box("Top", desk.transform, new Vector3(0, 0.72f, 0), new Vector3(1.2f, 0.05f, 0.6f));
        var drawer = Box("Drawer", desk.transform, new Vector3(0.3f, 0.6f, 0), new Vector3(0.4f, 0.15f, 0.5f)).AddComponent<PropPart>();
        drawer.uniqueIdentifier = "desk-drawer";
        drawer.makePhysical = true;
        var chair = new GameObject("Chair");
        chair.transform.parent = prefabs.transform;
        Box("Seat", chair.transform, new Vector3(0, 0.45f, 0), new Vector3(0.45f, 0.05f, 0.45f));
        // The back stands 0.2 behind the seat's centre and spans 0.45 to 0.95 in height.
        Box("Back", chair.transform, new Vector3(0, 0.7f, -0.2f), new Vector3(0.45f, 0.5f, 0.05f));
        var door = new GameObject("Door");
        door.transform.parent = prefabs.transform;
        // Centred at 1 and 2 tall, the leaf runs from the floor up to 2 m, matching the door
        // template's 0.9 by 2 size.
        Box("Leaf", door.transform, new Vector3(0, 1f, 0), new Vector3(0.9f, 2f, 0.05f));
        var window = new GameObject("Window");
        window.transform.parent = prefabs.transform;
        // The glass spans 0 to 1 above its origin; the window's template sets distanceFromFloor to
        // 1.
        Box("Glass", window.transform, new Vector3(0, 0.5f, 0), new Vector3(1.2f, 1f, 0.05f));
        var person = new GameObject("Person");
        person.transform.parent = prefabs.transform;
        // 1.7 tall and centred at 0.85, so the body stands on its origin.
        Box("Body", person.transform, new Vector3(0, 0.85f, 0), new Vector3(0.4f, 1.7f, 0.3f));

        // The scene's objects get their fields while inactive, then wake up together
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        // Centred 0.05 below zero and 0.1 thick, so the top of the ground is at y = 0.
        Box("Ground", scene.transform, new Vector3(0, -0.05f, 0), new Vector3(20f, 0.1f, 20f));

        var camera = Make("Desktop Camera", scene, new Vector3(0, 1.7f, -3f)).AddComponent<Camera>();
        // A positive x angle pitches the camera 30° down, toward the room, from 1.7 m up and 3 m
        // back.
        camera.transform.rotation = Quaternion.Euler(30f, 0, 0);
        var desktopMenu = Make("Desktop Menu", camera.gameObject, Vector3.zero).AddComponent<DesktopMenu>();
        // One unit ahead of the camera along its view and facing the same way; this is set locally
        // after Make, which places objects in world space.
        desktopMenu.transform.localPosition = Vector3.forward;
        desktopMenu.transform.localRotation = Quaternion.identity;
        desktopMenu.desktopCamera = camera;

        // The VR rig: tracking origin at the feet, the head and two hands with controllers
        var player = Make("Player", scene, new Vector3(0, 0, -1.5f)).AddComponent<Player>();
        player.trackingOriginTransform = player.transform;
        // Make takes world positions, so the head is 1.7 m above the player's origin, and the
        // hands are 1.1 m up, 0.3 m ahead and 0.25 m to each side.
        player.hmdTransform = Make("Head", player.gameObject, new Vector3(0, 1.7f, -1.5f)).transform;
        player.leftHand = Make("Left Hand", player.gameObject, new Vector3(-0.25f, 1.1f, -1.2f)).AddComponent<Hand>();
        // The "trigger", "menu", "pad" and "untouch" commands reach these devices through
        // Hand.controller, with L for index 1 and R for index 2.
        player.leftHand.controller = new SteamVR_Controller.Device(1);
        player.rightHand = Make("Right Hand", player.gameObject, new Vector3(0.25f, 1.1f, -1.2f)).AddComponent<Hand>();
        player.rightHand.controller = new SteamVR_Controller.Device(2);

        var managers = Make("Managers", scene, Vector3.zero);
        managers.AddComponent<CPlayer>();
        managers.AddComponent<FocusManager>();
        managers.AddComponent<GameStateManager>();
        managers.AddComponent<DesktopRaycaster>();
        managers.AddComponent<PropPathUpdater>();
        Make("Desktop Tools", scene, Vector3.zero).AddComponent<HandToolManagerDesktop>().desktopCamera = camera;
        // Both flags combined (1 | 2 = 3).
        Make("Virtual Menu", scene, Vector3.zero).AddComponent<VirtualMenu>().targetHand = CHandType.Left | CHandType.Right;
        Make("VR Tools", scene, Vector3.zero).AddComponent<HandToolManagerVR>();

        var laser = Make("Laser Pointer", scene, Vector3.zero).AddComponent<LaserPointer>();
        laser.normalColor = Gradient(Color.white);
        laser.highlightedColor = Gradient(new Color(0.1f, 0.6f, 1f));
        laser.invalidColor = Gradient(Color.red);
        laser.GetComponent<LineRenderer>().enabled = false;

        var tooltip = Make("Tooltip", scene, Vector3.zero).AddComponent<Tooltip>();
        tooltip.layoutRoot = tooltip.gameObject.AddComponent<RectTransform>();
        tooltip.tooltipText = Make("Text", tooltip.gameObject, Vector3.zero).AddComponent<Text>();

        // The menu: walls, furniture (desk, chair) and the interacting mode
        var deskTemplate = Item("desk", "Biurko", HandToolType.PlacingObjects, desk);
        var chairTemplate = Item("chair", "Krzesło", HandToolType.PlacingObjects, chair);
        managers.AddComponent<MenuManager>().rootMenuItems = new System.Collections.Generic.List<MenuItemTemplate>
        {
            Item("walls", "Ściany", HandToolType.CreatingWalls, wallItem),
            Item("furniture", "Meble", HandToolType.PlacingObjects, furnitureItem, deskTemplate, chairTemplate),
            Item("interacting", "Tryb interaktywny", HandToolType.InteractingMode, interactItem),
        };

        // The room model
        Make("Room", scene, Vector3.zero).AddComponent<Room>();
        var props = Make("Props", scene, Vector3.zero).AddComponent<Props>();
        // Only the window is a wall prop; the door is marked by its special type instead.
        props.propTemplates.Add(Template("door", door, new Vector3(0.9f, 2f, 0.1f), PropType.None, SpecialPropType.Door));
        props.propTemplates.Add(Template("window", window, new Vector3(1.2f, 1f, 0.1f), PropType.Wall, SpecialPropType.None, 1f));
        props.propTemplates.Add(Template("desk", desk, new Vector3(1.2f, 0.75f, 0.6f), PropType.None, SpecialPropType.None));
        props.propTemplates.Add(Template("chair", chair, new Vector3(0.45f, 0.9f, 0.45f), PropType.None, SpecialPropType.Chair));
        props.propTemplates.Add(Template("person", person, new Vector3(0.5f, 1.7f, 0.5f), PropType.None, SpecialPropType.Person));
        var floorVisualizer = Make("Floor Visualizer", scene, Vector3.zero).AddComponent<FloorVisualizer>();
        var grid = Box("Grid", floorVisualizer.transform, new Vector3(0, 0.01f, 0), new Vector3(1f, 0.001f, 1f));
        // Without its collider, rays and physics pass through the thin grid; in Unity, Destroy
        // takes effect at the end of the frame.
        Object.Destroy(grid.GetComponent<BoxCollider>());
        floorVisualizer.target = grid.GetComponent<Renderer>();
        var propRenderer = Make("Prop Renderer", scene, new Vector3(100f, 0, 100f)).AddComponent<PropRenderer>();
        // The prop camera sits 3 m in front of and 1 m above the prop renderer, 100 m from the
        // room, and with no rotation it looks along +z toward the renderer.
        propRenderer.cameraForRendering = Make("Prop Camera", propRenderer.gameObject, new Vector3(100f, 1f, 97f)).AddComponent<Camera>();
        // NameToLayer gives -1 when no layer has that name.
        propRenderer.targetLayer = LayerMask.NameToLayer("PropRender");
        // The Surface text is where Views writes the free floor surface.
        Make("Views", scene, Vector3.zero).AddComponent<Views>().surfaceText = Make("Surface", scene, Vector3.zero).AddComponent<Text>();

        // A classroom's interactive objects: a whiteboard and its marker, a wall switch for the lamp
        var board = Box("Whiteboard", scene.transform, new Vector3(0, 1.5f, 3f), new Vector3(2f, 1f, 0.02f)).AddComponent<WhiteboardCanvas>();
        board.meshRenderer = board.GetComponent<MeshRenderer>();
        board.boxCollider = board.GetComponent<BoxCollider>();
        board.planeNormalInLocal = Vector3.forward;
        var marker = Box("Marker", scene.transform, new Vector3(0.8f, 1.1f, 2.8f), new Vector3(0.02f, 0.02f, 0.12f));
        // A trigger collider, so the marker overlaps the board without a physical collision.
        marker.GetComponent<BoxCollider>().isTrigger = true;
        var brush = marker.AddComponent<WhiteboardBrush>();
        brush.color = Color.blue;
        marker.AddComponent<CPickable>();
        var lamp = Box("Lamp", scene.transform, new Vector3(0, 2.8f, 0), new Vector3(0.3f, 0.3f, 0.3f));
        var switchObject = Make("Switch", scene, new Vector3(1.5f, 1.2f, -1f));
        // The switch object has scale 1, so this collider is 10 by 12 by 3 cm.
        switchObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.12f, 0.03f);
        var actions = switchObject.AddComponent<SwitchActions>();
        actions.sw = switchObject.AddComponent<Switch>();
        // The body sits 2 cm toward −z from the switch's origin.
        actions.sw.switchBody = Box("Switch Body", switchObject.transform, new Vector3(0, 0, -0.02f), new Vector3(0.04f, 0.06f, 0.02f)).transform;
        actions.target = lamp.transform;
        actions.action = SwitchActions.SwitchAction.ToggleTarget;

        scene.SetActive(true);
        // The scene starts with its first frame, before any input
        Host.Step();
    }

    /// <summary>
    /// Parents first and then sets the world position, so the given position is in world space
    /// whatever the parent is; a later localPosition overrides it, as for Desktop Menu.
    /// </summary>
    static GameObject Make(string name, GameObject parent, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// Unlike Make, position and scale here are local to the parent: the desk top's 0.72 is
    /// measured from the Desk object, wherever that stands.
    /// </summary>
    static GameObject Box(string name, Transform parent, Vector3 localPosition, Vector3 scale)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        go.transform.localScale = scale;
        return go;
    }

    static Gradient Gradient(Color color)
    {
        // One colour key and one opaque alpha key, so the gradient gives that colour at every
        // point.
        return new Gradient { colorKeys = new[] { new GradientColorKey(color, 0) }, alphaKeys = new[] { new GradientAlphaKey(1, 0) } };
    }

    static MenuItemTemplate Item(string id, string label, HandToolType tool, GameObject target, params MenuItemTemplate[] children)
    {
        var item = ScriptableObject.CreateInstance<MenuItemTemplate>();
        // The id serves as both the asset name and the uniqueIdentifier; the label goes to Name.
        item.name = item.uniqueIdentifier = id;
        item.Name = label;
        item.Tool = tool;
        item.TargetObject = target;
        // With no children the params array is empty, and Childrens stays as it was.
        item.Childrens.AddRange(children);
        return item;
    }

    static PropTemplate Template(string id, GameObject prefab, Vector3 dimensions, PropType type, SpecialPropType special, float distanceFromFloor = 0)
    {
        var template = ScriptableObject.CreateInstance<PropTemplate>();
        // One id serves as asset name, uniqueIdentifier and propName.
        template.name = template.uniqueIdentifier = template.propName = id;
        template.prefab = prefab;
        template.dimensions = dimensions;
        template.propType = type;
        template.specialPropType = special;
        template.distanceFromFloor = distanceFromFloor;
        // A person's template gets pathSize 0.6 and every other gets 1; distanceFromFloor stays 0
        // except for the window's 1.
        template.pathSize = special == SpecialPropType.Person ? 0.6f : 1f;
        return template;
    }
}
