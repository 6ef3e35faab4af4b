/*
 * Six mouse inputs with Left at 0; Wheel is listed alongside the buttons.
 */
namespace Prilerel.Input
{
	public enum MouseButton
	{
		Left,
		Right,
		Middle,
		XButton1,
		XButton2,
		Wheel
	}
}
