using FarseerPhysics.Dynamics;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;


/// <summary>
/// A pool of walkers: inactive entries are reused before new ones are added, and all share one
/// ParticleHub.
/// </summary>
internal sealed class WalkerList : List<Walker>
{
    private ParticleHub particleHub;

    public WalkerList()
    {
        particleHub = new ParticleHub();
    }

    public void SpawnWalker(float spawnHeight, bool spawnOnRight
        , float startDelay, Buttons tooruButton, PlayerIndex controllingPlayer)
    {
        SpawnWalkerDetailed(spawnHeight, spawnOnRight, false, startDelay, tooruButton, controllingPlayer);
    }

    public void SpawnWalkerDetailed(float spawnHeight, bool spawnOnRight
        , bool withoutBody, float startDelay,
        Buttons tooruButton, PlayerIndex controllingPlayer)
    {
        Walker currPlayer;
        for(int i = 0; i < Count; i++)
        {
            currPlayer = this[i];
            // Respawning reuses the existing body, so a walker created without a body stays
            // bodiless even when a body is asked for.
            if (!currPlayer.IsActive)
            {
                currPlayer.Spawn(spawnHeight, spawnOnRight, withoutBody, startDelay, tooruButton, controllingPlayer);
                return;
            }
        }

        Add(new Walker(particleHub, spawnHeight, spawnOnRight, withoutBody, startDelay, tooruButton, controllingPlayer));
    }

    /// <summary>
    /// Updates all active walkers; returns true when any of their gamepads is not connected
    /// </summary>
    public bool UpdateAll(float elapsedTime)
    {
        particleHub.Update(elapsedTime);
        bool anyDisconnected = false;
        Walker currPlayer;
        // Every active walker is updated even after a disconnect is found, so none of them skips a
        // frame.
        for (int i = 0; i < Count; i++)
        {
            currPlayer = this[i];
            if (currPlayer.IsActive && currPlayer.Update3(elapsedTime))
            {
                anyDisconnected = true;
            }
        }
        return anyDisconnected;
    }

    public void DrawAll(float elapsedTime)
    {
        particleHub.Draw(elapsedTime);
        Walker currPlayer;
        for (int i = 0; i < Count; i++)
        {
            currPlayer = this[i];
            if (currPlayer.IsActive)
            {
                currPlayer.Draw(elapsedTime);
            }
        }
    }
}
