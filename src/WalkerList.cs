/*
 * Pools Walker objects that share one ParticleHub, so dropped bombs keep updating and drawing even
 * after the walker that dropped them is recycled. Spawning reuses the first inactive walker before
 * adding a new one. The list-wide update and draw run the hub before the active walkers.
 */
using FarseerPhysics.Dynamics;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;


internal sealed class WalkerList : List<Walker>
{
    private ParticleHub bombs;

    public WalkerList()
    {
        bombs = new ParticleHub();
    }

    public void SpawnWalker(float spawnHeight, bool spawnOnRight
        , float startDelay, Buttons dropButton, PlayerIndex controllingPlayer)
    {
        SpawnWalkerDetailed(spawnHeight, spawnOnRight, false, startDelay, dropButton, controllingPlayer);
    }

    public void SpawnWalkerDetailed(float spawnHeight, bool spawnOnRight
        , bool withoutBody, float startDelay,
        Buttons dropButton, PlayerIndex controllingPlayer)
    {
        Walker walker;
        for(int i = 0; i < Count; i++)
        {
            walker = this[i];
            // Reuse takes the first inactive entry, so the list grows only when every walker is
            // active.
            if (!walker.IsActive)
            {
                walker.Spawn(spawnHeight, spawnOnRight, withoutBody, startDelay, dropButton, controllingPlayer);
                return;
            }
        }

        Add(new Walker(bombs, spawnHeight, spawnOnRight, withoutBody, startDelay, dropButton, controllingPlayer));
    }

    /// <summary>
    /// Updates all active walkers; returns true when any of their gamepads is not connected
    /// </summary>
    public bool UpdateAll(float elapsedTime)
    {
        bombs.Update(elapsedTime);
        bool anyDisconnected = false;
        Walker walker;
        for (int i = 0; i < Count; i++)
        {
            walker = this[i];
            // The && skips Update for inactive walkers. The loop does not stop at the first
            // disconnected pad, so every active walker still updates.
            if (walker.IsActive && walker.Update(elapsedTime))
            {
                anyDisconnected = true;
            }
        }
        return anyDisconnected;
    }

    public void DrawAll(float elapsedTime)
    {
        bombs.Draw(elapsedTime);
        Walker walker;
        for (int i = 0; i < Count; i++)
        {
            walker = this[i];
            if (walker.IsActive)
            {
                walker.Draw(elapsedTime);
            }
        }
    }
}
