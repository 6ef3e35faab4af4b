namespace XenoSquad.ClassSystem
{
    /// <summary>
    /// The class codes a character holds (PlayerCharacter.Class), the keys of
    /// GameSettings.PlayerTypes; zero is a character whose class was never chosen.
    /// </summary>
    public static class CharacterClass
    {
        public const byte Unassigned = 0;
    }
}
