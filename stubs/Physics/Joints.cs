// Stand-in for the FarseerPhysics engine: the Joints namespace, which the game names in a using
// line but whose types it never uses. This internal type only makes the namespace exist.
namespace FarseerPhysics.Dynamics.Joints
{
    internal static class NoJoints
    {
    }
}
