namespace AiLab.WorldModel
{
    /// <summary>
    /// Update rates a manager's worker is started with; the value is the number of passes per
    /// second the name gives, and it is what the manager passes on as its thread number.
    /// </summary>
    public enum BASE_FPS
    {
        PERSECOND4 = 4
    }
}
