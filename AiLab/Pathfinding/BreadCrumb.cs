/*
 * A pathfinding node: a grid cell, its world-space point, a link to the next crumb and the search
 * scores. Crumbs order by cost, so MinHeap pops the cheapest first.
 */
using System;
using Prilerel.Primitive;
using Microsoft.Xna.Framework;

namespace AiLab.Pathfinding {
    /// <summary>
    ///   Represents a location in a map.
    /// </summary>
    public class BreadCrumb : IComparable<BreadCrumb> {
        public Vector3i position;
        public Vector3 centeredPos;

        public BreadCrumb next;
        public float gScore, cost = float.MaxValue;

        public bool onOpenList;

        public BreadCrumb(Vector3i position) {
            Init(position);
        }

        public void Init(Vector3i position) {
            this.position = position;

            // Centres the point in X and Z by half a cell and lifts it 0.1 in Y.
            centeredPos = position.asVector3() + new Vector3(0.5f, 0.1f, 0.5f);
            this.cost = float.MaxValue;
            gScore = 0;
            onOpenList = false;
            next = null;
        }

        public int GetChildren() {
            // Counts this node plus every node after it, so a chain of three returns 3.
            int count = 1;
            BreadCrumb node = next;
            while (node != null) {
                count++;
                node = node.next;
            }

            return count;
        }

        public int CompareTo(BreadCrumb other) {
            return this.cost.CompareTo(other.cost);
        }

    }
}
