// Stand-in for Microsoft.Xna.Framework.GamerServices.GamerServicesComponent (XNA gamer services):
// the component whose presence lets the game use Gamer, Guide and network sessions.
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
