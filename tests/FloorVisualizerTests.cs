/*
 * Builds a 4 m grid at ten cells a metre, so cells 10, 20 and 30 lie at -1, 0 and 1, and walls off
 * x = 0 from z = -2 to 1. The path from x = -1 to 1 must go round the wall's free end through
 * cells 31 to 39. It must fail once the wall reaches z = 2.
 */
using System.Linq;
using BELVONO.Pathfinding;
using UnityEngine;
using Xunit;

public class FloorVisualizerTests
{
    [Fact]
    public void PathGoesAroundAWallUntilTheWallClosesTheWay()
    {
        Start.Scene();
        var floor = FloorVisualizer.instance;
        floor.GenerateGrid(4f, 4f);
        floor.SetLine(new Vector3(0, 0, -2f), new Vector3(0, 0, 1f));
        Assert.True(floor.DisplayPath(new Vector3(-1f, 0, -1f), new Vector3(1f, 0, -1f)));
        Assert.Equal(NodeType.Path, floor.grid[10, 10].GetNodeTypeFlags() & NodeType.Path);
        Assert.Equal(NodeType.Path, floor.grid[30, 10].GetNodeTypeFlags() & NodeType.Path);
        Assert.Equal(NodeType.Obstruction, floor.grid[20, 10].GetNodeTypeFlags());
        Assert.Contains(Enumerable.Range(31, 9), z => (floor.grid[20, z].GetNodeTypeFlags() & NodeType.Path) != 0);

        floor.SetLine(new Vector3(0, 0, 1f), new Vector3(0, 0, 2f));
        Assert.False(floor.DisplayPath(new Vector3(-1f, 0, -1f), new Vector3(1f, 0, -1f)));
    }
}
