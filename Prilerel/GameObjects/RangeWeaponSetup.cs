/*
 * Adds ranged-weapon settings to WeaponSetup: fire action, fail sounds, recoil time and distance,
 * base aim error in radians, ammo and clip counts, zoom, and per-clip reloading.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace Prilerel.GameObjects
{
    public class RangeWeaponSetup : WeaponSetup
    {
        /// <summary>
        /// XmlIgnore keeps the bullet id array out of XML serialization, so it is not read from XML
        /// and stays null until code sets it.
        /// </summary>
        [XmlIgnore]
        public int[] BulletIDs { get; set; }

        public WeaponFireActionType WeaponFireAction { get; set; }

        public String PrimaryFailSound { get; set; }

        public String SecondaryFailSound { get; set; }

        public Single RecoilTimeS { get; set; }

        public Vector3 RecoilDistance { get; set; }

        public Single BaseAimErrorRAD { get; set; }

        public Int32 MaxAmmo { get; set; }

        public Int32 TotalAmmo { get; set; }

        public Int32 ClipSize { get; set; }

        public Int32 MaxZoom { get; set; }

        public Boolean ClipReload { get; set; }
    }
}
