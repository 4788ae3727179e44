/*
 * Three sprite kinds that add nothing to Sprite beyond their names; each passes its start position
 * straight to the base constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FastIntro
{
    public class PedoDolphin : Sprite
    {
        public PedoDolphin(Vector2 pos): base(pos){}
    }
    public class CopperBar : Sprite
    {
        public CopperBar(Vector2 pos) : base(pos) { }
    }

    public class Loader : Sprite
    {
        public Loader(Vector2 pos) : base(pos) { }
    }
}
