/*
 * Runs a timed intro of about 34 seconds. Update compares total game time against fixed scene
 * start times. The first time each one is passed, it flips show flags, advances the background
 * index or restarts the dolphin sprite, and Draw reads those flags to choose what to render. Every
 * update also shrinks the fractal zoom, drifts its pan and swings the copper bars, and Draw pushes
 * the fractal values into the shader each frame. Draw renders any active effect in its own sprite
 * batch first, then the background, sprites and credits in one shared batch, so later items land
 * on top. Escape, or passing the finish time, ends the program.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace FastIntro
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Intro : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        GraphicsDevice device;
        SpriteBatch spriteBatch;
        Texture2D[] backgrounds, foregrounds;
        PedoDolphin pedo;
        Loader loader,loaderbar;
        CopperBar[] copperbars;
        SpriteFont font;
        Song music;

        Effect mandelbrotEffect;
        Rectangle screenRect;
        float aspectRatio;
        Texture2D dummyTexture;

        RenderTarget2D surface;
        int[] cls;

        Texture2D canvas;

        Rectangle tracedSize;

        uint[] pixels;

        /// <summary>
        /// Length of the copperbars array, used by both the loading loop and the per-update wiggle
        /// loop.
        /// </summary>
        int numberOfColorbars = 20;

        /// <summary>
        /// Index into backgrounds. It starts at 0 and is raised once at 2 s and once at 25 s, so it
        /// reaches 2, the highest slot LoadContent fills.
        /// </summary>
        int bgPointer = 0;

        int fgPointer = 0;

        /// <summary>
        /// Each sceneN flag records that its start time has passed, so the matching block in Update
        /// runs only once. scene3 also gates the loading bar while it is true.
        /// </summary>
        bool scene1 = false;
        bool scene2 = false;
        bool scene3 = false;
        bool scene4 = false;
        bool scene5 = false;
        bool scene6 = false;
        bool scene7 = false;

        bool showBg = false;
        bool fractal = false;
        bool copper = false;
        bool plasma = false;

        /// <summary>
        /// Scene start offsets from game start. A scene fires on the first update whose total time
        /// exceeds its value, and finish at 34 s stops the music and exits.
        /// </summary>
        TimeSpan scene1Time = new TimeSpan(0, 0, 0);
        TimeSpan scene2Time = new TimeSpan(0, 0, 2);
        TimeSpan scene3Time = new TimeSpan(0, 0, 4);
        TimeSpan scene4Time = new TimeSpan(0, 0, 11);
        TimeSpan scene5Time = new TimeSpan(0, 0, 18);
        TimeSpan scene6Time = new TimeSpan(0, 0, 25);
        TimeSpan scene7Time = new TimeSpan(0, 0, 31);
        TimeSpan finish = new TimeSpan(0, 0, 34);

        /// <summary>
        /// Starting shader inputs. Update changes zoom and pan.Y every frame, and the others stay
        /// fixed.
        /// </summary>
        Vector2 pan = new Vector2(.25f, 0.0f);
        Vector2 juliaSeed = new Vector2(.39f, -.20f);
        Vector3 colorScale = new Vector3(4.0f, 5.0f, 6.0f);
        float zoom = 3.0f;
        int iterations = 128;

        int counter = 0;

        /// <summary>
        /// Origin x for the loading bar. At -800 the bar's left edge sits at x 800, just off the
        /// right side of the 800-wide screen.
        /// </summary>
        int loaderbarpos = -800;

        /// <summary>
        /// Per-update factors: zoom shrinks by zoomSpeed each update, and pan.Y grows by an amount
        /// scaled by the current zoom, so the drift slows as the view zooms in.
        /// </summary>
        float moveSpeed = 0.003f;
        float zoomSpeed = 0.008f;
        float juliaSeedSpeed = 0.0001f;

        public Intro()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {

            // A fixed 800x600 full-screen back buffer; the drawing code below hardcodes these
            // sizes.
            graphics.PreferredBackBufferWidth = 800;  // set this value to the desired width of your window
            graphics.PreferredBackBufferHeight = 600;   // set this value to the desired height of your window
            graphics.IsFullScreen = true;
            graphics.ApplyChanges();

            Window.Title = "Velsatec FastIntro";
            screenRect = new Rectangle(0, 0, graphics.GraphicsDevice.DisplayMode.Width, graphics.GraphicsDevice.DisplayMode.Height);
            // Height over width, 600/800 = 0.75 here, passed to the shader as Aspect.
            aspectRatio = (float)GraphicsDevice.Viewport.Height / GraphicsDevice.Viewport.Width;

            surface = new RenderTarget2D(graphics.GraphicsDevice, 800, 600);

            tracedSize = GraphicsDevice.PresentationParameters.Bounds;
            canvas = new Texture2D(GraphicsDevice, tracedSize.Width, tracedSize.Height, false, SurfaceFormat.Color);


            pixels = new uint[tracedSize.Width * tracedSize.Height];

            // base.Initialize calls LoadContent, so all content is loaded before the table below
            // is built.
            base.Initialize();


            // Each entry averages three sine waves in x, in y and in distance from the origin,
            // each ranging 0 to 255, so results stay within 0 to 255. For example, at (0, 0) each
            // term is 127.5, the sum 382.5 truncates to 382, and integer division by 3 gives 127.
            cls = new int[480000];
            for (int x = 0; x < 800; x++)
            {
                for (int y = 0; y < 600; y++)
                {
                    cls[x + (y * 800)] = (int)(127.5 + 127.5 * Math.Sin(x / 32.0) + (127.5 + 127.5 * Math.Sin(y / 32.0)) + (127.5 + 127.5 * Math.Sin(Math.Sqrt(x * x + y * y) / 32.0))) / 3;

                }
            }
        }

        /// <summary>
        /// Loads the shader, font, textures and music used by the intro.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            device = graphics.GraphicsDevice;
            

            // Loaded first because its MatrixTransform parameter is set below and its other
            // parameters are set in every Draw.
            mandelbrotEffect = Content.Load<Effect>("MandelbrotJulia");
            dummyTexture = new Texture2D(graphics.GraphicsDevice, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height, false, SurfaceFormat.Color);

            backgrounds = new Texture2D[10];
            foregrounds = new Texture2D[1];
            font = Content.Load<SpriteFont>("myFont");


            backgrounds[0] = Content.Load<Texture2D>("creators_of_pedoborg");
            backgrounds[1] = Content.Load<Texture2D>("dolphinpitcher");
            backgrounds[2] = Content.Load<Texture2D>("beer_scene_bg");
            music = Content.Load<Song>("pedobeer");

            Viewport viewport = GraphicsDevice.Viewport;


            // A custom effect given to SpriteBatch replaces its vertex transform, so the shader is
            // handed this pixel-space projection: x runs 0 to width left to right and y runs 0 to
            // height top to bottom. The half-pixel shift lines texels up with pixel centers.
            Matrix projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, 0, 1);
            Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
            mandelbrotEffect.Parameters["MatrixTransform"].SetValue(halfPixelOffset * projection);

            pedo = new PedoDolphin(new Vector2(100, 350));
            pedo.Texture = Content.Load<Texture2D>("pedodolphin");
            pedo.Scale = 0.3f;

            loader = new Loader(Vector2.Zero);
            loader.Texture = Content.Load<Texture2D>("loading");
            loader.Scale = 1f;

            loaderbar = new Loader(Vector2.Zero);
            loaderbar.Texture = Content.Load<Texture2D>("loadbar");
            loaderbar.Scale = 1f;


            // All bars start at the same point (800, 300). wiggle later spreads them vertically by
            // giving each one a different phase.
            copperbars = new CopperBar[numberOfColorbars];
            for (int counter = 0; counter < numberOfColorbars; counter++)
            {
                copperbars[counter] = new CopperBar(new Vector2(800, 300));
                copperbars[counter].Texture = Content.Load<Texture2D>("copperbar");
                copperbars[counter].Scale = 1f;
            }

            // Repeat is on, so the song only ends through MediaPlayer.Stop at the finish time.
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Volume = 1.0f;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            TimeSpan timer = gameTime.TotalGameTime;

            if (!scene1 && timer > scene1Time)
            {
                showBg = true;
                scene1 = true;
            }
            if (!scene2 && timer > scene2Time)
            {
                bgPointer++;
                scene2 = true;
            }
            // The upper bound keeps the loading scene from starting if the first update past 4 s
            // already lies beyond 11 s.
            if (!scene3 && timer > scene3Time && timer < scene4Time)
            {
                MediaPlayer.Play(music);
                showBg = false;
                scene3 = true;
                loaderbarpos = -800;
            }

            // Uses the whole-seconds part of the time, so the bar jumps 130 pixels once per
            // second. At 4 s the value is -800, and at 10 s it is -800 + 6 * 130 = -20, which puts
            // the bar's left edge at x 20.
            if (scene3)
            {
                loaderbarpos = -800 + ((timer.Seconds - scene3Time.Seconds) * 130);
            }

            // Hides the loading bar, sends the dolphin swimming from its start point and turns on
            // the fractal.
            if (!scene4 && timer > scene4Time)
            {
                scene3 = false;
                pedo.Position = pedo.orgPosition;
                pedo.IsOn = true;
                pedo.Swim();
                fractal = true;
                scene4 = true;
            }
            // Swaps the fractal for the copper bars and restarts the dolphin from its start point.
            if (!scene5 && timer > scene5Time)
            {
                pedo.Position = pedo.orgPosition;
                pedo.IsOn = true;
                pedo.Swim();
                fractal = false;
                copper = true;
                scene5 = true;
            }
            // Moves to the next background and restarts the dolphin a third time.
            if (!scene6 && timer > scene6Time)
            {
                showBg = true;
                bgPointer++;          
                pedo.Position = pedo.orgPosition;
                pedo.IsOn = true;
                pedo.Swim();
                copper = false;
                scene6 = true;
            }
            if (!scene7 && timer > scene7Time)
            {
                showBg = false;
                pedo.IsOn = false;
                copper = false;              
                scene7 = true;
            }

            if (timer > finish) {
                MediaPlayer.Stop();
                Exit();
            }

            KeyboardState keyboard = Keyboard.GetState();
            if (keyboard.IsKeyDown(Keys.Escape))
                Exit();

            if (keyboard.IsKeyDown(Keys.Enter) ) {
                scene5 = true;
            }

            pedo.Move(gameTime);
            
            // Shrinks zoom geometrically from the first update, not only while the fractal shows.
            // For example, 3.0 becomes 2.976 after one update.
            zoom *= (1.0f - zoomSpeed);
            pan.Y += 0.11f * moveSpeed * zoom;

            mandelbrotEffect.CurrentTechnique = mandelbrotEffect.Techniques[1];

            counter++;

            // Each bar's step count is offset by 10, giving neighbouring bars a phase gap of 10/30
            // radian so they form a wave.
            for (int i = 0; i < numberOfColorbars; i++)
            {
                copperbars[i].wiggle(counter + (i * 10));
            }



            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            mandelbrotEffect.Parameters["Pan"].SetValue(pan);
            mandelbrotEffect.Parameters["Zoom"].SetValue(zoom);
            mandelbrotEffect.Parameters["Aspect"].SetValue(aspectRatio);
            mandelbrotEffect.Parameters["Iterations"].SetValue(iterations);
            mandelbrotEffect.Parameters["JuliaSeed"].SetValue(juliaSeed);

            GraphicsDevice.Clear(Color.Black);

            // Effects use their own Begin/End pairs, so they run before the shared batch begins
            // and end up beneath everything drawn in it.
            DrawEffects();

            spriteBatch.Begin();

            DrawScene();
            DrawSprites();
            DrawText();

            spriteBatch.End();
            
            base.Draw(gameTime);
        }

        private void DrawScene()
        {
            if (showBg)
            {
                // Stretched to a fixed 800x600 rectangle whatever the texture's size.
                spriteBatch.Draw(backgrounds[bgPointer], new Rectangle(0, 0, 800, 600), null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0);
            }
        }

        private void DrawEffects() {
            if (fractal)
            {
                // Immediate mode with the effect applied and opaque blending. The viewport-sized
                // dummy texture only supplies a full-screen quad for the shader to color.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, mandelbrotEffect);
                spriteBatch.Draw(dummyTexture, Vector2.Zero, Color.White);
                spriteBatch.End();
            }
            if (copper)
            {
                spriteBatch.Begin();

                foreach (CopperBar bar in copperbars)
                {
                    // The origin is the texture's bottom-right corner, so that corner sits at the
                    // bar's position: x 800, with y swinging around 300.
                    spriteBatch.Draw(bar.Texture, bar.Position, null, bar.Hue, bar.Angle, new Vector2(bar.Texture.Width, bar.Texture.Height), bar.Scale, SpriteEffects.None, bar.Layer);
                }

                spriteBatch.End();
            }
            if (plasma)
            {
                spriteBatch.Begin();
            }
        }

        private void DrawSprites(){
            if (pedo.IsOn)
            {
                // The origin is the bottom centre of the texture, so Position marks the dolphin's
                // base and the Angle set by Move tilts it about that point.
                spriteBatch.Draw(pedo.Texture, pedo.Position, null, pedo.Hue, pedo.Angle, new Vector2(pedo.Texture.Width / 2, pedo.Texture.Height), pedo.Scale, SpriteEffects.None, pedo.Layer);
            }
            if (scene3)
            {
                // The origin is subtracted from the zero position, so the bar's top-left lands at
                // (-loaderbarpos, 262) and slides left as loaderbarpos rises.
                spriteBatch.Draw(loaderbar.Texture, loaderbar.Position, null, loaderbar.Hue, loaderbar.Angle, new Vector2(loaderbarpos, -262), loaderbar.Scale, SpriteEffects.None, loaderbar.Layer);
                spriteBatch.Draw(loader.Texture, loader.Position, null, loader.Hue, loader.Angle, Vector2.Zero, loader.Scale, SpriteEffects.None, loader.Layer);
            }
        }

        private void DrawText()
        {
            // Credits appear once scene7 starts at 31 s and stay until exit.
            if (scene7)
            {
                spriteBatch.DrawString(font, "Code:          Nibbler, Bytewise/quokka", new Vector2(20, 45), Color.Yellow, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, "Art:           pixelfox", new Vector2(20, 75), Color.Yellow, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, "Music:         tunesmith/echoes", new Vector2(20, 105), Color.Yellow, 0.0f, Vector2.Zero, 2.0f, SpriteEffects.None, 0);
            }
        }
    }
}
