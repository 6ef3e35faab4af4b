/*
 * Settings shared by every weapon on top of EquipmentSetup: position, scale and rotation of the
 * held tool and its tip, points used when pulling the weapon off screen and when reloading, fire
 * sounds, an activation reset time in seconds, crosshair and weapon type, damage, range, skill
 * code, clip icon, activation mask and a main-item flag.
 */
using System;
using Microsoft.Xna.Framework;
using PrilerelContentProcesser;
using System.Xml.Serialization;

namespace Prilerel.GameObjects
{
    public class WeaponSetup : EquipmentSetup
    {
        public Vector3 ToolOffset { get; set; }

        public Vector3 TipOffset { get; set; }

        public Vector3 ToolScale { get; set; }

        public Vector3 VRotation { get; set; }

        public Vector3 PullOffScreenTargetPoint { get; set; }

        public Vector3 ReloadPoint { get; set; }

        public Vector3 NetworkTipOffset { get; set; }

        public String PrimaryFireSound { get; set; }

        public String SecondaryFireSound { get; set; }

        public Boolean FireSoundIsLooped { get; set; }

        public Single ActivationResetTimeS { get; set; }

        public CrossHairType CrossHairType { get; set; }

        public WeaponType WeaponType { get; set; }

        public Single WeaponDamage { get; set; }

        public Single WeaponRange { get; set; }

        public Byte SkillCode { get; set; }

        public int ClipIcon { get; set; }

        public int ActivationMask { get; set; }

        public bool MainItem { get; set; }
    }
}
