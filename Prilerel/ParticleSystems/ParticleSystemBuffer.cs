/*
 * Keeps a fixed ring of particle quads in a CPU array, copied into a dynamic vertex buffer that is
 * drawn through a prebuilt index buffer. LoadContentForInstance must run first; before it, and
 * after UnloadContent, AddParticles and Draw do nothing. All three methods take m_lock, so worker
 * threads can add particles while the main thread draws. Each Draw advances the clock by dt,
 * retires expired quads, frees slots that have waited long enough, uploads the new quads in one or
 * two pieces, and then draws the live range.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.ParticleSystems
{
    /// <summary>
    /// The particles of one lifetime class on the GPU. Particles live in a ring of quads: worker
    /// threads add them (AddParticles, stamped with the current time) and the main thread draws
    /// them (Draw), which also retires those older than the duration. A retired slot is reused
    /// only some frames later, once the GPU no longer draws from it. When the ring is full new
    /// particles are dropped.
    /// </summary>
    public class ParticleSystem
    {
        public static Random gs_random = new Random();

        /// <summary>
        /// Frames a retired particle's slot waits before it may be overwritten.
        /// </summary>
        const int RETIRE_FRAMES = 3;

        GraphicsDevice m_graphics;
        Effect m_effect;
        Texture2D m_texture;
        int m_spritesWide;
        /// <summary>
        /// Seconds a particle lives; RetireActiveParticles compares ages against it, and the shader
        /// receives it as xDuration.
        /// </summary>
        float m_duration;
        /// <summary>
        /// Ring size in quads. AddParticles stops one slot short of m_firstRetired, so at most
        /// maxParticles - 1 particles are held at once.
        /// </summary>
        int m_maxParticles;

        ParticleVertex[] m_particles;
        DynamicVertexBuffer m_vertexBuffer;
        IndexBuffer m_indexBuffer;

        // Ring positions, in particles: active (being drawn) .. new (not yet on the GPU) .. free;
        // retired lies before active.
        int m_firstActive;
        int m_firstNew;
        int m_firstFree;
        /// <summary>
        /// Slots from m_firstRetired up to m_firstActive are retired but still waiting out
        /// RETIRE_FRAMES.
        /// </summary>
        int m_firstRetired;

        /// <summary>
        /// The sum of every dt passed to Draw. A particle added between two draws is stamped with
        /// the time of the last draw.
        /// </summary>
        float m_currentTime;
        /// <summary>
        /// Counts the Draw calls made while content is loaded; a retired slot stores this count in
        /// its Time field.
        /// </summary>
        int m_drawCounter;

        readonly object m_lock = new object();

        public ParticleSystem(GraphicsDevice graphics)
        {
            m_graphics = graphics;
        }

        public void LoadContentForInstance(Texture2D texture, Effect effect, int spritesWide, float duration, int maxParticles)
        {
            m_texture = texture;
            m_effect = effect;
            m_spritesWide = spritesWide;
            m_duration = duration;
            m_maxParticles = maxParticles;

            // For example, 1000 particles need 4000 vertices here and 6000 indices below.
            m_particles = new ParticleVertex[maxParticles * 4];
            m_vertexBuffer = new DynamicVertexBuffer(m_graphics, ParticleVertex.VertexDeclaration, maxParticles * 4, BufferUsage.WriteOnly);

            // Two triangles per quad: corners 0,1,2 and 0,2,3.
            int[] indices = new int[maxParticles * 6];
            for (int i = 0; i < maxParticles; i++)
            {
                indices[i * 6 + 0] = i * 4 + 0;
                indices[i * 6 + 1] = i * 4 + 1;
                indices[i * 6 + 2] = i * 4 + 2;
                indices[i * 6 + 3] = i * 4 + 0;
                indices[i * 6 + 4] = i * 4 + 2;
                indices[i * 6 + 5] = i * 4 + 3;
            }
            // Index values reach maxParticles*4 - 1, so 32-bit indices allow rings larger than
            // 16-bit indices could address.
            m_indexBuffer = new IndexBuffer(m_graphics, IndexElementSize.ThirtyTwoBits, indices.Length, BufferUsage.WriteOnly);
            m_indexBuffer.SetData(indices);

            // When all positions are equal the ring is empty.
            m_firstActive = m_firstNew = m_firstFree = m_firstRetired = 0;
            m_currentTime = 0;
            m_drawCounter = 0;
        }

        /// <summary>
        /// Takes the lock so that an add or draw already in progress finishes first. Afterwards,
        /// the null m_particles makes AddParticles and Draw return at once.
        /// </summary>
        public void UnloadContent()
        {
            lock (m_lock)
            {
                if (m_vertexBuffer != null)
                {
                    m_vertexBuffer.Dispose();
                    m_vertexBuffer = null;
                }
                if (m_indexBuffer != null)
                {
                    m_indexBuffer.Dispose();
                    m_indexBuffer = null;
                }
                m_particles = null;
            }
        }

        /// <summary>
        /// Copies particleCount quads (four vertices each) from vertices into the ring.
        /// </summary>
        public void AddParticles(ParticleVertex[] vertices, int particleCount)
        {
            lock (m_lock)
            {
                // Particles added before loading or after unloading are dropped.
                if (m_particles == null)
                    return;
                for (int p = 0; p < particleCount; p++)
                {
                    int nextFree = (m_firstFree + 1) % m_maxParticles;
                    // Full ring: with 4 slots, m_firstRetired 0 and m_firstFree 3, nextFree
                    // becomes 0, so this particle and the rest of the batch are dropped.
                    if (nextFree == m_firstRetired)
                        return;
                    for (int c = 0; c < 4; c++)
                    {
                        m_particles[m_firstFree * 4 + c] = vertices[p * 4 + c];
                        // Every corner is stamped with the current time, whatever Time the caller
                        // set.
                        m_particles[m_firstFree * 4 + c].Time = m_currentTime;
                    }
                    m_firstFree = nextFree;
                }
            }
        }

        public void Draw(float dt, Matrix viewMatrix, Matrix projectionMatrix, float zoomedAspect)
        {
            lock (m_lock)
            {
                if (m_particles == null)
                    return;

                m_currentTime += dt;
                // Retiring runs first so that FreeRetiredParticles sees the moved m_firstActive in
                // the same frame.
                RetireActiveParticles();
                FreeRetiredParticles();

                // Only quads added since the last Draw are uploaded.
                if (m_firstNew != m_firstFree)
                    AddNewParticlesToVertexBuffer();

                if (m_firstActive != m_firstFree)
                {
                    m_graphics.BlendState = BlendState.NonPremultiplied;
                    // Particles are depth-tested against the scene but write no depth, so they do
                    // not hide one another.
                    m_graphics.DepthStencilState = DepthStencilState.DepthRead;

                    m_effect.Parameters["xView"].SetValue(viewMatrix);
                    m_effect.Parameters["xProjection"].SetValue(projectionMatrix);
                    m_effect.Parameters["xAspect"].SetValue(zoomedAspect);
                    m_effect.Parameters["xCurrentTime"].SetValue(m_currentTime);
                    m_effect.Parameters["xDuration"].SetValue(m_duration);
                    m_effect.Parameters["xSpritesWide"].SetValue((float)m_spritesWide);
                    m_effect.Parameters["xTexture"].SetValue(m_texture);

                    m_graphics.SetVertexBuffer(m_vertexBuffer);
                    m_graphics.Indices = m_indexBuffer;

                    foreach (EffectPass pass in m_effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        if (m_firstActive < m_firstFree)
                        {
                            // Each quad is 6 indices and 2 triangles. With active 2 and free 5,
                            // drawing starts at index 12 and draws 6 triangles.
                            m_graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, m_firstActive * 6, (m_firstFree - m_firstActive) * 2);
                        }
                        else
                        {
                            // The active range wraps around the end of the ring.
                            m_graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, m_firstActive * 6, (m_maxParticles - m_firstActive) * 2);
                            // With 10 slots, active 8 and free 3, the first call starts at index
                            // 48 for 4 triangles, and this call draws 6 triangles from index 0.
                            if (m_firstFree > 0)
                                m_graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_firstFree * 2);
                        }
                    }
                    m_graphics.DepthStencilState = DepthStencilState.Default;
                }
                m_drawCounter++;
            }
        }

        void RetireActiveParticles()
        {
            // Only uploaded quads are retired. Quads are kept in the order they were added, so the
            // walk stops at the first one still young enough.
            while (m_firstActive != m_firstNew)
            {
                float age = m_currentTime - m_particles[m_firstActive * 4].Time;
                // With a duration of 2 and a current time of 5.0, a quad stamped 3.0 has age 2 and
                // is retired.
                if (age < m_duration)
                    break;
                // The slot remembers the frame it retired in.
                m_particles[m_firstActive * 4].Time = m_drawCounter;
                m_firstActive = (m_firstActive + 1) % m_maxParticles;
            }
        }

        void FreeRetiredParticles()
        {
            while (m_firstRetired != m_firstActive)
            {
                int age = m_drawCounter - (int)m_particles[m_firstRetired * 4].Time;
                // A slot retired at frame 10 is still held at counter 12 (age 2) and freed at
                // counter 13.
                if (age < RETIRE_FRAMES)
                    break;
                m_firstRetired = (m_firstRetired + 1) % m_maxParticles;
            }
        }

        void AddNewParticlesToVertexBuffer()
        {
            int stride = ParticleVertex.SizeInBytes;
            if (m_firstNew < m_firstFree)
            {
                // NoOverwrite writes only the new region while the GPU may still be reading the
                // others. Each quad takes 224 bytes, so m_firstNew 3 writes from byte 672,
                // starting at vertex 12.
                m_vertexBuffer.SetData(m_firstNew * stride * 4, m_particles, m_firstNew * 4, (m_firstFree - m_firstNew) * 4, stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                // A wrapped range is uploaded as its tail up to the end of the ring, then its head
                // from slot 0.
                m_vertexBuffer.SetData(m_firstNew * stride * 4, m_particles, m_firstNew * 4, (m_maxParticles - m_firstNew) * 4, stride, SetDataOptions.NoOverwrite);
                if (m_firstFree > 0)
                    m_vertexBuffer.SetData(0, m_particles, 0, m_firstFree * 4, stride, SetDataOptions.NoOverwrite);
            }
            m_firstNew = m_firstFree;
        }
    }
}
