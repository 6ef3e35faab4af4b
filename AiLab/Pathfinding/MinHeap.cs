using System;
using System.Collections.Generic;

using System.Linq;
using Prilerel.Primitive;

namespace AiLab.Pathfinding {
    /// <summary>
    ///   Implements a minimum-heap.
    /// </summary>
    public class MinHeap {
        /// <summary>
        ///   Gets the number of items in the heap.
        /// </summary>
        public int Count {
            get { return count; }
        }

        /// <summary>
        /// count is the number of live items; array slots from count onward are unused.
        /// </summary>
        private int count, capacity;
        private BreadCrumb[] array;
        private BreadCrumb temp;
        private BreadCrumb mheap;

        /// <summary>
        ///   Initializes a new instance of the <c>MinHeap</c> class.
        /// </summary>
        public MinHeap() : this(16) { }

        public MinHeap(int capacity) {
            count = 0;
            this.capacity = capacity;
            this.array = new BreadCrumb[capacity];
        }

        /// <summary>
        /// Hands every live crumb back to freeList for reuse before the heap forgets them; the
        /// caller owns the list.
        /// </summary>
        public void Clear(List<BreadCrumb> freeList) {

            // add them all to the free list first
            for (int i = 0; i < count; i++) {
                freeList.Add(array[i]);
            }
      
            count = 0;

            // Faster than a for loop
            System.Array.Clear(this.array, 0, this.array.Length);

            // Clearing temp and mheap drops the last references the heap holds to crumbs.
            temp = mheap = null;
        }

        /// <summary>
        ///   Builds a min-heap tree from an unordered list.
        /// </summary>
        public void BuildHead() {
            // Sift-down from the last parent to the root; with count 10 this starts at index 4.
            for (int i = (count - 1) >> 1; i >= 0; i--) {
                MinHeapify(i);
            }
        }

        /// <summary>
        /// Linear search that matches by grid position, not by reference, so a different crumb at
        /// the same cell counts as present.
        /// </summary>
        public bool Contains(BreadCrumb item) {
            for (int i = 0; i < count; i++) {
                if (array[i].position == item.position) return true;
            }

            return false;
        }

        /// <summary>
        ///   Finds an item in the heap.
        /// </summary>
        /// <param name="pos">The item to find in the heap.</param>
        /// <returns>The item if found, null if otherwise.</returns>
        public BreadCrumb Find(Vector3i pos) {
            for (int i = 0; i < count; i++) {
                if (array[i].position == pos) return array[i];
            }
            return null;
        }
        /// <summary>
        ///   Adds an item to the heap
        /// </summary>
        public void Add(BreadCrumb item) {
            // count is raised first, so the capacity check triggers growth as soon as the new item
            // would not fit.
            count++;
            if (count > capacity) {
                DoubleArray();
            }
            array[count - 1] = item;
            int ci = count - 1;

            // While not root && parent is not < than this child
            for (int pi = (ci - 1) >> 1; ci > 0 && array[pi].cost.CompareTo(array[ci].cost) > 0; ci = pi, pi = (ci - 1) >> 1) {
                // Swap parent with child
                temp = array[ci];
                array[ci] = array[pi];
                array[pi] = temp;
            }
        }

        /// <summary>
        ///   Doubles the capacity of the heap array.
        /// </summary>
        private void DoubleArray() {
            // Doubling gives amortised constant-time adds; 16 grows to 32, then 64.
            capacity <<= 1;
            var newarray = new BreadCrumb[capacity];
            System.Array.Copy(array, newarray, array.Length);
            array = newarray;
        }

        /// <summary>
        ///   Finds the smallest item in the heap.
        /// </summary>
        /// <returns>The smallest item in the heap.</returns>
        /// <exception cref="InvalidOperationException">If the heap is empty.</exception>
        public BreadCrumb Peek() {
            if (count == 0) throw new InvalidOperationException("Heap is empty");
            return array[0];
        }

        /// <summary>
        ///   Removes and returns the smallest item in the heap.
        /// </summary>
        /// <returns>The smallest item in the heap.</returns>
        /// <exception cref="InvalidOperationException">If the heap is empty.</exception>
        public BreadCrumb ExtractFirst() {
            if (count == 0) throw new InvalidOperationException("Heap is empty");
            this.temp = array[0];
            // The last item moves to the root and is sifted down, keeping the array compact.
            array[0] = array[count - 1];
            count--;
            MinHeapify(0);
            return temp;
        }

        /// <summary>
        ///   Fixes the min-heap.
        /// </summary>
        private void MinHeapify(int position) {
            while (true) {
                // Children of index i sit at 2i + 1 and 2i + 2.
                int left = (position << 1) + 1;
                int right = left + 1;

                // Find which is smaller: left node or current node
                int smallest = left < count && array[left].cost.CompareTo(array[position].cost) < 0 ? left : position;

                // Find which is smaller: right node or smallest(left/current) node
                smallest = right < count && array[right].cost.CompareTo(array[smallest].cost) < 0 ? right : smallest;

                // Break when the current node is smaller than both left and right nodes.
                if (smallest == position) break;

                // Swap the smaller node with parent
                this.mheap = array[position];
                array[position] = array[smallest];
                array[smallest] = mheap;
                position = smallest;
            }
        }
    }
}
