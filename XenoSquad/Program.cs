/*
 * Entry point that hands control to GameManager.Run with XenoSquadGame as the game type.
 */
using XenoSquad;
using Prilerel;

namespace XenoSquad
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			GameManager.Run<XenoSquadGame>();
		}
	}
}
