// Stand-in for the FarseerPhysics engine: the world that steps its bodies. Dynamic bodies move
// by their velocity and by gravity (unless IgnoreGravity); fixtures collide as axis-aligned
// boxes swept over the step; OnCollision is raised when a touch begins; a static body that is
// no sensor stops a dynamic one, bouncing it by the larger restitution of the two.
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public sealed class World
    {
        // Slower hits than this (in meters per second) stop without bouncing, as in Box2D.
        private const float BounceThreshold = 1f;

        private readonly Vector2 gravity;
        private readonly List<Body> bodies = new List<Body>();
        // Fixture pairs that touched at the end of the last step, kept in body order.
        private HashSet<(Fixture, Fixture)> touching = new HashSet<(Fixture, Fixture)>();

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        internal void Add(Body body)
        {
            bodies.Add(body);
        }

        public void RemoveBody(Body body)
        {
            bodies.Remove(body);
            EndContacts(body);
        }

        /// <summary>Removes every body.</summary>
        public void Clear()
        {
            bodies.Clear();
            touching.Clear();
        }

        public void Step(float dt)
        {
            // Handlers may add bodies (sparks), so work on a copy of the list.
            Body[] all = bodies.ToArray();
            foreach (Body body in all)
            {
                body.StepStartPosition = body.Position;
                if (body.Enabled && body.BodyType == BodyType.Dynamic)
                {
                    if (!body.IgnoreGravity)
                    {
                        body.LinearVelocity += gravity * dt;
                    }
                    body.Position += body.LinearVelocity * dt;
                }
            }

            HashSet<(Fixture, Fixture)> now = new HashSet<(Fixture, Fixture)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    Body a = all[i], b = all[j];
                    if (!ShouldCollide(a, b))
                    {
                        continue;
                    }
                    foreach (Fixture fa in a.FixtureList)
                    {
                        foreach (Fixture fb in b.FixtureList)
                        {
                            // A handler may have disabled either body.
                            if (!a.Enabled || !b.Enabled || !Overlap(fa, fb))
                            {
                                continue;
                            }
                            if (!touching.Contains((fa, fb)) && !BeginContact(fa, fb))
                            {
                                // Cancelled: no response, and it is asked again next step.
                                continue;
                            }
                            now.Add((fa, fb));
                            if (a.IsSensor || b.IsSensor || !a.Enabled || !b.Enabled)
                            {
                                continue;
                            }
                            if (a.BodyType == BodyType.Static)
                            {
                                Stop(fb, fa);
                            }
                            else if (b.BodyType == BodyType.Static)
                            {
                                Stop(fa, fb);
                            }
                        }
                    }
                }
            }
            now.RemoveWhere(p => !p.Item1.Body.Enabled || !p.Item2.Body.Enabled);
            touching = now;
        }

        internal void EndContacts(Body body)
        {
            touching.RemoveWhere(p => p.Item1.Body == body || p.Item2.Body == body);
        }

        /// <summary>Calls every handler in the list; false if any of them returned false.</summary>
        internal static bool Raise(OnCollisionEventHandler handlers, Fixture own, Fixture other, Contact contact)
        {
            bool keep = true;
            if (handlers != null)
            {
                foreach (OnCollisionEventHandler handler in handlers.GetInvocationList())
                {
                    keep = handler(own, other, contact) && keep;
                }
            }
            return keep;
        }

        private static bool ShouldCollide(Body a, Body b)
        {
            return a.Enabled && b.Enabled
                && (a.BodyType == BodyType.Dynamic || b.BodyType == BodyType.Dynamic)
                && (a.CollisionCategories & b.CollidesWith) != 0
                && (b.CollisionCategories & a.CollidesWith) != 0;
        }

        /// <summary>Fixtures, then bodies, each handler getting its own fixture first.</summary>
        private static bool BeginContact(Fixture fa, Fixture fb)
        {
            Contact contact = new Contact();
            bool keep = Raise(fa.OnCollision, fa, fb, contact);
            keep = Raise(fb.OnCollision, fb, fa, contact) && keep;
            keep = fa.Body.RaiseOnCollision(fa, fb, contact) && keep;
            keep = fb.Body.RaiseOnCollision(fb, fa, contact) && keep;
            return keep;
        }

        /// <summary>The box a fixture covers over the step, from where its body started to where it is.</summary>
        private static void SweptBox(Fixture f, out Vector2 min, out Vector2 max)
        {
            Vector2 min0, max0;
            f.GetBox(f.Body.StepStartPosition, out min0, out max0);
            f.GetBox(f.Body.Position, out min, out max);
            min = Vector2.Min(min, min0);
            max = Vector2.Max(max, max0);
        }

        private static bool Overlap(Fixture fa, Fixture fb)
        {
            Vector2 minA, maxA, minB, maxB;
            SweptBox(fa, out minA, out maxA);
            SweptBox(fb, out minB, out maxB);
            return minA.X <= maxB.X && minB.X <= maxA.X && minA.Y <= maxB.Y && minB.Y <= maxA.Y;
        }

        /// <summary>Pushes the moving fixture's body out of the static fixture along the shallower axis.</summary>
        private static void Stop(Fixture moving, Fixture still)
        {
            Body body = moving.Body;
            Vector2 minM, maxM, minS, maxS;
            moving.GetBox(body.Position, out minM, out maxM);
            still.GetBox(still.Body.Position, out minS, out maxS);
            float restitution = Math.Max(body.Restitution, still.Body.Restitution);

            // Which side the body came from decides the way out, so a fast body is not pushed through.
            Vector2 minStart, maxStart;
            moving.GetBox(body.StepStartPosition, out minStart, out maxStart);
            float dirX = (minStart.X + maxStart.X) < (minS.X + maxS.X) ? -1 : 1;
            float dirY = (minStart.Y + maxStart.Y) < (minS.Y + maxS.Y) ? -1 : 1;
            float depthX = dirX < 0 ? maxM.X - minS.X : maxS.X - minM.X;
            float depthY = dirY < 0 ? maxM.Y - minS.Y : maxS.Y - minM.Y;
            if (depthX <= 0 || depthY <= 0)
            {
                return;
            }

            Vector2 velocity = body.LinearVelocity;
            if (depthY <= depthX)
            {
                body.Position.Y += dirY * depthY;
                velocity.Y = Bounce(velocity.Y, dirY, restitution);
            }
            else
            {
                body.Position.X += dirX * depthX;
                velocity.X = Bounce(velocity.X, dirX, restitution);
            }
            body.LinearVelocity = velocity;
        }

        /// <summary>The speed along the way out after the hit: reversed by the restitution, or zero when slow.</summary>
        private static float Bounce(float speed, float outward, float restitution)
        {
            if (speed * outward >= 0)
            {
                return speed;
            }
            return Math.Abs(speed) > BounceThreshold ? -speed * restitution : 0;
        }
    }
}
