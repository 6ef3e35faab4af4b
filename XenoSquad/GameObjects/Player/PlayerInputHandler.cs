/*
 * Extension methods on InputState that map each player action to a keyboard or gamepad test for
 * one player index. Most actions fire on a new press, but jetpack, position echo and
 * back-button-down test held state, and weapon pickup needs a sustained hold. Several keys and
 * buttons are shared between actions, so callers decide which one applies in context.
 */
using Prilerel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XenoSquad.GameObjects.Player
{
  public static class PlayerInputHandler
  {
    #region Actions

    public static bool IsWeaponSwitch(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewKeyPress(Keys.E, playerIndex) || input.IsNewButtonPress(Buttons.Y, playerIndex);
    }

    public static bool IsWeaponReload(this InputState input, PlayerIndex playerIndex)
    {
      // Reload fires on the release of gamepad X, not its press, while R fires on press. X also
      // drives the pickup hold.
      return input.IsNewKeyPress(Keys.R, playerIndex) || input.IsNewButtonRelease(Buttons.X, playerIndex);
    }

    public static bool IsZoom(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewKeyPress(Keys.Z, playerIndex) || input.IsNewButtonPress(Buttons.RightStick, playerIndex);
    }

    public static bool IsSwapGrenade(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewKeyPress(Keys.G, playerIndex) || input.IsNewButtonPress(Buttons.LeftShoulder, playerIndex);
    }

    public static bool IsAmmoSelector(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewKeyPress(Keys.B, playerIndex) || input.IsNewButtonPress(Buttons.RightShoulder, playerIndex);
    }

    /// <summary>
    /// Keyboard gravity changes need LeftAlt held together with a fresh W, A, S or D press, so
    /// plain movement keys do not trigger them.
    /// </summary>
    public static bool IsGravityLeft(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewButtonPress(Buttons.DPadLeft, playerIndex) || (input.IsKeyDown(Keys.LeftAlt, playerIndex) && input.IsNewKeyPress(Keys.A, playerIndex));
    }

    public static bool IsGravityRight(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewButtonPress(Buttons.DPadRight, playerIndex) || (input.IsKeyDown(Keys.LeftAlt, playerIndex) && input.IsNewKeyPress(Keys.D, playerIndex));
    }

    public static bool IsGravityUp(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewButtonPress(Buttons.DPadUp, playerIndex) || (input.IsKeyDown(Keys.LeftAlt, playerIndex) && input.IsNewKeyPress(Keys.W, playerIndex));
    }

    public static bool IsGravityDown(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewButtonPress(Buttons.DPadDown, playerIndex) || (input.IsKeyDown(Keys.LeftAlt, playerIndex) && input.IsNewKeyPress(Keys.S, playerIndex));
    }

    public static bool IsGravityReset(this InputState input, PlayerIndex playerIndex)
    {
      // Tab is shared by gravity reset, back and select.
      return input.IsNewButtonPress(Buttons.B, playerIndex) || input.IsNewKeyPress(Keys.Tab, playerIndex);
    }

    /// <summary>
    /// Held state rather than an edge, so this stays true every frame the control is down.
    /// </summary>
    public static bool IsJetpack(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsButtonDown(Buttons.LeftStick, playerIndex) || input.IsKeyDown(Keys.LeftShift, playerIndex);
    }

    /// <summary>
    /// Clears the X hold timers on both keyboard and gamepad, so IsWeaponPickup needs a fresh full
    /// hold after this call.
    /// </summary>
    public static void ResetPickupHold(this InputState input, PlayerIndex playerIndex)
    {
      input.ResetKeyHold(Keys.X, playerIndex);
      input.ResetButtonHold(Buttons.X, playerIndex);
    }

    public static bool IsWeaponPickup(this InputState input, PlayerIndex playerIndex)
    {
      // Hold length passed to the input state's held-time checks, in that API's unit.
      const int HeldTime = 1000;
      return input.IsKeyHeld(Keys.X, HeldTime, playerIndex) || input.IsButtonHeld(Buttons.X, HeldTime, playerIndex);
    }

    public static bool IsAltLeft(this InputState input, PlayerIndex playerIndex)
    {
      // The shoulder buttons here overlap with grenade swap and ammo selector. The mouse wheel
      // check takes no player index.
      return input.IsNewButtonPress(Buttons.LeftShoulder, playerIndex) || input.IsMouseWheelScrolledUp();
    }

    public static bool IsAltRight(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewButtonPress(Buttons.RightShoulder, playerIndex) || input.IsMouseWheelScrolledDown();
    }

    public static bool IsPositionEcho(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsKeyDown(Keys.P, playerIndex);
    }

    public static bool IsBackButton(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewButtonPress(Buttons.Back, playerIndex) || input.IsNewKeyPress(Keys.Tab, playerIndex);
    }

    public static bool IsBackButtonDown(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsButtonDown(Buttons.Back, playerIndex) || input.IsKeyDown(Keys.Tab, playerIndex);
    }

    public static bool IsSelectButton(this InputState input, PlayerIndex playerIndex)
    {
      return input.IsNewButtonPress(Buttons.Y, playerIndex) || input.IsNewKeyPress(Keys.Tab, playerIndex);
    }

    

    #endregion
  }
}
