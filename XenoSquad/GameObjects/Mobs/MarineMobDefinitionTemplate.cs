/*
 * Holds the settings for a marine-type mob on top of MobDefinitionTemplate: weapon and bullet ids,
 * horizontal and vertical activation distances, pursuit and jetpack flags, starting hit points,
 * equipment ids and an accuracy adjustment. It has only auto-properties and no logic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Prilerel.Maps;
using Prilerel.Primitive.Animated;
using Prilerel.World;

namespace XenoSquad.GameObjects.Mobs
{
    public class MarineMobDefinitionTemplate : MobDefinitionTemplate
    {
        public int WeaponId { get; set; }
        public int BulletId { get; set; }

        public Single ActivationRadius_XZ { get; set; }
        public Single ActivationDist_Y_Down { get; set; }
        public Single ActivationDist_Y_Up { get; set; }

        public Boolean FullPursuit { get; set; }
        public Boolean IsFullJetpack { get; set; }

        public int StartingHitPoints { get; set; }

        public int ArmorId { get; set; }
        public int HelmetId { get; set; }
        public int MiscId { get; set; }

        public Single BaseAccuracyAdust { get; set; }
    }
}
