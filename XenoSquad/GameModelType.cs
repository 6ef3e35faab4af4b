namespace XenoSquad
{
    /// <summary>
    /// The player models, each by the class code (GameSettings.PlayerTypes key) that wears it, in
    /// the order of the class list: Marine, Engineer, Recon, Medic.
    /// </summary>
    public enum GameModelType : byte
    {
        Player_0 = 1,
        Player_1 = 2,
        SupplyDrone = 4,
        NanoDrone = 8
    }
}
