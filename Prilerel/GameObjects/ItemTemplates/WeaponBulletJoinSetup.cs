/*
 * Pairs a weapon ID with a bullet ID as a plain settable record.
 */
using System.Xml.Serialization;

namespace Prilerel.GameObjects.ItemTemplates
{
    public class WeaponBulletJoinSetup
    {
        public int WeaponID
        {
            get;
            set;
        }

        public int BulletID
        {
            get;
            set;
        }
    }
}
