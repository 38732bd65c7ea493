using System.Collections.Generic;
using System.Linq;
using BELVONO.Pathfinding;
using UnityEngine;

// Finds the path of each person to its nearest door, one person at a time
public class PropPathUpdater : Singleton<PropPathUpdater>
{
    Queue<Prop> queue = new Queue<Prop>();
    bool working;
    /// <summary>
    /// Kept so that Update polls with the radius the path was scheduled with.
    /// </summary>
    float radius;

    public void EnqueueProp(Prop person)
    {
        queue.Enqueue(person);
    }

    // Clears the old paths, shows the grid and starts working the queue
    public void Begin()
    {
        foreach (var node in FloorVisualizer.instance.grid)
            node.nodeTypeFlags &= ~NodeType.Path;
        FloorVisualizer.instance.UpdateTexture();

        // Only one path runs at a time; a running job moves on to the next queued person itself.
        if (!working)
            Next();
    }

    // Schedules the path of the next queued person that has a door
    void Next()
    {
        // Cleared first, so an empty queue or no doors leaves the updater idle until Begin.
        working = false;
        while (queue.Count > 0)
        {
            var person = queue.Dequeue();
            // An empty result gives a default entry, so door is null.
            var door = Props.GetNearestSpawnedPropBySpecialType(SpecialPropType.Door, person.transform.position, person.disability).FirstOrDefault().Value;
            if (door == null)
            {
                Debug.Log("No door found for " + person.name);
                continue;
            }

            // pathSize is a width, so half of it is the radius: 0.6 gives 0.3.
            radius = person.propTemplate.pathSize * 0.5f;
            FloorVisualizer.instance.ScheduleAsyncDisplayPath(person.transform.position, door.transform.position, radius);
            working = true;
            return;
        }
    }

    void Update()
    {
        if (!working)
            return;

        var status = FloorVisualizer.instance.DisplayAsyncPath(radius);
        if (status == AsyncDisplayPathStatus.Working)
            return;

        if (status == AsyncDisplayPathStatus.NotFound)
            Debug.Log("No path to a door found");

        FloorVisualizer.instance.UpdateTexture();
        Next();
    }
}
