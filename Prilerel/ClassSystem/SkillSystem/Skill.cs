namespace Prilerel.ClassSystem.SkillSystem
{
  /// <summary>
  /// A skill record keyed by SkillID; Rank and XP are plain counters with no bounds, so either may
  /// go negative or overflow.
  /// </summary>
  public class Skill
  {
    public int SkillID { get; private set; }
    public int Rank { get; set; }
    public int XP { get; set; }

    public Skill(int id) : this(id, 0, 0){}

    public Skill(int id, int rank, int xp)
    {
      SkillID = id;
      Rank = rank;
      XP = xp;
    }

    /// <summary>
    /// Adjust the skill value (Rank) by a change.
    /// </summary>
    /// <param name="change">The amount to increase or decrease rank by. </param>
    public void AdjustRank(int change)
    {
      // No clamping: a negative change can push Rank below zero.
      Rank += change;
    }

    /// <summary>
    /// Adjust the amount of XP in the skill by a change. 
    /// </summary>
    /// <param name="change">The amount to increase or decrease XP by. </param>
    public void AdjustXP(int change)
    {
      // No clamping: XP may go negative.
      XP += change;
    }
  }
}
