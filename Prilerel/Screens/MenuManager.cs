using Prilerel.Screens.Menu;

namespace Prilerel.Screens
{
  /// <summary>
  /// Define menu displays.
  /// </summary>
  public class MenuManager
  {
    /// <summary>
    /// MainMenu display.
    /// </summary>
    public virtual MenuScreen GetMainMenu()
    {
      // These are placeholders to be overridden by derived managers; each shows an OK box with -1
      // as the position.
      return GetWarningScreen("Main Menu", -1);
    }

    /// <summary>
    /// PauseMenu display.
    /// </summary>
    public virtual MenuScreen GetPauseMenu()
    {
      return GetWarningScreen("Pause Menu", -1);
    }

    private MenuScreen GetWarningScreen(string message, int position)
    {
      return MessageBox.CreateOk(message, position);
    }
  }
}
