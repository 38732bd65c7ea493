using System.Linq;
using CIOP;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Xunit;

// The VR jobs, driven through the SteamVR stand-in's hands as a user would
public class VRTests
{
    /// <summary>
    /// Passes when the distance is under the tolerance (0.02 by default), and puts both vectors in
    /// the failure message.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.02f) => Assert.True(Vector3.Distance(expected, actual) < tolerance, expected + " != " + actual);

    /// <summary>
    /// Every MenuItem under the Virtual Menu, so an empty array means the menu currently shows no
    /// items.
    /// </summary>
    static MenuItem[] Items() => Start.Find("Virtual Menu").GetComponentsInChildren<MenuItem>();

    /// <summary>
    /// Treats the first outline renderer's enabled flag as the highlight state, so the object needs
    /// an Outline with at least one renderer.
    /// </summary>
    static bool Shown(GameObject go) => go.GetComponent<Outline>().outlineRenderers[0].enabled;

    // The right hand opens the menu and releases the trigger on the items at the given places
    static void Choose(params string[] places)
    {
        // Sixty frames let the menu open. Each place then gets a full press and release plus three
        // frames, so the chosen item acts before the next one is reached.
        Start.Run("menu R", "frames 60");
        foreach (var place in places)
            Start.Run("hand R " + place, "trigger R 1", "trigger R 0", "frames 3");
    }

    /// <summary>
    /// Hand positions that reach the second top-level item, the desk child under it, and the third
    /// top-level item.
    /// </summary>
    const string Furniture = "0 1.02 -1", Desk = "-0.11 1.02 -1.01", Interacting = "0.21 1.02 -1.05";

    [Fact]
    public void MenuOpensInAnArcHighlightsNearItemsAndOpensChildrenOrATool()
    {
        Start.Scene();
        Start.Run("menu L", "frames 60", "hand L 0 1.02 -1");
        var items = Items();
        // The three top-level items, in this order, which the index-based checks below rely on.
        Assert.Equal(new[] { "Ściany", "Meble", "Tryb interaktywny" }, items.Select(i => i.template.Name));
        foreach (var item in items)
        {
            // Every item lies 0.5 from (0, 0, -1.5) in the horizontal plane, at the hand's height
            // of 1.02.
            Assert.Equal(0.5f, Vector3.Distance(new Vector3(0, 0, -1.5f), Vector3.ProjectOnPlane(item.transform.position, Vector3.up)), 2);
            Assert.Equal(1.02f, item.transform.position.y, 2);
        }
        // With the hand at the second item's place, only that item is outlined, and it is expected
        // at a scale of 0.15.
        Assert.True(Shown(items[1].spawnedPrefab));
        Assert.Equal(0.15f, items[1].spawnedPrefab.transform.localScale.x, 3);
        Assert.False(Shown(items[0].spawnedPrefab));

        // A press and release on the highlighted item replaces the top level with its two children
        // within one frame.
        Start.Run("trigger L 1", "trigger L 0", "frames 1");
        Assert.Equal(new[] { "Biurko", "Krzesło" }, Items().Select(i => i.template.Name));
        Start.Run("hand L " + Desk, "trigger L 1", "trigger L 0", "frames 3");
        Assert.Empty(Items());
        Assert.True(Start.Find("Laser Pointer").GetComponent<LineRenderer>().enabled);
        var desk = Start.Find("Desk(Clone)");
        Assert.True(desk);

        // The first menu command is expected to destroy the held desk and show the three top items
        // again. Assert.False relies on a destroyed UnityEngine.Object converting to false.
        Start.Run("menu L", "menu L");
        Assert.False(desk);
        Assert.Equal(3, Items().Length);
        Start.Run("menu L");
        Assert.Empty(Items());
        Start.NoErrors();
    }

    [Fact]
    public void ToolsFollowTheLaserDrawWallsPlaceTurnRetakeAndCancel()
    {
        Start.Scene();
        // Chooses the first top-level item, whose tool draws walls.
        Choose("-0.21 1.02 -1.05");
        var laser = Start.Find("Laser Pointer").GetComponent<LineRenderer>();
        // The laser runs from the hand to a point on the floor ahead, at y 0.
        Near(new Vector3(-0.21f, 1.02f, -1.05f), laser.positions[0]);
        Near(new Vector3(-0.21f, 0, 1.137f), laser.positions[1]);
        // Two press-release pairs fix the wall's two ends. Ends at x -2 and x -1 give a centre at
        // x -1.5 and a length of 1, which matches the checks below.
        Start.Run("hand R -2 1.02 -1.05", "trigger R 1", "trigger R 0", "hand R -1 1.02 -1.05", "frames 10", "trigger R 1", "trigger R 0");
        var wall = Start.Find("Wall").transform;
        Near(new Vector3(-1.5f, 1.2f, 1.1f), wall.position);
        Near(new Vector3(0.1f, 2.5f, 1f), wall.localScale);
        Assert.False(laser.enabled);
        // Pointing at the wall and drawing again leaves the first Wall destroyed, with a Wall
        // found at a new place.
        Start.Run("hand R -2 1.3 1.02", "trigger R 1", "trigger R 0", "hand R -1 1.3 0", "frames 30", "trigger R 1", "trigger R 0");
        Assert.False(wall);
        Near(new Vector3(-1, 1.2f, 0.55f), Start.Find("Wall").transform.position);

        Choose(Furniture, Desk);
        // After the desk follows the laser for 40 frames, a pad move from 0 to 0.75 turns it so
        // that it faces +x. Untouch and a trigger press then place it.
        Start.Run("frames 40", "pad R 0 0", "pad R 0.75 0", "untouch R", "trigger R 1", "trigger R 0");
        var desk = Start.Find("Desk(Clone)").transform;
        Near(new Vector3(-0.1f, 0, 1.2f), desk.position);
        Near(Vector3.right, desk.forward);
        Assert.Equal("Ground", desk.parent.name);

        // Pressing on the placed desk retakes it, and the desk then follows the laser to x 1.
        Start.Run("hand R -0.1 0.85 1.1", "trigger R 1", "trigger R 0", "hand R 1 1.02 -1", "frames 40");
        Near(new Vector3(1, 0, 1.2f), desk.position);
        // Opening the menu while carrying cancels: the desk is destroyed, the laser is off and no
        // items show.
        Start.Run("menu R");
        Assert.False(desk);
        Assert.False(laser.enabled);
        Assert.Empty(Items());
        Start.NoErrors();
    }

    [Fact]
    public void HandOutlinesHoverablesAndCarriesAndThrowsPickables()
    {
        Start.Scene();
        var marker = Start.Find("Marker");
        // A hand near the marker outlines it in red, and raising the hand by 0.35 removes the
        // outline.
        Start.Run("hand R 0.8 1.15 2.72");
        Assert.True(Shown(marker));
        Assert.Equal(Color.red, marker.GetComponent<Outline>().outlineMaterial.values["g_vOutlineColor"]);
        Start.Run("hand R 0.8 1.5 2.72");
        Assert.False(Shown(marker));

        Choose(Furniture, Desk);
        // Places a desk, then turns on interactive mode so the hand can pick it up.
        Start.Run("frames 40", "trigger R 1", "trigger R 0");
        Choose(Interacting);
        var desk = Start.Find("Desk(Clone)").transform;
        Start.Run("hand R -0.1 0.85 1.1", "trigger R 1");
        // Raises the held hand in five steps of 0.02. On release, the desk is expected at y 0.1
        // with an upward velocity of about 1.
        for (int i = 1; i <= 5; i++)
            Start.Run("hand R -0.1 " + (0.85f + i * 0.02f) + " 1.1");
        Start.Run("trigger R 0");
        Near(new Vector3(-0.1f, 0.1f, 1.2f), desk.position);
        Near(Vector3.up, desk.GetComponent<Rigidbody>().velocity, 0.05f);
        Start.NoErrors();
    }

    [Fact]
    public void SwitchesToggleMoveAndRotateTheirTargets()
    {
        Start.Scene();
        var actions = Start.Find("Switch").GetComponent<SwitchActions>();
        // One press and release turns the Lamp on and tilts the switch body to 15 degrees about z.
        Start.Run("hand R 1.5 1.25 -1.08", "trigger R 1", "trigger R 0");
        Assert.True(Start.Find("Lamp"));
        Assert.Equal(Quaternion.Euler(0, 0, 15).z, actions.sw.switchBody.localRotation.z, 3);

        // With bistable off, a press turned the lamp off from on and later on from off, and a
        // release leaves it off, with the body at -15 degrees.
        actions.sw.bistable = false;
        Start.Run("trigger R 1");
        Assert.False(Start.Find("Lamp"));
        Start.Run("trigger R 0", "trigger R 1");
        Assert.True(Start.Find("Lamp"));
        Start.Run("trigger R 0");
        Assert.False(Start.Find("Lamp"));
        Assert.Equal(Quaternion.Euler(0, 0, -15).z, actions.sw.switchBody.localRotation.z, 3);

        var board = Start.Find("Whiteboard").transform;
        actions.target = board;
        actions.action = SwitchActions.SwitchAction.MoveTarget;
        actions.moveVector = Vector3.up;
        actions.minMoveLimit = new Vector3(0, 1.5f, 3);
        actions.maxMoveLimit = new Vector3(0, 1.7f, 3);
        // Held for 100 frames, the board moves up to the max limit of 1.7, and after release it
        // stays there.
        Start.Run("trigger R 1", "frames 100");
        Near(new Vector3(0, 1.7f, 3), board.position);
        Start.Run("trigger R 0", "frames 50");
        Near(new Vector3(0, 1.7f, 3), board.position);

        actions.action = SwitchActions.SwitchAction.RotateTarget;
        actions.rotateVector = new Vector3(0, 90, 0);
        // A press held for 49 frames still ends at a full 90-degree turn once 100 more frames have
        // run.
        Start.Run("trigger R 1", "frames 49", "trigger R 0", "frames 100");
        Assert.Equal(90, Vector3.Angle(Vector3.forward, board.forward), 0);
        Start.NoErrors();
    }

    [Fact]
    public void MarkerPaintsTheBoardWhereItTouches()
    {
        Start.Scene();
        var board = Start.Find("Whiteboard");
        // Grabs the marker and moves it onto the board. Two frames later the pixel at x 384 is
        // blue, while x 128 on the same row stays white.
        Start.Run("hand R 0.8 1.15 2.72", "trigger R 1", "hand R 0.5 1.65 2.87", "frames 2");
        var texture = (Texture2D)board.GetComponent<MeshRenderer>().material.mainTexture;
        Assert.Equal(Color.blue, texture.GetPixel(384, 307));
        Assert.Equal(Color.white, texture.GetPixel(128, 307));
        Near(new Vector3(0.5f, 1.6f, 3f), Start.Find("Cube").transform.position);
        Start.NoErrors();
    }

    [Fact]
    public void TooltipFollowsTheHeadHidesAfterFiveSecondsAndCanBePut()
    {
        Start.Scene();
        var put = Tooltip.PutTooltip("Tablica", new Vector3(0, 2, 3));
        Choose(Interacting);
        var tooltip = Start.Find("Tooltip");
        Assert.Equal("Tryb interaktywny włączony", tooltip.GetComponentInChildren<Text>().text);
        // After 100 frames, the tooltip is expected at the head's x, y 0.85, and 1.5 beyond the
        // head in z.
        Player.instance.hmdTransform.position = new Vector3(1, 1.7f, -1.5f);
        Start.Run("frames 100");
        Near(new Vector3(1, 0.85f, 0), tooltip.transform.position);
        Start.Run("frames 160");
        Assert.False(tooltip.activeSelf);

        // A put tooltip stays where it was put, with its own text
        Assert.True(put.gameObject.activeSelf);
        Near(new Vector3(0, 2, 3), put.transform.position);
        Assert.Equal("Tablica", put.GetComponentInChildren<Text>().text);

        // One put with a timeout hides when the time is up, counted from when it was put
        var timed = Tooltip.PutTooltip("Kreda", new Vector3(1, 2, 3), 2);
        // Ninety frames after being put with a timeout of 2, the tooltip still shows. Twenty more
        // frames hide it.
        Start.Run("frames 90");
        Assert.True(timed.gameObject.activeSelf);
        Start.Run("frames 20");
        Assert.False(timed.gameObject.activeSelf);
        Start.NoErrors();
    }
}
