/*
 * Checks the room model through its singletons. Room builds walls, floor and the floor grid; Props
 * spawns, finds, saves and destroys props; FloorVisualizer marks grid cells, paints its texture
 * and finds paths for each person over frames. Each test starts a new scene and steps frames with
 * Start.Run where results appear only later: destroyed props, asynchronous paths and rendered
 * icons. Positions and scales are compared as strings, so values match at two decimals.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using BELVONO.Pathfinding;
using UnityEngine;
using Xunit;

public class RoomTests
{
    static Prop Spawn(string id, float x, float z, float angle = 0, int disability = 1)
    {
        var prop = Props.SpawnProp(Props.GetTemplateByIdentifier(id));
        // Windows are lifted to a height of 1; every other prop stands on the floor.
        prop.transform.position = new Vector3(x, id == "window" ? 1f : 0, z);
        prop.transform.rotation = Quaternion.Euler(0, angle, 0);
        // The default of 1 is cast straight to the flags enum.
        prop.disability = (Disability)disability;
        return prop;
    }

    static NodeType Flags(float x, float z)
    {
        // WorldToGridPos gives the cell of a world point; Flags reads that cell's marks.
        var p = FloorVisualizer.instance.WorldToGridPos(new Vector3(x, 0, z));
        return FloorVisualizer.instance.grid[p.x, p.y].GetNodeTypeFlags();
    }

    /// <summary>
    /// World position followed by world scale, the form of the expected strings.
    /// </summary>
    static string Pose(Transform t) => t.position + " x" + t.lossyScale;

    [Fact]
    public void CreateRoomMakesWallsFloorAndGrid()
    {
        Start.Scene();
        Room.instance.CreateRoom(Vector3.zero, new Vector3(6f, 3f, 4f), "Class");
        Start.Run("frames 2");
        var walls = Room.instance.walls;
        Assert.Equal(4, walls.Count);
        Assert.All(walls, w => Assert.Equal(Room.instance.transform, w.transform.parent));
        // Each wall's first child is its slab, 0.1 thick, full height 3 and as long as its side.
        // The walls come in the order x = -3, z = 2, x = 3, z = -2, so walls[3] is the z = -2 side
        // and walls[2] the x = 3 side.
        Assert.Equal(new[] { "(-3.00, 1.50, 0.00) x(0.10, 3.00, 4.00)", "(0.00, 1.50, 2.00) x(0.10, 3.00, 6.00)",
            "(3.00, 1.50, 0.00) x(0.10, 3.00, 4.00)", "(0.00, 1.50, -2.00) x(0.10, 3.00, 6.00)" }, walls.Select(w => Pose(w.transform.GetChild(0))));
        Assert.Equal("(0.00, -0.05, 0.00) x(6.00, 0.10, 4.00)", Pose(Start.Find("Floor").transform));
        Assert.Equal(Room.instance.transform, Start.Find("Floor").transform.parent);
        // Ten cells a metre: 6 by 4 m gives 60 by 40.
        Assert.Equal(new[] { 60, 40 }, new[] { FloorVisualizer.instance.grid.GetLength(0), FloorVisualizer.instance.grid.GetLength(1) });
        Start.NoErrors();
    }

    [Fact]
    public void SaveListAndLoadRoomWithHolesForDoorAndWindow()
    {
        Start.Scene();
        var room = Room.instance;
        room.CreateRoom(Vector3.zero, new Vector3(6f, 2.5f, 4f), "Class");
        Spawn("door", -1f, -2f);
        Spawn("window", 3f, 0, 90f);
        Spawn("desk", 1f, 1f);
        Materials.Walls.color = Color.red;
        Materials.Floors.color = Color.blue;
        // Quitting writes saves/<uniqueIdentifier>.bin; saving again with SaveRoom still leaves a
        // single listed room.
        Host.Quit();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "saves", room.uniqueIdentifier + ".bin")));
        room.SaveRoom();
        var list = room.ListRooms();
        Assert.Equal("Class", Assert.Single(list).name);

        // Colours are reset, part of the grid is marked, and the desk template is removed before
        // loading, so the load is checked against a changed state.
        Materials.Walls.color = Materials.Floors.color = Color.white;
        FloorVisualizer.instance.SetRectangle(new Vector3(-1f, 0, -2f), Vector3.one * 2f, Quaternion.identity);
        Props.instance.propTemplates.Remove(Props.GetTemplateByIdentifier("desk"));
        room.LoadRoom(list[0]);
        Start.Run("frames 2");
        Assert.Equal(new[] { Color.red, Color.blue }, new[] { Materials.Walls.color, Materials.Floors.color });
        // Only door and window come back; the desk is skipped with a logged error instead of
        // stopping the load.
        Assert.Equal(new[] { "door", "window" }, Props.instance.spawnedProps.Select(p => p.name));
        Assert.Contains("Error: Template not found for id: desk", Host.log);
        Assert.Equal(4, room.walls.Count);

        // The door's wall (z = -2) and the window's (x = 3): the cube hidden, slices round the gap
        var doorWall = room.walls[3].transform;
        Assert.False(doorWall.GetChild(0).gameObject.activeSelf);
        // Traced: the gap runs from x = -1.45 to -0.55, 0.9 wide round the door at -1, and 2 high.
        // The slices cover -3 to -1.45, -0.55 to 3, and the band from 2 to 2.5 above the gap.
        Assert.Equal(new[] { "(1.23, 1.25, -2.00) x(0.10, 2.50, 3.55)", "(-2.23, 1.25, -2.00) x(0.10, 2.50, 1.55)", "(-1.00, 2.25, -2.00) x(0.10, 0.50, 0.90)" },
            Enumerable.Range(1, doorWall.childCount - 1).Select(i => Pose(doorWall.GetChild(i))));
        // The window's wall has its hidden slab plus four pieces, since the window leaves wall
        // below the gap as well as above it.
        Assert.Equal(5, room.walls[2].transform.childCount);
        Assert.Equal(NodeType.Free, Flags(-1f, -1.5f));
        Assert.Equal(NodeType.Obstruction, Flags(-1.8f, -1.5f));

        // A rooms list holding a type from outside the game is refused
        Utils.Serialize(new List<System.Version> { new System.Version(1, 0) }, Path.Combine(Application.persistentDataPath, "saves", "rooms_list.bin"));
        Assert.Throws<SerializationException>(() => room.ListRooms());
    }

    [Fact]
    public void PropsSpawnFindSaveAndDestroy()
    {
        Start.Scene();
        var chair = Spawn("chair", 1f, 0);
        Assert.Equal("chair chair", chair.name + " " + chair.propTemplate.uniqueIdentifier);
        // A prop spawned from another prop's save has the same pose and disability.
        var far = Props.SpawnPropSave(chair.GetPropSave());
        Assert.Equal(Pose(chair.transform) + chair.disability, Pose(far.transform) + far.disability);
        far.transform.position = new Vector3(3f, 0, 0);
        var other = Spawn("chair", 2f, 0, 0, 2);
        var window = Spawn("window", -2f, 0);
        // Nearest first: from x = 0.5, chair at 1 comes before far at 3. other, marked 2, is left
        // out for the flag 1.
        Assert.Equal(new[] { chair, far }, Props.GetNearestSpawnedPropBySpecialType(SpecialPropType.Chair, new Vector3(0.5f, 0, 0), (Disability)1).Select(p => p.Value));
        Assert.Equal(new[] { other }, Props.GetNearestSpawnedPropBySpecialType(SpecialPropType.Chair, Vector3.zero, (Disability)2).Select(p => p.Value));
        // The window is a Wall-type prop; marked 1, it is found for 3, which holds that bit.
        Assert.Equal(new[] { window }, Props.GetNearestSpawnedPropByType(PropType.Wall, Vector3.zero, (Disability)3).Select(p => p.Value));
        Assert.Same(other, Props.GetSpawnedPropBySpecialType(SpecialPropType.Chair, (Disability)2));
        Assert.Same(window, Props.GetSpawnedPropByType(PropType.Wall, (Disability)1));
        // No Wall-type prop is marked 2, so the lookup gives null.
        Assert.Null(Props.GetSpawnedPropByType(PropType.Wall, (Disability)2));

        // Transforms saved before the move come back after the dynamic and static round trip: the
        // chair stands at (1, 0, 0) again.
        Props.SavePropTransforms();
        chair.transform.position = Vector3.one;
        Props.MakeAllDynamic();
        Assert.All(Props.instance.spawnedProps, p => Assert.False(p.GetComponent<Rigidbody>().isKinematic));
        Props.MakeAllStatic();
        Assert.All(Props.instance.spawnedProps, p => Assert.True(p.GetComponent<Rigidbody>().isKinematic));
        Props.LoadPropTransforms();
        Assert.Equal("(1.00, 0.00, 0.00)", chair.transform.position.ToString());

        Props.DestroyProp(chair);
        // Destruction lands after a frame; then chair compares equal to null and three props
        // remain.
        Start.Run("frames 1");
        Assert.True(chair == null);
        Assert.Equal(3, Props.instance.spawnedProps.Count);
        Props.DestroyAllProps();
        Start.Run("frames 1");
        Assert.Empty(Props.instance.spawnedProps);
        Assert.True(far == null && window == null);
        Start.NoErrors();
    }

    [Fact]
    public void FloorGridMarksWallsPropsAndDoorsAndShowsThem()
    {
        Start.Scene();
        Room.instance.CreateRoom(Vector3.zero, new Vector3(6f, 3f, 4f), "Class");
        // An inner wall along x = 0 from z = -2 to 1.
        Wall.CreateWall(new Vector3(0, 0, -2f), new Vector3(0, 0, 1f), 3f, true);
        Spawn("door", 2f, -2f);
        Spawn("chair", -2f, 1f);
        // A 1.2 by 0.6 PropArea placed 0.6 in front of the desk at (1.5, 1) covers (1.5, 0.4),
        // which comes out occupied.
        var area = new GameObject("Area").AddComponent<PropArea>();
        area.size = new Vector3(1.2f, 1f, 0.6f);
        area.transform.parent = Spawn("desk", 1.5f, 1f).transform;
        area.transform.localPosition = new Vector3(0, 0, -0.6f);
        var floor = FloorVisualizer.instance;
        floor.UpdateGridAndPaths();
        // Wall, free floor, chair, desk, desk area, door swing
        var occupied = NodeType.Ocuppied | NodeType.ForceAllowPathfinding;
        Assert.Equal(new[] { NodeType.Obstruction, NodeType.Free, occupied, NodeType.Obstruction, occupied, occupied },
            new[] { Flags(0, -1f), Flags(0, 1.5f), Flags(-2f, 1f), Flags(1.5f, 1f), Flags(1.5f, 0.4f), Flags(2f, -1.5f) });
        // Each free cell is 0.1 by 0.1 m, so it adds 0.01 m²; the label shows the sum to two
        // decimals.
        float free = floor.grid.Cast<Node>().Count(n => n.IsFree()) * 0.01f;
        Assert.Equal(free.ToString("0.00", CultureInfo.InvariantCulture) + " m²", Views.instance.surfaceText.text);
        Assert.Equal(free, floor.GetSurfaceAmount(), 3);

        floor.UpdateTexture();
        var texture = (Texture2D)floor.target.sharedMaterial.mainTexture;
        // Ten pixels a metre, offset by half the room (30, 20): x = 0, z = -1 reads pixel (30,
        // 10).
        Color Pixel(float x, float z) => texture.GetPixel(Mathf.RoundToInt(x * 10f) + 30, Mathf.RoundToInt(z * 10f) + 20);
        // Free floor is painted this green, with an alpha of 0.
        Color green = new Color32(124, 252, 0, 0);
        Assert.Equal(new[] { Colors.Red, Colors.Orange, green }, new[] { Pixel(0, -1f), Pixel(2f, -1.5f), Pixel(0, 1.5f) });
        // Showing only Obstruction leaves the wall red and paints the door swing the free green.
        floor.UpdateNodesToShow(NodeType.Obstruction);
        Assert.Equal(new[] { Colors.Red, green }, new[] { Pixel(0, -1f), Pixel(2f, -1.5f) });

        floor.HideAll();
        Assert.False(floor.target.enabled);
        floor.ShowAll();
        Assert.True(floor.target.enabled);
        floor.ResetFloorVisualizer();
        // The reset shrinks the visualizer to zero scale; a new 4 by 4 grid then has 40 columns.
        Assert.Equal(Vector3.zero.ToString(), floor.transform.localScale.ToString());
        floor.GenerateGrid(4f, 4f);
        Assert.Equal(40, floor.grid.GetLength(0));
        Start.NoErrors();
    }

    [Fact]
    public void EachPersonGetsItsPathToTheNearestDoorThatSuitsIt()
    {
        Start.Scene();
        Room.instance.CreateRoom(Vector3.zero, new Vector3(6f, 3f, 4f), "Class");
        // The first wall cuts the room at x = 0 across its whole depth; the second closes the west
        // half along z = 0, walling in the person at (-2, -1).
        Wall.CreateWall(new Vector3(0, 0, -2f), new Vector3(0, 0, 2f), 3f, true);
        Wall.CreateWall(new Vector3(-3f, 0, 0), new Vector3(0, 0, 0), 3f, true);
        Spawn("door", 2f, -2f);
        // This door is marked 2, so the person marked 2 can use only it. The path at (2, -1.5)
        // must then come from the person marked 3, who takes the door at z = -2.
        Spawn("door", 2f, 2f, 180f, 2);
        Spawn("person", 2f, -0.5f, 0, 2);
        Spawn("person", 2f, 0, 0, 3);
        Spawn("person", -2f, -1f);
        FloorVisualizer.instance.UpdateGridAndPaths();
        // Paths are found over frames, so frames run with short sleeps until the walled-in
        // person's failure is logged, or 2000 frames pass.
        for (int i = 0; i < 2000 && !Host.log.Contains("No path to a door found"); i++)
        {
            Start.Run("frames 1");
            Thread.Sleep(2);
        }
        Assert.Equal(NodeType.Path, Flags(2f, 1.5f) & NodeType.Path);
        Assert.Equal(NodeType.Path, Flags(2f, -1.5f) & NodeType.Path);
        // No cell with an x index below 30, west of x = 0, carries a path.
        Assert.DoesNotContain(FloorVisualizer.instance.grid.Cast<Node>(), n => n.position.x < 30 && (n.GetNodeTypeFlags() & NodeType.Path) != 0);
        Start.NoErrors();
    }

    [Fact]
    public void RenderPropGivesTheIconAndCleansUp()
    {
        Start.Scene();
        var scene = Start.Find("Scene").transform;
        // The Prop Renderer is found by name among the scene's direct children.
        var renderer = Enumerable.Range(0, scene.childCount).Select(scene.GetChild).First(t => t.name == "Prop Renderer");
        var icon = PropRenderer.RenderProp(Props.GetTemplateByIdentifier("desk"));
        Start.Run("frames 1");
        // The icon is a 512 by 512 texture named after the rendered clone.
        Assert.Equal("Desk(Clone) 512x512", icon.name + " " + icon.width + "x" + icon.height);
        // After a frame the renderer is inactive again, keeps one child, its camera, and that
        // camera no longer targets a texture.
        Assert.False(renderer.gameObject.activeSelf);
        Assert.Equal(1, renderer.childCount);
        Assert.Null(renderer.GetChild(0).GetComponent<Camera>().targetTexture);
        Start.NoErrors();
    }
}
