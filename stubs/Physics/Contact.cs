// Stand-in for the FarseerPhysics engine: the contact passed to collision handlers.
// The game only passes it along, so it carries nothing.
namespace FarseerPhysics.Dynamics.Contacts
{
    public sealed class Contact
    {
        internal Contact()
        {
        }
    }
}
