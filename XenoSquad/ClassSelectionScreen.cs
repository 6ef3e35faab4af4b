/*
 * Decides which player classes and class-selection slots are unlocked, and supplies the text shown
 * for locked slots. The checks use a bit flag in the saved options code, the gamer profile's play
 * time and its invite count, which are read from the settings singleton on every call. SlotInfo
 * carries a slot's title and condition text.
 */
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Prilerel;
using Prilerel.IO;
using Prilerel.Screens.Menu;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects;
using Prilerel.Primitive;
using XenoSquad.GameObjects.Items;
using Prilerel.Screens;
using Prilerel.Network;
using XenoSquad.Screens;

namespace XenoSquad
{
    public struct SlotInfo
    {
        public string Title { get; set; }
        public string Condition { get; set; }
    }

    /// <summary>
    /// Provides unlock functionality for class selection
    /// </summary>
    public class UnlockManager
    {
        const int XenominerCode=1;
        const int RequiredGameHours = 8;
        const int RequiredInvites=20;

        public static bool CheckClass(PlayerTypeInfo classInfo)
        {
            bool modelUnlocked=false;
            // Any class not listed here stays locked, because modelUnlocked starts false.
            switch (classInfo.Class)
            {
                case (int)GameModelType.Player_0:
                case (int)GameModelType.Player_1:
                    modelUnlocked = true;
                    break;
                case (int)GameModelType.SupplyDrone:
                    modelUnlocked = CheckOptions(XenominerCode);
                    break;
                case (int)GameModelType.NanoDrone:
                    modelUnlocked = false;
                    break;

            }
            return modelUnlocked;
        }

        static bool CheckOptions(int optionCode)
        {
            // optionCode is a bit mask, and the check passes if any of its bits is set in the
            // saved code.
            return (OptionsIO.Options.Code & optionCode) != 0;
        }

        public static bool CheckClassSlot(int slotIndex)
        {
            bool unlocked=false;
            // Slots 0 and 1 are always open. Negative slots and slots above 4 stay locked.
            switch (slotIndex)
            {
                case 0:
                case 1:
                    unlocked = true;
                    break;
                case 2:
                    unlocked = CheckOptions(XenominerCode);
                    break;
                case 3:
                    // Needs strictly more than 8 hours after truncation, so a profile showing 8.0
                    // is still locked.
                    unlocked = TotalGameHours > RequiredGameHours;
                    break;
                case 4:
                    unlocked = TotalInvites >= RequiredInvites;
                    break;
            }

            return unlocked;
        }

        static float TotalGameHours
        {
            get
            {
                var rawGameHours = GameSettings.GameSettingsSingleton.GetGamerProfile().TotalGameHours;
                // Truncates to one decimal place toward zero: 8.37 becomes 83, then 8.3.
                return ((int) (rawGameHours*10))/10f;
            }
        }

        static int TotalInvites=>GameSettings.GameSettingsSingleton.GetGamerProfile().TotalInvites;

        /// <summary>
        /// Provides unlock conditions for class slots.
        /// </summary>
        public static SlotInfo? ClassSlotUnlockCondition(int slotIndex)
        {
            // Starts as null, which is what any slot other than 2, 3 or 4 returns, so callers must
            // treat null as no condition to show.
            SlotInfo? result = new SlotInfo?();

            switch (slotIndex)
            {
                case 2:
                    result = new SlotInfo(){Title = "XENOMINER",Condition = "Enter promo code from Xenominer in\nNEWS and PROMO > Content from MAIN MENU to unlock"};
                    break;
                case 3:
                    // The progress figure uses the truncated hours, giving text such as "(8.3/8)".
                    result = new SlotInfo() { Title = "DOWNGATE WARRIOR", Condition = string.Format("Play DownGate Exodrone Wars for {0} hours to unlock ({1}/{0})", RequiredGameHours,TotalGameHours) };
                    break;
                case 4:
                    result = new SlotInfo() { Title = "SOCIAL DRONE", Condition = string.Format("Invite {0} friends to unlock ({1}/{0})", RequiredInvites,TotalInvites) };
                    break;
            }
            return result;
        }

        
    }
}
