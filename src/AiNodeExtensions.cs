/*
 * Keeps two-way links between Ai_Node objects and runs an A* search over them. The search measures
 * distance as Manhattan distance between GetPosition values and adds the GetStepCost of each node
 * it enters. Connect and Disconnect always update both adjacency lists, so links stay symmetric.
 * FindPathInternal stores its per-search costs and parent links in fields on the nodes themselves,
 * so concurrent searches over shared nodes would overwrite each other. When the target is not
 * reached, it can return a partial path toward an already expanded node.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CommonCode;

public static class AiNodeExtensions
{
    #region 节点的 临近
    public static void Connect(this Ai_Node lhs, Ai_Node rhs)
    {
        if (lhs == null || rhs == null)
            return;

        if (!lhs._adjList.Contains(rhs))
            lhs._adjList.Add(rhs);

        if (!rhs._adjList.Contains(lhs))
            rhs._adjList.Add(lhs);
    }

    public static void Disconnect(this Ai_Node lhs, Ai_Node rhs)
    {
        if (lhs == null || rhs == null)
            return;

        lhs._adjList.Remove(rhs);
        rhs._adjList.Remove(lhs);
    }

    public static void DisconnectAll(this Ai_Node node)
    {
        // Iterates over a copy because Disconnect removes entries from node._adjList, which would
        // break enumeration of the live list.
        foreach (var adj in node._adjList.ToArray())
            node.Disconnect(adj);
    }
    #endregion

    #region PathFind Functions
    /// <summary>
    /// 获取两个节点间最短路径
    /// </summary>
    /// <param name="startNode">起点</param>
    /// <param name="targetNode">终点</param>
    /// <param name="condition">外部传入的判断条件函数，true为不可以通过，false为可以通过</param>
    /// <param name="maxIteration">迭代次数限制；如果超出此限制，则函数会停止，并从已搜索的节点中按代价排序选取一个节点作为终点返回路径</param>
    /// <param name="resultWithEnd">未到达终点时是否返回通向已搜索节点的部分路径</param>
    /// <returns></returns>
    public static LinkedList<Ai_Node> FindPath(this Ai_Node startNode, Ai_Node targetNode, Func<Ai_Node, Ai_Node, bool> condition, int maxIteration = -1, bool resultWithEnd = true)
    {
        return FindPathInternal(startNode, targetNode, condition, maxIteration, resultWithEnd);
    }

    /// <summary>
    /// 获取两个节点间最短路径
    /// </summary>
    /// <param name="startNode">起点</param>
    /// <param name="targetNode">终点</param>
    /// <param name="condition">外部传入的判断条件函数，true为不可以通过，false为可以通过</param>
    /// <param name="maxIteration">迭代次数限制；如果超出此限制，则函数会停止，并从已搜索的节点中按代价排序选取一个节点作为终点返回路径</param>
    /// <param name="resultWithEnd">未到达终点时是否返回通向已搜索节点的部分路径</param>
    /// <returns></returns>
    private static LinkedList<Ai_Node> FindPathInternal(Ai_Node startNode, Ai_Node targetNode, Func<Ai_Node, Ai_Node, bool> condition, int maxIteration = -1, bool resultWithEnd = true)
    {
        if (targetNode == null || startNode == null)
            return null;

        if (startNode == targetNode)
        {
            LinkedList<Ai_Node> resultList = new LinkedList<Ai_Node>();
            resultList.AddLast(targetNode);
            return resultList;
        }

        Ai_Node start, end;
        //打开列表
        LinkedList<Ai_Node> openList = new LinkedList<Ai_Node>();
        HashSet<Ai_Node> closedList = new HashSet<Ai_Node>();
        // Holds every expanded node sorted by _totalCost and is used only to pick the fallback
        // endpoint after the loop.
        LinkedList<Ai_Node> pathNode = new LinkedList<Ai_Node>();
        // Inserts before the first node with a strictly larger _totalCost, keeping the list
        // ascending; nodes with equal cost stay in insertion order.
        Action<LinkedList<Ai_Node>, Ai_Node> addNodeToSortlist = (targetList, addVal) =>
          {
              for (var node = targetList.First; node != null; node = node.Next)
              {
                  if (addVal._totalCost < node.Value._totalCost)
                  {
                      targetList.AddBefore(node, addVal);
                      return;
                  }
              }

              targetList.AddLast(addVal);
          };

        start = startNode;
        {
            Vector2I startPos = targetNode.GetPosition();
            Vector2I curPos = start.GetPosition();
            // The start's F is only its Manhattan distance to the target, e.g. start (0,0) and
            // target (3,4) give 7.
            start._totalCost = Math.Abs(startPos.x - curPos.x) + Math.Abs(startPos.y - curPos.y);
            start._hitstoryCost = 0;
        }
        openList.AddLast(start);


        while (openList.Count > 0)
        {
            // The head of the sorted open list is the node with the lowest F.
            end = openList.First.Value;
            openList.Remove(end);
            closedList.Add(end);

            addNodeToSortlist.Invoke(pathNode, end);

            for (int i = 0; i < end._adjList.Count; i++)
            {
                Ai_Node adj = end._adjList[i];

                if (closedList.Contains(adj))
                    continue;

                // The target is accepted even if condition would block it, since true from
                // condition means impassable.
                if (adj == targetNode || !condition(end, adj))
                {
                    //计算F
                    Vector2I fromCurPos = end.GetPosition();
                    Vector2I toCurPos = adj.GetPosition();
                    Vector2I toEndPos = targetNode.GetPosition();

                    // G adds the parent's G, the Manhattan step and the entered node's own cost;
                    // e.g. parent G 0 at (0,0), adj (1,0) with step cost 2, target (3,0) give G 3,
                    // H 2, F 5.
                    int gCost = end._hitstoryCost + Math.Abs(toCurPos.x - fromCurPos.x) + Math.Abs(toCurPos.y - fromCurPos.y) + adj.GetStepCost();
                    int h = Math.Abs(toEndPos.x - toCurPos.x) + Math.Abs(toEndPos.y - toCurPos.y);
                    int fCost = gCost + h;

                    if (openList.Find(adj) == null)
                    {
                        adj._hitstoryCost = gCost;
                        adj._totalCost = fCost;
                        adj._parent = end;
                        addNodeToSortlist.Invoke(openList, adj);

                        // Returns as soon as the target is first reached as a neighbour, before it
                        // is ever expanded.
                        if (adj == targetNode)
                        {
                            LinkedList<Ai_Node> resultList = new LinkedList<Ai_Node>();
                            for (Ai_Node node = targetNode; node != startNode; node = node._parent)
                                resultList.AddFirst(node);

                            // The walk stops before startNode and RemoveLast drops the target, so
                            // only intermediate nodes remain; a target adjacent to the start
                            // yields an empty list.
                            resultList.RemoveLast();
                            return resultList;
                        }
                    }
                    else
                    {
                        // A cheaper route to an open node rewires its parent and re-sorts it by
                        // removing and reinserting.
                        if (gCost < adj._hitstoryCost)
                        {
                            adj._parent = end;
                            adj._hitstoryCost = gCost;
                            adj._totalCost = fCost;

                            openList.Remove(adj);
                            addNodeToSortlist.Invoke(openList, adj);
                        }
                    }

                }

            }

            // A positive maxIteration counts expansions, e.g. 3 stops after three; zero or
            // negative means no limit.
            if (maxIteration > 0)
            {
                --maxIteration;
                if (maxIteration == 0)
                    break;
            }
        }

        if (resultWithEnd == false)
            return null;

        if (pathNode.Count < 1)
            return null;

        var pathNew = pathNode.First;
        // Takes the ninth-cheapest expanded node, or the last one if fewer exist, e.g. the fifth
        // of five.
        for (int i = 0; i < 8; i++)
        {
            if (pathNew.Next == null)
                break;
            pathNew = pathNew.Next;
        }
        targetNode = pathNew.Value;
        //new node
        LinkedList<Ai_Node> path = new LinkedList<Ai_Node>();
        // Parent links lead back to the start, which is excluded; if the chosen node is the start,
        // the path is empty.
        for (Ai_Node nodeIt = targetNode; nodeIt != startNode; nodeIt = nodeIt._parent)
            path.AddFirst(nodeIt);
        return path;
    }
 
    #endregion
}
