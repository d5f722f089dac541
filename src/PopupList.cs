/*
 * Holds popups for reuse: Spawn restarts the first dead popup or adds a new one when all are
 * alive, so the list only grows, and UpdateAll and DrawAll skip dead entries. The nested enum
 * names the popup types that Popup switches on and uses as texture keys.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

sealed class PopupList : List<Popup>
{
    /// <summary>
    /// Popup type.
    /// </summary>
    public enum AudioCue
    {
        Ready,
        Go,
        Run
    }

    public PopupList() : base()
    {
    }

    public void Spawn(AudioCue aType)
    {
        foreach (Popup p in this)
        {
            if (!p.IsAlive)
            {
                p.Restart(aType);
                return;
            }
        }

        this.Add(new Popup(aType));
    }

    public void UpdateAll(float aSeconds)
    {
        foreach (Popup p in this)
            if (p.IsAlive)
                p.Advance(aSeconds);
    }

    public void DrawAll(float aSeconds)
    {
        foreach (Popup p in this)
            if (p.IsAlive)
                p.Draw(aSeconds);
    }
}
