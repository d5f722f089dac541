using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

/// <summary>
/// A GameContext made and loaded as TitleScreen does it (LoadContent with the chosen device, or
/// none), driven by its own Update. GameContext.Instance and the static entry flags are put back
/// afterwards, so a game running in another test keeps its own context.
/// </summary>
sealed class ContextScope : IDisposable
{
    public readonly GameContext Context;
    readonly GameContext previous = GameContext.Instance;

    public ContextScope(StorageDevice device = null)
    {
        // GameContext uses its Game only in Initialize, which these tests do not call.
        Context = new GameContext(null);
        Context.LoadContent(null, device);
    }

    /// <summary>One frame; a zero-length frame never starts the network search.</summary>
    public void Frame(double seconds = 0)
    {
        Context.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
    }

    /// <summary>Marks the entries changed, as adding or receiving one does, and runs a frame.</summary>
    public void Rebuild()
    {
        GameContext.EntriesDirty = true;
        Frame();
    }

    public void Dispose()
    {
        Context.Dispose();
        GameContext.Instance = previous;
        GameContext.EntriesDirty = false;
        GameContext.ScoreFilesToRead = true;
        GameContext.MusicVolume = 0.5f;
        GameContext.EffectsVolume = 1f;
        // Signed out without the SignedOut event, which would reach the handlers of earlier games.
        ((System.Collections.IList)GameDriver.Field(Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers, "list")).Clear();
    }
}

/// <summary>Points SAVE_DIR at a fresh folder for one test and removes it afterwards.</summary>
sealed class SaveDirScope : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "g2-save-" + Guid.NewGuid().ToString("N"));
    readonly string previous = Environment.GetEnvironmentVariable("SAVE_DIR");

    public SaveDirScope()
    {
        Environment.SetEnvironmentVariable("SAVE_DIR", Root);
    }

    /// <summary>The device the storage selector gives, as TitleScreen asks for it.</summary>
    public StorageDevice SelectDevice()
    {
        return StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null));
    }

    /// <summary>A file in the game's container (named by SaveTitle).</summary>
    public string FileInContainer(int nameId)
    {
        return Path.Combine(Root, GameContext.SaveTitle, StringTable.ResolveString(nameId));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SAVE_DIR", previous);
        if (Directory.Exists(Root))
        {
            Directory.Delete(Root, true);
        }
    }
}
