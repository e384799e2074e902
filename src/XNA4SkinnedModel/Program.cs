/*
 * Entry point: creates the game, runs its loop, then disposes it.
 */
namespace XNA4SkinnedModel
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (var game = new Game1())
                game.Run();
        }
    }
}
