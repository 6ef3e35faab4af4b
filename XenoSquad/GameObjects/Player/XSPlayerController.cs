/*
 * A player controller that lowers look sensitivity while zoomed, and lowers it further as the
 * owner's weapon-sway skill rank rises.
 */
using System;
using System.Linq;
using Prilerel.GameObjects;
using Prilerel.Primitive;
using XenoSquad.ClassSystem.SkillSystem;

namespace XenoSquad.GameObjects.Player
{
    public class XSPlayerController : PlayerController
    {
        private readonly PrilerelPlayer _owner;

        public XSPlayerController(Vector3i spawn, PrilerelPlayer owner ) : base(spawn)
        {
            _owner = owner;
        }

        public override float Sensitivity
        {
            get
            {
                // At full zoom, rank 0 gives 1 - 0.25*0.5 = 0.875 and rank 50 gives 1 - 0.25*1.0 =
                // 0.75. The result never drops below 0.1.
                return Math.Max(0.1f, _sensitivity * (1.0f - Camera.ZoomedAspectPS * 0.25f * (0.5f + _owner.GetSkillRank((int)XSStaticSkillTable.ReduceWeaponSway) * 0.01f)));
            }
        }
    }
}
