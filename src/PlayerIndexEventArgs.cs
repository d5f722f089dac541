using System;
using Microsoft.Xna.Framework;

/// <summary>
/// Event arguments carrying the player index to the delegates.
/// </summary>
public sealed class PlayerIndexEventArgs : EventArgs
{
    /// <summary>
    /// PlayerIndex stored in event. Can be fetched with <see cref="GetPlayerIndex"/>
    /// </summary>
    PlayerIndex playerIndex;

    /// <summary>
    /// Constructor, package up the reference to the player index
    /// </summary>
    public PlayerIndexEventArgs(PlayerIndex index)
    {
        // Immutable once built; only a getter is exposed.
        playerIndex = index;
    }

    /// <summary>
    /// Returns the stored player index
    /// </summary>
    public PlayerIndex GetPlayerIndex ()
    {
        return playerIndex;
    }
}
