using System.Collections.Generic;
using Microsoft.Xna.Framework;

/// <summary>
/// A named list of Player objects: the bombs the walkers drop. Used bombs are reused before new
/// ones are added.
/// </summary>
internal sealed class ParticleHub : List<Player>
{
    public void Emit(Vector2 position, bool flipped)
    {
        // Reuses the first finished bomb; a new one, with its own physics body, is added only when
        // every bomb is still in play.
        foreach (Player item in this)
        {
            if (!item.IsCollected)
            {
                continue;
            }

            item.Reset(position, flipped);
            return;
        }

        Add(new Player(position, flipped));
    }

    public void Update(float elapsedTime)
    {
        foreach (Player item in this)
        {
            if (item.IsCollected)
            {
                continue;
            }

            item.Update(elapsedTime);
        }
    }

    public void Draw(float elapsedTime)
    {
        foreach (Player item in this)
        {
            if (item.IsCollected)
            {
                continue;
            }

            item.Draw(elapsedTime);
        }
    }
}
