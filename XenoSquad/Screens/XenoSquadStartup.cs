using Prilerel.Maps;
using Prilerel.Screens;

namespace XenoSquad.Screens
{
  /// <summary>
  /// Game startup settings extended with the chosen map setup and victory condition.
  /// </summary>
  public class XenoSquadStartup
    : GameStartup
  {
    public MapSetup Map { get; set; }
    public VictoryCondition VictoryCondition { get; set; }
  }
}
