/*
 * Holds the string keys for music and sound entries as const fields in two static classes. Because
 * they are const, each value is copied into the calling code at compile time, so changing a value
 * means rebuilding every caller. Most values equal their field names, and the exceptions are noted
 * where they occur.
 */
namespace Prilerel.Audio
{
    public static class MusicType
    {
        public const string TitleMusic = "TitleMusic";
        /// <summary>
        /// The value is MusicPlayList, not the field name, so a lookup written with the literal
        /// PlayList will not match this key.
        /// </summary>
        public const string PlayList = "MusicPlayList";
    }

    public static class SoundType
    {
        /// <summary>
        /// SoundType holds music keys such as GameMusic next to sound effect keys. Every value here
        /// is a distinct string.
        /// </summary>
        public const string GameMusic = "GameMusic";
        public const string GameSound = "GameSound";
        public const string GetVoxel = "GetVoxel";
        public const string PlaceVoxel = "PlaceVoxel";
        public const string PowerOut = "PowerOut";
        public const string Button_Beep = "Button_Beep";
        public const string Menu_Swoosh = "Menu_Swoosh";
        public const string RegoStep = "RegoStep";
        public const string BasaltStep = "BasaltStep";
        public const string IceStep = "IceStep";
        public const string MetalStep = "MetalStep";
        public const string CrystalStep = "CrystalStep";
        public const string Static = "Static";
        public const string DeRez_Long = "DeRez_Long";
        public const string SwitchPowerUp = "SwitchPowerUp";
        public const string HardFall = "HardFall";
        public const string SoftFall = "SoftFall";
        public const string Pickup = "Pickup";
        public const string ItemFall = "ItemFall";
        public const string NoPlace = "NoPlace";
        public const string BatteryRecharge = "BatteryRecharge";
        public const string NanoTech = "NanoTech";
        public const string GravPadHum = "GravPadHum";
        /// <summary>
        /// The value is lowercase jetpack, unlike the field name, so a case-sensitive comparison
        /// against the text Jetpack would not match. Use this constant rather than retyping the
        /// name.
        /// </summary>
        public const string Jetpack = "jetpack";
        public const string Reload = "Reload";
        public const string RocketHit = "RocketHit";
        public const string Skillful = "Skillful";
        public const string Uncanny = "Uncanny";
        public const string Deadly = "Deadly";
        public const string Relentless = "Relentless";
        public const string Slayer = "Slayer";
        public const string Merciless = "Merciless";
        public const string Predator = "Predator";
        public const string MyVengeanceUponThee = "MyVengeanceUponThee";
        public const string Headshot = "Headshot";
        public const string Humiliating = "Humiliating";
        public const string SweepTheLeg = "SweepTheLeg";

        public const string FleshHit = "FleshHit";
        public const string DamageGrunt = "DamageGrunt";
        public const string ArmorHit = "ArmorHit";
        public const string MatchEnd = "MatchEnd";
        public const string MatchWon = "MatchWon";
        public const string MatchLost = "MatchLost";
        public const string MissionSuccess = "MissionSuccess";
        public const string MissionFailure = "MissionFailure";
        public const string MostKills = "MostKills";
        public const string HighScore = "HighScore";
        public const string FlameThrower = "FlameThrower";
        public const string Explosion = "Explosion";
        public const string ChemCloud = "ChemCloud";
        public const string Incineration = "Incineration";
        public const string ExplosionDeath = "ExplosionDeath";
        public const string HeadshotKill = "HeadshotKill";
        public const string Maimed = "Maimed";
        public const string NewArmorUnlocked = "NewArmorUnlocked";
        public const string NewClassUnlocked = "NewClassUnlocked";
        public const string NewWeaponUnlocked = "NewWeaponUnlocked";
    }
}
