/*
 * Abstract graph node carrying FindPath's scratch fields; subclasses supply the grid position for
 * Manhattan distances and an extra cost for entering the node.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace CommonCode
{
    [Serializable]
    public abstract class Ai_Node
    {
        [HideInInspector]
        public Ai_Node _parent;
        [HideInInspector]
        public int _hitstoryCost;
        [HideInInspector]
        public int _totalCost;
        public List<Ai_Node> _adjList= new List<Ai_Node>(8);

        public abstract Vector2I GetPosition();
        public abstract int GetStepCost();
    }
}
