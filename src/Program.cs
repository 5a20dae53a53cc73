using System;

namespace MiraTro
{
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Disposing the game after Run returns releases the graphics and audio resources.
            using (MyGame game = new MyGame())
                game.Run();
        }
    }
}
