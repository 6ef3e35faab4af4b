namespace Prilerel

{
    /// <summary>
    /// Phases of a networked match session.
    /// </summary>
    public enum GameControlState
    {
        None,
        StartSession,
        Lobby,
        Joining,
        WaitForStart,
        WaitForBeginBattle,
        Running,
        DisplayStats,
        ReturnToLobby,
        Close,

        // Names the game controller reads for the same phases.
        Paused = WaitForBeginBattle,
        PostGame = DisplayStats,
        ReturnLobby = ReturnToLobby
    }
}
