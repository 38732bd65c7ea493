/*
 * Drives the desktop scene through scripted input. Each test builds the scene with Start.Scene,
 * opens the menu with Escape, puts the mouse at a world point, and clicks, with frame counts
 * between the steps. It then reads the objects the tools left behind. Menu entries are found by
 * their TextMesh label; the mouse goes to the position of the label's parent transform. The save
 * tests quit through Host and build the scene again to reload what was written.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

// The desktop jobs, driven by the mouse and keyboard as on the example's input
public class DesktopTests
{
    /// <summary>
    /// Every TextMesh under the menu object, in hierarchy order; it comes back empty once Escape
    /// has closed the menu, as the first test checks.
    /// </summary>
    static TextMesh[] Labels() => Start.Find("Desktop Menu").GetComponentsInChildren<TextMesh>();

    static void MenuClick(string label)
    {
        // First throws when no label has that text, so a renamed entry fails here instead of
        // clicking nothing.
        Start.MouseAt(Labels().First(l => l.text == label).transform.parent.position);
        // One frame after MouseAt is enough for the hover to register, as the outline check in the
        // first test shows; the click follows it.
        Start.Run("frames 1", "click", "frames 3");
    }

    static void ClickAt(Vector3 world)
    {
        Start.MouseAt(world);
        // Clicks on the world wait 40 frames before the click, where menu clicks wait one.
        Start.Run("frames 40", "click", "frames 3");
    }

    /// <summary>
    /// Picks the "Meble" entry and then the named item, then clicks the floor point. It returns the
    /// first PropDeprecated found depth-first under "Ground". With several props placed, that can
    /// be an earlier prop rather than the one just placed.
    /// </summary>
    static GameObject Place(string label, Vector3 at)
    {
        // Escape opens the menu; per the first test, Escape also ends a running tool.
        Start.Run("key Escape");
        MenuClick("Meble");
        MenuClick(label);
        ClickAt(at);
        return Start.Find("Ground").GetComponentInChildren<PropDeprecated>().gameObject;
    }

    /// <summary>
    /// Two world clicks with the "Ściany" tool give one wall from the first point to the second;
    /// the last root named "Wall" in Host.rootObjects is returned.
    /// </summary>
    static GameObject DrawWall(Vector3 from, Vector3 to)
    {
        Start.Run("key Escape");
        MenuClick("Ściany");
        ClickAt(from);
        ClickAt(to);
        return Host.rootObjects.Last(o => o.name == "Wall");
    }

    [Fact]
    public void MenuOpensOutlinesItemsShowsChildrenAndCloses()
    {
        Start.Scene();
        Start.Run("key Escape");
        // Three top-level entries, in this order.
        Assert.Equal(new[] { "Ściany", "Meble", "Tryb interaktywny" }, Labels().Select(l => l.text));
        var items = Start.Find("Desktop Menu").GetComponentsInChildren<CIOP.MenuItem>();
        Start.MouseAt(items[0].transform.position);
        Start.Run("frames 1");
        // One frame after the mouse moves onto the first item, its outline is on while the third
        // item's stays off.
        Assert.True(items[0].outline.outlineRenderers[0].enabled);
        Assert.False(items[2].outline.outlineRenderers[0].enabled);
        // The item's spawned model is shown shrunk: its local x scale is 0.08, compared to three
        // decimals.
        Assert.Equal(0.08f, items[0].spawnedPrefab.transform.localScale.x, 3);

        MenuClick("Meble");
        // The submenu takes the place of the top entries: only its two items are labelled.
        Assert.Equal(new[] { "Biurko", "Krzesło" }, Labels().Select(l => l.text));
        Start.Run("key Escape");
        // Escape closes the menu and leaves no labels at all.
        Assert.Empty(Labels());

        // Opening the menu ends a running tool
        Start.Run("key Escape");
        MenuClick("Ściany");
        Assert.True(HandToolManagerDesktop.instance.HasTool());
        Start.Run("key Escape");
        Assert.False(HandToolManagerDesktop.instance.HasTool());
        Start.NoErrors();
    }

    [Fact]
    public void WallToolDrawsAWallBetweenTwoClicks()
    {
        Start.Scene();
        Start.Run("key Escape");
        MenuClick("Ściany");
        // The first active LineRenderer; it is on while the tool waits for points and off after
        // the second click.
        var laser = Object.FindObjectOfType<LineRenderer>();
        Assert.True(laser.enabled);
        ClickAt(new Vector3(-1f, 0, 0.5f));
        ClickAt(new Vector3(1f, 0, 0.5f));

        var wall = Host.rootObjects.Last(o => o.name == "Wall").transform;
        // Traced: the clicks at x = -1 and 1 give a length of 2 on local z, a thickness of 0.1 and
        // a height of 2.5. Vectors are compared as strings, so they match at their printed two
        // decimals.
        Assert.Equal(new Vector3(0.1f, 2.5f, 2f).ToString(), wall.localScale.ToString());
        // The wall sits at the midpoint of the two clicks, (0, 0.5) on x and z, at a height of
        // 1.2.
        Assert.Equal(new Vector3(0, 1.2f, 0.5f).ToString(), wall.position.ToString());
        var ends = wall.GetComponentsInChildren<PropDeprecated>();
        // The wall's children hold one PropDeprecated at each end; x rounded to one decimal gives
        // the click points -1 and 1, in click order.
        Assert.Equal(new[] { -1f, 1f }, ends.Select(e => Mathf.Round(e.transform.position.x * 10) / 10));
        // The end markers draw nothing themselves, yet each carries an Outline.
        Assert.All(ends, e => Assert.False(e.GetComponent<Renderer>().enabled));
        Assert.All(ends, e => Assert.NotNull(e.GetComponent<Outline>()));
        Assert.False(laser.enabled);
        Start.NoErrors();
    }

    [Fact]
    public void PlacingPutsTheTurnedObjectOnTheGround()
    {
        Start.Scene();
        Start.Run("key Escape");
        MenuClick("Meble");
        MenuClick("Biurko");
        // The mouse is a little off, at (0.52, 0.49), and the desk still lands on (0.5, 0, 0.5),
        // so placing rounds the point.
        Start.MouseAt(new Vector3(0.52f, 0, 0.49f));
        // One scroll step between the waits turns the held desk before the click places it; the
        // turn shows in the forward vector checked below.
        Start.Run("frames 40", "scroll 1", "frames 40", "click", "frames 3");

        var desk = Object.FindObjectOfType<PropDeprecated>();
        Assert.Equal(new Vector3(0.5f, 0, 0.5f).ToString(), desk.transform.position.ToString());
        Assert.Equal(new Vector3(0.45f, 0, -0.89f).ToString(), desk.transform.forward.ToString());
        // The placed desk hangs under Ground, keeps its template id, and has a single part named
        // Drawer.
        Assert.Equal("Ground", desk.transform.parent.name);
        Assert.Equal("desk", desk.template.uniqueIdentifier);
        Assert.Equal("Drawer", desk.parts.Single().name);
        Start.NoErrors();
    }

    [Fact]
    public void InteractingModeLoosensPropsAndEscapeRestoresThem()
    {
        Start.Scene();
        var desk = Place("Biurko", new Vector3(0.5f, 0, 0.5f));
        var drawer = desk.GetComponent<PropDeprecated>().parts[0];
        Start.Run("key Escape");
        MenuClick("Tryb interaktywny");

        Assert.Equal(GameMode.Interacting, GameStateManager.instance.currentMode);
        // Interacting mode takes desk and drawer off every parent and makes the desk a
        // non-kinematic, pickable body.
        Assert.Null(desk.transform.parent);
        Assert.Null(drawer.transform.parent);
        Assert.False(desk.GetComponent<Rigidbody>().isKinematic);
        Assert.True(desk.GetComponent<CPickable>().enabled);
        Assert.Equal("Tryb interaktywny włączony", Object.FindObjectOfType<Tooltip>().tooltipText.text);

        // The desk is moved by hand so the restore can be seen: after Escape it is back at (0.5,
        // 0, 0.5) under Ground, with the drawer under it again.
        desk.transform.position += Vector3.up;
        Start.Run("key Escape");
        Assert.Equal(GameMode.Designing, GameStateManager.instance.currentMode);
        Assert.Equal("Ground", desk.transform.parent.name);
        Assert.Equal(desk.transform, drawer.transform.parent);
        Assert.Equal(new Vector3(0.5f, 0, 0.5f).ToString(), desk.transform.position.ToString());
        Assert.True(desk.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal("Tryb interaktywny wyłączony", Object.FindObjectOfType<Tooltip>().tooltipText.text);
        // The outlines are made anew, not outlines of the old ones: the desk's two and the drawer's own
        Assert.Equal(3, desk.GetComponentsInChildren<Transform>().Count(t => t.name == "Outline"));
        Start.NoErrors();
    }

    [Fact]
    public void ClickingAPropOrAWallEndStartsItsToolAgain()
    {
        Start.Scene();
        var desk = Place("Biurko", new Vector3(0.5f, 0, 0.5f));
        // A click 0.74 above the desk's base point hits the desk and gives it back to the placing
        // tool; the next floor click moves it to (-0.5, 0, 0).
        ClickAt(desk.transform.position + Vector3.up * 0.74f);
        Assert.Equal(desk, Object.FindObjectOfType<PlacingObjectsHandTool>().targetObject);
        ClickAt(new Vector3(-0.5f, 0, 0));
        Assert.Equal(new Vector3(-0.5f, 0, 0).ToString(), desk.transform.position.ToString());

        var wall = DrawWall(new Vector3(-1f, 0, 1f), new Vector3(1f, 0, 1f));
        // A click just beside the wall's end at (1, 1) restarts the wall tool. The next click at
        // (-1, -1) moves that end while the end at (-1, 1) stays. Traced: the centre becomes (-1,
        // 1.2, 0) and the length stays 2.
        ClickAt(new Vector3(1.04f, 1.2f, 0.95f));
        Assert.NotNull(Object.FindObjectOfType<CreatingWallsHandTool>());
        ClickAt(new Vector3(-1f, 0, -1f));
        wall = Host.rootObjects.Last(o => o.name == "Wall");
        Assert.Equal(new Vector3(-1f, 1.2f, 0).ToString(), wall.transform.position.ToString());
        Assert.Equal(2f, wall.transform.localScale.z, 3);
        Start.NoErrors();
    }

    [Fact]
    public void InteractingModeAfterARedrawnWallRestoresTheProps()
    {
        Start.Scene();
        // The same redraw as in the previous test comes before the desk is placed; the interacting
        // round trip must still restore the desk afterwards.
        DrawWall(new Vector3(-1f, 0, 1f), new Vector3(1f, 0, 1f));
        ClickAt(new Vector3(1.04f, 1.2f, 0.95f));
        ClickAt(new Vector3(-1f, 0, -1f));
        var desk = Place("Biurko", new Vector3(0.5f, 0, 0.5f));
        Start.Run("key Escape");
        MenuClick("Tryb interaktywny");
        Assert.Equal("Tryb interaktywny włączony", Object.FindObjectOfType<Tooltip>().tooltipText.text);
        desk.transform.position += Vector3.up;
        Start.Run("key Escape");
        Assert.Equal("Tryb interaktywny wyłączony", Object.FindObjectOfType<Tooltip>().tooltipText.text);
        Assert.Equal(new Vector3(0.5f, 0, 0.5f).ToString(), desk.transform.position.ToString());
        Assert.Equal("Ground", desk.transform.parent.name);
        Start.NoErrors();
    }

    // A new user's local application data folder does not exist yet; the saves still go under it
    [Fact]
    public void SavesGoUnderTheUsersDataWhereverTheStartIsRun()
    {
        // A fresh random folder under the temp path keeps runs apart; home and work start empty.
        string root = Path.Combine(Path.GetTempPath(), "room-designer-tests", Path.GetRandomFileName());
        string home = Path.Combine(root, "home"), work = Path.Combine(root, "work");
        Directory.CreateDirectory(home);
        Directory.CreateDirectory(work);
        // Runs the built example as its own dotnet process with work as its working folder, so
        // anything written relative to the current folder would land there.
        var start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "Example.dll")) { WorkingDirectory = work, RedirectStandardInput = true, RedirectStandardOutput = true };
        // With HOME pointing at the empty folder and XDG_DATA_HOME removed, .NET takes the local
        // application data folder from HOME, and that folder does not exist yet.
        start.Environment["HOME"] = home;
        start.Environment.Remove("XDG_DATA_HOME");
        using (var example = Process.Start(start))
        {
            // Typing quit ends the example. All output is read before WaitForExit, so a full
            // output pipe cannot block the child.
            example.StandardInput.WriteLine("quit");
            example.StandardOutput.ReadToEnd();
            example.WaitForExit();
        }
        // Nothing may be written to the working folder, and exactly one default_save.bin must
        // appear somewhere under home.
        Assert.Empty(Directory.GetFileSystemEntries(work));
        Assert.Single(Directory.GetFiles(home, "default_save.bin", SearchOption.AllDirectories));
    }

    [Fact]
    public void PropsAreSavedAtQuitAndLoadedAtStart()
    {
        Start.Scene();
        var drawer = Place("Biurko", new Vector3(0.5f, 0, 0.5f)).GetComponent<PropDeprecated>().parts[0];
        // The drawer is slid 0.4 along the desk's local x, so the save must keep a part's own
        // offset; this is checked by world position after the reload.
        drawer.transform.localPosition += Vector3.right * 0.4f;
        Vector3 drawerPosition = drawer.transform.position;
        // Placed at a height of 0.675, on the drawer, the chair becomes a child of the drawer.
        Place("Krzesło", new Vector3(-0.3f, 0.675f, 0.5f));
        Assert.Equal(drawer.transform, Start.Find("Chair(Clone)").transform.parent);
        // Quitting writes the save under persistentDataPath/Saves.
        Host.Quit();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Saves", "default_save.bin")));

        // keepSaves leaves that file in place for the new scene to load.
        Start.Scene(keepSaves: true);
        var loaded = Start.Find("Desk(Clone)").GetComponent<PropDeprecated>();
        Assert.Equal("desk", loaded.template.uniqueIdentifier);
        Assert.Equal(drawerPosition.ToString(), loaded.parts[0].transform.position.ToString());
        // The chair put on the drawer is on it again
        Assert.Equal(loaded.parts[0].transform, Start.Find("Chair(Clone)").transform.parent);
        Start.NoErrors();

        // A save holding a type from outside the game is refused
        using (var file = File.Create(Path.Combine(Application.persistentDataPath, "Saves", "default_save.bin")))
            new BinaryFormatter().Serialize(file, new List<System.Version> { new System.Version(1, 0) });
        Start.Scene(keepSaves: true);
        Assert.Contains(Host.log, l => l.StartsWith("Error") && l.Contains("Niedozwolony typ"));
        Assert.Null(Object.FindObjectOfType<PropDeprecated>());
    }
}
