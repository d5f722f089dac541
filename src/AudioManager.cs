#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
#endregion

/*	*
 *  The AudioManager manages all of the sound and music for the game.
 */
public sealed partial class AudioManager : GameComponent
{
	#region Fields
	// the audio engine
	AudioEngine engine;

	// the collection of all songs in the game
	Dictionary<int, SoundBank> sounds = new Dictionary<int, SoundBank>();
	Dictionary<int, WaveBank> soundwaves = new Dictionary<int, WaveBank>();

	#endregion

	#region Singleton Instance
	/// <summary>
	/// The single shared instance. The constructor is private.
	/// </summary>
	private static AudioManager instance = null;

	/// <summary>
	/// Private constructor to prevent multiple instances.
	/// </summary>
	private AudioManager(Game game, string Settings)
		: base(game)
	{
		try
		{
			// Without audio hardware engine stays null, and Update and Dispose skip it.
			engine = new AudioEngine(Settings);
		}
		catch (NoAudioHardwareException)
		{
			// no audio support
			engine = null;

			foreach (SoundBank bank in sounds.Values)
			{
				bank.Dispose();
			}
			foreach (WaveBank bank in soundwaves.Values)
			{
				bank.Dispose();
			}
		}
	}
	#endregion

	#region Sound Functions
	private static AudioListener listener = new AudioListener();
	private static AudioEmitter emitter = new AudioEmitter();

	private sealed class CueInstance
	{
		public Cue Cue;
		public Vector3 Position;
		public Vector3 Velocity;
	}

	/// <summary>
	/// Finished cue containers go to freeSFX for reuse.
	/// </summary>
	private static List<CueInstance> playingSFX = new List<CueInstance>();
	private static Stack<CueInstance> freeSFX = new Stack<CueInstance>();

	#endregion

	public override void Update(GameTime gameTime)
	{
		// Update sound effects
		int i = 0;
		CueInstance state;
		// i advances only when an entry is kept, because RemoveAt shifts the next entry into slot
		// i.
		while (i < playingSFX.Count)
		{
			state = playingSFX[i];
			if (state.Cue.IsStopped)
			{
				// The cue is disposed before its container is recycled.
				state.Cue.Dispose();
				freeSFX.Push(state);
				playingSFX.RemoveAt(i);
				continue;
			}
			UpdateSFXPosition(state);

			++i;
		}

		// Update sounds (music)
		// For safety, the list of sounds can only be changed after Engine.Update()
		if(engine != null)
			engine.Update();

		// Allow game logic to operate
		base.Update(gameTime);
	}

	#region Destructor
	protected override void Dispose(bool disposing)
	{
		try
		{
			if (disposing)
			{
				foreach (SoundBank bank in sounds.Values)
				{
					bank.Dispose();
				}
				foreach (WaveBank wave in soundwaves.Values)
				{
					wave.Dispose();
				}

				// delete lists
				soundwaves.Clear ();
				sounds.Clear();

				// The engine is disposed after its sound and wave banks.
				if (engine != null)
				{
					engine.Dispose();
					engine = null;
				}
			}
		}
		finally
		{
			// ALWAYS call the base class dispose
			base.Dispose(disposing);
		}
	}
	#endregion
}
