// Stand-in for the FarseerPhysics engine: its global settings, kept as plain static fields.
// The iteration counts are stored only; the stand-in's Step has no iterative solver.
namespace FarseerPhysics
{
    public static class Settings
    {
        public static bool EnableDiagnostics = true;
        public static int VelocityIterations = 8;
        public static int PositionIterations = 3;
    }
}
