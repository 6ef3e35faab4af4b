/*
 * Holds the GPU mesh of one terrain chunk and a list that orders chunks for drawing. Each VChunk
 * has pending and render pairs of opaque and glass buffers: the pending ones are filled elsewhere,
 * Draw and DrawGlass use only the render ones, PostRenderSwap promotes pending to render while
 * VNeedSwap is set, and Flush releases all of them. RenderList gathers chunks in a fixed array,
 * sorts them nearest first by RenderDistance2, and can trade contents with a second list so one is
 * filled while the other is drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;

namespace Prilerel.Primitive
{
	public class VChunk : IComparable<VChunk> 
	{
        public Vector3 Position;
		public VLockData Parent;

        public bool Dirty;
        /// <summary>
        /// PostRenderSwap acts only while this is true, and clears it.
        /// </summary>
        public bool VNeedSwap;
		public bool VBuffersSet;
		public bool InViewFrustrum;

		/// <summary>
		/// Pending opaque pair, handed to the render pair by PostRenderSwap and then set to null
		/// here.
		/// </summary>
		public VertexBuffer VertexFaceBuffer;
		public IndexBuffer IndexFaceBuffer;
		/// <summary>
		/// Byte estimate of the render buffers, set in PostRenderSwap and summed by UpdateRAMUsage.
		/// </summary>
		public int VBSize;

        public VertexBuffer renderVertexFaceBuffer;
        public IndexBuffer renderIndexFaceBuffer;

        public VertexBuffer VertexFaceBufferGlass;
        public IndexBuffer IndexFaceBufferGlass;
        public VertexBuffer renderVertexFaceBufferGlass;
        public IndexBuffer renderIndexFaceBufferGlass;

        /// <summary>
        /// Ascending RenderDistance2, so RenderList.Sort puts the nearest chunk first.
        /// </summary>
        public int CompareTo(VChunk b)
        {
            return this.RenderDistance2.CompareTo(b.RenderDistance2);
        }

        /// <summary>
        /// A chunk whose distance is never set sorts after all others.
        /// </summary>
        public float RenderDistance2 = Single.MaxValue;

		public VChunk() 
		{

		}

		public void Init(VLockData parent, Vector3 position)
		{
			this.Parent = parent;
			this.Position = position;
		}

		public void Draw(GraphicsDevice graphics)
		{
            // Only the vertex buffer is checked, so the index buffer must be set with it. The
            // triangle count is IndexCount / 3: 36 indices give 12 triangles.
            if (renderVertexFaceBuffer != null)
            {
                graphics.SetVertexBuffer(renderVertexFaceBuffer);
                graphics.Indices = renderIndexFaceBuffer;
                graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                    renderVertexFaceBuffer.VertexCount, 0, renderIndexFaceBuffer.IndexCount / 3);



            }
		}

        public void DrawGlass(GraphicsDevice graphics)
        {
            if (renderVertexFaceBufferGlass != null)
            {
                graphics.SetVertexBuffer(renderVertexFaceBufferGlass);
                graphics.Indices = renderIndexFaceBufferGlass;
                graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                    renderVertexFaceBufferGlass.VertexCount, 0, renderIndexFaceBufferGlass.IndexCount / 3);



            }

        }

		public void PostRenderSwap()
		{
			if(this.VNeedSwap)
			{
                // Old render buffers are saved before being overwritten so they can be disposed
                // afterwards; a null pending buffer leaves the render field null and Draw then
                // skips the chunk.
                var oldVertexFaceBuffer = this.renderVertexFaceBuffer;
                var oldIndexFaceBuffer = this.renderIndexFaceBuffer;


                this.renderVertexFaceBuffer = this.VertexFaceBuffer;
                this.renderIndexFaceBuffer = this.IndexFaceBuffer;

                if (oldVertexFaceBuffer != null)
                    oldVertexFaceBuffer.Dispose();

                if (oldIndexFaceBuffer != null)
                    oldIndexFaceBuffer.Dispose();


                // Clearing the pending fields keeps Flush from disposing buffers the render fields
                // now hold.
                this.VertexFaceBuffer = null;
                this.IndexFaceBuffer = null;


                var oldVertexFaceBufferGlass = this.renderVertexFaceBufferGlass;
                var oldIndexFaceBufferGlass = this.renderIndexFaceBufferGlass;
                
                
                
                this.renderVertexFaceBufferGlass = this.VertexFaceBufferGlass;
                this.renderIndexFaceBufferGlass = this.IndexFaceBufferGlass;

                if (oldVertexFaceBufferGlass != null)
                    oldVertexFaceBufferGlass.Dispose();

                if (oldIndexFaceBufferGlass != null)
                    oldIndexFaceBufferGlass.Dispose();

                this.VertexFaceBufferGlass = null;
                this.IndexFaceBufferGlass = null;


                this.VNeedSwap = false;
				this.VBuffersSet = true;

				// Only the opaque pair is counted. Example: 600 indices and 400 vertices give 600
				// * 2 + 400 * 12 = 6000. The vertex buffer is read without a null check.
				if(this.renderIndexFaceBuffer != null)
					this.VBSize = (this.renderIndexFaceBuffer.IndexCount * 2) +
							  (this.renderVertexFaceBuffer.VertexCount * 12);
				else
					this.VBSize = 0;
			}
		}

		public void UpdateRAMUsage(ref long RAMUse)
		{
			RAMUse += this.VBSize;
		}

		/// <summary>
		/// Disposes all eight buffers through GraphicsResourceDisposer, resets every flag, VBSize
		/// and Parent; Init can then give the chunk a new parent and position. Position and
		/// RenderDistance2 keep their values.
		/// </summary>
		public void Flush()
		{
			if (this.renderVertexFaceBuffer != null)
			{
                GraphicsResourceDisposer.DisposeGraphicsResource(this.renderVertexFaceBuffer);
				this.renderVertexFaceBuffer = null;
			}

			if (this.renderIndexFaceBuffer != null)
			{
                GraphicsResourceDisposer.DisposeGraphicsResource(this.renderIndexFaceBuffer);
				this.renderIndexFaceBuffer = null;
			}

            if (this.VertexFaceBuffer != null)
            {
                GraphicsResourceDisposer.DisposeGraphicsResource(this.VertexFaceBuffer);
                this.VertexFaceBuffer = null;
            }

            if (this.IndexFaceBuffer != null)
            {
                GraphicsResourceDisposer.DisposeGraphicsResource(this.IndexFaceBuffer);
                this.IndexFaceBuffer = null;
            }

            if (this.renderVertexFaceBufferGlass != null)
            {
                GraphicsResourceDisposer.DisposeGraphicsResource(this.renderVertexFaceBufferGlass);
                this.renderVertexFaceBufferGlass = null;
            }

            if (this.renderIndexFaceBufferGlass != null)
            {
                GraphicsResourceDisposer.DisposeGraphicsResource(this.renderIndexFaceBufferGlass);
                this.renderIndexFaceBufferGlass = null;
            }

            if (this.VertexFaceBufferGlass != null)
            {
                GraphicsResourceDisposer.DisposeGraphicsResource(this.VertexFaceBufferGlass);
                this.VertexFaceBufferGlass = null;
            }

            if (this.IndexFaceBufferGlass != null)
            {
                GraphicsResourceDisposer.DisposeGraphicsResource(this.IndexFaceBufferGlass);
                this.IndexFaceBufferGlass = null;
            }

			this.Dirty = false;
			this.VNeedSwap = false;
			this.VBuffersSet = false;
			this.InViewFrustrum = false;

			this.VBSize = 0;

			this.Parent = null;
		}
	}


    public class RenderList
    {
        /// <summary>
        /// At most 6000 chunks; only slots below _position are live, and an Add past that throws
        /// IndexOutOfRangeException.
        /// </summary>
        public VChunk[] _renderList = new VChunk[6000];
        public int _position;

        public void Add(VChunk chunk)
        {
            _renderList[_position] = chunk;
            _position++;
        }

        public void Clear()
        {
            // Clears only the used slots, so the array drops its references to those chunks.
            System.Array.Clear(_renderList, 0, _position);
            _position = 0;
        }

        public void Sort()
        {
            System.Array.Sort(_renderList, 0, _position);
        }

        /// <summary>
        /// Exchanges arrays and counts with swp without copying any element.
        /// </summary>
        public void Swap(RenderList swp)
        {
            var rl = swp._renderList;
            swp._renderList = this._renderList;
            this._renderList = rl;

            var pos = swp._position;
            swp._position = _position;
            _position = pos;
        }

        /// <summary>
        /// Groups chunks whose Y is exactly 0, 16, ... 96 (seven values, as i stops below 112), in
        /// that order at the front; chunks with any other Y end up after them in no set order. Y
        /// values 32, 0, 16, 0 become 0, 0, 16, 32. A chunk swapped out of nextIndex was already
        /// checked at that slot and did not match.
        /// </summary>
        public void MiniMapSort()
        {
            // Sort chunks in order of Y value
            int nextIndex = 0;
            for (float i = 0; i < 112; i += 16)
            {
                for (int j = nextIndex; j < _position; j++)
                {
                    if (_renderList[j].Position.Y == i)
                    {
                        VChunk swp = _renderList[j];
                        _renderList[j] = _renderList[nextIndex];
                        _renderList[nextIndex] = swp;
                        nextIndex++;
                    }
                }
            }
        }
    }
}
