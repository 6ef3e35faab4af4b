/*
 * Turns a linked chain of BreadCrumb search nodes into a compact array path and pools Path objects
 * for reuse. CreatePath prunes the chain in several passes, cuts it short before large score gaps
 * or, for walking paths, steep climbs, then copies what remains into a reused array. Callers step
 * through it with Next, PastEnd and the position accessors, and hand it back with ReleasePath so a
 * later CreatePath can reuse the object and its array.
 */
using System.Collections.Generic;
using Prilerel.Primitive;
using Microsoft.Xna.Framework;

namespace AiLab.Pathfinding
{
    public class Path
    {
        /// <summary>
        /// _pathPosition is the cursor into _pathNodes; _pathLength counts the valid entries, which
        /// can be fewer than the array length when a pooled array is reused.
        /// </summary>
        private int _pathPosition;
        private int _pathLength;
        private PathNode[] _pathNodes;
        public bool isFallPath;

        private static List<Path> _pathList = new List<Path>();

        public static Path CreatePath(BreadCrumb root, bool falling)
        {
            // OPTIMIZE STEP 1, IF JUMP IS <2 and BETWEEN MOST RECENT NODES REMOVE UPPER NODE
            BreadCrumb crumb = root;
            while (crumb.next != null)
            {
                if (crumb.next.next != null)
                {
                    // A gScore gap of 12 or more between this crumb and the one two ahead ends the
                    // pass, leaving the rest of the chain unpruned.
                    float jump = crumb.gScore - crumb.next.next.gScore; // PREVENT MOBS JUMPING TO MUCH
                    if (jump >= 12f) break;

                    float dist = Vector3i.DistanceSquared(crumb.next.next.position, crumb.position);

                    // A squared distance under 3 means the crumbs differ by at most 1 on at most
                    // two axes, e.g. (0,0,0) to (1,1,0) gives 2; here the middle crumb is dropped
                    // only when Y changes.
                    if (dist < 3)
                    {
                        Vector3i diff = crumb.next.next.position - crumb.position;
                        if (diff.Y != 0)
                            crumb.next = crumb.next.next;
                    }
                }
                crumb = crumb.next;
            }

            // OPTIMIZE STEP 2, IF DIST IS < 2 REMOVE UPPER NODE
            crumb = root;
            while (crumb.next != null)
            {
                if (crumb.next.next != null)
                {
                    float jump = crumb.gScore - crumb.next.next.gScore; // PREVENT MOBS JUMPING TO MUCH
                    if (jump >= 12f) break;

                    float dist = Vector3i.DistanceSquared(crumb.next.next.position, crumb.position);

                    // This is the same test without the Y condition, so a flat diagonal such as
                    // (0,0,0) to (1,0,1) also loses its middle crumb.
                    if (dist < 3)
                    {
                        crumb.next = crumb.next.next;
                    }
                }
                crumb = crumb.next;
            }

            // OPTIMIZE STEP 3, SEE HOW MANY NODES OBEY MAX JUMP
            int numNodes = 1;
            crumb = root;
            while (crumb.next != null)
            {
                float jump = crumb.gScore - crumb.next.gScore;
                if (jump >= 12f)
                {
                    --numNodes;
                    break;
                }

                crumb = crumb.next;
                ++numNodes;
            }

            if (numNodes <= 1) return null;

            // OPTIMIZE STEP 4, IF WALK PATH AND NO HORIZONTAL MOVE REMOVE UPPER NODE
            if (!falling)
            {
                crumb = root;
                for (int j=0;j<numNodes - 1; ++j)
                {
                    Vector3i diff = crumb.next.position - crumb.position;
                    // A purely vertical step is spliced out; j is decremented and crumb kept, so
                    // the new next crumb is tested at the same index.
                    if (diff.X == 0 && diff.Z == 0)
                    {
                        crumb.next = crumb.next.next;
                        --numNodes;
                        --j;
                    }
                    else crumb = crumb.next;

                    // A rise over 3 or a drop over 5 cuts the walk path to its first j nodes, e.g.
                    // a hit at j = 2 keeps nodes 0 and 1.
                    if (diff.Y > 3 || diff.Y < -5)
                    {
                        numNodes = j;
                        break;
                    }
                }

                if (numNodes <= 1) return null;
            }
            Path p = null;

            if (_pathList.Count != 0)
            {
                p = _pathList[_pathList.Count - 1];
                _pathList.RemoveAt(_pathList.Count - 1);
            }
            else
                p = new Path();


            p.isFallPath = falling;
            if (p._pathNodes == null || p._pathNodes.Length < numNodes)
                p._pathNodes = new PathNode[numNodes];

            for (int i = 0; i < numNodes; ++i)
            {
                p._pathNodes[i].centeredPos = root.centeredPos;
                p._pathNodes[i].position = root.position;
                root = root.next;
            }

            p._pathPosition = 0;
            p._pathLength = numNodes;

            return p;
        }

        public void ReleasePath()
        {
            // Arrays of 200 or more nodes are not pooled, so large allocations are not held on to.
            if (_pathNodes.Length < 200)
                _pathList.Add(this);
        }

        public bool PastEnd() { return _pathPosition == _pathLength; }
        /// <summary>
        /// Counts the nodes after the current one, e.g. length 5 at position 1 gives 3.
        /// </summary>
        public int NodesRemaining() { return _pathLength - _pathPosition - 1; }
        public void Next() { ++_pathPosition; }
        public Vector3 CenteredPosition() { return _pathNodes[_pathPosition].centeredPos; }
        public Vector3 CenteredPosition(int offset) { return _pathNodes[_pathPosition + offset].centeredPos; }
        public Vector3i Position() { return _pathNodes[_pathPosition].position; }
        public void DecrementPathLength() { --_pathLength; }
    }
}
