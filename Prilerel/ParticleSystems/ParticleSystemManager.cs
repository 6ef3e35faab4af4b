/*
 * Runs particle effects in two stages: game threads queue effect tasks, and a worker pass turns
 * them into particles in three particle systems that the main thread later draws. PushTasks copies
 * one thread's task list into m_newList under a lock and, in threaded mode, wakes the worker.
 * DoWork then merges that list into m_activeList under the same lock, dispatches each task by type
 * to one of three batchers, flushes each batcher into its matching system and resets the active
 * list. Call order is Initialize or the constructor, then StaticLoadContent, then LoadContent,
 * before any work or drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Prilerel.Helpers;
using Prilerel.Messaging;

namespace Prilerel.ParticleSystems
{
    public class ParticleSystemManager : ManagerBase
    {
        /// <summary>
        /// Passed to every particle system's content load together with the shared sprite sheet.
        /// </summary>
        const int SPRITES_WIDE = 15;
        /// <summary>
        /// Singleton handle, set by both Initialize and the constructor, so the most recently built
        /// instance wins.
        /// </summary>
        static ParticleSystemManager m_theManager = null;

        /// <summary>
        /// The effect and texture are static, so all three systems, and any later instance, share
        /// one loaded copy.
        /// </summary>
        static Effect ms_pEffect = null;
        static Texture2D ms_txt2D = null;
        /// <summary>
        /// Two world-space systems, built with the 1f and 2f settings, plus one view-space system.
        /// In DoWork each system is flushed from the batcher with the same name.
        /// </summary>
        ParticleSystem m_particleSystem_1s;        
        ParticleSystem m_particleSystem_2s;
        ParticleSystem m_particleSystem_View_1s;
        /// <summary>
        /// Subtracted from every world-space emit position before batching, so those effects are
        /// placed relative to this point. View-space tasks skip it.
        /// </summary>
        Vector3 m_particleSystemOrigin;

        /// <summary>
        /// m_newList collects pushed tasks under the lock, while m_activeList is touched only
        /// inside DoWork, which keeps the locked section to a single merge.
        /// </summary>
        ParticleSystemTaskList m_activeList = new ParticleSystemTaskList(250);
        ParticleSystemTaskList m_newList = new ParticleSystemTaskList(250);
        ParticleBatch m_particleBatcher_1s = new ParticleBatch();
        ParticleBatch m_particleBatcher_2s = new ParticleBatch();
        ParticleBatch m_particleBatcher_View_1s = new ParticleBatch();

        public static ParticleSystemManager Manager
        {
            get { return m_theManager; }
        }

        public static void StaticLoadContent(ContentManager content)
        {
            // The null checks let later calls reuse the first loaded effect and texture instead of
            // loading again.
            if (ms_pEffect == null)
            {
                ms_pEffect = content.Load<Effect>(@"ParticleSystem/ParticleEffect");
            }
            if (ms_txt2D == null)
            {
                ms_txt2D = content.Load<Texture2D>(@"ParticleSystem/SparkSheet");
            }
        }

        public Vector3 ParticleSystemOrigin
        {
            get { return m_particleSystemOrigin; }
            set { SetParticleSystemOrigin(value); }
        }

        /// <summary>
        /// The constructor also assigns m_theManager, so the assignment here stores the same object
        /// again.
        /// </summary>
        public static void Initialize(GraphicsDevice graphics, bool threaded, int afinity_xbox)
        {
            // static inits
            m_theManager = new ParticleSystemManager(graphics, threaded, afinity_xbox);
        }

        /// <summary>
        /// The systems are created empty here; the texture, effect and sizes arrive in LoadContent.
        /// </summary>
        public ParticleSystemManager(GraphicsDevice graphics, bool threaded, int afinity_xbox)
            : base("ParticleSystem", threaded, afinity_xbox)
        {
            // don't load content here because it happens before content loading subsystem is ready
            m_particleSystem_1s = new ParticleSystem(graphics);
            m_particleSystem_2s = new ParticleSystem(graphics);
            m_particleSystem_View_1s = new ParticleSystem(graphics);

            // static init
            m_theManager = this;
        }

        /// <summary>
        /// Needs StaticLoadContent to have run first, otherwise the systems receive a null texture
        /// and effect. The counts 2000, 2000 and 1000 are set per system. Each batcher's 1f or 2f
        /// setting matches the system it is later flushed into.
        /// </summary>
        public void LoadContent()
        {
            // ok to do it here
            m_particleSystem_1s.LoadContentForInstance(ms_txt2D, ms_pEffect, SPRITES_WIDE, 1f, 2000);
            m_particleSystem_2s.LoadContentForInstance(ms_txt2D, ms_pEffect, SPRITES_WIDE, 2f, 2000);
            m_particleSystem_View_1s.LoadContentForInstance(ms_txt2D, ms_pEffect, SPRITES_WIDE, 1f, 1000);
            m_particleBatcher_1s.Init(250, 1f);
            m_particleBatcher_2s.Init(250, 2f);
            m_particleBatcher_View_1s.Init(250, 1f);
        }

        public void StopManager(bool unloadContent)
        {
            base.StopManager();
            // Passing false stops the manager but keeps the systems' content loaded.
            if (unloadContent)
            {
                m_particleSystem_1s.UnloadContent();
                m_particleSystem_2s.UnloadContent();
                m_particleSystem_View_1s.UnloadContent();
            }
        }

        void SetParticleSystemOrigin(Vector3 origin)
        {
            if (origin == m_particleSystemOrigin)
                return;
            m_particleSystemOrigin = origin;
        }
        
        public void Draw(float dt, Matrix viewMatrix, Matrix projectionMatrix, float ZoomedAspectPS)
        {
            // called back on main thread - so fill the buffers with data
            // and DMA them over 
            m_particleSystem_1s.Draw(dt, viewMatrix, projectionMatrix, ZoomedAspectPS);
            m_particleSystem_2s.Draw(dt, viewMatrix, projectionMatrix, ZoomedAspectPS);
            // The view-space system gets an identity view matrix, so its particles are positioned
            // in camera space and move with the camera rather than the world.
            m_particleSystem_View_1s.Draw(dt, Microsoft.Xna.Framework.Matrix.Identity, projectionMatrix, ZoomedAspectPS);
        }

        protected override bool DoWork()
        {
            // first merge
            lock (this)
            {
                // Uses the same lock as PushTasks, so a push cannot change m_newList while it is
                // being merged into the active list.
                m_activeList.MergeAndFlush(m_newList);
            }

            // Only the first Position entries are processed.
            for (int i = 0; i < m_activeList.Position; i++)
            {
                ProcessPSTask(m_activeList.Tasks[i]);
            }

            // Each batcher is flushed into the system built with the same 1f or 2f setting, and
            // the view batcher goes to the view system.
            m_particleBatcher_1s.QueueAndFlush(m_particleSystem_1s);
            m_particleBatcher_2s.QueueAndFlush(m_particleSystem_2s);
            m_particleBatcher_View_1s.QueueAndFlush(m_particleSystem_View_1s);

            // drained
            m_activeList.Position = 0;

            return false;
        }

        public void PushTasks(int handle)
        {
            // There is nothing to merge when no per-thread lists exist.
            if (ParticleSystemTaskList.ps_TaskList_ForThread == null || ParticleSystemTaskList.ps_TaskList_ForThread.Length == 0)
            {
                return;
            }

            bool needsKicked = false;

            for (int i = 0; i < ParticleSystemTaskList.ps_TaskList_ForThread.Length; i++)
            {
                // Only the list at index handle is merged, and only when it holds tasks. With four
                // lists and handle 2, lists 0, 1 and 3 are left alone, and an out-of-range handle
                // merges nothing.
                if (ParticleSystemTaskList.ps_TaskList_ForThread[i].Position != 0 && i == handle)
                {
                    lock (this)
                    {
                        m_newList.MergeAndFlush(ParticleSystemTaskList.ps_TaskList_ForThread[i]);
                        needsKicked = true;
                    }
                }
            }
            // The event is set only in threaded mode and only after a merge has happened.
            if (needsKicked && m_threaded)
            {
                m_arEvent.Set();
            }
        }

        void ProcessPSTask(ParticleSystemTask task)
        {
            // World-space cases subtract m_particleSystemOrigin from EmitPosition. Only the muzzle
            // flash, muzzle puff and EMP flash cases check InViewSpace; when it is set they pass
            // EmitPosition unchanged to the view batcher. Smoke, grenade, mine burst, shooting
            // star and bolt hit effects go to the 2s batcher, and the rest go to the 1s batcher.
            // Types not listed do nothing.
            switch (task.Type)
            {
                
                case ParticleSystemTask.PSTask.MuzzleFlash:
                    if (task.InViewSpace)
                        m_particleBatcher_View_1s.MuzzleFlash(task.EmitPosition, task.StartColor, task.DT);                                            
                    else
                        m_particleBatcher_1s.MuzzleFlash(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT);
                    break;

                case ParticleSystemTask.PSTask.MuzzlePuff:
                    if (task.InViewSpace)
                        m_particleBatcher_View_1s.MuzzlePuff(task.EmitPosition, task.TargetPosition, task.DT);
                    else
                        m_particleBatcher_1s.MuzzlePuff(task.EmitPosition - m_particleSystemOrigin, task.TargetPosition, task.DT);
                    break;

                case ParticleSystemTask.PSTask.MuzzleFlashEMP:
                    if (task.InViewSpace)
                        m_particleBatcher_View_1s.MuzzleFlashEMP(task.EmitPosition, task.AuxVector, task.StartColor, task.DT);                                            
                    else
                        m_particleBatcher_1s.MuzzleFlashEMP(task.EmitPosition - m_particleSystemOrigin, task.AuxVector, task.StartColor, task.DT);
                    break;

                case ParticleSystemTask.PSTask.HitPuff:
                    m_particleBatcher_1s.HitPuff(task.EmitPosition - m_particleSystemOrigin, task.AuxVector, task.StartColor, task.DT, task.Count);
                    break;

                case ParticleSystemTask.PSTask.HitFlash:
                    m_particleBatcher_1s.HitFlash(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT);
                    break;

                case ParticleSystemTask.PSTask.ConeTail:
                    m_particleBatcher_1s.ConeTail(task.EmitPosition - m_particleSystemOrigin, task.AuxVector, task.TargetPosition, task.StartColor, task.DT, task.Count);
                    break;

                case ParticleSystemTask.PSTask.CoronaTail:
                    m_particleBatcher_1s.CoronaTail(task.EmitPosition - m_particleSystemOrigin, task.AuxVector, task.TargetPosition, task.StartColor, task.DT);
                    break;

                case ParticleSystemTask.PSTask.SmokeTail:
                    m_particleBatcher_2s.SmokeTail(task.EmitPosition - m_particleSystemOrigin, task.AuxVector, task.StartColor, task.DT, task.Count);
                    break;

                case ParticleSystemTask.PSTask.SparkTail:
                    m_particleBatcher_1s.SparkTail(task.EmitPosition - m_particleSystemOrigin, task.AuxVector, task.TargetPosition, task.StartColor, task.DT);
                    break;

                case ParticleSystemTask.PSTask.FlameTail:
                    m_particleBatcher_1s.FlameTail(task.EmitPosition - m_particleSystemOrigin, task.AuxVector, task.StartColor, task.DT, task.Count);
                    break;

                case ParticleSystemTask.PSTask.ExplosionCore:
                    // AuxVector.X carries an extra scalar here, ExplosionFlames below uses both X
                    // and Y, and Count is passed through unchanged.
                    m_particleBatcher_1s.ExplosionCore(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.EndColor, task.DT, task.AuxVector.X, task.Count);
                    break;

                case ParticleSystemTask.PSTask.ExplosionFlames:
                    m_particleBatcher_1s.ExplosionFlames(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT, task.AuxVector.X, task.AuxVector.Y, task.Count);
                    break;

                case ParticleSystemTask.PSTask.ExplosionSmokeDense:
                    m_particleBatcher_2s.ExplosionDenseSmoke(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT, task.Count);
                    break;

                case ParticleSystemTask.PSTask.ExplosionSmokeMedium:
                    m_particleBatcher_2s.ExplosionMediumSmoke(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT, task.Count);
                    break;

                case ParticleSystemTask.PSTask.ExplosionSmokeAccent:
                    m_particleBatcher_2s.ExplosionAccentSmoke(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT, task.Count);
                    break;

                case ParticleSystemTask.PSTask.ExplosionSmokeIncendiary:
                    m_particleBatcher_2s.ExplosionSmokeIncendiary(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT, task.Count);
                    break;

                case ParticleSystemTask.PSTask.EmitMine_Tip:
                    m_particleBatcher_1s.EmitMine_Tip(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.EndColor, task.DT);
                    break;

                case ParticleSystemTask.PSTask.EmitBeamContactPoint:
                    // This batcher call takes Count as its first argument, unlike the other cases.
                    m_particleBatcher_1s.EmitBeamContactPoint(task.Count, task.EmitPosition - m_particleSystemOrigin,
                                                               task.AuxVector, task.StartColor, task.EndColor);
                    break;

                case ParticleSystemTask.PSTask.EmitMineBurst:
                    m_particleBatcher_2s.EmitMineBurst(task.EmitPosition - m_particleSystemOrigin, task.StartColor);
                    break;                
                
                case ParticleSystemTask.PSTask.ShootingStar:
                    m_particleBatcher_2s.ShootingStar(task.EmitPosition - m_particleSystemOrigin, task.TargetPosition);
                    break;

                case ParticleSystemTask.PSTask.EmitSmokeGrenade:
                    m_particleBatcher_2s.SmokeGrenade(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT, task.Count);
                    break;
                
                case ParticleSystemTask.PSTask.BoltHit:
                    m_particleBatcher_2s.BoltHit(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT);
                    break;

                case ParticleSystemTask.PSTask.EMPHit:
                    m_particleBatcher_1s.EMPHit(task.EmitPosition - m_particleSystemOrigin, task.StartColor, task.DT, task.Count);
                    break;

                
                case ParticleSystemTask.PSTask.ArcingBolt:
                    break;
            }
        }
    }
}
