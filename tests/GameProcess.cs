using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MiraTro.Tests
{
    /// <summary>
    /// Starts the built program itself, as the README does, in a folder of its own and drives its
    /// window through xdotool on the test's X display.
    /// </summary>
    public sealed class GameProcess : IDisposable
    {
        public readonly string WorkDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mtro-" + Guid.NewGuid().ToString("N"), "bin", "Debug")).FullName;
        private readonly Process process;
        private readonly string window;

        public GameProcess(string args, string hiscore = null)
        {
            if (hiscore != null) File.WriteAllText(Path.Combine(WorkDir, "hiscore.txt"), hiscore);
            var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "MiraTro"), args) { WorkingDirectory = WorkDir };
            process = Process.Start(start);
            window = Xdo("search --sync --onlyvisible --pid " + process.Id).Split('\n')[0];
        }

        public static string Xdo(string args)
        {
            var xdo = Process.Start(new ProcessStartInfo("xdotool", args) { RedirectStandardOutput = true });
            string output = xdo.StandardOutput.ReadToEnd();
            Assert.True(xdo.WaitForExit(10000), "xdotool " + args);
            return output.Trim();
        }

        /// <summary>The window's size as xdotool reports it, for example "640x576".</summary>
        public string Size => Xdo("getwindowgeometry " + window).Split('\n').Single(l => l.Contains("Geometry:")).Split(' ').Last();

        /// <summary>Holds a key long enough for the game to see it in a frame, then lets go.</summary>
        public void Press(string key)
        {
            Xdo("windowfocus --sync " + window + " keydown " + key);
            Thread.Sleep(300);
            Xdo("keyup " + key);
            Thread.Sleep(300);
        }

        public int ExitCode()
        {
            Assert.True(process.WaitForExit(20000), "the game did not exit");
            return process.ExitCode;
        }

        public string HiscoreFile => File.ReadAllText(Path.Combine(WorkDir, "hiscore.txt"));

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
        }
    }
}
