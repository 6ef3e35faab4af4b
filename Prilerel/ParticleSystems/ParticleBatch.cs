using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Prilerel.ParticleSystems
{
    /// <summary>
    /// Builds the vertex data for particle effects into one local array and hands it to a
    /// ParticleSystem. Every particle is one quad of four consecutive vertices that share position,
    /// motion, colours and packed data and differ only in Corner. The shader places the corners and
    /// advances each particle from its launch state. Call Init before any emit method, because the
    /// arrays it fills are read by every emitter.
    /// </summary>
    public class ParticleBatch
    {
        /// <summary>
        /// The four corner templates are static and mutable. Each emitter overwrites their Z and W
        /// before packing, so every instance shares them and each quad must be packed right after
        /// its Z and W are set. Byte4 rounds each component to a byte, so 0.5/32 packs to 0 and
        /// 63.5/32 (about 1.98) packs to 2. That gives corner codes 0 or 2 on each axis.
        /// </summary>
        protected static Vector4 ulCorner = new Vector4(0.5f / 32.0f, 63.5f / 32.0f, 0, 0);
        protected static Vector4 urCorner = new Vector4(63.5f / 32.0f, 63.5f / 32.0f, 0, 0);
        protected static Vector4 lrCorner = new Vector4(63.5f / 32.0f, 0.5f / 32.0f, 0, 0);
        protected static Vector4 llCorner = new Vector4(0.5f / 32.0f, 0.5f / 32.0f, 0, 0);

        #region Particle Types
        /// <summary>
        /// Type ids go into Corner.Z doubled, as type * 2. Byte4 clamps Z to 255, so ids stay well
        /// under 128.
        /// </summary>
        private const int PS_SUN_LARGE_SAT_FLAIR = 0;
        private const int PS_SUN_MED_SOFT = 1;
        private const int PS_SUN_SMALL_SAT = 2;
        private const int PS_SMOKE_DENSE = 3;
        private const int PS_SMOKE_MED = 4;
        private const int PS_SMOKE_LIGHT = 5;
        private const int PS_CHAFF_DENSE = 6;
        private const int PS_CHAFF_MED = 7;
        private const int PS_CHAFF_LIGHT = 8;
        private const int PS_SUNBURST = 9;
        private const int PS_FLAME_WALL = 10;
        private const int PS_EMP_RING = 11;

        /// <summary>
        /// Lifetime in seconds of an EMP ring. InitEMP also uses it as the time at which each ring
        /// corner reaches its target direction.
        /// </summary>
        private const float EMPDuration = 0.5f;
        #endregion

        /// <summary>
        /// Vertex store, four entries per particle. m_localBatchIndex counts vertices, not
        /// particles, and is always a multiple of 4.
        /// </summary>
        protected ParticleVertex[] m_localBatch;
        protected int m_localBatchIndex;
        /// <summary>
        /// Capacity in vertices, four times the particle count given to Init. Since both this value
        /// and the index are multiples of 4, one bounds check before a quad guarantees room for all
        /// four of its vertices.
        /// </summary>
        protected int m_localMaxBatchSize;

        /// <summary>
        /// Per-corner launch velocity and acceleration for up to three EMP rings. Ring j uses slots
        /// j*4 to j*4+3, in ul, ur, lr, ll order.
        /// </summary>
        private Vector3[] m_EMPRings_v;
        private Vector3[] m_EMPRings_a;

        /// <summary>
        /// Reference lifetime the shader's age byte is scaled against. A particle life L packs as L
        /// * 255 / PS_DURATION, so lives longer than PS_DURATION saturate at 255.
        /// </summary>
        public float PS_DURATION;

        public ParticleBatch()
        {
            //the class constructor method that is called when the object
            //is created. In this case it does nothing
        }

        #region Init
        /// <summary>
        /// Sets the reference duration and sizes the batch for maxBatchSize particles. The vertex
        /// array is kept when the size is unchanged, so repeated Init calls do not reallocate it.
        /// The random direction and grey tables are rebuilt on every call.
        /// </summary>
        public void Init(int maxBatchSize, float duration)
        {
            //Set the duration of a particle
            PS_DURATION = duration;

            //create our particle list object
            if (m_localBatch == null || m_localMaxBatchSize != maxBatchSize * 4)
            {
                // maxBatchSize of 0 gives an empty array. Every emitter then returns at its bounds
                // check without writing.
                m_localBatch = new ParticleVertex[maxBatchSize * 4];
                m_localMaxBatchSize = maxBatchSize * 4;
            }

            //Fill up the random vector table
            _randomVectorTable = new Vector3[128];
            // 128 unit vectors from components drawn in [-1, 1). Emitters read them with index &
            // 127, so any growing phase counter wraps around the table.
            for (int i = 0; i < 128; i++)
            {
                // Normalizing makes every entry length 1, so each scale factor later applied is
                // the exact speed or offset radius.
                _randomVectorTable[i] = Vector3.Normalize(new Vector3(1.0f - (float)2.0 * (float)ParticleSystem.gs_random.NextDouble(), 1.0f - (float)2.0 * (float)ParticleSystem.gs_random.NextDouble(), 1.0f - (float)2.0 * (float)ParticleSystem.gs_random.NextDouble()));
            }
            // Grey ramp used to vary particle brightness: entry i is 64 + 4i on R, G and B, from
            // 64 at i = 0 to 188 at i = 31, always opaque. Readers index it with & 31.
            _rocketTailColors = new Color[32];
            for (int i = 0; i < 32; i++)
                _rocketTailColors[i] = new Color(64 + (i * 4), 64 + (i * 4), 64 + (i * 4), 255);

            // Must run after PS_DURATION is set only in the sense that EMPHit needs both. InitEMP
            // does not read PS_DURATION itself.
            InitEMP();
        }

        /// <summary>
        /// Fills the three EMP rings. Ring 0 lies in the horizontal plane, ring 1 in the vertical
        /// plane through Left and Right, ring 2 in the vertical plane through Forward and Backward.
        /// </summary>
        public void InitEMP()
        {
            m_EMPRings_v = new Vector3[12];
            m_EMPRings_a = new Vector3[12];

            // Dividing by EMPDuration makes each ring-0 corner travel exactly one unit in
            // EMPDuration. With 0.5 s that is a speed of 2, and with no acceleration the ring
            // expands without turning.
            m_EMPRings_v[0] = Vector3.Normalize(Vector3.Forward + Vector3.Left) / EMPDuration;
            m_EMPRings_v[1] = Vector3.Normalize(Vector3.Forward + Vector3.Right) / EMPDuration;
            m_EMPRings_v[2] = Vector3.Normalize(Vector3.Backward + Vector3.Right) / EMPDuration;
            m_EMPRings_v[3] = Vector3.Normalize(Vector3.Backward + Vector3.Left) / EMPDuration;

            m_EMPRings_a[0] = Vector3.Zero;
            m_EMPRings_a[1] = Vector3.Zero;
            m_EMPRings_a[2] = Vector3.Zero;
            m_EMPRings_a[3] = Vector3.Zero;

            // Rings 1 and 2 start with unit velocity. Their accelerations below bend each corner
            // toward a second diagonal.
            m_EMPRings_v[4] = Vector3.Normalize(Vector3.Up + Vector3.Left);
            m_EMPRings_v[5] = Vector3.Normalize(Vector3.Up + Vector3.Right);
            m_EMPRings_v[6] = Vector3.Normalize(Vector3.Down + Vector3.Right);
            m_EMPRings_v[7] = Vector3.Normalize(Vector3.Down + Vector3.Left);

            // Solves p(T) = v*T + a*T*T/2 for a, with T = EMPDuration = 0.5, so T*T = 0.25. The
            // corner then ends at the target diagonal: a = 2*(target - v*T) / 0.25. If EMPDuration
            // changes, the 0.25 must become its square or the rings miss their targets.
            m_EMPRings_a[4] = ((Vector3.Normalize(Vector3.Up + Vector3.Backward) - m_EMPRings_v[4] * EMPDuration) * 2.0f / 0.25f);
            m_EMPRings_a[5] = ((Vector3.Normalize(Vector3.Up + Vector3.Forward) - m_EMPRings_v[5] * EMPDuration) * 2.0f / 0.25f);
            m_EMPRings_a[6] = ((Vector3.Normalize(Vector3.Down + Vector3.Forward) - m_EMPRings_v[6] * EMPDuration) * 2.0f / 0.25f);
            m_EMPRings_a[7] = ((Vector3.Normalize(Vector3.Down + Vector3.Backward) - m_EMPRings_v[7] * EMPDuration) * 2.0f / 0.25f);

            m_EMPRings_v[8] = Vector3.Normalize(Vector3.Up + Vector3.Forward);
            m_EMPRings_v[9] = Vector3.Normalize(Vector3.Up + Vector3.Backward);
            // PS_FLAME_WALL and PS_EMP_RING equal 10 and 11, so here they only address slots 10
            // and 11 of ring 2.
            m_EMPRings_v[PS_FLAME_WALL] = Vector3.Normalize(Vector3.Down + Vector3.Backward);
            m_EMPRings_v[PS_EMP_RING] = Vector3.Normalize(Vector3.Down + Vector3.Forward);

            m_EMPRings_a[8] = ((Vector3.Normalize(Vector3.Up + Vector3.Right) - m_EMPRings_v[8] * EMPDuration) * 2.0f / 0.25f);
            m_EMPRings_a[9] = ((Vector3.Normalize(Vector3.Up + Vector3.Left) - m_EMPRings_v[9] * EMPDuration) * 2.0f / 0.25f);
            m_EMPRings_a[PS_FLAME_WALL] = ((Vector3.Normalize(Vector3.Down + Vector3.Left) - m_EMPRings_v[PS_FLAME_WALL] * EMPDuration) * 2.0f / 0.25f);
            m_EMPRings_a[PS_EMP_RING] = ((Vector3.Normalize(Vector3.Down + Vector3.Right) - m_EMPRings_v[PS_EMP_RING] * EMPDuration) * 2.0f / 0.25f);

        }
        #endregion

        //Empty out the stack and clear it so we can reload it with new particles
        public void Flush()
        {
            //Particle Count
            m_localBatchIndex = 0;
        }

        #region Emitting Methods
        //Add a new particle effect to the list of existing particles.
        //This sets the values for our vertex shader these values can be used to set up a particle in flight
        public void MuzzleFlash(Vector3 position, Color color, float size)
        {
            // A muzzle flash stays where it is spawned.
            Vector3 myVelocity = Vector3.Zero;

            Color endColor = color;
            // Halving the alpha makes the flash fade to half opacity over its life. For example, A
            // = 200 ends at 100.
            endColor.A = (byte)(color.A >> 1);

            // A full batch drops the particle silently rather than overwriting earlier ones.
            if (m_localBatchIndex >= m_localMaxBatchSize) return;

            //Packed colors, these are unpacked in the vertex shader
            m_localBatch[m_localBatchIndex].StartColor = color; //packed start color, a,b,g,r
            // The same pattern repeats in every emitter: fill vertex 0 completely, then copy it to
            // vertices 1 to 3 and change only Corner.
            m_localBatch[m_localBatchIndex].EndColor = endColor; //packed end color, a,b,g,r

            //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
            float sizeByte0 = size * (float).5 * 8;
            // Size bytes are size * 4 scaled by the shape factor. Here sizeByte0 = size*4 and sizeByte1 =
            // size*0.5, so size 10 packs 40 and 5. The int-to-byte cast keeps only the low 8 bits,
            // so sizeByte0 wraps back to small values from size 64 up.
            float sizeByte1 = size * (float).25 * .5f * 8;
            byte randomByte0 = 0;
            byte randomByte1 = 0;
            // The two random bytes are zero, so this flash gets no per-particle variation.
            Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, randomByte0, randomByte1);

            //Packed corner data. In order to optimize the number of vertices per particle
            //particles will be rendered as quads with special shader logic to position the 
            //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
            //4 bits per corner left over after each corner is packed we pack the lifetime and the type

            ulCorner.Z = 2;
            // Life of 0.1 s. With PS_DURATION 2 that is 0.1 * 127.5, about 12.75, which Byte4
            // rounds to 13.
            ulCorner.W = (0.1f) * (255 / PS_DURATION); //age 4.4 bits
            m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
            m_localBatch[m_localBatchIndex].Position = position;
            m_localBatch[m_localBatchIndex].Velocity = myVelocity;
            m_localBatch[m_localBatchIndex].Random = r;
            m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

            urCorner.Z = 2;
            urCorner.W = ulCorner.W;
            // Struct copy of the whole vertex, so the copies share every field set above. Only
            // Corner must differ.
            m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

            lrCorner.Z = 2;
            lrCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

            llCorner.Z = 2;
            llCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

            // Advance by a whole quad, keeping the index a multiple of 4.
            m_localBatchIndex += 4;
        }

        Vector3[] _randomVectorTable;
        Color[] _rocketTailColors;

        //Add a new particle effect to the list of existing particles.
        //This sets the values for our vertex shader these values can be used to set up a particle in flight
        public void MuzzlePuff(Vector3 position, Vector3 pointing, float size)
        {
            // A random starting phase into the direction table, then consecutive entries. The
            // puffs of one call therefore spread in different directions without a random draw per
            // particle.
            int phase = ParticleSystem.gs_random.Next(128);

            // At least one puff, plus three per unit of size: size 2.5 gives 7.
            int count = Math.Max(1, (int)(size * 3));

            for (int i = 0; i < count; i ++ )
            {
                // Checked per particle, so a nearly full batch keeps the puffs that fit and drops
                // the rest.
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                // Scatter speed grows with size, a quarter of size, and is then biased along
                // pointing.
                Vector3 myVelocity = _randomVectorTable[phase & 127] * (size * .25f);
                phase++;

                myVelocity += pointing;

                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = _rocketTailColors[(phase * 3) & 31];
                m_localBatch[m_localBatchIndex].EndColor = Color.Transparent;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (size * 0.25f) * .5f * 8;
                // sizeByte1 is three times sizeByte0.
                float sizeByte1 = (size * 0.75f) * .5f * 8;

                // randomByte0 in 31 to 223. Adding or subtracting phase & 31 (at most 31) keeps randomByte1 in 0
                // to 254, so its byte cast never wraps.
                int randomByte0 = 31 + ParticleSystem.gs_random.Next(193);
                int randomByte1 = (phase & 31);

                // Even phases add and odd phases subtract, so alternating particles get offsets on
                // opposite sides of randomByte0.
                if ((phase & 1) == 0)
                    randomByte1 = randomByte0 + randomByte1;
                else
                    randomByte1 = randomByte0 - randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = 8;
                // Life of 0.35 s, scaled like every other life to the shared age byte.
                ulCorner.W = (0.35f) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position;
                m_localBatch[m_localBatchIndex].Velocity = myVelocity;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = 8;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = 8;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = 8;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
            }
        }

        //Add a new particle effect to the list of existing particles.
        //This sets the values for our vertex shader these values can be used to set up a particle in flight
        public void MuzzleFlashEMP(Vector3 position, Vector3 pointing, Color color, float size)
        {
            // The EMP muzzle flash drifts along pointing instead of staying still.
            Vector3 myVelocity = pointing;

            if (m_localBatchIndex >= m_localMaxBatchSize) return;

            //Packed colors, these are unpacked in the vertex shader
            m_localBatch[m_localBatchIndex].StartColor = color; //packed start color, a,b,g,r
            // End colour is fully transparent, so the flash fades out completely.
            m_localBatch[m_localBatchIndex].EndColor = Color.Transparent; //packed end color, a,b,g,r

            //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
            float sizeByte0 = size * .5f * 8;
            // Square quad: both size bytes are size * 4.
            float sizeByte1 = size * .5f * 8;
            byte randomByte0 = 0;
            byte randomByte1 = 0;
            Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, randomByte0, randomByte1);

            //Packed corner data. In order to optimize the number of vertices per particle
            //particles will be rendered as quads with special shader logic to position the 
            //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
            //4 bits per corner left over after each corner is packed we pack the lifetime and the type

            ulCorner.Z = 22;
            // Life of 0.15 s.
            ulCorner.W = (0.15f) * (255 / PS_DURATION); //age 4.4 bits
            m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
            m_localBatch[m_localBatchIndex].Position = position;
            m_localBatch[m_localBatchIndex].Velocity = myVelocity;
            m_localBatch[m_localBatchIndex].Random = r;
            m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

            urCorner.Z = 22;
            urCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

            lrCorner.Z = 22;
            lrCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

            llCorner.Z = 22;
            llCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

            m_localBatchIndex += 4;
        }

        /// <summary>
        /// count puffs spread around a surface normal. The phase counter steps through the
        /// direction table as in MuzzlePuff. count of 0 or less emits nothing.
        /// </summary>
        public void HitPuff(Vector3 position, Vector3 hitNormal, Color color, float size, int count)
        {
            int phase = ParticleSystem.gs_random.Next(128);

            for (int i = 0; i < count; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;
                // A random quarter-unit spread plus three quarters of the normal. Puffs leave the
                // surface but not all in one line.
                Vector3 myVelocity = _randomVectorTable[phase & 127] * .25f;
                phase++;

                myVelocity += hitNormal * .75f;


                //Packed colors, these are unpacked in the vertex shader
                Color pc = _rocketTailColors[(phase * 3) & 31];
                pc.R = (byte)((pc.R * color.R) >> 8);
                pc.G = (byte)((pc.G * color.G) >> 8);
                pc.B = (byte)((pc.B * color.B) >> 8);
                m_localBatch[m_localBatchIndex].StartColor = pc;
                m_localBatch[m_localBatchIndex].EndColor = Color.Transparent;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (size * 0.25f) * .5f * 8;
                float sizeByte1 = (size * 0.75f) * .5f * 8;

                int randomByte0 = 31 + ParticleSystem.gs_random.Next(193);
                // randomByte1 offset in -16 to 15, taken from the low 5 bits of randomByte0.
                int randomByte1 = 15 - (randomByte0 & 31);

                // If randomByte0 + offset would leave 0 to 255, the offset is subtracted instead. The &
                // 255 below keeps the packed byte in range either way.
                if (((int)randomByte0 + (int)randomByte1) < 0 || ((int)randomByte0 + (int)randomByte1) > 255)
                    randomByte1 = randomByte0 - randomByte1;
                else
                    randomByte1 = randomByte0 + randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)(randomByte1 & 255));

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = 8;
                // Life of 0.5 s.
                ulCorner.W = (0.5f) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position;
                m_localBatch[m_localBatchIndex].Velocity = myVelocity;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = 8;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = 8;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = 8;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
            }
        }

        //Add a new particle effect to the list of existing particles.
        //This sets the values for our vertex shader these values can be used to set up a particle in flight
        public void HitFlash(Vector3 position, Color color, float size)
        {
            // A hit flash stays where it is spawned.
            Vector3 myVelocity = Vector3.Zero;

            Color endColor = color;
            // Quarter alpha at the end: A = 200 ends at 50, so it fades faster than MuzzleFlash's
            // half.
            endColor.A = (byte)(color.A >> 2);

            if (m_localBatchIndex >= m_localMaxBatchSize) return;

            //Packed colors, these are unpacked in the vertex shader
            m_localBatch[m_localBatchIndex].StartColor = color; //packed start color, a,b,g,r
            m_localBatch[m_localBatchIndex].EndColor = endColor; //packed end color, a,b,g,r

            //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
            float sizeByte0 = size * .5f * 8;
            // The second size byte is an eighth of the first: size 8 gives 32 and 4.
            float sizeByte1 = size * .25f * .5f * 8;
            byte randomByte0 = 0;
            byte randomByte1 = 0;
            Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, randomByte0, randomByte1);

            //Packed corner data. In order to optimize the number of vertices per particle
            //particles will be rendered as quads with special shader logic to position the 
            //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
            //4 bits per corner left over after each corner is packed we pack the lifetime and the type

            ulCorner.Z = 18;
            // Life of 0.1 s, type 9 packed as Z = 18.
            ulCorner.W = (0.1f) * (255 / PS_DURATION); //age 4.4 bits
            m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
            m_localBatch[m_localBatchIndex].Position = position;
            m_localBatch[m_localBatchIndex].Velocity = myVelocity;
            m_localBatch[m_localBatchIndex].Random = r;
            m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

            urCorner.Z = 18;
            urCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

            lrCorner.Z = 18;
            lrCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

            llCorner.Z = 18;
            llCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

            m_localBatchIndex += 4;
        }

        /// <summary>
        /// One trail quad. life255ofSecond is the lifetime in 255ths of a second, so 255 means one
        /// second.
        /// </summary>
        public void ConeTail(Vector3 currentPosition, Vector3 velocity, Vector3 acceleration, Color color, float size, int life255ofSecond)
        {
            if (m_localBatchIndex >= m_localMaxBatchSize) return;

            //Packed colors, these are unpacked in the vertex shader
            m_localBatch[m_localBatchIndex].StartColor = color; //packed start color, a,b,g,r
            m_localBatch[m_localBatchIndex].EndColor = Color.Transparent; //packed end color, a,b,g,r

            //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
            float sizeByte0 = (size * 1f) * .5f * 8;
            float sizeByte1 = (size * 0.25f) * .5f * 8;
            byte randomByte0 = 0;
            byte randomByte1 = 0;
            Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, randomByte0, randomByte1);

            //Packed corner data. In order to optimize the number of vertices per particle
            //particles will be rendered as quads with special shader logic to position the 
            //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
            //4 bits per corner left over after each corner is packed we pack the lifetime and the type

            ulCorner.Z = 4;
            // Dividing by PS_DURATION converts 255ths of a second to the age byte scale. With
            // PS_DURATION 2, the value 128 gives 64, which equals 0.5 s * 255 / 2.
            ulCorner.W = (life255ofSecond) / PS_DURATION; //age 4.4 bits
            // Only three quarters of the caller's acceleration is applied, so the trail lags the
            // body that emits it.
            m_localBatch[m_localBatchIndex].Acceleration = acceleration * .75f;
            m_localBatch[m_localBatchIndex].Position = currentPosition;
            m_localBatch[m_localBatchIndex].Velocity = velocity;
            m_localBatch[m_localBatchIndex].Random = r;
            m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

            urCorner.Z = 4;
            urCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

            lrCorner.Z = 4;
            lrCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

            llCorner.Z = 4;
            llCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

            m_localBatchIndex += 4;
        }

        /// <summary>
        /// One corona quad that moves with the given velocity and acceleration.
        /// </summary>
        public void CoronaTail(Vector3 currentPosition, Vector3 velocity, Vector3 acceleration, Color color, float size)
        {
            if (m_localBatchIndex >= m_localMaxBatchSize) return;

            //Packed colors, these are unpacked in the vertex shader
            m_localBatch[m_localBatchIndex].StartColor = color; //packed start color, a,b,g,r
            m_localBatch[m_localBatchIndex].EndColor = Color.Transparent; //packed end color, a,b,g,r

            //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
            float sizeByte0 = (size * 1f) * .5f * 8;

            // randomByte0 covers the full 0 to 255 range. The offset rule below keeps randomByte1 within 16 of
            // it.
            int randomByte0 = ParticleSystem.gs_random.Next() % 256;
            int randomByte1 = 15 - (randomByte0 & 31);

            if (((int)randomByte0 + (int)randomByte1) < 0 || ((int)randomByte0 + (int)randomByte1) > 255)
                randomByte1 = randomByte0 - randomByte1;
            else
                randomByte1 = randomByte0 + randomByte1;

            // Square quad: sizeByte0 fills both size bytes.
            Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte0, (byte)randomByte0, (byte)(randomByte1 & 255));

            //Packed corner data. In order to optimize the number of vertices per particle
            //particles will be rendered as quads with special shader logic to position the 
            //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
            //4 bits per corner left over after each corner is packed we pack the lifetime and the type

            ulCorner.Z = 18;
            // Life of 0.5 s.
            ulCorner.W = (0.5f) * (255 / PS_DURATION); //age 4.4 bits
            m_localBatch[m_localBatchIndex].Acceleration = acceleration;
            m_localBatch[m_localBatchIndex].Position = currentPosition;
            m_localBatch[m_localBatchIndex].Velocity = velocity;
            m_localBatch[m_localBatchIndex].Random = r;
            m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

            urCorner.Z = 18;
            urCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

            lrCorner.Z = 18;
            lrCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

            llCorner.Z = 18;
            llCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

            m_localBatchIndex += 4;
        }

        /// <summary>
        /// count smoke quads that drift with the given velocity plus a half-unit random spread. The
        /// phase counter advances once per quad.
        /// </summary>
        public void SmokeTail(Vector3 currentPosition, Vector3 velocity, Color color, float size, int count)
        {
            int phase = ParticleSystem.gs_random.Next(128);

            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                Vector3 myVelocity = _randomVectorTable[phase & 127] * .5f + velocity;
                phase++;

                // Alternates type 4 and 5 by phase parity, so neighbouring puffs use the two smoke
                // styles.
                int type = 4 + (phase & 1);
                // Life grows with phase: 1 s at phase 0, about 2 s at phase 127. Later particles
                // of a long call live longer still, until the age byte clamps at 255.
                float life = 1 + phase*1.0f / 128.0f;

                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = color;
                m_localBatch[m_localBatchIndex].EndColor = Color.Transparent;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (size * .25f) * .5f * 8;
                // sizeByte1 is four times sizeByte0: size 4 gives 2 and 8.
                float sizeByte1 = (size * 1f) * .5f * 8;

                int randomByte0 = ParticleSystem.gs_random.Next() % 256;
                int randomByte1 = 15 - (randomByte0 & 31);

                if (((int)randomByte0 + (int)randomByte1) < 0 || ((int)randomByte0 + (int)randomByte1) > 255)
                    randomByte1 = randomByte0 - randomByte1;
                else
                    randomByte1 = randomByte0 + randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)(randomByte1 & 255));

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = type * 2;
                // Byte4 clamps W to 255, so at PS_DURATION 2 every life above 2 s packs the same.
                ulCorner.W = (life) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = currentPosition;
                m_localBatch[m_localBatchIndex].Velocity = myVelocity;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
                count--;
            }
        }

        /// <summary>
        /// One spark quad of type 7 with a fixed 0.5 s life.
        /// </summary>
        public void SparkTail(Vector3 currentPosition, Vector3 velocity, Vector3 acceleration, Color color, float size)
        {
            if (m_localBatchIndex >= m_localMaxBatchSize) return;

            // Packed as Z = 14.
            int type = 7;
            float life = 0.5f;

            //Packed colors, these are unpacked in the vertex shader
            m_localBatch[m_localBatchIndex].StartColor = color;
            m_localBatch[m_localBatchIndex].EndColor = Color.Transparent;

            //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
            float sizeByte0 = (size * 1f) * .5f * 8;

            int randomByte0 = ParticleSystem.gs_random.Next() % 256;
            int randomByte1 = 15 - (randomByte0 & 31);

            if (((int)randomByte0 + (int)randomByte1) < 0 || ((int)randomByte0 + (int)randomByte1) > 255)
                randomByte1 = randomByte0 - randomByte1;
            else
                randomByte1 = randomByte0 + randomByte1;

            // Square quad: sizeByte0 fills both size bytes.
            Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte0, (byte)randomByte0, (byte)(randomByte1 & 255));

            //Packed corner data. In order to optimize the number of vertices per particle
            //particles will be rendered as quads with special shader logic to position the 
            //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
            //4 bits per corner left over after each corner is packed we pack the lifetime and the type

            ulCorner.Z = type * 2;
            ulCorner.W = (life) * (255 / PS_DURATION); //age 4.4 bits
            m_localBatch[m_localBatchIndex].Acceleration = acceleration;
            m_localBatch[m_localBatchIndex].Position = currentPosition;
            m_localBatch[m_localBatchIndex].Velocity = velocity;
            m_localBatch[m_localBatchIndex].Random = r;
            m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

            urCorner.Z = type * 2;
            urCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

            lrCorner.Z = type * 2;
            lrCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

            llCorner.Z = type * 2;
            llCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

            m_localBatchIndex += 4;
        }

        /// <summary>
        /// Emits count flame quads and then the same number of darker spark quads. A call can add
        /// up to 2 * count particles.
        /// </summary>
        public void FlameTail(Vector3 currentPosition, Vector3 velocity, Color color, float size, int count)
        {
            int phase = ParticleSystem.gs_random.Next(128);

            // Remembers the flame count, because the flame loop consumes count.
            int sparkCount = count;

            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                // Small 0.1-unit jitter. Below it offsets the spawn point by twice this jitter and
                // is added to half the emitter velocity.
                Vector3 myVelocity = _randomVectorTable[phase & 127] * .1f;
                phase++;

                int type = PS_FLAME_WALL;
                // phase / 128, about 0 to 1 for the first pass. It stretches life and height
                // together.
                float phaseNormal = phase * (1f / 128f);
                // Life 0.75 s to about 1 s as phase goes from 0 to 128.
                float life = 0.75f + phaseNormal * 0.25f;


                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = color;
                m_localBatch[m_localBatchIndex].EndColor = Color.Transparent;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = size * .5f * 8;
                // Tall quads: sizeByte1 is 4 to 8 times sizeByte0 as phaseNormal goes from 0 to 1. Large
                // sizes wrap in the byte cast.
                float sizeByte1 = (float)(4.0f * size * (1 + phaseNormal) * .5f * 8);

                int randomByte0 = ParticleSystem.gs_random.Next() % 256;
                // A wider offset than elsewhere: 31 - (randomByte0 & 63) lies in -32 to 31.
                int randomByte1 = 31 - (randomByte0 & 63);

                if (((int)randomByte0 + (int)randomByte1) < 0 || ((int)randomByte0 + (int)randomByte1) > 255)
                    randomByte1 = randomByte0 - randomByte1;
                else
                    randomByte1 = randomByte0 + randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)(randomByte1 & 255));

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = type * 2;
                ulCorner.W = ((life)) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                // The spawn point is pushed out along the jitter, so flames start spread out
                // rather than at one point.
                m_localBatch[m_localBatchIndex].Position = currentPosition + myVelocity * 2;
                m_localBatch[m_localBatchIndex].Velocity = myVelocity + velocity * .5f;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
                count--;
            }

            // Put in a number of Sparks mean to represent dying coal
            color.R = (byte)(color.R * 9 / 16);
            color.G = (byte)(color.G * 9 / 16);
            color.B = (byte)(color.B * 9 / 16);
            while (sparkCount > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                // phase keeps counting from the flame loop, so the sparks take different table
                // entries than the flames.
                phase++;
                Vector3 myVelocity = _randomVectorTable[phase & 127] * (float).25;

                int type = PS_FLAME_WALL;
                // Life 0.75 s plus phase / 512, a slower rise than the flames.
                float life = 0.75f + phase * (float)(1.0f / 512.0);

                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = color;
                m_localBatch[m_localBatchIndex].EndColor = Color.Transparent;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (float)((size * .5f) * .5f * 8);
                float sizeByte1 = (float)((size * 1f) * .5f * 8);

                int randomByte0 = ParticleSystem.gs_random.Next() % 256;
                int randomByte1 = 15 - (randomByte0 & 31);

                if (((int)randomByte0 + (int)randomByte1) < 0 || ((int)randomByte0 + (int)randomByte1) > 255)
                    randomByte1 = randomByte0 - randomByte1;
                else
                    randomByte1 = randomByte0 + randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)(randomByte1 & 255));

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = type * 2;
                ulCorner.W = ((float)life) * (255 / PS_DURATION); //age 4.4 bits
                // Sparks launch upward at 0.25 and slow under a small downward pull, with no tie
                // to the emitter velocity.
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Down * .05f;
                m_localBatch[m_localBatchIndex].Position = currentPosition + myVelocity;
                m_localBatch[m_localBatchIndex].Velocity = Vector3.Up * .25f;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
                sparkCount--;
            }
        }

        /// <summary>
        /// count static quads around position. The first is at the centre; every later one is
        /// offset by up to a tenth of size.
        /// </summary>
        public void ExplosionCore(Vector3 position, Color startColor, Color endColor, float size, float duration, int count)
        {
            int phase = ParticleSystem.gs_random.Next(128);

            Vector3 offset = Vector3.Zero;

            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                // Each quad's life is 0.2 s plus a random share of duration, capped at 1 s.
                // Duration 0.5 gives 0.2 to 0.7 s.
                float maxDuration = System.Math.Min(1.0f, 0.2f + (float)(ParticleSystem.gs_random.NextDouble() * duration));

                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = startColor;
                m_localBatch[m_localBatchIndex].EndColor = endColor;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (size * .25f) * .5f * 8;
                float sizeByte1 = (size * 1f) * .5f * 8;
                byte randomByte0 = 0;
                byte randomByte1 = 0;
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, randomByte0, randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = 0;
                // Type 0 packed as Z = 0.
                ulCorner.W = (maxDuration) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position + offset;
                m_localBatch[m_localBatchIndex].Velocity = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = 0;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = 0;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = 0;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;

                count--;

                // The offset is computed after emitting, which is why the first quad is always at
                // the exact centre.
                offset = _randomVectorTable[phase & 127] * size * .1f;
                phase++;
            }


        }

        /// <summary>
        /// count flame quads around position that fade from startColor to the same colour at alpha
        /// 64. spin scales the rotation-related randomByte1 spread.
        /// </summary>
        public void ExplosionFlames(Vector3 position, Color startColor, float size, float flameDuration, float spin, int count)
        {
            Color endColor = startColor;
            // Only the alpha changes over life, so the flames dim without shifting hue.
            endColor.A = (byte)64;

            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                // A fresh random phase per quad, unlike the emitters that step a counter.
                int phase = ParticleSystem.gs_random.Next(128);

                Vector3 offset = _randomVectorTable[phase & 127] * size * .15f;

                // Life between 0.75 and about 1.0 times flameDuration.
                float particleDuration = (flameDuration) * (0.75f + (float)(phase * 1.0f / 128.0f) * 0.25f);

                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = startColor;
                m_localBatch[m_localBatchIndex].EndColor = endColor;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (size * .25f) * .5f * 8;
                float sizeByte1 = (size * 1f) * .5f * 8;

                // randomByte0 in 63 to 190.
                int randomByte0 = 63 + ParticleSystem.gs_random.Next(128);
                // The offset magnitude is 32 to 63 scaled by spin. At spin 1 the result stays in 0
                // to 253. Larger spin can push it past a byte, and the int Color constructor then
                // clamps it to 0 to 255.
                int randomByte1 = (int)((32 + (phase & 31)) * spin);

                if ((phase & 1) == 0)
                    randomByte1 = randomByte0 + randomByte1;
                else
                    randomByte1 = randomByte0 - randomByte1;

                // randomByte0 and randomByte1 are passed as ints, so they are clamped rather than wrapped. The
                // size bytes are still wrapped by their byte casts.
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, randomByte0, randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = 20;
                // Type 10 packed as Z = 20.
                ulCorner.W = (particleDuration) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position + offset;
                m_localBatch[m_localBatchIndex].Velocity = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = 20;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = 20;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = 20;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
                count--;
            }
        }

        /// <summary>
        /// count dense smoke quads pushed outward from position and slowing to rest.
        /// </summary>
        public void ExplosionDenseSmoke(Vector3 position, Color color, float size, int count)
        {
            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                // A fresh random phase per quad picks the direction, lifetime and grey level
                // together, so a brighter or longer-lived puff is consistent across those fields.
                int phase = ParticleSystem.gs_random.Next(128);
                Vector3 offset = _randomVectorTable[phase & 127];
                // pLife in 0 to 1. It gives a total life of 0.5 to 1.5 s.
                float pLife = ((float)1.0 * phase / 128.0f);
                float localLife = (float)0.5 + pLife;
                // Grey entry phase & 31, tinted by color as in HitPuff.
                Color adjColor = _rocketTailColors[phase & 31];
                adjColor.R = (byte)((adjColor.R * color.R) >> 8);
                adjColor.G = (byte)((adjColor.G * color.G) >> 8);
                adjColor.B = (byte)((adjColor.B * color.B) >> 8);

                const float vofTime = .25f;
                // Speed grows with size and with pLife: size 8 at pLife 0.5 gives 8 * (1.0 * 0.25)
                // / 2 = 1.
                Vector3 v = offset * size * ((0.5f + pLife) * vofTime) / (float)2.0;
                // Spawns a quarter of the velocity away from position, so the cloud does not start
                // as a single point.
                Vector3 dV = v * (.25f);
                // With a = -v / life, v + a*t reaches zero exactly at the end of life, so each
                // puff stops as it fades out.
                Vector3 accel = -v / localLife;


                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = adjColor;
                // The end colour is the same grey with zero alpha. It must be set after StartColor
                // has been stored, since both come from adjColor.
                adjColor.A = (byte)0;
                m_localBatch[m_localBatchIndex].EndColor = adjColor; //packed end color, a,b,g,r

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = size * (1.0f + pLife) * .25f;
                sizeByte0 = sizeByte0 * .5f * 8;
                float sizeByte1 = size * (1.0f + pLife) * .5f;
                sizeByte1 = sizeByte1 * 1.0f * .5f * 8;
                // randomByte0 in 31 to 222, so randomByte0 plus or minus up to 31 stays in 0 to 253.
                int randomByte0 = 31 + ParticleSystem.gs_random.Next(192);
                int randomByte1 = phase & 31;

                if ((phase & 1) == 0)
                    randomByte1 = randomByte0 + randomByte1;
                else
                    randomByte1 = randomByte0 - randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type
                const int type = PS_SMOKE_DENSE;
                ulCorner.Z = type * 2;
                ulCorner.W = (localLife) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = accel;
                m_localBatch[m_localBatchIndex].Position = position + dV;
                m_localBatch[m_localBatchIndex].Velocity = v;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
                count--;
            }
        }

        /// <summary>
        /// count still smoke quads scattered within 0.0875 of size around position. They fade from
        /// color toward a tinted grey.
        /// </summary>
        public void ExplosionMediumSmoke(Vector3 position, Color color, float size, int count)
        {
            int phase = ParticleSystem.gs_random.Next(128);
            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                Vector3 offset = _randomVectorTable[phase & 127] * size * (float)0.0875;
                phase++;

                // Life 1 s to about 2 s and beyond as phase increases. It clamps at the age byte's
                // 255.
                float lifeTime = 1.0f + phase * 1.0f / 128.0f;

                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = color;
                // The end colour is a tinted grey with alpha 0, so each puff darkens as it
                // vanishes.
                Color adjColor = _rocketTailColors[(phase * 3) & 31];
                adjColor.R = (byte)((adjColor.R * color.R) >> 8);
                adjColor.G = (byte)((adjColor.G * color.G) >> 8);
                adjColor.B = (byte)((adjColor.B * color.B) >> 8);
                adjColor.A = (byte)0;
                m_localBatch[m_localBatchIndex].EndColor = adjColor; //packed end color, a,b,g,r

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (size * .5f) * .5f * 8;
                float sizeByte1 = (size * 1f) * .5f * 8;

                int randomByte0 = 31 + ParticleSystem.gs_random.Next(193);
                int randomByte1 = phase & 31;

                if ((phase & 1) == 0)
                    randomByte1 = randomByte0 + randomByte1;
                else
                    randomByte1 = randomByte0 - randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = 8;
                ulCorner.W = lifeTime * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position + offset;
                m_localBatch[m_localBatchIndex].Velocity = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = 8;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = 8;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = 8;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;

                count--;
            }
        }


        /// <summary>
        /// The same as ExplosionMediumSmoke but with twice the scatter radius, 0.175 of size.
        /// </summary>
        public void ExplosionAccentSmoke(Vector3 position, Color color, float size, int count)
        {
            int phase = ParticleSystem.gs_random.Next(128);

            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                Vector3 offset = _randomVectorTable[phase & 127] * size * (float)0.175;
                phase++;

                float lifeTime = 1.0f + phase * 1.0f / 128.0f;

                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = color;
                Color adjColor = _rocketTailColors[(phase * 3) & 31];
                adjColor.R = (byte)((adjColor.R * color.R) >> 8);
                adjColor.G = (byte)((adjColor.G * color.G) >> 8);
                adjColor.B = (byte)((adjColor.B * color.B) >> 8);
                adjColor.A = (byte)0;
                m_localBatch[m_localBatchIndex].EndColor = adjColor; //packed end color, a,b,g,r

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (size * .5f) * .5f * 8;
                float sizeByte1 = (size * 1f) * .5f * 8;

                int randomByte0 = 31 + ParticleSystem.gs_random.Next(193);
                int randomByte1 = phase & 31;

                if ((phase & 1) == 0)
                    randomByte1 = randomByte0 + randomByte1;
                else
                    randomByte1 = randomByte0 - randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = 8;
                ulCorner.W = lifeTime * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position + offset;
                m_localBatch[m_localBatchIndex].Velocity = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = 8;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = 8;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = 8;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;

                count--;

            }
        }

        /// <summary>
        /// Accent smoke that rises: every quad launches straight up at unit speed.
        /// </summary>
        public void ExplosionSmokeIncendiary(Vector3 position, Color color, float size, int count)
        {
            int phase = ParticleSystem.gs_random.Next(128);

            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                Vector3 offset = _randomVectorTable[phase & 127] * size * .175f;
                phase++;

                float lifeTime = 1.0f + phase*1.0f / 128.0f;

                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = color;
                Color adjColor = _rocketTailColors[(phase * 3) & 31];
                adjColor.R = (byte)((adjColor.R * color.R) >> 8);
                adjColor.G = (byte)((adjColor.G * color.G) >> 8);
                adjColor.B = (byte)((adjColor.B * color.B) >> 8);
                adjColor.A = (byte)0;
                m_localBatch[m_localBatchIndex].EndColor = adjColor; //packed end color, a,b,g,r

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (size * .5f) * .5f * 8;
                float sizeByte1 = (size * 1f) * .5f * 8;

                int randomByte0 = 31 + ParticleSystem.gs_random.Next(193);
                int randomByte1 = phase & 31;

                if ((phase & 1) == 0)
                    randomByte1 = randomByte0 + randomByte1;
                else
                    randomByte1 = randomByte0 - randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = 8;
                ulCorner.W = lifeTime * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position + offset;
                // Vector3.Up has length 1, so the rise speed does not depend on size.
                m_localBatch[m_localBatchIndex].Velocity = Vector3.Up;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = 8;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = 8;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = 8;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;

                count--;

            }
        }


        /// <summary>
        /// One short 0.15 s glow of type 1 at the mine tip. plasmaColor is not read.
        /// </summary>
        public void EmitMine_Tip(Vector3 tipPosition, Color plasmaColor, Color coreColor, float size)
        {
            int type = 1;

            if (m_localBatchIndex >= m_localMaxBatchSize) return;

            //Packed colors, these are unpacked in the vertex shader
            m_localBatch[m_localBatchIndex].StartColor = coreColor;
            m_localBatch[m_localBatchIndex].EndColor = Color.Transparent;

            //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
            float sizeByte0 = size * .5f * 8;
            float sizeByte1 = size * .5f * 8;
            float randomByte0 = 0;
            float randomByte1 = 0;
            // Square quad of size * 4. The two random bytes are zero.
            Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)randomByte1);

            //Packed corner data. In order to optimize the number of vertices per particle
            //particles will be rendered as quads with special shader logic to position the 
            //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
            //4 bits per corner left over after each corner is packed we pack the lifetime and the type

            ulCorner.Z = type * 2;
            ulCorner.W = (0.15f) * (255 / PS_DURATION); //age 4.4 bits
            m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
            m_localBatch[m_localBatchIndex].Position = tipPosition;
            m_localBatch[m_localBatchIndex].Velocity = Vector3.Zero;
            m_localBatch[m_localBatchIndex].Random = r;
            m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

            urCorner.Z = type * 2;
            urCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

            lrCorner.Z = type * 2;
            lrCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

            llCorner.Z = type * 2;
            llCorner.W = ulCorner.W;
            m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
            m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

            m_localBatchIndex += 4;
        }

        /// <summary>
        /// count sparks at the beam contact point. Each is launched along the normal at up to half
        /// speed, with acceleration along the normal plus a random 0.8-unit pull.
        /// </summary>
        public void EmitBeamContactPoint(int count, Vector3 emitPoint, Vector3 emitNormal, Color startColor, Color endColor)
        {
            int phase = ParticleSystem.gs_random.Next(128);

            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                Vector3 position = emitPoint;

                // A random share of half the normal, so sparks leave at different speeds.
                Vector3 randVec = (emitNormal) * .5f * (float)ParticleSystem.gs_random.NextDouble();

                Vector3 accel = emitNormal * .5f;


                accel += _randomVectorTable[phase & 127] * 0.8f;

                // Life 0.5 to 0.75 s.
                float life = ((0.5f) + 0.25f * ((float)ParticleSystem.gs_random.NextDouble()));

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (float)(2.0) * .5f * 8;
                float sizeByte1 = (float)(0.5) * .5f * 8;

                // Fully random bytes in 0 to 254. NextDouble is below 1, so 255 is never reached.
                float randomByte0 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                float randomByte1 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type
                int type = PS_SUNBURST;
                ulCorner.Z = type * 2;
                ulCorner.W = (life) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = accel;
                m_localBatch[m_localBatchIndex].Position = position;
                m_localBatch[m_localBatchIndex].Velocity = randVec;
                m_localBatch[m_localBatchIndex].Random = r;
                // Both colours are endColor, so these sparks keep one colour over their life.
                m_localBatch[m_localBatchIndex].StartColor = endColor;
                m_localBatch[m_localBatchIndex].EndColor = endColor;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                // Copying from vertex 2 gives the same fields as vertex 0, because vertex 2 is
                // itself a copy of it.
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex + 2];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
                count--;
            }
        }

        /// <summary>
        /// count smoke quads around position that spread and come to rest. Each draws its own
        /// phase.
        /// </summary>
        public void SmokeGrenade(Vector3 position, Color color, float size, int count)
        {
            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                int phase = ParticleSystem.gs_random.Next(128);

                // Life 1.5 to 2 s.
                float localLife = 1.5f + 0.5f * (phase * 1.0f / 128.0f);
                // phase is 0 to 127 from Next(128), so indexing without & 127 stays inside the
                // table.
                Vector3 randVec = _randomVectorTable[phase];
                Vector3 v = _randomVectorTable[phase] * size * .15f;
                // Decelerates so velocity reaches zero at the end of life, as in
                // ExplosionDenseSmoke.
                Vector3 accel = -v / localLife;

                //Packed colors, these are unpacked in the vertex shader
                Color adjColor = _rocketTailColors[phase * 3 & 31];
                adjColor.R = (byte)((adjColor.R * color.R) >> 8);
                adjColor.G = (byte)((adjColor.G * color.G) >> 8);
                adjColor.B = (byte)((adjColor.B * color.B) >> 8);
                m_localBatch[m_localBatchIndex].StartColor = adjColor;
                adjColor.A = (byte)0;
                m_localBatch[m_localBatchIndex].EndColor = adjColor;

                // Square quad of size * 4.
                float sizeByte0 = (size) * 1f * .5f * 8;
                float sizeByte1 = (size) * 1f * .5f * 8;

                int randomByte0 = 31 + ParticleSystem.gs_random.Next(193);
                int randomByte1 = phase & 31;

                if ((phase & 1) == 0)
                    randomByte1 = randomByte0 + randomByte1;
                else
                    randomByte1 = randomByte0 - randomByte1;

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)randomByte0, (byte)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type
                int type = PS_SMOKE_DENSE;
                ulCorner.Z = type * 2;
                ulCorner.W = localLife * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = accel;
                // Spawns up to one unit from position, since the table vectors are unit length.
                m_localBatch[m_localBatchIndex].Position = position + randVec;
                m_localBatch[m_localBatchIndex].Velocity = v;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
                count--;
            }
        }

        /// <summary>
        /// Quads that follow a parabola from emitPoint to target, bent by pathMidPoint. Each later
        /// quad lives 15 ms longer and is 2.5% smaller.
        /// </summary>
        public void EmitArcingBolt(int count, Vector3 emitPoint, Vector3 target, Vector3 pathMidPoint, Color startColor, Color endColor, float size)
        {
            float life = 0.15f;

            while (count > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                //Compute the velocity and acceleration at the launch.
                //Acceleration uses the midpoint derived from gun pointing.
                Vector3 myAccel = 2.0f / (life * life) * (emitPoint + target - 2.0f * pathMidPoint);
                // Solved from p(life) = target, so every quad reaches target exactly at the end of
                // its own life.
                Vector3 myVelocity = ((target - emitPoint) - ((myAccel * life * life) / 2.0f)) / life;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = size * .5f * 8;
                float sizeByte1 = size * .5f * .5f * 8;
                float randomByte0 = 0;
                float randomByte1 = 0;
                // The first size byte is twice the second: size 4 gives 16 and 8.
                Color r = new Color((byte)sizeByte0, (byte)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                int type = 1;

                ulCorner.Z = type * 2;
                ulCorner.W = life * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = myAccel;
                m_localBatch[m_localBatchIndex].Position = emitPoint;
                m_localBatch[m_localBatchIndex].Velocity = (myVelocity);
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].StartColor = startColor;
                m_localBatch[m_localBatchIndex].EndColor = endColor;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex + 2];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
                count--;

                //Raise incrementally to create a curve
                life += .015f;
                // 0.975 per step: after 10 quads the size is about 0.78 of the first.
                size*=.975f;
            }
        }

        /// <summary>
        /// Two stacked quads at the hit point. The second is twice the size at alpha 64, giving a
        /// bright core with a faint halo.
        /// </summary>
        public void BoltHit(Vector3 hitPosition, Color color, float size)
        {
            // Life of 1.5 s.
            float life = (1.5f);

            for (int i = 0; i < 2; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                //Packed colors, these are unpacked in the vertex shader
                m_localBatch[m_localBatchIndex].StartColor = color;
                m_localBatch[m_localBatchIndex].EndColor = Color.Transparent;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = size * .5f * 8;
                float sizeByte1 = size * .5f * 8;
                // Both random bytes are 1.
                float randomByte0 = 1.0f;
                float randomByte1 = 1.0f;
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                int type = 2;

                ulCorner.Z = type * 2;
                ulCorner.W = life * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = hitPosition;
                m_localBatch[m_localBatchIndex].Velocity = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                // Changed after the first quad is written, so only the second quad gets the larger
                // size and lower alpha.
                size *= 2;
                color.A = 64;
                m_localBatchIndex += 4;
            }
        }

        /// <summary>
        /// Emits up to three expanding rings whose corners move along the InitEMP paths. empRings
        /// above 3 gives 3; zero or less gives none.
        /// </summary>
        public void EMPHit(Vector3 hitPosition, Color color, float size, int empRings)
        {
            //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
            Color r = new Color(0,0,0,0);
            Color endColor = color;
            // Same colour at alpha 0, so each ring fades out.
            endColor.A = 0;

            // i is the ring count and j the ring index. j * 4 + 3 tops out at 11, the last slot
            // InitEMP fills.
            for (int i = Math.Min(3, empRings), j = 0; j < i; j++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;
                m_localBatch[m_localBatchIndex].StartColor = color; //packed start color, a,b,g,r
                m_localBatch[m_localBatchIndex].EndColor = endColor; //packed end color, a,b,g,r

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = PS_EMP_RING * 2;
                // Life equals EMPDuration, the time at which InitEMP's accelerations bring each
                // corner to its target.
                ulCorner.W = (EMPDuration) * (255 / PS_DURATION); //age 4.4 bits
                // Unlike other emitters, each corner gets its own velocity and acceleration,
                // scaled by size, so the quad's corners move apart and the quad grows into a ring.
                m_localBatch[m_localBatchIndex].Acceleration = m_EMPRings_a[j * 4] * size;
                m_localBatch[m_localBatchIndex].Position = hitPosition;
                m_localBatch[m_localBatchIndex].Velocity = m_EMPRings_v[j * 4] * size;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = PS_EMP_RING * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);
                // Set after the struct copy, because the copy would otherwise carry vertex 0's
                // motion.
                m_localBatch[m_localBatchIndex + 1].Acceleration = m_EMPRings_a[j * 4 + 1] * size;
                m_localBatch[m_localBatchIndex + 1].Velocity = m_EMPRings_v[j * 4 + 1] * size;

                lrCorner.Z = PS_EMP_RING * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);
                m_localBatch[m_localBatchIndex + 2].Acceleration = m_EMPRings_a[j * 4 + 2] * size;
                m_localBatch[m_localBatchIndex + 2].Velocity = m_EMPRings_v[j * 4 + 2] * size;

                llCorner.Z = PS_EMP_RING * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);
                m_localBatch[m_localBatchIndex + 3].Acceleration = m_EMPRings_a[j * 4 + 3] * size;
                m_localBatch[m_localBatchIndex + 3].Velocity = m_EMPRings_v[j * 4 + 3] * size;

                m_localBatchIndex += 4;
            }
        }

        /// <summary>
        /// count quads stretched between beamStart and beamEnd. Vertices 0 and 1 sit at the start,
        /// vertices 2 and 3 at the end.
        /// </summary>
        public void EmitBeam(int count, Vector3 beamStart, Vector3 beamEnd, Color startColor, Color endColor)
        {
            // phase is never changed, so type is always 0.
            int phase = 0;

            while (count > 0)
            {
                Vector3 position = beamStart;
                Vector3 otherEnd = beamEnd;

                // Life 0.05 to 0.3 s, drawn before the bounds check, so a full batch still
                // advances the random sequence.
                float life = (0.05f + (float)ParticleSystem.gs_random.NextDouble() * 0.25f);
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (float)(0.5) * .5f * 8;
                float sizeByte1 = (float)(0.5) * .5f * 8;
                float randomByte0 = 0;
                float randomByte1 = 0;
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                int type = phase * 2;

                ulCorner.Z = type;
                ulCorner.W = (life) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position;
                m_localBatch[m_localBatchIndex].Velocity = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].StartColor = startColor; //packed start color, a,b,g,r
                m_localBatch[m_localBatchIndex].EndColor = endColor; //packed end color, a,b,g,r
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type;
                lrCorner.W = ulCorner.W;
                // Vertex 2 is filled field by field rather than copied from vertex 0, because it
                // needs the other end's position.
                m_localBatch[m_localBatchIndex + 2].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex + 2].Position = otherEnd;
                m_localBatch[m_localBatchIndex + 2].Velocity = Vector3.Zero;
                m_localBatch[m_localBatchIndex + 2].Random = r;
                m_localBatch[m_localBatchIndex + 2].StartColor = startColor; //packed start color, a,b,g,r
                m_localBatch[m_localBatchIndex + 2].EndColor = endColor; //packed end color, a,b,g,r
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type;
                llCorner.W = ulCorner.W;
                // Vertex 3 copies vertex 2, so it also sits at beamEnd.
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex + 2];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
                count--;
            }
        }

        /// <summary>
        /// Ten quads spaced 0.05 apart along the beam, starting dt/life of the way from beamStart.
        /// Each moves so that it reaches beamEnd when its 0.25 s life ends.
        /// </summary>
        public void EmitBeamPulse(float dt, Vector3 beamStart, Vector3 beamEnd, Color startColor, Color endColor)
        {
            int type = 1;
            float life = 0.25f;
            Vector3 direction = beamEnd - beamStart;
            Vector3 stepDelta = Vector3.Normalize(direction) * .05f;
            // dt of 0.05 with life 0.25 starts the train a fifth of the way along.
            Vector3 runningPos = beamStart + (dt / life) * direction;

            for (int i = 0; i < 10; i++)
            {
                // Size profile across the ten quads: 0.05 at i = 0, peaking at 1.05 at i = 5, 0.25
                // at i = 9.
                float quadSize = 1.05f - Math.Abs(5 - i) / 5.0f;

                Vector3 position = runningPos;
                // Quads 4 and 8 use type 2 and endColor. The rest use type 1 and startColor.
                if (i == 4 || i == 8)
                    type = 2;
                else
                    type = 1;

                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = (quadSize) * .5f * 8;
                float sizeByte1 = (quadSize) * .5f * 8;
                float randomByte0 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                float randomByte1 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                //Packed corner data. In order to optimize the number of vertices per particle
                //particles will be rendered as quads with special shader logic to position the 
                //individual vertices. [-1,-1][1,-1][-1,1][1,1] This allows a corner offset to be packed
                //4 bits per corner left over after each corner is packed we pack the lifetime and the type

                ulCorner.Z = type * 2;
                ulCorner.W = (life) * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position;
                // Each quad's own distance to beamEnd divided by its life, so the whole train
                // arrives together.
                m_localBatch[m_localBatchIndex].Velocity = (beamEnd - position) / life;
                m_localBatch[m_localBatchIndex].Random = r;

                if (type == 2)
                {
                    // Start and end colours are equal, so each pulse quad keeps one colour.
                    m_localBatch[m_localBatchIndex].StartColor = endColor; //packed start color, a,b,g,r
                    m_localBatch[m_localBatchIndex].EndColor = endColor; //packed end color, a,b,g,r
                }
                else
                {
                    m_localBatch[m_localBatchIndex].StartColor = startColor; //packed start color, a,b,g,r
                    m_localBatch[m_localBatchIndex].EndColor = startColor; //packed end color, a,b,g,r
                }
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;

                // Each later quad starts 0.05 further toward beamEnd.
                runningPos += stepDelta;
            }
        }

        /// <summary>
        /// Sixteen smoke quads of type 3 at the burst point, in four repeating styles chosen by i
        /// &amp; 3.
        /// </summary>
        public void EmitMineBurst(Vector3 burstPosition, Color startColor)
        {
            int type = 3;
            float life = 0.65f;

            for (int i = 0; i < 16; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                //Random Life Span for this particle and it is bounded
                float endLife = 0.5f + (float)(ParticleSystem.gs_random.NextDouble());
                // myLife is endLife plus up to 2.5. It drives the second size byte.
                float myLife = endLife + 2.5f*(float)(ParticleSystem.gs_random.NextDouble());

                // Each bias is in -0.5 to 0.5 and becomes one velocity component.
                float biasX = (float)(ParticleSystem.gs_random.NextDouble() - 0.5);
                float biasY = (float)(ParticleSystem.gs_random.NextDouble() - 0.5);
                float biasZ = (float)(ParticleSystem.gs_random.NextDouble() - 0.5);
                Vector3 myVelocity = burstPosition;
                myVelocity.X += biasX * 0.5f;
                myVelocity.Y += biasY * 0.5f;
                myVelocity.Z += biasZ * 0.5f;


                //Add some variaty to the different rings of particles.
                switch (i & 3)
                {
                    // Style 0: bright, at half speed and half size range.
                    case 0:
                        m_localBatch[m_localBatchIndex].StartColor = _EMB_StartColor0;
                        biasX *= 0.5f;
                        biasY *= 0.5f;
                        biasZ *= 0.5f;
                        myLife *= 0.5f;
                        break;
                    // Styles 1 and 2 use the caller's colour unchanged.
                    case 1:
                    case 2:
                        m_localBatch[m_localBatchIndex].StartColor = startColor;
                        break;
                    // Style 3: dark, at double speed and double size range.
                    case 3:
                        biasX *= 2.0f;
                        biasY *= 2.0f;
                        biasZ *= 2.0f;
                        myLife *= 2.0f;

                        m_localBatch[m_localBatchIndex].StartColor = _EMB_StartColor3;
                        break;
                }

                // All styles fade to mid grey at alpha 0.
                m_localBatch[m_localBatchIndex].EndColor = _EMB_EndColor;

                //Random pack for the size. Low byte first a max random size plus 1 of 32.
                float sizeByte0 = (endLife) * .5f * 8;
                float sizeByte1 = (myLife) * .5f * 8;
                float randomByte0 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                float randomByte1 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                //Corners are packed in the shader this will give the vertex shader the data it needs.
                //lifetime is packed with each corner. This allows us to give each particle a different lifespan
                //even though it is still rectangular.
                //4:4 corner, size lifetime, 32 x 32 // high nibble is lifetime 
                ulCorner.Z = type * 2;
                // Every quad shares the fixed 0.65 s life. Only the size bytes vary per quad.
                ulCorner.W = (life) * (255 / PS_DURATION);
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = burstPosition;
                // Velocity is the scaled bias alone, so the burst spreads evenly in all
                // directions.
                m_localBatch[m_localBatchIndex].Velocity = new Vector3(biasX, biasY, biasZ);
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                //We must increase the counter so the next particle lands on the next bank.
                m_localBatchIndex += 4;
            }
        }

        static Color _EMB_StartColor0 = new Color(255, 255, 255, 64);
        static Color _EMB_StartColor3 = new Color(64, 64, 64, 64);
        static Color _EMB_EndColor = new Color(128, 128, 128, 0);



        /// <summary>
        /// One type 3 quad that flies along velocity and slows against it.
        /// </summary>
        public void ShootingStar(Vector3 burstPosition, Vector3 velocity)
        {
            int type = 3;
            // Life of 2.65 s. With PS_DURATION below 2.65 the age byte clamps at 255.
            float life = 2.65f;

            for (int i = 0, ei = 1; i < ei; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                //Random Life Span for this particle and it is bounded
                float endLife = (2.5f + (float)(ParticleSystem.gs_random.NextDouble()));
                float myLifeMin = (float)(1 + 1.5f*(float)(ParticleSystem.gs_random.NextDouble()));

                float randx = (float)(velocity.X);
                float randy = (float)(velocity.Y);
                float randz = (float)(velocity.Z);


                m_localBatch[m_localBatchIndex].StartColor = new Color(255, 255, 128, 255);
                m_localBatch[m_localBatchIndex].EndColor = new Color(255, 0, 0, 178);


                //Random pack for the size. Low byte first a max random size plus 1 of 32.
                float sizeByte0 = (endLife) * .5f * 8;
                float sizeByte1 = (myLifeMin) * .5f * 8;
                float randomByte0 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                float randomByte1 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                //Corners are packed in the shader this will give the vertex shader the data it needs.
                //lifetime is packed with each corner. This allows us to give each particle a different lifespan
                //even though it is still rectangular.
                //4:4 corner, size lifetime, 32 x 32 // high nibble is lifetime 
                ulCorner.Z = type * 2;
                ulCorner.W = (life) * (255 / PS_DURATION);
                // Deceleration of a tenth of velocity per second. Over 2.65 s it removes about a
                // quarter of the speed.
                m_localBatch[m_localBatchIndex].Acceleration = velocity * -.1f;
                m_localBatch[m_localBatchIndex].Position = burstPosition;
                m_localBatch[m_localBatchIndex].Velocity = new Vector3(randx, randy, randz);
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                //We must increase the counter so the next particle lands on the next bank.
                m_localBatchIndex += 4;
            }
        }

        /// <summary>
        /// Five quads forming a tapering trail behind the bolt head. They all move with vel and
        /// share the caller's life.
        /// </summary>
        public void PistolBolt(Vector3 startPosition, Vector3 vel, Color color, float life)
        {
            int type = 1;
            float lifet = life;
            // Each quad is 0.7 times the size of the one before: 1, 0.7, 0.49, and so on.
            float quadSize = 1.0f;

            Vector3 offset = startPosition;

            for (int i = 0; i < 5; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;
                m_localBatch[m_localBatchIndex].StartColor = color;
                m_localBatch[m_localBatchIndex].EndColor = color;

                // Size bytes are quadSize * 4 truncated: 4, 2, 1, 1, 0.
                float sizeByte0 = quadSize * .5f * 8;
                float sizeByte1 = quadSize * .5f * 8;
                float randomByte0 = 1.0f;
                float randomByte1 = 1.0f;
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                ulCorner.Z = type * 2;
                ulCorner.W = lifet * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = offset;
                m_localBatch[m_localBatchIndex].Velocity = vel;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                quadSize *= .7f;

                // Each trail quad sits 5 ms of travel behind the previous one along vel.
                offset -= vel * .005f;

                m_localBatchIndex += 4;
            }
        }

        /// <summary>
        /// Ten quads: a large type 0 head, then nine type 1 trail quads that shrink by 5% each.
        /// </summary>
        public void RifleBolt(Vector3 startPosition, Vector3 vel, Color color, float life)
        {
            int type = 0;
            float lifet = life;
            float quadSize = 1.0f;

            Vector3 offset = startPosition;

            for (int i = 0; i < 10; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                m_localBatch[m_localBatchIndex].StartColor = color;
                m_localBatch[m_localBatchIndex].EndColor = color;

                float sizeByte0 = quadSize * .5f * 8;
                float sizeByte1 = quadSize * .5f * 8;
                float randomByte0 = 1.0f;
                float randomByte1 = 1.0f;

                // The head overrides the caller's green to 125 and uses fixed size bytes of 5.
                if (i == 0)
                {
                    m_localBatch[m_localBatchIndex].StartColor.G = 125;
                    m_localBatch[m_localBatchIndex].EndColor.G = 125;

                    type = 0;
                    sizeByte0 = 5.0f;
                    sizeByte1 = 5.0f;//let it be large
                    randomByte0 = 0.0f;
                    // randomByte1 in 200 to 255 varies the head's frame from shot to shot.
                    randomByte1 = 200.0f+55.0f*(float)(ParticleSystem.gs_random.NextDouble());//Vary frames
                }
                else
                {
                    type = 1;
                }

                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                ulCorner.Z = type * 2;
                ulCorner.W = lifet * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = offset;
                m_localBatch[m_localBatchIndex].Velocity = vel;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                quadSize *= .95f;

                // Trail quads are 1/320 s of travel apart, tighter than PistolBolt.
                offset -= vel * .003125f;

                m_localBatchIndex += 4;
            }
        }

        /// <summary>
        /// A single quad bolt. The loop runs once.
        /// </summary>
        public void MachineGunBolt(Vector3 startPosition, Vector3 vel, Color color, float life)
        {
            int type = 1;
            float lifet = life;
            float quadSize = .75f;

            Vector3 offset = startPosition;

            for (int i = 0; i < 1; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;
                m_localBatch[m_localBatchIndex].StartColor = color;
                m_localBatch[m_localBatchIndex].EndColor = color;

                // Size bytes are 0.75 * 4 = 3, truncated to 3.
                float sizeByte0 = quadSize * .5f * 8;
                float sizeByte1 = quadSize * .5f * 8;
                float randomByte0 = 1.0f;
                float randomByte1 = 1.0f;
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                ulCorner.Z = type * 2;
                ulCorner.W = lifet * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = offset;
                m_localBatch[m_localBatchIndex].Velocity = vel;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);


                m_localBatchIndex += 4;
            }
        }


        /// <summary>
        /// Like PistolBolt but starting at size 3, so the size bytes run 12, 8, 5, 4, 2.
        /// </summary>
        public void RocketBolt(Vector3 startPosition, Vector3 vel, Color color, float life)
        {
            int type = 1;
            float lifet = life;
            float quadSize = 3.0f;

            Vector3 offset = startPosition;

            for (int i = 0; i < 5; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;
                m_localBatch[m_localBatchIndex].StartColor = color;
                m_localBatch[m_localBatchIndex].EndColor = color;

                float sizeByte0 = quadSize * .5f * 8;
                float sizeByte1 = quadSize * .5f * 8;
                float randomByte0 = 1.0f;
                float randomByte1 = 1.0f;
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                ulCorner.Z = type * 2;
                ulCorner.W = lifet * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = offset;
                m_localBatch[m_localBatchIndex].Velocity = vel;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                quadSize *= .7f;

                offset -= vel * .005f;

                m_localBatchIndex += 4;
            }
        }

        /// <summary>
        /// Fills the segment from lastPos to currentPos with smoke, then with sparks. There is one
        /// of each per 1/180 s of dt, so dt = 1/60 gives 3 smoke and 3 spark quads.
        /// </summary>
        public void RocketTale(Vector3 currentPos, Vector3 lastPos, float dt)
        {
            int type = 3;

            // Zero or negative dt emits nothing. This also keeps totalDt from being zero in the
            // division below.
            if (dt <= 0)
                return;

            float totalDt = dt;

            // Unit direction pointing back along the path, from the rocket toward where it was.
            Vector3 c = Vector3.Normalize(lastPos - currentPos);

            while (dt > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                // dt / totalDt starts at 1, giving lastPos, and falls toward currentPos as dt
                // shrinks.
                Vector3 position = Vector3.Lerp(currentPos, lastPos, dt / totalDt);

                // Only the first 64 table entries are used. Adding the backward direction pushes
                // the smoke behind the rocket.
                Vector3 myVelocity = (c + (_randomVectorTable[ParticleSystem.gs_random.Next(64) & 63])) * .25f;

                // Halves the launch velocity per second, so the smoke slows and hangs in the air.
                Vector3 accel = -myVelocity * .5f;

                //Calculate and fill out the packed color.
                m_localBatch[m_localBatchIndex].StartColor = _rocketTailColors[(ParticleSystem.gs_random.Next()) & 31]; //packed start color, a,b,g,r
                m_localBatch[m_localBatchIndex].EndColor = Color.Transparent; //packed end color, a,b,g,r

                float sizeByte0 = 2.0f;
                // sizeByte0 is 2. sizeByte1 is 4 to 8. randomByte0 and randomByte1 are in 0 to 1 and truncate to 0.
                float sizeByte1 = (float)(1.0 + 1.0 * ParticleSystem.gs_random.NextDouble()) * .5f * 8;
                float randomByte0 = (float)(0.0 + 1.0 * ParticleSystem.gs_random.NextDouble());
                float randomByte1 = (float)(0.0 + 1.0 * ParticleSystem.gs_random.NextDouble());
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                ulCorner.Z = type * 2;
                // Life 1 to 2 s, drawn per quad.
                ulCorner.W = (float)(1 + ParticleSystem.gs_random.NextDouble()) * (255 / PS_DURATION);
                m_localBatch[m_localBatchIndex].Acceleration = accel;
                m_localBatch[m_localBatchIndex].Position = position;
                m_localBatch[m_localBatchIndex].Velocity = myVelocity;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;

                // One step per 1/180 s. dt values that are not a multiple of the step round up by
                // one quad.
                dt -= 1.0f / 180;
            }

            //Emit tiny white spark particles
            dt = totalDt;
            while (dt > 0)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                Vector3 position = Vector3.Lerp(currentPos, lastPos, dt / totalDt);

                int ind = ParticleSystem.gs_random.Next(64);
                // Unit-speed sparks in a random direction with no backward bias.
                Vector3 myVelocity = _randomVectorTable[ind & 63];

                Vector3 accel = -myVelocity * .5f;


                //Calculate and fill out the packed color.
                m_localBatch[m_localBatchIndex].StartColor = _rocketTailColors[(ParticleSystem.gs_random.Next()) & 31]; //packed start color, a,b,g,r
                // Sparks fade toward _darkStop rather than full transparency.
                m_localBatch[m_localBatchIndex].EndColor = _darkStop; //packed end color, a,b,g,r

                float sizeByte0 = 4.0f;
                // sizeByte0 is 4. sizeByte1 is 4 to 12, a longer spread than the smoke.
                float sizeByte1 = (float)(1.0 + 2.0 * ParticleSystem.gs_random.NextDouble()) * .5f * 8;
                float randomByte0 = (float)(0.0 + 1.0 * ParticleSystem.gs_random.NextDouble());
                float randomByte1 = (float)(0.0 + 1.0 * ParticleSystem.gs_random.NextDouble());
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                ulCorner.Z = type * 2;
                ulCorner.W = (float)(1 + ParticleSystem.gs_random.NextDouble()) * (255 / PS_DURATION);
                m_localBatch[m_localBatchIndex].Acceleration = accel;
                m_localBatch[m_localBatchIndex].Position = position;
                m_localBatch[m_localBatchIndex].Velocity = myVelocity;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;

                dt -= 1.0f / 180;
            }
        }

        /// <summary>
        /// Zero red and zero alpha. Ending here shifts the sparks toward cyan as they fade.
        /// </summary>
        Color _darkStop = new Color(0, 128, 128, 0);

        /// <summary>
        /// One flash quad, four drop quads flying off along normal, then eight puff quads from
        /// EmitPuff. Up to 13 particles per hit.
        /// </summary>
        public void BulletHit(Vector3 position, Vector3 normal, Color color, float size)
        {
            int type = 1;
            Vector3 dropAccel = normal;

            Color targetColor = color;
            Vector3 drop;
            drop = default(Vector3);
            // Quarter alpha at the end, as in HitFlash.
            targetColor.A = (byte)(color.A >> 2);
            for (int i = 0; i < 1; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;
                m_localBatch[m_localBatchIndex].StartColor = color; //packed start color, a,b,g,r
                m_localBatch[m_localBatchIndex].EndColor = targetColor; //packed end color, a,b,g,r

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = size * .5f * 8;
                // The second size byte is an eighth of the first.
                float sizeByte1 = size *0.25f * .5f * 8;
                float randomByte0 = 0;
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte0);

                ulCorner.Z = type * 2;
                // Life of 0.5 s for the flash and the drops.
                ulCorner.W = 0.5f * (255 / PS_DURATION); //age 4.4 bits
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = position;
                m_localBatch[m_localBatchIndex].Velocity = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
            }

            // The drops switch to type 4 and fade to full transparency.
            type = 4;
            targetColor = Color.Transparent;
            for (int i = 0; i < 4; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                //Emit drops
                float biasX = (float)(ParticleSystem.gs_random.NextDouble() - 0.5);
                float biasY = (float)(ParticleSystem.gs_random.NextDouble() - 0.5);
                float biasZ = (float)(ParticleSystem.gs_random.NextDouble() - 0.5);
                // Each drop leaves along the normal with up to a quarter unit of random deviation
                // per axis.
                drop.X = dropAccel.X + biasX * 0.5f;
                drop.Y = dropAccel.Y + biasY * 0.5f;
                drop.Z = dropAccel.Z + biasZ * 0.5f;

                m_localBatch[m_localBatchIndex].StartColor = color; //packed start color, a,b,g,r
                m_localBatch[m_localBatchIndex].EndColor = targetColor; //packed end color, a,b,g,r

                //Calculate and fill out the packed random data, packs 4 random numbers low byte first into an integer
                float sizeByte0 = 4;
                float sizeByte1 = 1.0f;
                float randomByte0 = 1.0f;
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte0);

                ulCorner.Z = type * 2;
                ulCorner.W = 0.5f * (255 / PS_DURATION); //age 4.4 bits
                // Acceleration opposes each drop's random deviation, so the spread narrows back
                // toward the normal over its life.
                m_localBatch[m_localBatchIndex].Acceleration = new Vector3(biasX, biasY, biasZ) * -0.25f;
                m_localBatch[m_localBatchIndex].Position = position;
                m_localBatch[m_localBatchIndex].Velocity = drop;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                m_localBatchIndex += 4;
            }

            //Emit puff after the drops to make them look quiker.
            EmitPuff(position, normal);
        }

        /// <summary>
        /// Eight puff quads at burstPosition, in four styles by i % 4. Styles 0 and 3 use type 5
        /// and styles 1 and 2 use type 3.
        /// </summary>
        public void EmitPuff(Vector3 burstPosition, Vector3 velocity)
        {
            int type = 3;
            float life = 0.65f;

            //Loop to go through each particle we are trying to emit.
            for (int i = 0; i < 8; i++)
            {
                if (m_localBatchIndex >= m_localMaxBatchSize) return;

                //Random Life Span for this particle and it is bounded
                float endLife = (float)0.25f + (float)(ParticleSystem.gs_random.NextDouble());
                // myLifeMax is endLife plus up to 1.25 and drives the second size byte. Style 0
                // halves it and style 3 doubles it.
                float myLifeMax = endLife + 1.25f * (float)(ParticleSystem.gs_random.NextDouble());

                //Some random offset bias for the visual dipiction of depth
                float biasX = (float)(ParticleSystem.gs_random.NextDouble() - 0.5);
                float biasY = (float)(ParticleSystem.gs_random.NextDouble() - 0.5);
                float biasZ = (float)(ParticleSystem.gs_random.NextDouble() - 0.5);
                Vector3 myVelocity = burstPosition;
                myVelocity.X += biasX * 0.5f;
                myVelocity.Y += biasY * 0.5f;
                myVelocity.Z += biasZ * 0.5f;

                // Style 0: light and slow. Styles 1 and 2: mid grey. Style 3: dark and fast.
                switch (i % 4)
                {
                    case 0:
                        m_localBatch[m_localBatchIndex].StartColor = _EP_Start0;
                        biasX *= 0.5f;
                        biasY *= 0.5f;
                        biasZ *= 0.5f;
                        myLifeMax *= 0.5f;
                        type = 5;
                        break;
                    case 1:
                    case 2:
                        m_localBatch[m_localBatchIndex].StartColor = _EP_Start1;
                        type = 3;
                        break;
                    case 3:
                        biasX *= 2;
                        biasY *= 2;
                        biasZ *= 2;
                        myLifeMax *= 2;
                        m_localBatch[m_localBatchIndex].StartColor = _EP_Start3;
                        type = 5;
                        break;
                }
                // Every style fades to mid grey at alpha 0.
                m_localBatch[m_localBatchIndex].EndColor = _EP_End;

                //Random pack for the size. Low byte first a max random size plus 1 of 32.
                float sizeByte0 = (endLife) * .5f * 8;
                float sizeByte1 = (myLifeMax) * .5f * 8;
                float randomByte0 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                float randomByte1 = (float)(255d * ParticleSystem.gs_random.NextDouble());
                Color r = new Color((byte)(int)sizeByte0, (byte)(int)sizeByte1, (byte)(int)randomByte0, (byte)(int)randomByte1);

                //Corners are packed in the shader this will give the vertex shader the data it needs.
                //lifetime is packed with each corner. This allows us to give each particle a different lifespan
                //even though it is still rectangular.
                //4:4 corner, size lifetime, 32 x 32 // high nibble is lifetime 
                ulCorner.Z = type * 2;
                // Every quad shares the fixed 0.65 s life.
                ulCorner.W = (life) * (255 / PS_DURATION);
                m_localBatch[m_localBatchIndex].Acceleration = Vector3.Zero;
                m_localBatch[m_localBatchIndex].Position = burstPosition;
                // The random spread plus half the caller's velocity, so the puffs drift along the
                // normal.
                m_localBatch[m_localBatchIndex].Velocity = new Vector3(biasX, biasY, biasZ) + velocity * .5f;
                m_localBatch[m_localBatchIndex].Random = r;
                m_localBatch[m_localBatchIndex].Corner = new Byte4(ulCorner);

                urCorner.Z = type * 2;
                urCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 1] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 1].Corner = new Byte4(urCorner);

                lrCorner.Z = type * 2;
                lrCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 2] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 2].Corner = new Byte4(lrCorner);

                llCorner.Z = type * 2;
                llCorner.W = ulCorner.W;
                m_localBatch[m_localBatchIndex + 3] = m_localBatch[m_localBatchIndex];
                m_localBatch[m_localBatchIndex + 3].Corner = new Byte4(llCorner);

                //We must increase the counter so the next particle lands on the next bank.
                m_localBatchIndex += 4;
            }
        }

        static Color _EP_Start0 = new Color(245, 245, 245, 128);
        static Color _EP_Start1 = new Color(150, 150, 150, 128);
        static Color _EP_Start3 = new Color(64, 64, 64, 128);
        static Color _EP_End = new Color(128, 128, 128, 0);


        //Simple Copy the stack and pass it into an existing particle system or if it is empty do nothing
        public void QueueAndFlush(ParticleSystem target)
        {
            // An empty batch sends nothing and leaves the counter as it is.
            if (m_localBatchIndex > 0)
            {
                // The target receives the particle count, which is vertices / 4. Flush runs right
                // after, so the array will be refilled from the start on the next emit.
                target.AddParticles(m_localBatch, m_localBatchIndex / 4);
                Flush();
            }
        }
        #endregion
    }
}
