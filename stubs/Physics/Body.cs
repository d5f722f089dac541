// Stand-in for the FarseerPhysics engine: a rigid body, in the game's units (meters, 64 pixels
// each). Filters, restitution and the sensor flag are kept on the body and apply to all its
// fixtures. Rotation is stored but never changes: bodies collide as axis-aligned boxes.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Dynamic
    }

    public sealed class Body
    {
        public BodyType BodyType = BodyType.Static;
        public bool IsSensor;
        public Vector2 Position;
        public float Rotation;
        public Vector2 LinearVelocity;
        public float Restitution;
        public float Friction = 0.2f;
        public bool FixedRotation;
        public bool IgnoreGravity;
        public Category CollisionCategories = Category.Cat1;
        public Category CollidesWith = Category.All;
        public object UserData;
        public List<Fixture> FixtureList = new List<Fixture>();

        /// <summary>Raised for each of this body's fixtures that begins to touch another.</summary>
        public event OnCollisionEventHandler OnCollision;

        internal Vector2 StepStartPosition;
        private readonly World world;
        private bool enabled = true;

        internal Body(World world, Vector2 position)
        {
            this.world = world;
            Position = position;
            StepStartPosition = position;
            world.Add(this);
        }

        public bool IsStatic
        {
            get { return BodyType == BodyType.Static; }
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        /// <summary>A disabled body neither moves nor touches anything; disabling it ends its contacts.</summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                if (!value)
                {
                    world.EndContacts(this);
                }
            }
        }

        public void ResetDynamics()
        {
            LinearVelocity = Vector2.Zero;
        }

        internal bool RaiseOnCollision(Fixture own, Fixture other, Contacts.Contact contact)
        {
            return World.Raise(OnCollision, own, other, contact);
        }
    }
}
