/// <summary>
/// Creates the game, attaches VirtualController to it, runs it, then disposes it.
/// </summary>
internal static class Program
{
	private static void Main(string[] args)
	{
		using (MainGame game = new MainGame())
		{
			VirtualController.Attach(game);
			game.Run();
		}
	}
}
