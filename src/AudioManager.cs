#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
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

			// One wave bank and one sound bank per category, next to the settings file. Without
			// audio hardware the first wave bank throws, and the catch below drops what was loaded.
			string folder = Path.GetDirectoryName(Settings);
			foreach (SoundCategory category in Enum.GetValues(typeof(SoundCategory)))
			{
				soundwaves[(int)category] = new WaveBank(engine, Path.Combine(folder, category + ".xwb"));
				sounds[(int)category] = new SoundBank(engine, Path.Combine(folder, category + ".xsb"));
			}
		}
		catch (NoAudioHardwareException)
		{
			// no audio support; songs are muted too, as they would need the same hardware
			engine = null;
			GameContext.IsMuted = true;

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

	/// <summary>
	/// Makes the single instance, reading the XACT settings file from the content folder, and
	/// adds it to the game's components.
	/// </summary>
	public static void Initialize(Game game, string settingsFile)
	{
		instance = new AudioManager(game, Path.Combine(game.Content.RootDirectory, settingsFile));
		game.Components.Add(instance);
	}
	#endregion

	#region Volume
	/// <summary>
	/// Sets the XACT category's volume from the game's settings.
	/// </summary>
	public static void ApplyVolume(SoundCategory category)
	{
		if (instance == null || instance.engine == null)
			return;

		float volume = category == SoundCategory.Music ? GameContext.MusicVolume : GameContext.EffectsVolume;
		instance.engine.GetCategory(category.ToString()).SetVolume(volume);
	}

	/// <summary>
	/// Applies the loaded music and effects volumes.
	/// </summary>
	public static void LoadPreferences()
	{
		ApplyVolume(SoundCategory.Music);
		ApplyVolume(SoundCategory.SFX);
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

	/// <summary>
	/// Plays a cue from the category's sound bank and keeps it in playingSFX until it stops.
	/// Silent without an audio engine.
	/// </summary>
	public static void PlaySound(SoundCategory category, string cueName)
	{
		if (instance == null || instance.engine == null)
			return;

		CueInstance state = freeSFX.Count > 0 ? freeSFX.Pop() : new CueInstance();
		state.Cue = instance.sounds[(int)category].GetCue(cueName);
		state.Position = Vector3.Zero;
		state.Velocity = Vector3.Zero;
		// 3D must be applied before Play, or Update may not apply it later.
		UpdateSFXPosition(state);
		state.Cue.Play();
		playingSFX.Add(state);
	}

	public static void Play(SoundCategory category, string cueName)
	{
		PlaySound(category, cueName);
	}

	/// <summary>
	/// Places the cue at its position relative to the listener.
	/// </summary>
	private static void UpdateSFXPosition(CueInstance state)
	{
		emitter.Position = state.Position;
		emitter.Velocity = state.Velocity;
		state.Cue.Apply3D(listener, emitter);
	}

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
				// Cues still playing are stopped and released before their banks and engine.
				foreach (CueInstance state in playingSFX)
				{
					state.Cue.Stop(AudioStopOptions.Immediate);
					state.Cue.Dispose();
				}
				playingSFX.Clear();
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
