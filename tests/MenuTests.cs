/*
 * Checks the game's start and exit as a user sees them. An in-process GameDriver reads the first
 * title state, and a separate GameProcess, given command-line text and a hiscore file, reports the
 * window size, the exit code and the hiscore file written on leaving.
 */
using Xunit;

namespace MiraTro.Tests
{
    public class MenuTests
    {
        [Fact]
        public void StartsOnTheTitleWithContentAndTheStoredHiscore()
        {
            // The hiscore text "1234" handed to the driver comes back as the integer 1234 on the
            // title.
            using (var d = new GameDriver(hiscore: "1234"))
            {
                Assert.Equal(GameMode.Title, d.Game.CurrentGameMode);
                Assert.NotNull(d.Game.TilesTexture);
                Assert.NotNull(d.Game.TitlescreenMusic);
                Assert.Equal(1234, d.Game.Hiscore);
            }
        }

        [Theory]
        [InlineData("w=640 h=576", "640x576")]
        [InlineData("", "960x864")]
        public void TheCommandLineSetsTheWindowAndEscapeEndsTheGameWritingTheHiscore(string args, string size)
        {
            // With no arguments the window falls back to 960x864, while w and h set it directly.
            // Escape on the title exits with code 0, and the file still holds 1234 because no game
            // raised it.
            using (var game = new GameProcess(args, hiscore: "1234"))
            {
                Assert.Equal(size, game.Size);
                game.Press("Escape");
                Assert.Equal(0, game.ExitCode());
                Assert.Equal("1234", game.HiscoreFile);
            }
        }

        [Fact]
        public void FullscreenTakesTheScreenModeInsteadOfTheWindowSize()
        {
            // Xvfb has no window manager: the full screen window takes a display mode's size.
            using (var game = new GameProcess("f=yes"))
            {
                Assert.NotEqual("960x864", game.Size);
            }
        }

        [Fact]
        public void QuitOnTheTitleEndsTheGameAndWritesTheHiscore()
        {
            using (var game = new GameProcess("", hiscore: "55"))
            {
                // A from the first entry wraps round to the last, the quit entry, which K then
                // chooses.
                game.Press("a");
                game.Press("k");
                Assert.Equal(0, game.ExitCode());
                Assert.Equal("55", game.HiscoreFile);
            }
        }
    }
}
