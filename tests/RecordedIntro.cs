/*
 * Records the real intro in a child process and reads the result back. A Recording starts `dotnet`
 * on the test assembly, which enters RecordedIntro.Main. RecordedIntro runs the game and, in Draw,
 * writes a frame record for each due shot time and sends each due key press. After Run returns,
 * Main writes a false marker and then a trailer. Recording reads frame records while the marker
 * byte is true, then reads the trailer fields in the same order as Main wrote them, so any change
 * to one side must be mirrored in the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace FastIntro.Tests
{
    /// <summary>
    /// The real Intro, run as Program runs it, that writes the back buffer and the music's state at
    /// chosen game times, and presses keys in its window with xdotool at theirs.
    /// </summary>
    public class RecordedIntro : Intro
    {
        /// <summary>
        /// Only the head of each queue is checked, so shot and press times must be given in
        /// ascending order.
        /// </summary>
        readonly Queue<double> shotTimes;
        readonly Queue<(double Time, string Key)> presses;
        readonly BinaryWriter writer;
        TimeSpan lastUpdate;

        RecordedIntro(BinaryWriter writer, IEnumerable<double> shotTimes, IEnumerable<(double, string)> presses)
        {
            this.writer = writer;
            this.shotTimes = new Queue<double>(shotTimes);
            this.presses = new Queue<(double, string)>(presses);
        }

        protected override void Update(GameTime gameTime)
        {
            // Kept for Main to write after Run returns; the tests use it as the exit time.
            lastUpdate = gameTime.TotalGameTime;
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            double time = gameTime.TotalGameTime.TotalSeconds;
            // At most one press and one shot are handled per frame. Each fires on the first drawn
            // frame at or after its time.
            if (presses.Count > 0 && time >= presses.Peek().Time)
            {
                string key = presses.Dequeue().Key;
                // The process is not awaited, so the game keeps drawing while xdotool holds the
                // key for 0.3 s.
                Process.Start("xdotool", $"keydown {key} sleep 0.3 keyup {key}");
            }
            if (shotTimes.Count > 0 && time >= shotTimes.Peek())
            {
                var pixels = new Color[800 * 600];
                GraphicsDevice.GetBackBufferData(pixels);
                writer.Write(true);
                // The requested time, not the frame's actual time, is written, so it matches the
                // exact doubles the tests later pass to At.
                writer.Write(shotTimes.Dequeue());
                writer.Write((int)MediaPlayer.State);
                // Color is 4 bytes, so each frame adds 800 × 600 × 4 = 1,920,000 raw bytes.
                writer.Write(MemoryMarshal.AsBytes(pixels.AsSpan()));
            }
        }

        /// <summary>
        /// Runs one recording: FILE SHOT-TIMES TIME:KEY,... (times in seconds, comma-separated).
        /// </summary>
        public static void Main(string[] args)
        {
            using var writer = new BinaryWriter(File.Create(args[0]));
            // "5:Return,24.5:Escape" becomes (5, "Return") and (24.5, "Escape"). Every entry must
            // have a colon.
            var presses = args[2].Split(',').Select(press => press.Split(':')).Select(p => (double.Parse(p[0]), p[1]));
            using var intro = new RecordedIntro(writer, args[1].Split(',').Select(double.Parse), presses);
            intro.Run();
            // False ends the frame list that Recording's loop reads.
            writer.Write(false);
            writer.Write(intro.lastUpdate.Ticks);
            writer.Write(intro.Window.Title);
            // The order X, Y, Width, Height matches the Rectangle constructor used when reading
            // back.
            foreach (int side in new[] { intro.Window.ClientBounds.X, intro.Window.ClientBounds.Y, intro.Window.ClientBounds.Width, intro.Window.ClientBounds.Height })
                writer.Write(side);
            writer.Write((int)MediaPlayer.State);
        }
    }

    /// <summary>
    /// What one run of the intro showed and played. MonoGame runs one game a process here, so each
    /// run is made by RecordedIntro.Main in a process of its own and read back.
    /// </summary>
    public class Recording
    {
        /// <summary>
        /// Keyed by requested shot time, so a time missing from the run's shot list throws on
        /// lookup.
        /// </summary>
        readonly Dictionary<double, (Color[] Pixels, MediaState Music)> frames = new();
        public readonly TimeSpan LastUpdate;
        public readonly string Title;
        public readonly Rectangle Bounds;
        public readonly MediaState MusicAfterExit;

        protected Recording(string shotTimes, string presses)
        {
            string file = Path.GetTempFileName();
            // WaitForExit blocks until the whole intro has run. The shot and press lists are
            // passed unquoted, so they must not contain spaces.
            Process.Start("dotnet", $"\"{typeof(Recording).Assembly.Location}\" \"{file}\" {shotTimes} {presses}").WaitForExit();
            using var reader = new BinaryReader(File.OpenRead(file));
            while (reader.ReadBoolean())
            {
                double time = reader.ReadDouble();
                var music = (MediaState)reader.ReadInt32();
                var pixels = new Color[800 * 600];
                // Fills the pixel array in place from the raw bytes, the reverse of the write in
                // Draw.
                reader.BaseStream.ReadExactly(MemoryMarshal.AsBytes(pixels.AsSpan()));
                frames[time] = (pixels, music);
            }
            LastUpdate = TimeSpan.FromTicks(reader.ReadInt64());
            Title = reader.ReadString();
            Bounds = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            MusicAfterExit = (MediaState)reader.ReadInt32();
            reader.Close();
            File.Delete(file);
        }

        /// <summary>
        /// Pixels are stored row by row, so (799, 599) is index 799 + 599 × 800 = 479,999, the last
        /// one.
        /// </summary>
        public Color At(double time, int x, int y) => frames[time].Pixels[x + y * 800];

        public MediaState Music(double time) => frames[time].Music;

        /// <summary>
        /// Counts distinct colours over the whole 800 × 600 frame.
        /// </summary>
        public int Colours(double time) => frames[time].Pixels.Distinct().Count();

        public Color[] Column(double time, int x) => Enumerable.Range(0, 600).Select(y => At(time, x, y)).ToArray();
    }

    public class NormalRun : Recording
    {
        /// <summary>
        /// Holds every time the IntroShow tests probe. Return at 19 s comes after the 18 s point,
        /// where it has no effect.
        /// </summary>
        public NormalRun() : base("1,3,4.5,5.5,6.5,7.5,8.5,9.5,10.5,12,17,20,21,28,32", "19:Return") { }
    }

    public class EnterRun : Recording
    {
        /// <summary>
        /// Return at 5 s, before 18 s, and Escape at 24.5 s, which ends the run early.
        /// </summary>
        public EnterRun() : base("20,24", "5:Return,24.5:Escape") { }
    }
}
