// Stand-in for the FarseerPhysics engine: fixtures (a body's axis-aligned boxes), collision
// categories and the collision handler type.
using System;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    /// <summary>Called when two fixtures begin to touch; returning false cancels the contact.</summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    [Flags]
    public enum Category
    {
        None = 0,
        All = int.MaxValue,
        Cat1 = 1, Cat2 = 1 << 1, Cat3 = 1 << 2, Cat4 = 1 << 3, Cat5 = 1 << 4, Cat6 = 1 << 5,
        Cat7 = 1 << 6, Cat8 = 1 << 7, Cat9 = 1 << 8, Cat10 = 1 << 9, Cat11 = 1 << 10,
        Cat12 = 1 << 11, Cat13 = 1 << 12, Cat14 = 1 << 13, Cat15 = 1 << 14, Cat16 = 1 << 15,
        Cat17 = 1 << 16, Cat18 = 1 << 17, Cat19 = 1 << 18, Cat20 = 1 << 19, Cat21 = 1 << 20,
        Cat22 = 1 << 21, Cat23 = 1 << 22, Cat24 = 1 << 23, Cat25 = 1 << 24, Cat26 = 1 << 25,
        Cat27 = 1 << 26, Cat28 = 1 << 27, Cat29 = 1 << 28, Cat30 = 1 << 29, Cat31 = 1 << 30
    }

    public sealed class Fixture
    {
        public OnCollisionEventHandler OnCollision;

        private readonly Vector2 offset;
        private readonly Vector2 halfSize;

        internal Fixture(Body body, float width, float height, Vector2 offset)
        {
            Body = body;
            this.offset = offset;
            halfSize = new Vector2(width / 2, height / 2);
            body.FixtureList.Add(this);
        }

        public Body Body { get; private set; }

        /// <summary>The box's corners with the body at the given position (rotation is ignored).</summary>
        internal void GetBox(Vector2 bodyPosition, out Vector2 min, out Vector2 max)
        {
            min = bodyPosition + offset - halfSize;
            max = bodyPosition + offset + halfSize;
        }
    }
}
