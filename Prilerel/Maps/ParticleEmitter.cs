/*
 * Holds the settings for a map particle emitter as plain settable properties: an emit type whose
 * only value is Pulsar, a 3D position, two colours, and size, duration, frequency and lifetime
 * values.
 */
using System;
using Prilerel.GameObjects;
using Microsoft.Xna.Framework;

namespace Prilerel.Maps
{
    public class ParticleEmitter
    {
        public enum ParticleEmitType { Pulsar };
        public ParticleEmitType Type { get; set; }

        public Vector3 Position { get; set; }
        public Color Color1 { get; set; }
        public Color Color2 { get; set; }
        public float Size { get; set; }
        public float Duration { get; set; }
        public float Frequency { get; set; }
        public float LifeTime { get; set; }

        public ParticleEmitter()
        {
        }
    }
}
