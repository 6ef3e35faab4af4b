/*
 * Holds process-wide static settings and state: trial and mode flags, the current world's name,
 * id, seed and clock, the spawn point, the bot's position and HUD colours. The reset method puts
 * the tutorial flags and world and bot fields back to their starting values between games; the
 * spawn fields and colours are left as they are.
 */
using System;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.GameObjects.Organics.Attributes;
using Microsoft.Xna.Framework.GamerServices;

namespace Prilerel
{
    public static class GlobalHelpers
    {
        /// <summary>
        /// If querying Guide.IsTrialMode throws, the game is treated as a trial.
        /// </summary>
        public static bool IsXboxTrial { get { try { return Guide.IsTrialMode; } catch (Exception) { return true; } } }
        public static bool IsTrial { get { return IsXboxTrial; } }

        public static bool ShowXBoxButtons { get { return true; } }

        public static bool IsCreativeMode { get; set; }
        public static bool IsSinglePlayerMode { get; set; }
        public static bool[] tutorialsTemp;
        public static float GameScale {get; set;}

        #region MultiPlayer

        private static string _worldName;
        public static string worldName
        {
            get { return _worldName; }
            set { _worldName = value; }
        }

        public static uint WorldId =0;

        /// <summary>
        /// The game clock starts at 18:00 on DateTime's first day, and the reset method returns
        /// GamePlayTimeTemp to it.
        /// </summary>
        public static readonly DateTime StartTime = new DateTime(1, 1, 1, 18, 0, 0);
        public static DateTime GamePlayTimeTemp = StartTime;
        public static PlayerIndex? ControllingPlayer = null;

        public static uint WorldSeed = 10000;
        /// <summary>
        /// This machine's byte order in NetworkMessage's coding (ENDIAN_PC is little-endian).
        /// </summary>
        public static readonly byte LittleEndian = BitConverter.IsLittleEndian ? Prilerel.Network.NetworkMessage.ENDIAN_PC : Prilerel.Network.NetworkMessage.ENDIAN_XBOX;

        public static int SpawnHeight = 0;
        public static int Spawn = 5000;

        /// <summary>
        /// Computed once when the class is initialised, after Spawn: with Spawn 5000 the x and z
        /// are 5000 * 16 + 8 = 80008, and later changes to Spawn or SpawnHeight do not move it.
        /// </summary>
        public static Vector3i SpawnPoint = new Vector3i((Spawn * 16) + 8, SpawnHeight, (Spawn * 16) + 8);
        public static bool SpawnHeightSet = false;
        public static Vector3 botPosition = Vector3.Zero;
        public static Vector3i BotPilonPosition = Vector3i.Zero;
        public static bool placedBot = false;

        public static Vector3 GetSpawnPoint()
        {
            // Adds half a unit on each axis, so the default point becomes (80008.5, 0.5, 80008.5).
            return SpawnPoint.asVector3() + new Vector3(0.5f, 0.5f, 0.5f);
        }

 

        public static void ResetThisFuckingStupidStaticClassBullshit()
        {
            tutorialsTemp = null;
            worldName = null;
            WorldId = 0;
            GamePlayTimeTemp = StartTime;
            WorldSeed = 10000;
            botPosition = Vector3.Zero;
            placedBot = false;
        }

        public static bool GiftRandomBars { get; set; }
        #endregion

        public static Color HudBlueColor = new Color(12,144,246);
        public static Color HudGreenColor = new Color(90, 255, 40);
        public static Color HudRedColor = new Color(255, 10, 10);
        public static Color HudYellowColor = new Color(255, 255, 51);
        public static Random GlobalRandom = new Random();
        public static int screenHeight;
    }
}
