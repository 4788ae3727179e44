/*
 * Holds one sprite's drawable state and simple motion helpers. The constructor stores the start
 * point in both Position and orgPosition. wiggle rebuilds Position from orgPosition and a step
 * count, while Move adds MoveVector times MoveSpeed on each call and sets Angle from game time.
 * Walk, Swim, Run and Stop only set speed values, and Move then applies MoveSpeed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FastIntro
{
    public class Sprite
    {
        public Texture2D Texture;
        public Vector2 Position;
        public Vector2 orgPosition;
        public Color Hue;
        public bool IsOn;
        public float Angle;
        public float Scale;
        public int Layer;

        public bool GoingRight;
        public float WalkSpeed;
        public float MoveSpeed;
        public Vector2 MoveVector;
        public Vector2 WiggleVector;
        public float RightBarrier;
        public float LeftBarrier;

        public Sprite(Vector2 pos)
        {
            IsOn = false;
            Hue = Color.White;
            Position = pos;
            orgPosition = pos;
            Angle = MathHelper.ToRadians(0);
            Layer = 0;
            Scale = .150f;
            GoingRight = true;
            WalkSpeed = 0f;
            MoveSpeed = 0f;
            // Normalizes to (1, 0), so Move shifts Position right by MoveSpeed pixels per call.
            MoveVector = new Vector2(800f, 0f);
            MoveVector.Normalize();
            // Already unit length: wiggle offsets move the sprite straight down or up.
            WiggleVector = new Vector2(0f, 1f);
            WiggleVector.Normalize();
            LeftBarrier = -0.25f;
            RightBarrier = 0.25f;
        }

        /// <summary>
        /// Offsets from orgPosition rather than the current Position, so the result depends only on
        /// counter. Counter 0 gives the start point, and counter 47 (about π/2 times 30) gives
        /// roughly 65 pixels down.
        /// </summary>
        public void wiggle(int counter)
        {
            double wiggliness = Math.Sin((double)counter / 30);
            Position = orgPosition + (WiggleVector * (float)(wiggliness * 65.0));
        }

        /// <summary>
        /// Angle swings between -0.5 and 0 radians with a period near 1.57 s, whatever the speed.
        /// </summary>
        public void Move(GameTime time)
        {
            Position += MoveVector * MoveSpeed;
            Angle = (float)Math.Sin(time.TotalGameTime.TotalMilliseconds / 250.0) * 0.25f - 0.25f;
        }

        public void Walk()
        {
            MoveSpeed = 1f;
            WalkSpeed = 0.02f;
        }
        /// <summary>
        /// Swim gives 1.4 pixels per Move call.
        /// </summary>
        public void Swim()
        {
            MoveSpeed = 1.4f;
            WalkSpeed = 0.005f;
            LeftBarrier = -0.25f;
            RightBarrier = -0.1f;
        }
        public void Run()
        {
            MoveSpeed = 2f;
            WalkSpeed = 0.04f;
        }

        /// <summary>
        /// Also zeroes Angle, but the next Move call sets it again from the clock.
        /// </summary>
        public void Stop()
        {
            MoveSpeed = 0f;
            WalkSpeed = 0f;
            Angle = 0f;
        }
    }
}
