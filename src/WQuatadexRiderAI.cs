/*
 * Depth-first search over a graph of AI nodes linked by connectedTo. FindPath marks nodes through
 * a visited flag stored on each node and records them in a chain. It clears every flag in that
 * chain afterwards so that one search doesn't affect the next. The path is built by inserting at
 * the front as the recursion unwinds: it leaves out the start and ends with the target. It comes
 * back empty for null ends, when there is no route, or when the route is too deep. The path-node
 * classes only hold route data: a per-node type, flags and links to neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

public class WQuatadexRiderAINode : MonoBehaviour
{
    public WQuatadexRiderAINode[] connectedTo;
    public int area;
    public bool visited;
    /// <summary>
    /// Shared by every search. Calls nested 40 or more deep return at once, so routes longer than
    /// about 39 hops aren't found.
    /// </summary>
    public static int maxRecursion = 40;
    public const float gridSize = 64f;
    public const float jumpHeight = 4f;
    [HideInInspector]
    public float distanceToParent;
    public Grindable grind;

    public static List<WQuatadexRiderAINode> FindPath(WQuatadexRiderAINode startNode, WQuatadexRiderAINode endNode)
    {
        List<WQuatadexRiderAINode> path = new List<WQuatadexRiderAINode>();
        List<WQuatadexRiderAINode> visitedChain = new List<WQuatadexRiderAINode>();
        int recursionLevel = 0;
        bool hasPath = false;

        if (startNode != null && endNode != null)
        {
            // The start is marked too, so no branch leads back through it.
            startNode.visited = true;
            visitedChain.Add(startNode);
            SearchConnectedNodes(ref path, ref visitedChain, startNode, endNode, startNode.connectedTo, ref hasPath, ref recursionLevel, maxRecursion);
        }

        foreach (WQuatadexRiderAINode node in visitedChain)
        {
            node.visited = false;
        }

        return path;
    }

    /// <summary>
    /// Returns the node it stepped through when the target was reached below it, otherwise null.
    /// For A→B→C, searching from A checks B, then finds C among B's neighbours, so the path becomes
    /// [C], then [B, C] as the calls return. The first route found wins, which isn't necessarily
    /// the shortest.
    /// </summary>
    private static WQuatadexRiderAINode SearchConnectedNodes(ref List<WQuatadexRiderAINode> path, ref List<WQuatadexRiderAINode> visited, WQuatadexRiderAINode from, WQuatadexRiderAINode target, WQuatadexRiderAINode[] nodes, ref bool hasPath, ref int recursionLevel, int maxRecursionLevel = 32)
    {
        recursionLevel++;
        if (recursionLevel < maxRecursionLevel && !hasPath)
        {
            foreach (WQuatadexRiderAINode node in nodes)
            {
                if (node == target)
                {
                    hasPath = true;
                    path.Insert(0, node);
                    return node;
                }
                if (node != null)
                {
                    if (!node.visited)
                    {
                        node.visited = true;
                        visited.Add(node);
                        if (node != from)
                        {
                            if (SearchConnectedNodes(ref path, ref visited, node, target, node.connectedTo, ref hasPath, ref recursionLevel, maxRecursionLevel) != null)
                            {
                                path.Insert(0, node);
                                return node;
                            }
                        }
                    }
                }
            }
        }
        recursionLevel--;
        return null;
    }
}

public class WQuatadexRiderAIPath : MonoBehaviour
{
    public WQuatadexRiderAIPathNode[] nodes;
}

public class WQuatadexRiderAIPathNode : MonoBehaviour
{
    public WQuatadexRiderAIPath path;
    public NodeType type;
    public bool dash;
    public bool fakie;
    public bool forceUp;
    public NodeWallride wallride;
    public WQuatadexRiderAIPathNode previous;
    public WQuatadexRiderAIPathNode next;
    public GrindableWaypoint grindableWaypoint;

    public enum NodeType
    {
        ground,
        jump,
        grind,
        wallride,
        stop
    }

    public enum NodeWallride
    {
        off,
        left,
        right
    }
}
