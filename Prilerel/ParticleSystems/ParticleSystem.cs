/*
 * Queues particle-effect requests as small value records in fixed-size lists, one list per
 * registered handle, instead of creating particles directly. A caller registers once through
 * RegisterPSTaskList to get an index into the shared static array. After that, each Construct_
 * helper fills a ParticleSystemTask, packs its arguments into the generic fields by effect type,
 * and uses Insert to append it to that handle's list. MergeAndFlush lets one list take another's
 * pending tasks and resets the source, so queued requests can be gathered into a single list. Full
 * lists drop new tasks without raising any error.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;

namespace Prilerel.ParticleSystems {
    /// <summary>
    /// A fixed-capacity buffer of effect requests. Tasks past Size are dropped rather than growing
    /// the array. Position counts the slots filled so far.
    /// </summary>
    public class ParticleSystemTaskList
    {
        // will emit (size-position) particles
        // if size > position
        public int Size = 1;
        /// <summary>
        /// Backing storage whose length equals Size when built by the constructor. Entries at index
        /// Position and above are stale or default and must not be read as pending tasks.
        /// </summary>
        public ParticleSystemTask[] Tasks;
        /// <summary>
        /// Next free slot and count of pending tasks. In the shown methods it only grows, up to
        /// Size, except when this list is the source of a MergeAndFlush, which sets it back to 0.
        /// </summary>
        public int Position = 0;
        /// <summary>
        /// A size of 0 yields a list that drops every insert. A negative size makes the array
        /// allocation throw OverflowException, so no list is returned.
        /// </summary>
        public ParticleSystemTaskList(int size)
        {
            // Overrides the field default of 1. It must stay equal to Tasks.Length, since
            // InsertTask and MergeAndFlush bound their writes by Size alone.
            Size = size;
            Tasks = new ParticleSystemTask[size];
        }

        /// <summary>
        /// Appends as many of inp's tasks as still fit, then empties inp by resetting its Position.
        /// Tasks that did not fit are lost, not carried over.
        /// </summary>
        public void MergeAndFlush(ParticleSystemTaskList inp)
        {
            // Takes the smaller of this list's free space and inp's pending count. For example,
            // with Size 250, Position 240 and inp.Position 30, i is 10: ten tasks are copied,
            // Position becomes 250, and inp's other 20 are discarded by the reset below.
            int i = Math.Min(Size - Position, inp.Position);
            // Copies inp's first i tasks, which are the earliest queued because inserts fill from
            // index 0. When i is 0, nothing is written, even when Position already equals Size.
            Array.Copy(inp.Tasks, 0, Tasks, Position, i);
            Position += i;
            // inp is emptied only logically: its array keeps the old entries, and later inserts
            // overwrite them from slot 0. Merging a list into itself ends by setting its own
            // Position to 0, dropping all its tasks.
            inp.Position = 0;
        }
        /// <summary>
        /// Inserts silently nothing once the buffer is full.
        /// </summary>
        public void InsertTask(ref ParticleSystemTask pt)
        {
            if (Position < Size)
            {
                // The ref parameter only avoids copying the struct into the call. This assignment
                // still stores a copy, so later changes to the caller's variable do not reach the
                // queued task.
                Tasks[Position] = pt;
                Position++;
            }
        }
        /// <summary>
        /// Each thread registers once and keeps the returned index as its psHandle, which gets its
        /// own 250-slot list. The array is replaced with a one-larger copy instead of being locked,
        /// so registrations must not run concurrently with each other or with inserts.
        /// </summary>
        public static int RegisterPSTaskList()
        {
            int returnIndex = 0;
            // Null means no handle exists yet. The first call creates a one-element array and
            // returns 0.
            if (ps_TaskList_ForThread != null)
            {
                // Existing lists are carried over by reference, so handles already given out keep
                // pointing at the same list objects and their pending tasks. The new handle is the
                // old length: after handles 0 and 1, the next call returns 2.
                ParticleSystemTaskList[] resource = new ParticleSystemTaskList[ps_TaskList_ForThread.Length + 1];
                Array.Copy(ps_TaskList_ForThread, resource, ps_TaskList_ForThread.Length);
                returnIndex = ps_TaskList_ForThread.Length;
                resource[returnIndex] = new ParticleSystemTaskList(250);
                ps_TaskList_ForThread = resource;
            }
            else
            {
                ps_TaskList_ForThread = new ParticleSystemTaskList[1];
                ps_TaskList_ForThread[0] = new ParticleSystemTaskList(250);
            }
            return returnIndex;
        }
        /// <summary>
        /// Indexed by psHandle, and its length equals the number of registrations. It stays null
        /// until the first registration, so Insert called before any RegisterPSTaskList fails on a
        /// null array.
        /// </summary>
        public static ParticleSystemTaskList[] ps_TaskList_ForThread;
    }
    /// <summary>
    /// A single effect request. The meaning of the generic fields depends on Type: DT often carries
    /// size or life, Count carries an amount or rings, and AuxVector and TargetPosition carry
    /// direction, velocity or extra scalars.
    /// </summary>
    public struct ParticleSystemTask
    {
        /// <summary>
        /// Values are numbered from 0 in declared order. Inserting or reordering names therefore
        /// changes the number of every later value wherever these are stored or compared as
        /// integers.
        /// </summary>
        public enum PSTask
        {
            MuzzleFlash, MuzzlePuff, MuzzleFlashEMP, HitPuff, HitFlash, ConeTail, CoronaTail, SmokeTail,
            SparkTail, FlameTail, ExplosionCore, ExplosionFlames, ExplosionSmokeDense, ExplosionSmokeMedium,
            ExplosionSmokeAccent, ExplosionSmokeIncendiary, EmitMine_Tip, EmitBeamContactPoint, EmitSmokeGrenade, BoltHit,
            EMPHit, ArcingBolt, EmitMineBurst, ShootingStar, PistolBolt, RifleBolt, MachineGunBolt, RocketBolt, RocketTale,
            BulletHit
        }
        /// <summary>
        /// Selects how the other fields are read. Neither Insert nor the Construct_ helpers check
        /// that the fields they set suit the chosen type.
        /// </summary>
        public ParticleSystemTask.PSTask Type;
        /// <summary>
        /// Any field a Construct_ helper does not set keeps its default: 0 for Count and DT,
        /// Vector3.Zero for the vectors, a Color with all four channels 0, and false for
        /// InViewSpace.
        /// </summary>
        public int Count;
        public float DT;
        public Vector3 EmitPosition;
        public Vector3 TargetPosition;
        public Vector3 AuxVector;
        public Color StartColor;
        public Color EndColor;
        /// <summary>
        /// Only the MuzzleFlash, MuzzlePuff and MuzzleFlashEMP helpers set this; every other helper
        /// leaves it false.
        /// </summary>
        public bool InViewSpace;

        /// <summary>
        /// Writes into the list owned by psHandle. That handle must come from RegisterPSTaskList,
        /// or the index is out of range.
        /// The Construct_ methods default to handle 0, the list the game registers first (main thread).
        /// </summary>
        public void Insert(int psHandle)
        {
            // ref this hands the struct to InsertTask without an extra copy. The list stores its
            // own copy, so reusing or changing this task afterwards does not alter what was
            // queued.
            ParticleSystemTaskList.ps_TaskList_ForThread[psHandle].InsertTask(ref this);
        }

        /// <summary>
        /// Overload for callers passing an explicit handle without a view-space flag; it forwards
        /// false. An int argument cannot bind to the bool parameter, so a four-argument call with
        /// an int always lands here.
        /// </summary>
        public static void Construct_MuzzleFlash(Vector3 position, Color flashColor, float size, int psHandle)
        {
            Construct_MuzzleFlash(position, flashColor, size, false, psHandle);
        }
        public static void Construct_MuzzleFlash(Vector3 position, Color flashColor, float size, bool inViewSpace, int psHandle = 0)
        {
            // DT carries the flash size. No direction, end color or Count is set.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.MuzzleFlash,
                EmitPosition = position,
                StartColor = flashColor,
                DT = size,
                InViewSpace = inViewSpace
            };
            task.Insert(psHandle);
        }
        public static void Construct_MuzzlePuff(Vector3 position, Vector3 pointing, float size, int psHandle)
        {
            Construct_MuzzlePuff(position, pointing, size, false, psHandle);
        }
        public static void Construct_MuzzlePuff(Vector3 position, Vector3 pointing, float size, bool inViewSpace, int psHandle = 0)
        {
            // The direction goes in TargetPosition here, while MuzzleFlashEMP puts its pointing
            // vector in AuxVector, so consumers must read each type from its own field.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.MuzzlePuff,
                EmitPosition = position,
                TargetPosition = pointing,
                DT = size,
                InViewSpace = inViewSpace
            };
            task.Insert(psHandle);
        }
        /// <summary>
        /// There is no overload without the flag, so callers that pass a handle must also pass
        /// inViewSpace.
        /// </summary>
        public static void Construct_MuzzleFlashEMP(Vector3 position, Vector3 pointing, Color flashColor, float size, bool inViewSpace, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.MuzzleFlashEMP,
                EmitPosition = position,
                StartColor = flashColor,
                AuxVector = pointing,
                DT = size,
                InViewSpace = inViewSpace
            };
            task.Insert(psHandle);
        }
        public static void Construct_HitPuff(Vector3 hit, Vector3 normal, Color color,float size, int count, int psHandle = 0)
        {
            // The surface normal goes in AuxVector, unlike Construct_EmitBulletHit, which stores
            // its normal in TargetPosition. Count passes the caller's count unchanged, so 0 or a
            // negative value reaches the consumer as is.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.HitPuff,
                EmitPosition = hit,
                AuxVector = normal,
                DT = size,
                StartColor = color,
                Count = count,
            };
            task.Insert(psHandle);
        }
        public static void Construct_HitFlash(Vector3 hit, Color color, float size,int psHandle = 0)
        {
            // Only position, size and color are set, so Count and the direction fields stay zero.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.HitFlash,
                EmitPosition = hit,
                DT = size,
                StartColor = color,
            };
            task.Insert(psHandle);
        }
        /// <summary>
        /// Count carries the lifetime in 255ths of a second, and TargetPosition carries
        /// acceleration rather than a position.
        /// </summary>
        public static void Construct_ConeTale(Vector3 currentPosition, Vector3 velocity, Vector3 acceleration, Color color, float size, int life255ofSec, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.ConeTail,
                EmitPosition = currentPosition,
                AuxVector = velocity,
                TargetPosition = acceleration,
                StartColor = color,
                DT = size,
                Count = life255ofSec
            };
            task.Insert(psHandle);
        }
        public static void Construct_CoronaTale(Vector3 currentPosition, Vector3 velocity, Vector3 acceleration, Color color, float size, int psHandle = 0)
        {
            // Same layout as Construct_ConeTale except that no lifetime is passed, so Count stays
            // 0 for this type.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.CoronaTail,
                EmitPosition = currentPosition,
                AuxVector = velocity,
                TargetPosition = acceleration,
                StartColor = color,
                DT = size,
            };
            task.Insert(psHandle);
        }
        public static void Construct_SmokeTail(Vector3 currentPosition, Vector3 velocity, Color color, float size, int count, int psHandle = 0)
        {
            // Velocity goes in AuxVector with no acceleration, so TargetPosition stays zero. Count
            // is the caller's count.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.SmokeTail,
                EmitPosition = currentPosition,
                AuxVector = velocity,
                StartColor = color,
                DT = size,
                Count=count
            };
            task.Insert(psHandle);
        }
        public static void Construct_SparkTail(Vector3 currentPosition, Vector3 velocity, Vector3 acceleration, Color color, float size, int psHandle = 0)
        {
            // Same field layout as Construct_CoronaTale; only Type differs.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.SparkTail,
                EmitPosition = currentPosition,
                AuxVector = velocity,
                TargetPosition = acceleration,
                StartColor = color,
                DT = size,
            };
            task.Insert(psHandle);
        }
        public static void Construct_FlameTail(Vector3 currentPosition, Vector3 velocity, Color color, float size, int count, int psHandle = 0)
        {
            // Same field layout as Construct_SmokeTail; only Type differs.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.FlameTail,
                EmitPosition = currentPosition,
                StartColor = color,
                DT = size,
                AuxVector = velocity,
                Count = count
            };
            task.Insert(psHandle);
        }
        public static void Construct_ExplosionCore(Vector3 position, Color startColor, Color endColor, float size, int count, float duration, int psHandle = 0)
        {
            // Sets both StartColor and EndColor, which only this helper and the EmitMine_Tip,
            // EmitBeamContactPoint and ArcingBolt helpers do.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.ExplosionCore,
                Count = count,
                EmitPosition = position,
                StartColor = startColor,
                EndColor = endColor,
                DT = size,
            };
            // The struct has no duration field, so AuxVector.X is reused for it. The consumer must
            // read it from there for this type.
            task.AuxVector.X = duration;
            task.Insert(psHandle);
        }
        public static void Construct_ExplosionFlames(Vector3 position, Color startColor, float size, int count, float duration, float spin, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.ExplosionFlames,
                Count = count,
                EmitPosition = position,
                StartColor = startColor,
                DT = size,
            };
            // Duration goes in AuxVector.X and spin in AuxVector.Y.
            task.AuxVector.X = duration;
            task.AuxVector.Y = spin;
            task.Insert(psHandle);
        }
        public static void Construct_ExplosionSmokeDense(Vector3 position, Color startColor, float size, int count, int psHandle = 0)
        {
            // The four explosion smoke helpers share one layout of Count, position, StartColor and
            // DT, and differ only in Type.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.ExplosionSmokeDense,
                Count = count,
                EmitPosition = position,
                StartColor = startColor,
                DT = size,
            };
            task.Insert(psHandle);
        }
        public static void Construct_ExplosionSmokeMedium(Vector3 position, Color startColor, float size, int count, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.ExplosionSmokeMedium,
                Count = count,
                EmitPosition = position,
                StartColor = startColor,
                DT = size,
            };
            task.Insert(psHandle);
        }
        public static void Construct_ExplosionSmokeAccent(Vector3 position, Color startColor, float size, int count, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.ExplosionSmokeAccent,
                Count = count,
                EmitPosition = position,
                StartColor = startColor,
                DT = size,
            };
            task.Insert(psHandle);
        }
        public static void Construct_ExplosionSmokeIncendiary(Vector3 position, Color startColor, float size, int count, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.ExplosionSmokeIncendiary,
                Count = count,
                EmitPosition = position,
                StartColor = startColor,
                DT = size,
            };
            task.Insert(psHandle);
        }
        public static void Construct_EmitMine_Tip(Vector3 tipPosition, Color plasmaColor, Color coreColor, float size, int psHandle = 0)
        {
            // plasmaColor goes to StartColor and coreColor to EndColor; Count stays 0.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.EmitMine_Tip,
                EmitPosition = tipPosition,
                StartColor = plasmaColor,
                EndColor = coreColor,
                DT = size,
            };
            task.Insert(psHandle);
        }
        public static void Construct_EmitBeamContactPoint(int count, Vector3 emitPoint, Vector3 emitNormal, Color startColor, Color endColor, int psHandle = 0)
        {
            // Count comes first in this signature and the normal travels in AuxVector. DT is not
            // set, so it reaches the consumer as 0.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.EmitBeamContactPoint,
                Count = count,
                AuxVector = emitNormal,
                EmitPosition = emitPoint,
                StartColor = startColor,
                EndColor = endColor,
            };
            task.Insert(psHandle);
        }
        public static void Construct_ArcingBolt(Vector3 origin, Vector3 target, Vector3 midPoint, float size, int count, Color startColor, Color endColor, int psHandle = 0)
        {
            // Holds three points: origin in EmitPosition, target in TargetPosition and midPoint in
            // AuxVector. Here TargetPosition is a real position, unlike in the bolt and tail
            // helpers.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.ArcingBolt,
                Count = count,
                EmitPosition = origin,
                TargetPosition = target,
                AuxVector = midPoint,
                StartColor = startColor,
                EndColor = endColor,
                DT = size,
            };
            task.Insert(psHandle);
        }
        public static void Construct_SmokeGrenade(Vector3 position, Color startColor, float size, int count, int psHandle = 0)
        {
            // Builds an EmitSmokeGrenade task with the same field layout as the explosion smoke
            // helpers.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.EmitSmokeGrenade,
                Count = count,
                EmitPosition = position,
                StartColor = startColor,
                DT = size
            };
            task.Insert(psHandle);
        }
        /// <summary>
        /// This produces the same BoltHit type as Construct_BoltHit, but with a caller-chosen size
        /// instead of a fixed 1.5.
        /// </summary>
        public static void Construct_PlasmaBoltHit(Vector3 hit, Color color, float size, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.BoltHit,
                EmitPosition = hit,
                StartColor = color,
                DT = size
            };
            task.Insert(psHandle);
        }
        public static void Construct_EMPHit(Vector3 hit, Color color, float size, int rings, int psHandle = 0)
        {
            // The rings argument is stored in Count, alongside size in DT.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.EMPHit,
                EmitPosition = hit,
                StartColor = color,
                DT = size,
                Count = rings
            };
            task.Insert(psHandle);
        }
        public static void Construct_ShootingStar(Vector3 origin, Vector3 target, int psHandle = 0)
        {
            // Only the two positions are set, so StartColor, DT and Count reach the consumer as
            // zero.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.ShootingStar,
                EmitPosition = origin,
                TargetPosition = target
            };
            task.Insert(psHandle);
        }
        public static void Construct_EmitMineBurst(Vector3 burstPosition, Color startColor, int psHandle = 0)
        {
            // Only position and color are set; DT and Count stay 0.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.EmitMineBurst,
                EmitPosition = burstPosition,
                StartColor = startColor
            };
            task.Insert(psHandle);
        }
        /// <summary>
        /// For the bolt types, TargetPosition holds the velocity and DT holds the lifetime.
        /// </summary>
        public static void Construct_PistolBolt(Vector3 start, Vector3 vel, Color color, float life,  int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.PistolBolt,
                EmitPosition = start,
                TargetPosition = vel,
                StartColor = color,
                DT = life
            };
            task.Insert(psHandle);
        }
        public static void Construct_BoltHit(Vector3 start,  Color color, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.BoltHit,
                EmitPosition = start,
                StartColor = color,
                DT = 1.5f

            };
            task.Insert(psHandle);
        }
        public static void Construct_RifleBolt(Vector3 start, Vector3 vel, Color color, float life, int psHandle = 0)
        {
            // RifleBolt, MachineGunBolt and RocketBolt fill the same fields as
            // Construct_PistolBolt. Only Type differs, so the consumer alone tells them apart.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.RifleBolt,
                EmitPosition = start,
                TargetPosition = vel,
                StartColor = color,
                DT = life
            };
            task.Insert(psHandle);
        }
        public static void Construct_MachineGunBolt(Vector3 start, Vector3 vel, Color color, float life, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.MachineGunBolt,
                EmitPosition = start,
                TargetPosition = vel,
                StartColor = color,
                DT = life
            };
            task.Insert(psHandle);
        }
        public static void Construct_RocketBolt(Vector3 start, Vector3 vel, Color color, float life, int psHandle = 0)
        {
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.RocketBolt,
                EmitPosition = start,
                TargetPosition = vel,
                StartColor = color,
                DT = life
            };
            task.Insert(psHandle);
        }

        public static void Construct_RocketTale(Vector3 currentPosition, Vector3 lastPosition, float dt, int psHandle = 0)
        {
            // TargetPosition holds the previous position rather than a target, and DT holds the
            // caller's dt unchanged. No color is set, so both colors stay zero.
            ParticleSystemTask task = new ParticleSystemTask
            {
                Type = PSTask.RocketTale,
                EmitPosition = currentPosition,
                TargetPosition = lastPosition,
                DT = dt
            };
            task.Insert(psHandle);
        }
        public static void Construct_EmitBulletHit(Vector3 position, Vector3 normal, Color flashColor, float size, int psHandle = 0)
        {
            // The normal goes in TargetPosition and the flash color in StartColor. The empty
            // parentheses before the initializer make no difference to the result.
            ParticleSystemTask task = new ParticleSystemTask()
            {
                Type = PSTask.BulletHit,
                EmitPosition = position,
                TargetPosition = normal,
                StartColor = flashColor,
                DT = size,
            };
            task.Insert(psHandle);
        }
    }

}
