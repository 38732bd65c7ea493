/*
 * Builds, saves and restores a room. Room creates the walls, the floor and the floor grid. Saves
 * go to the persistent "saves" folder: one file per room named by its unique identifier, plus
 * rooms_list.bin, a list of BasicRoomSave entries used to find them. Loading destroys the current
 * room, rebuilds it from the save and its props, and cuts wall openings for wall props and doors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using BELVONO.Pathfinding;

[System.Serializable]
public class RoomSave
{
    public SVector3 dimensions;
    public SVector3 wallColor;
    public SVector3 floorColor;
    public List<WallSave> walls;
    public List<PropSave> props;
    /// <summary>
    /// Not serialized, so it is absent after deserializing until LoadFullSave or GetRoomSave sets
    /// it; name and uniqueIdentifier throw while it is null.
    /// </summary>
    [NonSerialized]
    private BasicRoomSave _basic_save = null;
    public BasicRoomSave basic_save
    {
        get => _basic_save;
        // Write-once: once set, later assignments are ignored.
        set
        {
            if (_basic_save == null)
                _basic_save = value;
        }
    }
    public string name => _basic_save.name;
    public string uniqueIdentifier => _basic_save.uniqueIdentifier;
}

[System.Serializable]
public class BasicRoomSave
{
    public string name;
    public string uniqueIdentifier;
    /// <summary>
    /// Returns null when the room file is missing, which LoadRoom reports.
    /// </summary>
    public RoomSave LoadFullSave()
    {
        var path = Utils.GetOrCreatePersistentDirectory("saves", uniqueIdentifier + ".bin");
        if (!File.Exists(path))
            return null;

        var loadedRoom = Utils.Deserialize<RoomSave>(path);
        loadedRoom.basic_save = this;
        return loadedRoom;
    }
}

public class Room : Singleton<Room>
{
    List<Wall> _walls = new List<Wall>();
    private string _uniqueIdentifier;
    private string _name;
    public Vector3 _dimensions;
    private Floor floor;

    public string uniqueIdentifier => _uniqueIdentifier;
    public string roomName => _name;
    public Vector3 dimensions => _dimensions;
    public List<Wall> walls => _walls;

    public void CreateRoom(Vector3 center, Vector3 dimensions, string name, string uniqueIdentifier = null, bool createWalls = true)
    {
        // The room transform is reset before children are parented with world positions kept.
        transform.localPosition = new Vector3();
        transform.localScale = new Vector3(1, 1, 1);
        transform.rotation = Quaternion.identity;

        _name = name;
        _dimensions = dimensions;
        _uniqueIdentifier = uniqueIdentifier ?? Guid.NewGuid().ToString();

        if (createWalls)
        {
            Debug.Log("Creating walls");
            // Create four walls around the room
            Vector3 halfDimensions = dimensions * 0.5f;
            // Four walls go corner to corner around the footprint: (-x,-z), (-x,+z), (+x,+z),
            // (+x,-z) and back.
            Wall.CreateWall(center + new Vector3(-halfDimensions.x, 0, -halfDimensions.z), center + new Vector3(-halfDimensions.x, 0, halfDimensions.z), dimensions.y, false);
            Wall.CreateWall(center + new Vector3(-halfDimensions.x, 0, halfDimensions.z), center + new Vector3(halfDimensions.x, 0, halfDimensions.z), dimensions.y, false);
            Wall.CreateWall(center + new Vector3(halfDimensions.x, 0, halfDimensions.z), center + new Vector3(halfDimensions.x, 0, -halfDimensions.z), dimensions.y, false);
            Wall.CreateWall(center + new Vector3(halfDimensions.x, 0, -halfDimensions.z), center + new Vector3(-halfDimensions.x, 0, -halfDimensions.z), dimensions.y, false);

            foreach (var item in _walls)
                item.transform.SetParent(transform, true);
        }

        floor = Floor.CreateFloor(center, dimensions);
        floor.transform.SetParent(transform, true);

        // GenerateGrid does nothing if a grid already exists.
        FloorVisualizer.instance.GenerateGrid(dimensions.x, dimensions.z);
    }

    public RoomSave GetRoomSave()
    {
        var roomSave = new RoomSave();
        roomSave.dimensions = _dimensions;
        roomSave.floorColor = Materials.Floors.color;
        roomSave.wallColor = Materials.Walls.color;

        roomSave.basic_save = new BasicRoomSave();
        roomSave.basic_save.name = _name;
        roomSave.basic_save.uniqueIdentifier = _uniqueIdentifier;

        Debug.Log("Added walls, ");

        roomSave.walls = new List<WallSave>();
        foreach (var item in _walls)
            roomSave.walls.Add(item.GetWallSave());

        roomSave.props = new List<PropSave>();
        foreach (var item in Props.instance.spawnedProps)
            roomSave.props.Add(item.GetPropSave());

        return roomSave;
    }

    /// <summary>
    /// Skipped after DestroyRoom, which empties the identifier.
    /// </summary>
    public void OnApplicationQuit()
    {
        if (!string.IsNullOrEmpty(_uniqueIdentifier))
            SaveRoom();
    }

    public void DestroyRoom()
    {
        Utils.DestroyAllChildren(transform, true);
        Props.DestroyAllProps();
        _walls.Clear();
        floor = null;
        _uniqueIdentifier = "";
        _name = "";
        _dimensions = new Vector3();
    }


    public List<BasicRoomSave> ListRooms()
    {
        var path = Utils.GetOrCreatePersistentDirectory("saves", "rooms_list.bin");
        if (!File.Exists(path))
            return new List<BasicRoomSave>();

        return Utils.Deserialize<List<BasicRoomSave>>(path);
    }

    /// <summary>
    /// The room file is always rewritten. The list is written only when this identifier is new, so
    /// an existing entry is left as it was, name included.
    /// </summary>
    public void SaveRoom()
    {
        var roomListPath = Utils.GetOrCreatePersistentDirectory("saves", "rooms_list.bin");
        var roomPath = Utils.GetOrCreatePersistentDirectory("saves", uniqueIdentifier + ".bin");
        var roomSave = GetRoomSave();

        var rooms = ListRooms();
        bool roomListed = false;
        foreach (var room in rooms)
        {
            //Room already there, don't save the list
            if (room.uniqueIdentifier == uniqueIdentifier)
            {
                roomListed = true;
                break;
            }
        }
        if (!roomListed)
        {
            rooms.Add(roomSave.basic_save);
            Utils.Serialize(rooms, roomListPath);
        }

        Debug.Log("Saving room to file");
        Utils.Serialize(roomSave, roomPath);
    }


    public void LoadRoom(BasicRoomSave roomSave)
    {
        LoadRoom(roomSave.LoadFullSave());
    }

    /// <summary>
    /// A null save only logs, and the current room stays.
    /// </summary>
    public void LoadRoom(RoomSave save)
    {
        if (save == null)
        {
            Debug.LogError("Room save not found");
            return;
        }

        DestroyRoom();

        // Walls are not generated here; the saved walls below replace them.
        CreateRoom(Vector3.zero, save.dimensions, save.name, save.uniqueIdentifier, false);
        Materials.Walls.color = save.wallColor;
        Materials.Floors.color = save.floorColor;

        foreach (var wall in save.walls)
            Wall.CreateWall(wall).transform.SetParent(transform, true);

        foreach (var prop in save.props)
        {
            var spawned = Props.SpawnPropSave(prop);
            if (spawned == null)
                continue;

            // Create a hole for the prop in the wall
            if (spawned.propTemplate.propType == PropType.Wall || spawned.propTemplate.specialPropType == SpecialPropType.Door)
            {
                const float errorToleranceCentimeters = 1;

                // The box is centred 0.1 units above the prop, with 0.09 half-extents, so it
                // catches colliders at the prop's position.
                var wallColliders = Physics.OverlapBox(spawned.transform.position + Vector3.up * errorToleranceCentimeters * 0.1f, Vector3.one * errorToleranceCentimeters * 0.1f * 0.9f);
                foreach (var collider in wallColliders)
                {
                    Wall wall = collider.gameObject.GetComponentInParent<Wall>();
                    if (wall != null)
                    {
                        // The hole is the template width times the prop's x scale, with the
                        // template height; it is cut only in the first wall found.
                        float width = spawned.propTemplate.dimensions.x * spawned.transform.localScale.x;
                        var createdSlices = Utils.CutHoleInCube(collider.gameObject, spawned.transform.position, width, spawned.propTemplate.dimensions.y);
                        foreach (var createdSlice in createdSlices)
                            createdSlice.transform.SetParent(wall.transform);

                        if (spawned.propTemplate.specialPropType == SpecialPropType.Door)
                        {
                            Vector3 leftToRight = (spawned.transform.rotation * Vector3.left * 0.5f * width);
                            // These cells stay Free only until UpdateGridAndPaths, which clears
                            // all flags but Path and stamps doors again.
                            FloorVisualizer.instance.SetCircle(spawned.transform.position + leftToRight, width, spawned.transform.rotation, NodeType.Free);
                            FloorVisualizer.instance.SetLine(spawned.transform.position + leftToRight, spawned.transform.position - leftToRight, NodeType.Free);
                        }
                        break;
                    }
                }
            }
        }
    }
}
