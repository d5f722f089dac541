// Stand-in for the FarseerPhysics engine: the factories that make bodies and attach boxes.
// Density is taken as Farseer takes it but not used: the stand-in has no masses.
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        /// <summary>A static body with no fixtures.</summary>
        public static Body CreateBody(World world, Vector2 position)
        {
            return new Body(world, position);
        }

        /// <summary>A static body with one width by height box centred on it.</summary>
        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position)
        {
            Body body = new Body(world, position);
            FixtureFactory.AttachRectangle(width, height, density, Vector2.Zero, body);
            return body;
        }

        /// <summary>A static body with one circle, which collides as its bounding box.</summary>
        public static Body CreateCircle(World world, float radius, float density, Vector2 position)
        {
            Body body = new Body(world, position);
            new Fixture(body, radius * 2, radius * 2, Vector2.Zero);
            return body;
        }
    }

    public static class FixtureFactory
    {
        /// <summary>Attaches a width by height box whose centre sits at offset from the body.</summary>
        public static Fixture AttachRectangle(float width, float height, float density, Vector2 offset, Body body)
        {
            return new Fixture(body, width, height, offset);
        }
    }
}
