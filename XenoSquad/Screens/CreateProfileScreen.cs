/*
 * Profile creation dialog with a name button followed by one button per player type. Types stay
 * disabled until the player's XP reaches their unlock level and UnlockManager accepts them.
 * Choosing an enabled type with a valid name initializes the character and exits, and ExitScreen
 * updates the profile count and saves.
 */
using System;
using Prilerel;
using Prilerel.ClassSystem;
using Prilerel.Screens.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using XenoSquad.ClassSystem;

namespace XenoSquad.Screens
{
  public class CreateProfileScreen
    : BaseDialog
  {
    public CreateProfileScreen(XSProfileData profile)
      : base("Create")
    {
      _player = profile.CurrentProfile();
      _gamerTag = profile.GamerName;
      _playerXP = profile.TotalExperience;
      _profile = profile;
    }

    protected override void AddLayoutButtons(ContentManager content)
    {
      AddDisplayButton(XboxButtonType.A, "select");

      if (ShowClose)
        AddDisplayButton(XboxButtonType.Back, "back");
    }

    protected override void LoadContent(ContentManager content)
    {
      // The name button is added first, so it is entry 0 and the class buttons start at index 1.
      _nameButton = AddButton(new MultiTextButton("Name", "Enter Name"));

      float totalSize = 0f;
      float spacing = 10f;
      int startIndex = -1;

      foreach (PlayerTypeInfo type in GameSettings.PlayerTypes.Values)
      {
        Button btn = AddButton(type.Text);
        btn.Content = type;

        // Remembers which entry to focus; it stays -1 when no type matches DefaultPlayerType.
        if (type.Class == DefaultPlayerType)
          startIndex = MenuEntries.Count - 1;

        btn.IsEnabled = CheckEnabled(type);

        totalSize += btn.Height + spacing;
      }
      // Removes the spacing added after the last class button.
      totalSize -= 10;

      

      float totalSpace = _nameButton.Height + totalSize;
      // The free height is split into four gaps, one used above the name button and one below it.
      // Example: inner height 400, name 40, three buttons of 30 give 110 + 40 = 150, so each gap
      // is 62.5.
      float spaceSingle = (InnerBounds.Height - totalSpace) / 4f;

      float yPos = InnerBounds.Y + spaceSingle;
      _nameButton.Position = new Vector2(CenterHorizontal(_nameButton), yPos);
      yPos += _nameButton.Height + spaceSingle;

      for (int i = 1; i < MenuEntries.Count; i++)
      {
        var btn = MenuEntries[i];
        btn.Position = new Vector2(CenterHorizontal(btn), yPos);

        yPos += btn.Height + spacing;
      }

      MenuIndex = startIndex;
    }

    private bool CheckEnabled(PlayerTypeInfo classInfo)
    {
      return (_playerXP >= classInfo.ExperienceUnlock && UnlockManager.CheckClass(classInfo));
    }

    public override void HandleClick(Button button)
    {
      if (button == _nameButton)
      {
        KeyboardHelper.GetKeyboardInput(ScreenManager, ControllingPlayer.Value, "Change Name", "Player Name", _nameButton.Text, SetPlayerName);
      }
      else
      {
        // The placeholder text counts as no name. Focus returns to the name button so it can be
        // entered.
        if (_nameButton.Text == "Enter Name" || String.IsNullOrEmpty(_nameButton.Text))
        {
          MessageBox msg = MessageBox.CreateOk("Invalid Name");
          msg.XPosition = XPosition;
          msg.YPosition = YPosition;
          msg.SetHeight(Height);
          AddScreen(msg, false);

          MenuIndex = 0;
          return;
        }

        var type = button.Content as PlayerTypeInfo;

        _player.Initialize(new XSCharacterSetup(_nameButton.Text, type.Class));

        ExitScreen();
      }
    }

    private void SetPlayerName(string name)
    {
      // The button is re-centred because its width changes with the new text.
      _nameButton.Text = name.AlphaNumeric(12, true);
      _nameButton.Position = new Vector2(CenterHorizontal(_nameButton), _nameButton.Position.Y);
    }

    public override void ExitScreen()
    {
      // Runs on every ExitScreen call, not only after a class is chosen.
      _profile.UpdateValidCount();

      _player.Save();
      
      base.ExitScreen();
    }

    private const byte DefaultPlayerType = 1;

    private readonly XSPlayerCharacter _player;
    private readonly string _gamerTag;
    private readonly long _playerXP;

    private XSProfileData _profile;
    private Button _nameButton;
  }
}
