/*
 * Makes the player a Pawn that asks its base to load the "player" texture.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using Math = System.Math;

namespace hollow
{
    public class Player : Pawn
    {
        public Player() : base("player") { }
    }
}
