/*
 * One grid cell: a position and NodeType flags that AStar copies in UpdateGrid. IsFree looks only
 * at Obstruction and Ocuppied, so a cell marked with Path or ForceAllowPathfinding alone still
 * counts as free.
 */
using UnityEngine;

namespace BELVONO.Pathfinding
{
    public class Node
    {
        public Vector2Int position;
        public NodeType nodeTypeFlags;

        public Node(Vector2Int position)
        {
            this.position = position;
        }

        public NodeType GetNodeTypeFlags()
        {
            return nodeTypeFlags;
        }

        // Free clears every flag but Path, any other type is added
        public void SetNodeType(NodeType nodeType)
        {
            if (nodeType == NodeType.Free)
                nodeTypeFlags &= NodeType.Path;
            else
                nodeTypeFlags |= nodeType;
        }

        public void SetPath()
        {
            nodeTypeFlags |= NodeType.Path;
        }

        public bool IsFree()
        {
            return (nodeTypeFlags & (NodeType.Obstruction | NodeType.Ocuppied)) == 0;
        }
    }
}
