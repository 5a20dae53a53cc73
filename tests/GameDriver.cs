using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// One game runs at a time: MonoGame keeps the window, the keyboard and the media player in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiraTro.Tests
{
    /// <summary>
    /// Runs the real MyGame frame by frame in a folder of its own, two below a Levels folder, and
    /// holds keys through MonoGame's own keyboard state.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        public readonly MyGame Game;
        public readonly string WorkDir;
        private readonly string oldDir = Directory.GetCurrentDirectory();
        private static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// levels: null for the shipped levels, or the name of a test level that stands for every
        /// level number. hiscore: the content of hiscore.txt, or null for none.
        /// </summary>
        public GameDriver(string levels = null, string hiscore = null)
        {
            string root = Path.Combine(Path.GetTempPath(), "mtro-" + Guid.NewGuid().ToString("N"));
            string levelDir = Directory.CreateDirectory(Path.Combine(root, "Levels")).FullName;
            string shipped = Path.Combine(AppContext.BaseDirectory, "../../../src/Levels");
            for (int n = 1; n <= 10; n++)
            {
                string from = levels == null ? Path.Combine(shipped, "level" + n + ".tmx") : Path.Combine(AppContext.BaseDirectory, "Levels", levels + ".tmx");
                File.Copy(from, Path.Combine(levelDir, "level" + n + ".tmx"));
            }
            WorkDir = Directory.CreateDirectory(Path.Combine(root, "bin", "Debug")).FullName;
            if (hiscore != null) File.WriteAllText(Path.Combine(WorkDir, "hiscore.txt"), hiscore);
            Directory.SetCurrentDirectory(WorkDir);
            // One RunOneFrame is then one Update, at once and however slow the machine.
            Game = new MyGame { IsFixedTimeStep = false };
            Frame();
        }

        public MapManagerGameComponent Map => Game.Components.OfType<MapManagerGameComponent>().Single();

        public LevelManager Level => (LevelManager)typeof(MapManagerGameComponent).GetField("levelManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Map);

        public GameComponent Ui => Game.Components.OfType<GameComponent>().Single(c => c.GetType().Name == "UiManagerGameComponent");

        /// <summary>How many items a list of the level manager holds, for example "playerShots".</summary>
        public int Count(string list) => Get<IList>(Level, list).Count;

        public static T Get<T>(object owner, string field) => (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);

        /// <summary>Runs frames with the given keys held.</summary>
        public void Frame(int count = 1, params Keys[] held)
        {
            setKeys.Invoke(null, new object[] { held.ToList() });
            for (int i = 0; i < count; i++) Game.RunOneFrame();
        }

        /// <summary>Runs frames until the condition holds, at most limit frames; returns how many ran.</summary>
        public int Until(Func<bool> condition, int limit, params Keys[] held)
        {
            int n = 0;
            while (!condition() && n < limit) { Frame(1, held); n++; }
            Assert.True(condition(), "not reached in " + limit + " frames");
            return n;
        }

        /// <summary>A press: one frame held, one frame released.</summary>
        public void Press(Keys key)
        {
            Frame(1, key);
            Frame();
        }

        public string HiscoreFile => File.ReadAllText(Path.Combine(WorkDir, "hiscore.txt"));

        /// <summary>From the title, K on Start, then the get-ready countdown.</summary>
        public void StartGame()
        {
            Press(Keys.K);
            Frame(300);
        }

        public void Dispose()
        {
            Game.Dispose();
            Directory.SetCurrentDirectory(oldDir);
        }
    }
}
