/*
 * Contract for polled input. Keyboard and gamepad queries take a player index, and the overloads
 * with a nullable controlling player report through the out parameter which player pressed. Mouse
 * queries take MouseButton and sit beside SupportsMouse.
 */
using Prilerel.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Prilerel.Input
{
	public interface IInputState
	{
		void Update();
		bool IsNewKeyPress(Keys key, PlayerIndex playerIndex);
		bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex);
		bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex);
		bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex);
		void DeadInputCheck();
		bool SupportsMouse { get; }
		bool IsMousePressed(MouseButton button);
		bool IsMouseReleased(MouseButton button);
		bool IsMouseDown(MouseButton button);
		int GetMouseScroll();
		Vector2 GetMousePosition();

	}
}
