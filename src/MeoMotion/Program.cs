using System;

namespace MeoMotion
{

	public static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Windows Forms needs the STA thread, and Game1 is disposed once Run returns.
			using (Game1 game = new Game1())
			{
				game.Run();
			}
		}
	}
}
