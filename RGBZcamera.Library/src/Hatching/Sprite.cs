/*
 * Holds a 2D point in a mutable Vector2, whose X and Y properties read and write its components in
 * place.
 */
using System;
using VideoLib;
using VideoLib.OpenGL;
using OpenTK;

namespace RGBZcamera.Library.Hatching
{
    struct Sprite
    {
        public Vector2 position;

        public Sprite(float x, float y)
        {
            this.position = new Vector2(x, y);
        }

        public float X { get { return this.position.X; } set { this.position.X = value; } }
        public float Y { get { return this.position.Y; } set { this.position.Y = value; } }

        public override string ToString()
        {
            return String.Format("Sprite({0}, {1})", this.X, this.Y);
        }
    }
}
