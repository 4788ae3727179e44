/*
 * Checks whole runs of the intro through recorded frames. xUnit builds one NormalRun shared by the
 * IntroShow tests and one EnterRun shared by the IntroKeys tests. Each run plays the intro once in
 * its own process, and the tests only look up pixels and music states at the shot times that run
 * recorded. Every time passed to At, Music, Colours or Column must be in that run's shot list, or
 * the dictionary lookup throws. SpriteRules instead drives a bar and a dolphin directly with
 * chosen counters and game times.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FastIntro.Tests
{
    /// <summary>
    /// What one whole run of the intro shows and plays. The colours are those of the placeholder
    /// textures.
    /// </summary>
    public class IntroShow : IClassFixture<NormalRun>
    {
        /// <summary>
        /// Shared with IntroKeys, which checks that this colour is absent when the copper bars stay
        /// off.
        /// </summary>
        internal static readonly Color Orange = new(255, 128, 0);
        readonly Recording intro;

        /// <summary>
        /// The fixture is built once for the class, so the whole 34-second run happens once rather
        /// than once per test.
        /// </summary>
        public IntroShow(NormalRun run) => intro = run;

        // The dolphin swims 1.4 pixels an update from x = 100; its middle is about 30 pixels up.
        internal static Color Dolphin(Recording intro, double time, double swimStart) =>
            intro.At(time, (int)(100 + 84 * (time - swimStart)), 320);

        [Fact]
        public void Start_OpensTheTitledFullScreenWindow()
        {
            Assert.Equal("Velsatec FastIntro", intro.Title);
            Assert.Equal(new Rectangle(0, 0, 800, 600), intro.Bounds);
        }

        [Fact]
        public void TitleScreens_ShowBackgroundZeroThenOneOverTheWholeScreen()
        {
            // Checking two opposite corners, (0, 0) and (799, 599), stands in for the whole screen
            // being one colour.
            foreach (var (time, colour) in new[] { (1.0, new Color(128, 0, 0)), (3.0, new Color(0, 128, 0)) })
            {
                Assert.Equal(colour, intro.At(time, 0, 0));
                Assert.Equal(colour, intro.At(time, 799, 599));
            }
        }

        [Fact]
        public void LoadingScreen_StartsTheLoopingMusicAndStepsTheBarInOnceASecond()
        {
            Assert.Equal(MediaState.Stopped, intro.Music(3));
            // The bar's left edge moves 130 pixels left each second. At 4.5 s the row has no
            // non-black pixel, so FirstOrDefault falls back to 800; at 6.5 s the edge is at 540.
            int[] barLeft = { 800, 670, 540, 410, 280, 150, 20 };
            for (int second = 0; second < barLeft.Length; second++)
            {
                // Half-second offsets keep each shot between the bar's steps rather than on one.
                double time = 4.5 + second;
                Assert.Equal(MediaState.Playing, intro.Music(time));
                Assert.Equal(new Color(192, 192, 192), intro.At(time, 400, 100));
                Assert.Equal(barLeft[second], Enumerable.Range(0, 800).FirstOrDefault(x => intro.At(time, x, 280) != Color.Black, 800));
            }
        }

        [Fact]
        public void FractalFlight_ZoomsThroughTheJuliaSetWithTheDolphinSwimming()
        {
            foreach (var time in new[] { 12.0, 17.0 })
            {
                // A flat background would give only a few distinct colours, so more than 20 shows
                // the fractal is being drawn.
                Assert.True(intro.Colours(time) > 20);
                // At 12 s the dolphin is probed at x = 100 + 84 × (12 − 11) = 184; at 17 s it is
                // probed at 604.
                Assert.Equal(Color.White, Dolphin(intro, time, 11));
            }
            // Different middle columns five seconds apart show the picture is moving, not frozen.
            Assert.NotEqual(intro.Column(12, 400), intro.Column(17, 400));
        }

        // Enter is pressed at 19 s in this run, and after 18 s it changes nothing.
        [Fact]
        public void CopperBars_WaveOverBlackWithTheDolphinSwimmingAgain()
        {
            foreach (var time in new[] { 20.0, 21.0 })
            {
                Assert.True(intro.Column(time, 400).Contains(Orange));
                Assert.Equal(Color.Black, intro.At(time, 400, 100));
                // Swimming restarts at 18 s, so at 20 s the probe is at x = 100 + 84 × 2 = 268.
                Assert.Equal(Color.White, Dolphin(intro, time, 18));
            }
            // Differing columns one second apart show the bars move between frames.
            Assert.NotEqual(intro.Column(20, 400), intro.Column(21, 400));
        }

        [Fact]
        public void BeerScene_ShowsBackgroundTwoWithTheDolphin()
        {
            Assert.Equal(new Color(128, 96, 0), intro.At(28, 0, 0));
            // The probe is at x = 100 + 84 × (28 − 25) = 352.
            Assert.Equal(Color.White, Dolphin(intro, 28, 25));
        }

        [Fact]
        public void Credits_ShowThreeYellowLinesAtTwiceTheFontSize()
        {
            // The thresholds accept anti-aliased yellow, not only pure yellow.
            bool Yellow(int x, int y) => intro.At(32, x, y) is { R: > 200, G: > 200, B: < 50 };
            foreach (var line in new[] { 45, 75, 105 })
                Assert.Contains(Enumerable.Range(line, 25), y => Enumerable.Range(0, 800).Any(x => Yellow(x, y)));
            // The first line is 40 characters long: at the font's own size it would end before x = 400.
            Assert.Contains(Enumerable.Range(45, 25), y => Enumerable.Range(600, 200).Any(x => Yellow(x, y)));
            // Rows 140 to 599 hold no yellow, so there are exactly the three lines and nothing
            // below them.
            Assert.DoesNotContain(Enumerable.Range(140, 460), y => Enumerable.Range(0, 800).Any(x => Yellow(x, y)));
            Assert.Equal(MediaState.Playing, intro.Music(32));
        }

        [Fact]
        public void Finish_StopsTheMusicAndExitsAt34Seconds()
        {
            // The last update must land in a window of 0.2 s from 34 s.
            Assert.InRange(intro.LastUpdate.TotalSeconds, 34, 34.2);
            Assert.Equal(MediaState.Stopped, intro.MusicAfterExit);
        }
    }

    public class IntroKeys : IClassFixture<EnterRun>
    {
        readonly Recording intro;

        public IntroKeys(EnterRun run) => intro = run;

        /// <summary>
        /// Escape is pressed at 24.5 s; the extra second allows for the 0.3 s key hold and frame
        /// timing.
        /// </summary>
        [Fact]
        public void Escape_ExitsAtOnce() => Assert.InRange(intro.LastUpdate.TotalSeconds, 24.5, 25.5);

        [Fact]
        public void Enter_BeforeEighteenSecondsKeepsTheFractalOnAndTheCopperBarsOff()
        {
            // Both shots come after the 18 s point at which the copper bars start in a normal run.
            foreach (var time in new[] { 20.0, 24.0 })
            {
                Assert.False(intro.Column(time, 400).Contains(IntroShow.Orange));
                Assert.True(intro.Colours(time) > 20);
            }
        }
    }

    public class SpriteRules
    {
        [Fact]
        public void Wiggle_SwingsWithin65PixelsAlongWiggleVectorWithoutDrift()
        {
            var bar = new CopperBar(new Vector2(800, 300));
            float lowest = 300, highest = 300;
            // Four hundred counters are taken to cover at least one full swing both ways.
            for (int counter = 0; counter < 400; counter++)
            {
                bar.wiggle(counter);
                Assert.Equal(800, bar.Position.X);
                lowest = Math.Min(lowest, bar.Position.Y);
                highest = Math.Max(highest, bar.Position.Y);
            }
            // 235 and 365 are 300 ∓ 65, so the swing is symmetric around the start.
            Assert.Equal(235, lowest, 0.1);
            Assert.Equal(365, highest, 0.1);
            // Returning exactly to (800, 300) at counter 0 shows the position is computed from the
            // start, not accumulated.
            bar.wiggle(0);
            Assert.Equal(new Vector2(800, 300), bar.Position);
        }

        [Fact]
        public void Move_GoesMoveSpeedPixelsAlongMoveVectorAndTiltsBetweenMinusHalfAndZero()
        {
            var dolphin = new PedoDolphin(new Vector2(100, 350));
            dolphin.Swim();
            // Forty steps of 50 ms, from 0 to 1950 ms, give 40 calls to Move.
            for (int ms = 0; ms < 2000; ms += 50)
            {
                dolphin.Move(new GameTime(TimeSpan.FromMilliseconds(ms), TimeSpan.Zero));
                Assert.InRange(dolphin.Angle, -0.5f, 0f);
            }
            // 40 moves of 1.4 pixels each give x = 156 with y unchanged.
            Assert.Equal(100 + 40 * 1.4f, dolphin.Position.X, 0.01);
            Assert.Equal(350, dolphin.Position.Y);
        }
    }
}
