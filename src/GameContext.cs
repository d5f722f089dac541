/*
 * Holds the game's global settings in static fields, keeps a table of score entries, saves both
 * through SaveStorage, and trades entries with other players over network sessions. Entries are
 * stored per player name in entriesByPlayer. RebuildSortedEntries merges those lists, removes
 * duplicates and trims them into sortedEntries, and the copy and list-building methods read from
 * sortedEntries. Callers mostly set flags such as EntriesDirty or settingsSavePending, and Update
 * does the storage work on a later frame. Update then runs a timed network state machine that
 * finds, joins or creates a session and sends entries one per frame to each remote gamer. Nothing
 * in Update runs until LoadContent has set isReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml;
//Windows Live
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

/// <summary>
/// Sealed game component. The constructor stores itself in Instance, so the static members reach
/// whichever instance was constructed last.
/// </summary>
public sealed class GameContext : GameComponent
{
    public static PlayerIndex ActivePlayerIndex;
    public static bool IsSignedInOnline = false;
    /// <summary>
    /// Starts at 1280x720. ComputeScaledResolution overwrites it with the chosen width and a 16:9
    /// height.
    /// </summary>
    public static Point ReferenceResolution = new Point(1280, 720);
    public static Point ScaledBackBufferSize;
    public static bool IsTrialMode = false;
    /// <summary>
    /// The constructor resets this to 240 as well.
    /// </summary>
    public static float MaxFrameRate = 240f;
    public static float ResolutionScale = 1f;
    public static float WidthScale;
    public static float HeightScale;
    public static bool IsFullscreen = false;
    public static FloodedRenderEngine.Material SurfaceMaterial;
    public static bool IsMuted = false;
    public static bool IsVibrationEnabled = false;
    public static int IntSettingValue = 0;
    /// <summary>
    /// Only SetIntSettingValue keeps this text in step with IntSettingValue. Writing
    /// IntSettingValue directly leaves the text showing the old number.
    /// </summary>
    public static string IntSettingText = StringTable.ResolveString(488859887);
    public static float FloatSettingOffset = 0f;

    /// <summary>
    /// Private, so every write goes through SetWaveMultiplier. That method rounds the value to one
    /// decimal and rebuilds WaveMultiplierText.
    /// </summary>
    private static float waveMultiplier = 1f;
    public static string WaveMultiplierText = StringTable.ResolveString(488861501);

    /// <summary>
    /// A null device means there is no storage at all. In that case, and also when the device is
    /// disconnected, Update drops every pending storage flag without doing any IO.
    /// </summary>
    public StorageDevice SaveDevice;
    public string DataFolder;
    public string SaveFolder;
    public static bool IsInitialized;
    public static bool HasSettingsFile;
    /// <summary>
    /// Set by a deferred TrySaveSettings. It is cleared only after Update's storage pass writes the
    /// settings file successfully.
    /// </summary>
    bool settingsSavePending;
    /// <summary>
    /// Set by LoadContent when a device is given. It is cleared once a settings load returns true,
    /// either in LoadContent itself or in Update.
    /// </summary>
    bool settingsLoadPending;
    /// <summary>
    /// Static dirty flag for the entry table. When it is set and the device is connected, Update
    /// rebuilds sortedEntries and rewrites both score files. It is cleared after those writes.
    /// </summary>
    public static bool EntriesDirty;

    /// <summary>
    /// targetCounter is the value being counted toward. displayedCounter is the value on screen,
    /// and GetAnimatedCounterText moves it toward the target a step at a time.
    /// </summary>
    private static int targetCounter = 0;
    private static int displayedCounter = 0;
    private static string displayedCounterText = StringTable.ResolveString(488859887);
    public static bool IsLoadingComplete = true;
    public static bool IsSaveEnabled = true;
    private bool hasFileEntries;
    private bool hasNetworkEntries;
    public static string SaveTitle = StringTable.ResolveString(488861481);
    /// <summary>
    /// TargetLimit is the value written to the settings file. Loading puts the stored value into
    /// LoadedLimit, so a load never changes TargetLimit.
    /// </summary>
    public static int TargetLimit = 1001;
    public static int LoadedLimit = 1001;
    /// <summary>
    /// The settings file stores both volumes as whole percentages, so 0.5 is stored as 50.
    /// </summary>
    public static float MusicVolume = 0.5f;
    public static float EffectsVolume = 1f;
    public static float PlayTime;
    public static bool GameOver;
    public static bool GameStarted;
    public static bool IsPlayingOnWindows = true;
    public static bool IsPlayingOnXbox = false;
    public static float MessageTimer;
    public static Vector2 Level2DBoundaries = new Vector2(20f, 11.25f);
    private NetworkSessionProperties sessionProperties;
    private bool receivedEndMessage;
    private bool isJoiningSession;
    private bool isCreatingSession;
    private bool shouldEndSession;
    /// <summary>
    /// Counts the seconds a session has been open. Once it passes 300, shouldEndSession is set; the
    /// session actually ends once nothing is left to upload.
    /// </summary>
    private double sessionSeconds;
    /// <summary>
    /// Seconds left before the network stage of Update runs again. It counts down each frame. It is
    /// set to 15 between attempts, to 0 to poll an operation every frame, and to 1E+30 after a
    /// failure inside a running session.
    /// </summary>
    private float networkDelay = 1f;
    /// <summary>
    /// At most one async find, join or create runs at a time. isCreatingSession or isJoiningSession
    /// tells which End method completes it; when neither is set, it is a find.
    /// </summary>
    private IAsyncResult pendingNetworkOperation;
    private NetworkSession networkSession;

    /// <summary>
    /// One reader and one writer are reused for every packet, both received and sent.
    /// </summary>
    private PacketReader packetReader = new PacketReader();
    private PacketWriter packetWriter = new PacketWriter();

    public static GameContext Instance;

    /// <summary>
    /// For each remote gamer, the entries still to be sent. Update takes one entry from the end of
    /// each list every frame. An empty list sends the end byte and removes that gamer.
    /// </summary>
    private Dictionary<NetworkGamer, List<ScoreEntry>> pendingUploads = new Dictionary<NetworkGamer, List<ScoreEntry>>();
    /// <summary>
    /// Gamertags of the hosts whose sessions have been joined. Later finds skip these hosts. Once
    /// there are more than 9, Update creates a session instead of searching for one.
    /// </summary>
    private Dictionary<string, bool> knownHosts = new Dictionary<string, bool>();

    /// <summary>
    /// True from LoadContent until the saved score files have been read once, or until storage
    /// turns out to be missing.
    /// </summary>
    public static bool ScoreFilesToRead = true;
    /// <summary>
    /// Both arrays have length 1, so every loop over them runs only for index 0.
    /// </summary>
    private Dictionary<string, List<ScoreEntry>>[] entriesByPlayer = new Dictionary<string, List<ScoreEntry>>[1];
    private List<ScoreEntry>[] sortedEntries = new List<ScoreEntry>[1];

    public static string DefaultSettingText = StringTable.ResolveString(488861521);
    private IAsyncResult auxiliaryOperation;
    /// <summary>
    /// Set by ResetEntriesForLoading. While it is set, reads of the score files are skipped, so the
    /// cleared table is not refilled. The next write of the files clears it.
    /// </summary>
    private bool entriesResetPending;
    /// <summary>
    /// Gates both Update and TrySaveSettings. The end of LoadContent sets it, and ResetCollections
    /// clears it.
    /// </summary>
    private bool isReady;
    /// <summary>
    /// Invoked with the top sorted entry after each rebuild. It is changed only through the
    /// lock-free add and remove methods at the end of the class.
    /// </summary>
    private SceneEventHandler entriesChanged;

    public GameContext(Game game)
        : base(game)
    {
        Instance = this;
        isReady = false;
        // The trial state is read from Guide once, at construction.
        IsTrialMode = Guide.IsTrialMode;
        MaxFrameRate = 240f;
        // Runs once, filling slot 0 of each array.
        for (int index = 0; index < 1; index++)
        {
            sortedEntries[index] = new List<ScoreEntry>();
            entriesByPlayer[index] = new Dictionary<string, List<ScoreEntry>>();
            pendingUploads = new Dictionary<NetworkGamer, List<ScoreEntry>>();
            knownHosts = new Dictionary<string, bool>();
        }
    }

    public static int GetIntSettingValue()
    {
        return IntSettingValue;
    }

    /// <summary>
    /// The text is rebuilt only when the value actually changes. Setting the same number again does
    /// nothing.
    /// </summary>
    public static void SetIntSettingValue(int value)
    {
        if (value != IntSettingValue)
        {
            IntSettingValue = value;
            IntSettingText = IntSettingValue.ToString();
        }
    }

    public static float GetWaveMultiplier()
    {
        return waveMultiplier;
    }

    /// <summary>
    /// The changed-value test uses the unrounded input, so a value that rounds to the current
    /// multiplier still rebuilds the same text.
    /// </summary>
    public static void SetWaveMultiplier(float value)
    {
        if (value != waveMultiplier)
        {
            // Rounds through decimal to one place, using decimal.Round's default midpoint-to-even
            // rule: 2.37 becomes 2.4 and 1.25 becomes 1.2.
            waveMultiplier = (float)decimal.Round((decimal)value, 1);

            WaveMultiplierText = StringTable.ResolveString(488860067) + waveMultiplier.ToString(StringTable.ResolveString(488860122));
        }
    }

    /// <summary>
    /// A non-zero value only moves the target, and the displayed number then animates toward it.
    /// Zero snaps both counters and the text to 0 at once.
    /// </summary>
    public static void SetTargetCounterValue(int value)
    {
        targetCounter = value;

        if (value == 0)
        {
            targetCounter = 0;
            displayedCounter = targetCounter;
            displayedCounterText = displayedCounter.ToString();
        }
    }

    public static int GetTargetCounterValue()
    {
        return targetCounter;
    }

    /// <summary>
    /// The cast truncates, so a multiplier of 2.7 gives level 2.
    /// </summary>
    public static int GetLevel()
    {
        return (int)GetWaveMultiplier();
    }

    public static int RandomInt()
    {
        return MathHelper2.GetRandom().Next(0, 10);
    }

    /// <summary>
    /// Clearing isReady makes Update and TrySaveSettings do nothing until LoadContent runs again.
    /// The collections are replaced with new instances, not cleared in place.
    /// </summary>
    public void ResetCollections()
    {
        isReady = false;
        for (int index = 0; index < 1; index++)
        {
            sortedEntries[index] = new List<ScoreEntry>();
            entriesByPlayer[index] = new Dictionary<string, List<ScoreEntry>>();
            pendingUploads = new Dictionary<NetworkGamer, List<ScoreEntry>>();
            knownHosts = new Dictionary<string, bool>();
        }
    }

    public bool LoadSettingsFile(SaveStorage storage)
    {
        return LoadSettingsFileWithOptions(storage, false);
    }

    /// <summary>
    /// With a null storage it opens its own SaveStorage on SaveFolder and closes it afterwards. A
    /// storage passed in is left open for the caller. It returns true in every case that does not
    /// throw, including a missing file, so callers then clear settingsLoadPending.
    /// </summary>
    public bool LoadSettingsFileWithOptions(SaveStorage storage, bool option)
    {
        bool ownsStorage = true;
        if (storage == null)
        {
            storage = new SaveStorage(SaveFolder);
        }
        else
        {
            ownsStorage = false;
        }

        // The settings file sits under the storage's ContainerName, not directly under SaveFolder.
        string name = Path.Combine(storage.ContainerName, StringTable.ResolveString(488860112));
        if (storage.FileExists(name))
        {
            // Set as soon as the file exists, even if parsing it fails afterwards.
            HasSettingsFile = true;
            // Any read error, such as a missing element or non-integer text, is caught and
            // ignored. Fields assigned before the failure keep their new values.
            try
            {
                using Stream stream = storage.OpenFile(name, FileMode.Open);
                using XmlReader xmlReader = XmlReader.Create(stream);
                // The element order must match SaveSettingsFileWithOptions: an unnamed root, then
                // the limit, the music volume and the effects volume.
                xmlReader.ReadStartElement();
                xmlReader.ReadStartElement(StringTable.ResolveString(488860153));
                LoadedLimit = xmlReader.ReadContentAsInt();
                xmlReader.ReadEndElement();
                xmlReader.ReadStartElement(StringTable.ResolveString(488860131));
                // The stored percentage is scaled back down, so 50 gives 0.5.
                MusicVolume = xmlReader.ReadContentAsInt() * 0.01f;
                xmlReader.ReadEndElement();
                xmlReader.ReadStartElement(StringTable.ResolveString(488859665));
                EffectsVolume = xmlReader.ReadContentAsInt() * 0.01f;
                xmlReader.ReadEndElement();
                xmlReader.ReadEndElement();
                xmlReader.Close();
                stream.Close();
            }
            catch
            {
            }
        }
        else
        {
            HasSettingsFile = false;
        }
        // Only storage this method opened is closed here.
        if (ownsStorage)
        {
            storage.Close();
        }
        return true;
    }

    /// <summary>
    /// Reads the locked-score file into entriesByPlayer, marking every parsed entry IsLocked so the
    /// rebuild prefers it over duplicates. Update calls it right after reading the plain score
    /// file, using the same storage. It reads nothing while entriesResetPending is set.
    /// </summary>
    void LoadLockedEntries(SaveStorage storage)
    {
        string path = string.Empty;
        for (int index = 0; index < 1; index++)
        {
            if (index == 0)
            {
                path = Path.Combine(SaveFolder, StringTable.ResolveString(488859649));
            }
            else
            {
                path = Path.Combine(SaveFolder, StringTable.ResolveString(488859691) + index.ToString() + StringTable.ResolveString(488859737));
            }
            if (storage.FileExists(path))
            {
                if (!entriesResetPending)
                {
                    Stream stream = storage.OpenFile(path, FileMode.Open);
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        while (!streamReader.EndOfStream)
                        {
                            string line = streamReader.ReadLine();
                            // The writers end each file with an empty line, and reading stops
                            // there.
                            if (line == string.Empty)
                            {
                                break;
                            }
                            ScoreEntry entry = new ScoreEntry();
                            // Lines that fail TryParse are skipped without stopping the read.
                            if (entry.TryParse(line))
                            {
                                entry.IsLocked = true;
                                if (!entriesByPlayer[index].ContainsKey(entry.PlayerName))
                                {
                                    entriesByPlayer[index].Add(entry.PlayerName, new List<ScoreEntry>());
                                }
                                entriesByPlayer[index][entry.PlayerName].Add(entry);
                            }
                        }
                    }
                    stream.Close();
                }
            }
        }
    }

    public bool SaveSettingsFile(SaveStorage storage)
    {
        return SaveSettingsFileWithOptions(storage, false);
    }

    /// <summary>
    /// Deletes any existing settings file, then writes a new Unicode XML file containing a root
    /// element and three integer elements. Exceptions are not caught here: TrySaveSettings and
    /// Update wrap the calls. It returns true whenever it completes, and closes the storage only if
    /// it opened it itself.
    /// </summary>
    public bool SaveSettingsFileWithOptions(SaveStorage storage, bool option)
    {
        bool ownsStorage = true;
        if (storage == null)
        {
            storage = new SaveStorage(SaveFolder);
        }
        else
        {
            ownsStorage = false;
        }

        string name = Path.Combine(storage.ContainerName, StringTable.ResolveString(488860112));
        if (storage.FileExists(name))
        {
            storage.DeleteFile(name);
        }
        Stream stream = storage.CreateFile(name);
        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings()
        {
            Encoding = System.Text.Encoding.Unicode
        };
        XmlWriter xmlWriter = XmlWriter.Create(stream, xmlWriterSettings);
        xmlWriter.WriteStartElement(StringTable.ResolveString(488859734));
        xmlWriter.WriteStartElement(StringTable.ResolveString(488860153));
        // Writes TargetLimit. Reading the file back puts this value into LoadedLimit.
        xmlWriter.WriteValue(TargetLimit);
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement(StringTable.ResolveString(488860131));
        // The cast truncates, so 0.333 is stored as 33.
        xmlWriter.WriteValue((int)(MusicVolume * 100f));
        xmlWriter.WriteEndElement();
        xmlWriter.WriteStartElement(StringTable.ResolveString(488859665));
        xmlWriter.WriteValue((int)(EffectsVolume * 100f));
        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();
        xmlWriter.Close();
        stream.Close();
        if (ownsStorage)
        {
            storage.Close();
        }
        return true;
    }

    /// <summary>
    /// With saveNow true, the file is written at once through a storage opened just for this call.
    /// With false, the write is left to Update.
    /// </summary>
    public void RequestSettingsSave(bool saveNow)
    {
        TrySaveSettings(null, saveNow, false);
    }

    /// <summary>
    /// Does nothing until LoadContent has set isReady. A deferred call only sets the pending flag.
    /// An immediate call needs a connected device, and its failures are swallowed, leaving
    /// settingsSavePending as it was.
    /// </summary>
    public void TrySaveSettings(SaveStorage storage, bool saveNow, bool option)
    {
        if (!isReady)
        {
            return;
        }
        if (!saveNow)
        {
            settingsSavePending = true;
        }
        else
        {
            if (SaveDevice != null && SaveDevice.IsConnected)
            {
                try
                {
                    if (SaveSettingsFileWithOptions(storage, option))
                    {
                        settingsSavePending = false;
                    }
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Clamps the width to at least 1280 and derives a 16:9 height, ignoring the height argument.
    /// Input 1000 gives 1280x720 with ResolutionScale 1. Input 1920 gives 1920x1080,
    /// ResolutionScale 1.5 and WidthScale 1. HeightScale uses the width too, which matches
    /// height/1080 because the height is fixed at 0.5625 of the width.
    /// </summary>
    public static Point ComputeScaledResolution(int width, int height)
    {
        Point point;
        float referenceWidth = 1280f;
        width = Math.Max(width, 1280);
        // Multiplying by 0.5625 and casting truncates, so a width of 1366 gives a height of 768.
        point = new Point(width, (int)(width * 0.5625));
        ReferenceResolution = new Point(width, (int)(width * 0.5625));
        ResolutionScale = ReferenceResolution.X / referenceWidth;
        WidthScale = ReferenceResolution.X / 1920f;
        HeightScale = ReferenceResolution.X / 1920f;
        ScaledBackBufferSize = point;
        return point;
    }

    /// <summary>
    /// Meant to be called each frame. It moves displayedCounter toward the target by a step that
    /// depends on the gap, and Math.Max or Math.Min keeps it from overshooting. Tracing 0 toward
    /// 250: it climbs by 10 per call until it reaches 150, where the gap of 100 is no longer over
    /// 100. It then climbs by 2 per call, reaching 250 after 65 calls in all. The text is rebuilt
    /// only when the value changes.
    /// </summary>
    public static string GetAnimatedCounterText()
    {
        if (displayedCounter != GetTargetCounterValue())
        {
            if (displayedCounter > GetTargetCounterValue())
            {
                // Counting down, the step is 100 while the gap is over 200, 50 while it is over
                // 100, and 2 otherwise.
                if (GetTargetCounterValue() - displayedCounter < -200)
                {
                    displayedCounter = Math.Max(GetTargetCounterValue(), displayedCounter - 100);
                }
                else
                {
                    if (GetTargetCounterValue() - displayedCounter < -100)
                    {
                        displayedCounter = Math.Max(GetTargetCounterValue(), displayedCounter - 50);
                    }
                    else
                    {
                        displayedCounter = Math.Max(GetTargetCounterValue(), displayedCounter - 2);
                    }
                }
            }
            else
            {
                // Counting up, the step is 1000 while the gap is over 10000, then 100, 10 and
                // finally 2 as the gap shrinks.
                if (GetTargetCounterValue() - displayedCounter > 10000)
                {
                    displayedCounter = Math.Min(GetTargetCounterValue(), displayedCounter + 1000);
                }
                else
                {
                    if (GetTargetCounterValue() - displayedCounter > 1000)
                    {
                        displayedCounter = Math.Min(GetTargetCounterValue(), displayedCounter + 100);
                    }
                    else
                    {
                        if (GetTargetCounterValue() - displayedCounter > 100)
                        {
                            displayedCounter = Math.Min(GetTargetCounterValue(), displayedCounter + 10);
                        }
                        else
                        {
                            displayedCounter = Math.Min(GetTargetCounterValue(), displayedCounter + 2);
                        }
                    }
                }
            }
            displayedCounterText = displayedCounter.ToString();
        }
        return displayedCounterText;
    }

    /// <summary>
    /// Uses the gamertag of the gamer signed in at that index, or a default name from StringTable
    /// when nobody is signed in there. The entry counts as completed only if that gamer is signed
    /// in to Live.
    /// </summary>
    public void AddEntryForPlayer(PlayerIndex playerIndex, long score, string tag, int stage, int deaths, float seconds)
    {
        string gamertag = GameContext.GetGamertagForPlayer(playerIndex);
        bool isOnline = IsPlayerSignedInToLive(playerIndex);
        AddEntryInternal(isOnline, gamertag, score, tag, stage, deaths, seconds);
    }

    /// <summary>
    /// Entries added by name alone are never marked completed, so the network upload never sends
    /// them.
    /// </summary>
    public void AddEntryForTag(string playerName, long score, string tag, int stage, int deaths, float seconds)
    {
        AddEntryInternal(false, playerName, score, tag, stage, deaths, seconds);
    }

    /// <summary>
    /// Ignores names that are empty or whitespace only. Every new entry goes into list 0, is
    /// stamped with the local time and is locked, so it is written to the locked file. Setting
    /// EntriesDirty makes the next Update rebuild the table and save it.
    /// </summary>
    public void AddEntryInternal(bool isCompleted, string playerName, long score, string tag, int stage, int deaths, float seconds)
    {
        int listIndex = 0;


        if (playerName.Trim().Length == 0)
        {
            return;
        }
        List<ScoreEntry> list;
        if (!entriesByPlayer[listIndex].TryGetValue(playerName, out list))
        {
            list = new List<ScoreEntry>();
            entriesByPlayer[listIndex].Add(playerName, list);
        }
        ScoreEntry entry = new ScoreEntry()
        {
            PlayerName = playerName,
            Tag = tag,
            ListIndex = listIndex,
            Stage = stage,
            Deaths = deaths,
            Duration = TimeSpan.FromSeconds((double)seconds).Ticks,
            Score = score,
            Timestamp = DateTime.Now,
            IsLocked = true,
            IsCompleted = isCompleted
        };
        list.Add(entry);
        // A completed entry also marks the player's first list entry as completed. That can be a
        // different entry, depending on the list's current order.
        if (isCompleted)
        {
            list[0].IsCompleted = true;
        }
        EntriesDirty = true;
    }

    /// <summary>
    /// Returns the gamertag of the first signed-in gamer at that index, or the StringTable default
    /// when there is none.
    /// </summary>
    public static string GetGamertagForPlayer(PlayerIndex playerIndex)
    {
        string gamertag = StringTable.ResolveString(488859715);
        foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
        {
            if (signedInGamer.PlayerIndex != playerIndex)
            {
                continue;
            }
            gamertag = signedInGamer.Gamertag;
            break;
        }
        return gamertag;
    }

    public static bool IsPlayerSignedIn(PlayerIndex playerIndex)
    {
        foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
        {
            if (signedInGamer.PlayerIndex != playerIndex)
            {
                continue;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// A gamer signed in only locally gives false, the same as no gamer at all.
    /// </summary>
    public static bool IsPlayerSignedInToLive(PlayerIndex playerIndex)
    {
        foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
        {
            if (signedInGamer.PlayerIndex != playerIndex)
            {
                continue;
            }
            return signedInGamer.IsSignedInToLive;
        }
        return false;
    }

    public bool GetHasFileEntries()
    {
        return hasFileEntries;
    }

    public bool GetHasNetworkEntries()
    {
        return hasNetworkEntries;
    }

    /// <summary>
    /// Fills the caller's array with sortedEntries in rank order, sets the rest to null and returns
    /// the number copied. An array of 10 with 3 entries gives 3 filled slots, 7 nulls and a return
    /// of 3. Notes is written on the shared entry objects, so it changes them everywhere.
    /// </summary>
    public int CopyEntries(ScoreEntry[] entries)
    {
        int listIndex = 0;
        int length = Math.Min(entries.Length, sortedEntries[listIndex].Count);
        for (int position = 0; position != entries.Length; position++)
        {
            if (position >= length)
            {
                entries[position] = null;
            }
            else
            {
                entries[position] = sortedEntries[listIndex][position];
                entries[position].Notes = (position + 1).ToString();
            }
        }
        return length;
    }

    /// <summary>
    /// With lockedOnly, only locked entries are copied. Notes is the rank among locked entries.
    /// Label is the rank among completed entries, counted over every entry above it, locked or not.
    /// For sorted A (locked, completed), B (unlocked, completed), C (locked, completed): A gets
    /// Notes 1 and Label 1, B is skipped, and C gets Notes 2 and Label 3. Slots past the copied
    /// count are left untouched.
    /// </summary>
    public int CopyEntriesFiltered(ScoreEntry[] entries, bool lockedOnly)
    {
        int listIndex = 0;
        if (lockedOnly)
        {
            int copied = 0;
            int completed = 0;
            for (int position = 0; position != sortedEntries[listIndex].Count; position++)
            {
                if (sortedEntries[listIndex][position].IsLocked)
                {
                    entries[copied] = sortedEntries[listIndex][position];
                    entries[copied].Notes = (copied + 1).ToString();
                    if (position >= 200 || !sortedEntries[listIndex][position].IsCompleted)
                    {
                        entries[copied].Label = StringTable.ResolveString(488859755);
                    }
                    else
                    {
                        entries[copied].Label = (completed + 1).ToString();
                    }
                    copied++;
                }
                if (sortedEntries[listIndex][position].IsCompleted)
                {
                    completed++;
                }
                // The loop stops once the array is full.
                if (copied >= entries.Length)
                {
                    break;
                }
            }
            return copied;
        }
        return CopyEntries(entries);
    }

    /// <summary>
    /// Builds a new ScoreList from sortedEntries. With lockedOnly it numbers the locked entries as
    /// CopyEntriesFiltered does, but gives an empty label where that method uses a fixed string.
    /// Otherwise it lists only completed entries, labelled by their rank among them. The limit is
    /// checked after each position, so a maxCount of zero or less still lets the first entry be
    /// added.
    /// </summary>
    public ScoreList BuildEntryList(bool lockedOnly, int maxCount)
    {
        ScoreList scoreList = new ScoreList();
        int listIndex = 0;
        if (lockedOnly)
        {
            scoreList.SetCaption(StringTable.ResolveString(488859746));
            // Marks the list dirty only in the locked view; the completed-only view is marked
            // clean.
            scoreList.SetDirty(true);
            int added = 0;
            int completed = 0;
            for (int position = 0; position != sortedEntries[listIndex].Count; position++)
            {
                if (sortedEntries[listIndex][position].IsLocked)
                {
                    sortedEntries[listIndex][position].Notes = (added + 1).ToString();
                    if (position >= 200 || !sortedEntries[listIndex][position].IsCompleted)
                    {
                        sortedEntries[listIndex][position].Label = string.Empty;
                    }
                    else
                    {
                        sortedEntries[listIndex][position].Label = (completed + 1).ToString();
                    }
                    scoreList.Add(sortedEntries[listIndex][position]);
                    added++;
                }
                if (sortedEntries[listIndex][position].IsCompleted)
                {
                    completed++;
                }
                if (added >= maxCount)
                {
                    break;
                }
            }
        }
        else
        {
            scoreList.SetCaption(StringTable.ResolveString(488859787));
            scoreList.SetDirty(false);
            int added = 0;
            for (int position = 0; position != sortedEntries[listIndex].Count; position++)
            {
                if (sortedEntries[listIndex][position].IsCompleted)
                {
                    if (position >= 200 || !sortedEntries[listIndex][position].IsCompleted)
                    {
                        sortedEntries[listIndex][position].Label = string.Empty;
                    }
                    else
                    {
                        sortedEntries[listIndex][position].Label = (added + 1).ToString();
                    }
                    scoreList.Add(sortedEntries[listIndex][position]);
                    added++;
                }
                if (added >= maxCount)
                {
                    break;
                }
            }
        }
        return scoreList;
    }

    /// <summary>
    /// Copies the per-player list of the gamer signed in at that index, in its current order, which
    /// after a rebuild is sorted and capped at 11. An unknown name copies nothing and fills the
    /// array with nulls.
    /// </summary>
    public int CopyEntriesForPlayer(ScoreEntry[] entries, PlayerIndex playerIndex)
    {
        int listIndex = 0;
        string gamertag = GameContext.GetGamertagForPlayer(playerIndex);
        List<ScoreEntry> list;
        if (!entriesByPlayer[listIndex].TryGetValue(gamertag, out list))
        {
            list = new List<ScoreEntry>();
        }
        int count = Math.Min(entries.Length, list.Count);
        for (int i = 0; i != entries.Length; i++)
        {
            if (i >= count)
            {
                entries[i] = null;
            }
            else
            {
                entries[i] = list[i];
            }
        }
        return count;
    }

    public delegate bool ComponentPredicate<T>(T item);

    /// <summary>
    /// Returns the first item the predicate accepts, cast to GameComponent. It returns null when
    /// nothing matches or when the match is not a GameComponent.
    /// </summary>
    public static GameComponent FindComponent<T>(IEnumerable<T> items, ComponentPredicate<T> predicate) where T : class
    {
        foreach (T item in items)
        {
            if (!predicate(item))
            {
                continue;
            }
            return item as GameComponent;
        }
        return null;
    }

    /// <summary>
    /// Throws when Game.Components holds no GamerServicesComponent; the sign-in and session calls
    /// in this class depend on it.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        GamerServicesComponent gamerServicesComponent = GameContext.FindComponent<IGameComponent>(base.Game.Components, new ComponentPredicate<IGameComponent>(IsGamerServicesComponent)) as GamerServicesComponent;
        if (gamerServicesComponent == null)
        {
            throw new InvalidOperationException(StringTable.ResolveString(488859827));
        }
    }

    /// <summary>
    /// Clears every entry collection and flag, then stores the device. Without a device no score
    /// files are read; with one, a settings load is marked pending. It then tries to load the
    /// settings right away. isReady is set before the deferred save request, because
    /// TrySaveSettings ignores requests until isReady is true. The request makes the next connected
    /// Update write the current settings.
    /// </summary>
    public void LoadContent(ContentManager content, StorageDevice device)
    {
        knownHosts.Clear();
        for (int index = 0; index < entriesByPlayer.Length; index++)
        {
            entriesByPlayer[index].Clear();
        }
        for (int index = 0; index < sortedEntries.Length; index++)
        {
            sortedEntries[index].Clear();
        }
        EntriesDirty = false;
        hasFileEntries = false;
        hasNetworkEntries = false;
        ScoreFilesToRead = true;
        IsLoadingComplete = false;
        SaveDevice = device;
        if (device == null)
        {
            ScoreFilesToRead = false;
        }
        else
        {
            settingsLoadPending = true;
        }
        // Both folders are set to empty here, so every later path is relative to the storage root.
        SaveFolder = string.Empty;
        DataFolder = string.Empty;
        pendingUploads.Clear();
        IsLoadingComplete = true;
        SaveDevice = device;
        // Defaults are set before the load, so a missing file leaves the volumes at 1 and 0.5.
        EffectsVolume = 1f;
        MusicVolume = 0.5f;


        displayedCounter = 0;
        displayedCounterText = StringTable.ResolveString(488859887);
        IsInitialized = true;
        try
        {
            // If this throws, settingsLoadPending stays set. Update then retries the load when the
            // device is connected, or drops it when there is no device.
            SaveStorage storage = new SaveStorage(SaveFolder);
            if (LoadSettingsFile(storage))
            {
                settingsLoadPending = false;
            }
            storage.Close();
        }
        catch (Exception)
        {
        }
        isReady = true;
        RequestSettingsSave(false);
    }

    private static bool IsGamerServicesComponent(IGameComponent component)
    {
        return component is GamerServicesComponent;
    }

    /// <summary>
    /// Ends any async operation and disposes the session before the component goes away.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        EndNetworkOperations();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Disabling the component ends networking. The find step in Update checks Enabled, so nothing
    /// restarts while the component is disabled.
    /// </summary>
    protected override void OnEnabledChanged(object sender, EventArgs args)
    {
        base.OnEnabledChanged(sender, args);
        if (!base.Enabled)
        {
            EndNetworkOperations();
        }
    }

    /// <summary>
    /// Completes a pending async operation with the matching End method and ignores its errors,
    /// then disposes the session. networkDelay is left as it was.
    /// </summary>
    private void EndNetworkOperations()
    {
        if (pendingNetworkOperation != null)
        {
            try
            {
                if (isCreatingSession)
                {
                    NetworkSession.EndCreate(pendingNetworkOperation);
                }
                else
                {
                    if (!isJoiningSession)
                    {
                        NetworkSession.EndFind(pendingNetworkOperation);
                    }
                    else
                    {
                        NetworkSession.EndJoin(pendingNetworkOperation);
                    }
                }
            }
            catch (Exception)
            {
            }
            pendingNetworkOperation = null;
            isJoiningSession = false;
            isCreatingSession = false;
        }
        if (networkSession != null)
        {
            try
            {
                networkSession.Dispose();
            }
            catch (Exception)
            {
            }
            networkSession = null;
        }
    }

    /// <summary>
    /// Replaces the collections with empty ones. entriesResetPending makes Update skip both file
    /// reads, and EntriesDirty makes the next connected pass write empty files over the saved ones.
    /// That write clears the reset flag.
    /// </summary>
    public void ResetEntriesForLoading()
    {
        entriesResetPending = true;
        for (int index = 0; index < 1; index++)
        {
            sortedEntries[index] = new List<ScoreEntry>();
            entriesByPlayer[index] = new Dictionary<string, List<ScoreEntry>>();
        }
        EntriesDirty = true;
    }

    /// <summary>
    /// Removes entries stamped before the cutoff from the per-player lists. Only the lists change,
    /// not the dictionary, so enumerating the dictionary stays valid. sortedEntries is updated by
    /// the rebuild that EntriesDirty triggers.
    /// </summary>
    public void RemoveEntriesOlderThan(DateTime cutoff)
    {
        bool removed = false;
        for (int index = 0; index < 1; index++)
        {
            foreach (KeyValuePair<string, List<ScoreEntry>> keyValuePair in entriesByPlayer[index])
            {
                for (int position = 0, count = keyValuePair.Value.Count; position != count; position++)
                {
                    ScoreEntry entry = keyValuePair.Value[position];
                    if (entry.Timestamp >= cutoff)
                    {
                        continue;
                    }
                    // Stepping position and count back keeps the loop on the element that moved
                    // into this slot. For the list [old, new, old], this removes both old entries
                    // and keeps the new one.
                    keyValuePair.Value.RemoveAt(position);
                    position--;
                    count--;
                    removed = true;
                }
            }
        }
        if (removed)
        {
            EntriesDirty = true;
        }
    }

    /// <summary>
    /// Once ready, each frame runs three stages in order: the session timer, the storage pass for
    /// any pending flag, and, after networkDelay runs out, the network state machine followed by
    /// servicing the open session.
    /// </summary>
    public override void Update(GameTime gameTime)
    {
        if (!isReady)
        {
            return;
        }
        if (networkSession != null)
        {
            // With a session open, reaching 300 accumulated seconds marks it to end.
            sessionSeconds = sessionSeconds + gameTime.ElapsedGameTime.TotalSeconds;
            if (sessionSeconds > 300)
            {
                shouldEndSession = true;
            }
        }


        // Storage work runs while anything is pending. ScoreFilesToRead here means the saved score
        // files have not yet been read since LoadContent.
        if (ScoreFilesToRead || EntriesDirty || settingsSavePending || settingsLoadPending)
        {
            // With a disconnected device, any changes are only rebuilt in memory and every flag is
            // dropped. Nothing is retried until something sets a flag again.
            if (SaveDevice != null && !SaveDevice.IsConnected)
            {
                if (EntriesDirty)
                {
                    RebuildSortedEntries();
                }
                ScoreFilesToRead = false;
                settingsLoadPending = false;
                EntriesDirty = false;
                settingsSavePending = false;
            }
            if (SaveDevice == null)
            {
                if (EntriesDirty)
                {
                    RebuildSortedEntries();
                }
                ScoreFilesToRead = false;
                settingsLoadPending = false;
                EntriesDirty = false;
                settingsSavePending = false;
            }
            else
            {
                if (SaveDevice.IsConnected)
                {
                    try
                    {
                        // One storage is opened for the whole pass and closed at the end. If any
                        // step throws, the flags it had not yet cleared stay set, so the pass runs
                        // again next frame.
                        SaveStorage storage = new SaveStorage(SaveFolder);
                        try
                        {
                            if (settingsLoadPending)
                            {
                                if (LoadSettingsFile(storage))
                                {
                                    settingsLoadPending = false;
                                }
                            }
                            // The save waits while a load is pending, so a write never replaces a
                            // settings file that has not been read yet.
                            if (settingsSavePending && !settingsLoadPending)
                            {
                                if (SaveSettingsFile(storage))
                                {
                                    settingsSavePending = false;
                                }
                            }
                            if (ScoreFilesToRead || EntriesDirty)
                            {
                                if (SaveFolder != null)
                                {
                                    // The saved files are read once per LoadContent. Clearing
                                    // ScoreFilesToRead afterwards keeps later passes from merging
                                    // the same entries again.
                                    if (ScoreFilesToRead)
                                    {
                                        // Entries from the plain score file are not marked locked.
                                        // LoadLockedEntries then adds the locked copies, and the
                                        // rebuild keeps the locked one of any duplicate pair.
                                        string path = string.Empty;
                                        for (int index = 0; index < 1; index++)
                                        {
                                            if (index == 0)
                                            {
                                                path = Path.Combine(SaveFolder, StringTable.ResolveString(488859879));
                                            }
                                            else
                                            {
                                                path = Path.Combine(SaveFolder, StringTable.ResolveString(488861448) + index.ToString() + StringTable.ResolveString(488859737));
                                            }
                                            if (storage.FileExists(path))
                                            {
                                                if (!entriesResetPending)
                                                {
                                                    Stream stream = storage.OpenFile(path, FileMode.Open);
                                                    using (StreamReader streamReader = new StreamReader(stream))
                                                    {
                                                        while (!streamReader.EndOfStream)
                                                        {
                                                            string line = streamReader.ReadLine();
                                                            if (line == string.Empty)
                                                            {
                                                                break;
                                                            }
                                                            ScoreEntry entry = new ScoreEntry();
                                                            if (entry.TryParse(line))
                                                            {
                                                                if (!entriesByPlayer[index].ContainsKey(entry.PlayerName))
                                                                {
                                                                    entriesByPlayer[index].Add(entry.PlayerName, new List<ScoreEntry>());
                                                                }
                                                                entriesByPlayer[index][entry.PlayerName].Add(entry);
                                                            }
                                                        }
                                                    }
                                                    stream.Close();
                                                }
                                            }
                                        }
                                        LoadLockedEntries(storage);
                                        ScoreFilesToRead = false;
                                        // Set once the read has run, even if neither file existed.
                                        hasFileEntries = true;
                                    }
                                    // The rebuild runs after a first read and whenever entries are
                                    // dirty.
                                    RebuildSortedEntries();
                                    // The sorted file gets sortedEntries, locked or not, which is
                                    // at most 200 entries after the rebuild. The locked file gets
                                    // every locked entry from the per-player lists, at most 11 per
                                    // name. Each file ends with the empty line that the readers
                                    // stop at.
                                    if (EntriesDirty)
                                    {
                                        string savePath = string.Empty;
                                        for (int index = 0; index < 1; index++)
                                        {
                                            if (index == 0)
                                            {
                                                savePath = Path.Combine(SaveFolder, StringTable.ResolveString(488859879));
                                            }
                                            else
                                            {
                                                savePath = Path.Combine(SaveFolder, StringTable.ResolveString(488861448) + index.ToString() + StringTable.ResolveString(488859737));
                                            }
                                            Stream sortedStream = storage.CreateFile(savePath);
                                            using (StreamWriter streamWriter = new StreamWriter(sortedStream))
                                            {
                                                foreach (ScoreEntry entry in sortedEntries[index])
                                                {
                                                    string text = entry.ToSaveString();
                                                    // Entries whose save text is null or empty are left
                                                    // out of the file.
                                                    if (text == null)
                                                    {
                                                        continue;
                                                    }
                                                    if (!(text != string.Empty))
                                                    {
                                                        continue;
                                                    }
                                                    streamWriter.WriteLine(text);
                                                }
                                                streamWriter.WriteLine();
                                            }
                                            sortedStream.Close();
                                            if (index == 0)
                                            {
                                                savePath = Path.Combine(SaveFolder, StringTable.ResolveString(488859649));
                                            }
                                            else
                                            {
                                                savePath = Path.Combine(SaveFolder, StringTable.ResolveString(488859691) + index.ToString() + StringTable.ResolveString(488859737));
                                            }
                                            Stream lockedStream = storage.CreateFile(savePath);
                                            using (StreamWriter lockedWriter = new StreamWriter(lockedStream))
                                            {
                                                foreach (KeyValuePair<string, List<ScoreEntry>> playerEntries in entriesByPlayer[index])
                                                {
                                                    foreach (ScoreEntry entry in playerEntries.Value)
                                                    {
                                                        if (!entry.IsLocked)
                                                        {
                                                            continue;
                                                        }
                                                        string text = entry.ToSaveString();
                                                        if (text == null)
                                                        {
                                                            continue;
                                                        }
                                                        if (!(text != string.Empty))
                                                        {
                                                            continue;
                                                        }
                                                        lockedWriter.WriteLine(text);
                                                    }
                                                }
                                                lockedWriter.WriteLine();
                                            }
                                            lockedStream.Close();
                                        }
                                        EntriesDirty = false;
                                        entriesResetPending = false;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        storage.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        // networkDelay starts at 1, so the first network attempt comes about one second after
        // Update first runs.
        base.Update(gameTime);
        if (networkDelay > 0f)
        {
            networkDelay = networkDelay - (float)gameTime.ElapsedGameTime.TotalSeconds;
            return;
        }
        try
        {
            // Runs only when the component is enabled and has no session or pending operation. The
            // delay is set to 15 first, so if no signed-in gamer may use online sessions, the next
            // try comes 15 seconds later.
            if (Enabled && networkSession == null)
            {
                if (pendingNetworkOperation == null)
                {
                    networkDelay = 15f;
                    foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                    {
                        if (!signedInGamer.Privileges.AllowOnlineSessions)
                        {
                            continue;
                        }
                        NetworkSessionType networkSessionType = NetworkSessionType.PlayerMatch;
                        if (knownHosts.Count <= 9)
                        {
                            // Searches player matches for one local gamer. The create call asks
                            // for 1 local gamer, 31 gamers in total and no private slots.
                            pendingNetworkOperation = NetworkSession.BeginFind(networkSessionType, 1, sessionProperties, null, null);
                        }
                        else
                        {
                            pendingNetworkOperation = NetworkSession.BeginCreate(networkSessionType, 1, 31, 0, sessionProperties, null, null);
                            isCreatingSession = true;
                        }
                        // A value of 0 makes the next frames poll the operation for completion.
                        networkDelay = 0f;
                        break;
                    }
                }
            }
            if (pendingNetworkOperation != null)
            {
                if (pendingNetworkOperation.IsCompleted)
                {
                    // A finished join records the host in knownHosts, so later finds skip it. It
                    // then queues a copy of all local sorted entries for upload to the host and
                    // listens for the session ending.
                    if (isJoiningSession)
                    {
                        isJoiningSession = false;
                        networkSession = NetworkSession.EndJoin(pendingNetworkOperation);
                        pendingNetworkOperation = null;
                        knownHosts.Add(networkSession.Host.Gamertag, true);
                        List<ScoreEntry> list = new List<ScoreEntry>();
                        for (int index = 0; index < 1; index++)
                        {
                            list.AddRange(sortedEntries[index]);
                        }
                        pendingUploads.Add(networkSession.Host, list);
                        networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(OnSessionEnded);
                    }
                    else
                    {
                        // A finished create keeps the session open as host. OnGamerJoined queues
                        // uploads for each new gamer, and OnGamerLeft drops them.
                        if (isCreatingSession)
                        {
                            isCreatingSession = false;
                            networkSession = NetworkSession.EndCreate(pendingNetworkOperation);
                            pendingNetworkOperation = null;
                            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(OnGamerJoined);
                            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(OnGamerLeft);
                            networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(OnSessionEnded);
                        }
                        else
                        {
                            // After a find, it joins the first session whose host is not yet
                            // known. If there is none and there are local entries, it creates a
                            // session instead. Otherwise it waits 15 seconds.
                            networkDelay = 15f;
                            AvailableNetworkSessionCollection availableNetworkSessionCollection = NetworkSession.EndFind(pendingNetworkOperation);
                            pendingNetworkOperation = null;
                            foreach (AvailableNetworkSession availableNetworkSession in availableNetworkSessionCollection)
                            {
                                if (knownHosts.ContainsKey(availableNetworkSession.HostGamertag))
                                {
                                    continue;
                                }
                                isJoiningSession = true;
                                pendingNetworkOperation = NetworkSession.BeginJoin(availableNetworkSession, null, null);
                                networkDelay = 0f;
                                break;
                            }
                            bool hasEntries = false;
                            for (int index = 0; index < 1; index++)
                            {
                                if (sortedEntries[index].Count <= 0)
                                {
                                    continue;
                                }
                                hasEntries = true;
                            }
                            if (!isJoiningSession)
                            {
                                if (hasEntries)
                                {
                                    pendingNetworkOperation = NetworkSession.BeginCreate(NetworkSessionType.PlayerMatch, 1, 31, 0, sessionProperties, null, null);
                                    isCreatingSession = true;
                                    networkDelay = 0f;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any failure in this stage drops the operation and the session reference, then waits
            // 15 seconds before trying again.
            pendingNetworkOperation = null;
            networkSession = null;
            networkDelay = 15f;
        }
        if (networkSession != null)
        {
            try
            {
                // Update can raise SessionEnded, and OnSessionEnded sets networkSession to null,
                // which is why it is checked again below.
                networkSession.Update();
                if (networkSession != null)
                {
                    foreach (LocalNetworkGamer localNetworkGamer in networkSession.LocalGamers)
                    {
                        NetworkGamer sender = null;
                        while (localNetworkGamer.IsDataAvailable)
                        {
                            localNetworkGamer.ReceiveData(packetReader, out sender);
                            // The first byte gives the message type: 0 is the end of an upload, 1
                            // carries one entry, and any other value is an end message.
                            byte messageType = packetReader.ReadByte();
                            switch (messageType)
                            {
                                case 0:
                                    {
                                        // On an end-of-upload message, a non-host marks the
                                        // session to end and the host clears the mark.
                                        if (!networkSession.IsHost)
                                        {
                                            shouldEndSession = true;
                                        }
                                        else
                                        {
                                            shouldEndSession = false;
                                        }
                                        break;
                                    }
                                case 1:
                                    {
                                        ScoreEntry entry = new ScoreEntry();
                                        // ListIndex is used as an array index, so a value outside
                                        // entriesByPlayer is dropped along with entries that fail
                                        // to read or have no name. Received entries are not marked
                                        // locked, so the rebuild may drop them in favour of local
                                        // ones.
                                        if (entry.ReadFrom(packetReader) && entry.ListIndex >= 0 && entry.ListIndex < entriesByPlayer.Length && entry.PlayerName != null)
                                        {
                                            hasNetworkEntries = true;
                                            if (!entriesByPlayer[entry.ListIndex].ContainsKey(entry.PlayerName))
                                            {
                                                entriesByPlayer[entry.ListIndex].Add(entry.PlayerName, new List<ScoreEntry>());
                                            }
                                            entriesByPlayer[entry.ListIndex][entry.PlayerName].Add(entry);
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        receivedEndMessage = true;
                                        // Any other type sets receivedEndMessage; only non-hosts
                                        // then mark the session to end.
                                        shouldEndSession = !networkSession.IsHost;
                                        break;
                                    }
                            }
                        }
                    }
                    // The session ends only after nothing is left to upload, so queued sends go
                    // out first.
                    if (pendingUploads.Count <= 0)
                    {
                        if (shouldEndSession)
                        {
                            OnSessionEnded(null, null);
                        }
                    }
                    else
                    {
                        // Each frame, every gamer's list gives up its last entry. A completed
                        // entry is written with type byte 1 and sent reliably; an uncompleted one
                        // is dropped unsent. A list of three entries where the middle one is
                        // uncompleted sends the third, drops the second, sends the first, and on
                        // the fourth frame sends the end byte 0.
                        NetworkGamer finishedGamer = null;
                        foreach (KeyValuePair<NetworkGamer, List<ScoreEntry>> keyValuePair in pendingUploads)
                        {
                            if (keyValuePair.Value.Count == 0)
                            {
                                packetWriter.Write((byte)0);
                                // Every packet is sent from the first local gamer.
                                LocalNetworkGamer localSender = networkSession.LocalGamers[0];
                                localSender.SendData(packetWriter, SendDataOptions.ReliableInOrder, keyValuePair.Key);
                                finishedGamer = keyValuePair.Key;
                            }
                            else
                            {
                                if (keyValuePair.Value[keyValuePair.Value.Count - 1].IsCompleted)
                                {
                                    packetWriter.Write((byte)1);
                                    if (keyValuePair.Value[keyValuePair.Value.Count - 1].WriteTo(packetWriter))
                                    {
                                        LocalNetworkGamer localSender = networkSession.LocalGamers[0];
                                        localSender.SendData(packetWriter, SendDataOptions.Reliable, keyValuePair.Key);
                                    }
                                    else
                                    {
                                        packetWriter.Flush();
                                        // The type byte and partial entry are dropped, so they are not
                                        // sent ahead of the next packet.
                                        packetWriter.BaseStream.SetLength(0);
                                    }
                                }
                                // Entries are taken from the end, so each removal shifts nothing.
                                keyValuePair.Value.RemoveAt(keyValuePair.Value.Count - 1);
                            }
                        }
                        // The finished gamer is removed after the loop, because the dictionary
                        // cannot change while it is being enumerated.
                        if (finishedGamer != null)
                        {
                            pendingUploads.Remove(finishedGamer);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // After a failure in a running session, it is disposed and networking is switched
                // off; see the 1E+30 wait above.
                if (networkSession != null)
                {
                    networkSession.Dispose();
                }
                networkSession = null;
                networkDelay = 1E+30f;
            }
        }
    }

    /// <summary>
    /// Called by the SessionEnded event or directly from Update. With a session open, it resets the
    /// timer and end flag, disposes the session and rebuilds sortedEntries so received entries are
    /// merged. In every case it discards pending uploads and waits 15 seconds before the next find.
    /// </summary>
    private void OnSessionEnded(object sender, NetworkSessionEndedEventArgs args)
    {
        if (networkSession != null)
        {
            sessionSeconds = 0;
            shouldEndSession = false;
            networkSession.Dispose();
            networkSession = null;
            RebuildSortedEntries();
        }
        pendingUploads = new Dictionary<NetworkGamer, List<ScoreEntry>>();
        networkDelay = 15f;
    }

    /// <summary>
    /// Drops whatever was still queued for the departing gamer. It sets EntriesDirty so the next
    /// Update rebuilds and saves the table, including any received entries.
    /// </summary>
    private void OnGamerLeft(object sender, GamerLeftEventArgs args)
    {
        if (pendingUploads.ContainsKey(args.Gamer))
        {
            pendingUploads.Remove(args.Gamer);
        }
        EntriesDirty = true;
    }

    /// <summary>
    /// Turns off voice from each remote gamer for every local gamer. It then queues a copy of the
    /// sorted entries for every gamer except the first local one.
    /// </summary>
    private void OnGamerJoined(object sender, GamerJoinedEventArgs args)
    {
        if (!args.Gamer.IsLocal)
        {
            foreach (LocalNetworkGamer localNetworkGamer in networkSession.LocalGamers)
            {
                localNetworkGamer.EnableSendVoice(args.Gamer, false);
            }
        }
        if (args.Gamer == networkSession.LocalGamers[0])
        {
            return;
        }
        List<ScoreEntry> list = new List<ScoreEntry>();
        for (int index = 0; index < 1; index++)
        {
            list.InsertRange(0, sortedEntries[index]);
        }
        pendingUploads.Add(args.Gamer, list);
    }

    /// <summary>
    /// Works in two passes. Each player's list is sorted by ScoreEntry's own ordering, cleaned of
    /// near duplicates and capped at 11 entries. All those lists are then merged into
    /// sortedEntries, sorted, capped at 200 and cleaned again. Only neighbours in the sorted order
    /// are compared. Afterwards it updates hasNetworkEntries and raises entriesChanged with the
    /// first entry.
    /// </summary>
    private void RebuildSortedEntries()
    {
        for (int index = 0; index < 1; index++)
        {
            sortedEntries[index].Clear();

            foreach (KeyValuePair<string, List<ScoreEntry>> keyValuePair in entriesByPlayer[index])
            {
                if (keyValuePair.Value.Count > 0)
                {
                    keyValuePair.Value.Sort();
                    int position = 1;
                    int count = keyValuePair.Value.Count;
                    ScoreEntry previous = keyValuePair.Value[0];

                    while (position != count)
                    {
                        ScoreEntry current = keyValuePair.Value[position];
                        // Two entries with the same name, timestamp and score are one entry. The
                        // later copy is kept if it is locked; otherwise the earlier copy is kept.
                        if (current.PlayerName == previous.PlayerName && current.Timestamp == previous.Timestamp && current.Score == previous.Score)
                        {
                            if (current.IsLocked)
                            {
                                keyValuePair.Value.RemoveAt(position - 1);
                                previous = current;
                            }
                            else
                            {
                                keyValuePair.Value.RemoveAt(position);
                            }
                            position--;
                            count--;
                        }
                        else if (current.PlayerName == previous.PlayerName)
                        {
                            // With the same name and different scores, the lower score loses
                            // IsCompleted and is removed unless it is locked. For a previous entry
                            // of 300 that is unlocked and a current entry of 500 that is locked,
                            // the 300 is removed and the 500 becomes the new comparison point.
                            if (previous.Score < current.Score)
                            {
                                previous.IsCompleted = false;
                                if (!previous.IsLocked)
                                {
                                    keyValuePair.Value.RemoveAt(position - 1);
                                    position--;
                                    count--;
                                }
                                previous = current;
                            }
                            else if (previous.Score > current.Score)
                            {
                                current.IsCompleted = false;
                                if (!current.IsLocked)
                                {
                                    keyValuePair.Value.RemoveAt(position);
                                    position--;
                                    count--;
                                }
                                else
                                {
                                    previous = current;
                                }
                            }
                            else if (!previous.IsLocked)
                            {
                                keyValuePair.Value.RemoveAt(position - 1);
                                position--;
                                count--;
                                previous = current;
                            }
                            else if (!current.IsLocked)
                            {
                                keyValuePair.Value.RemoveAt(position);
                                position--;
                                count--;
                            }
                            else
                            {
                                previous = current;
                            }
                        }
                        else
                        {
                            previous = current;
                        }
                        position++;
                    }
                    // The cap is applied after duplicates are removed. Which 11 entries remain
                    // depends on the sort order.
                    if (keyValuePair.Value.Count > 11)
                    {
                        keyValuePair.Value.RemoveRange(11, keyValuePair.Value.Count - 11);
                    }
                }
                foreach (ScoreEntry value in keyValuePair.Value)
                {
                    sortedEntries[index].Add(value);
                }
            }
            if (sortedEntries[index].Count > 0)
            {
                sortedEntries[index].Sort();
                // The 200 cap is applied before the merged clean-up, so the list can end up with
                // fewer than 200 entries.
                if (sortedEntries[index].Count > 200)
                {
                    sortedEntries[index].RemoveRange(200, sortedEntries[index].Count - 200);
                }
                ScoreEntry previousEntry = sortedEntries[index][0];
                int position = 1;
                int count = sortedEntries[index].Count;

                // Runs the same neighbour rules as the per-player pass, now across names, so
                // entries of one player are compared only when they sit next to each other.
                while (position != count)
                {
                    ScoreEntry currentEntry = sortedEntries[index][position];
                    if (previousEntry.Score == currentEntry.Score && previousEntry.PlayerName == currentEntry.PlayerName && previousEntry.Timestamp == currentEntry.Timestamp)
                    {
                        if (currentEntry.IsLocked)
                        {
                            sortedEntries[index].RemoveAt(position - 1);
                            previousEntry = currentEntry;
                        }
                        else
                        {
                            sortedEntries[index].RemoveAt(position);
                        }
                        position--;
                        count--;
                    }
                    else if (currentEntry.PlayerName == previousEntry.PlayerName)
                    {
                        if (previousEntry.Score < currentEntry.Score)
                        {
                            previousEntry.IsCompleted = false;
                            if (!previousEntry.IsLocked)
                            {
                                sortedEntries[index].RemoveAt(position - 1);
                                position--;
                                count--;
                            }
                            previousEntry = currentEntry;
                        }
                        else if (previousEntry.Score > currentEntry.Score)
                        {
                            currentEntry.IsCompleted = false;
                            if (!currentEntry.IsLocked)
                            {
                                sortedEntries[index].RemoveAt(position);
                                position--;
                                count--;
                            }
                            else
                            {
                                previousEntry = currentEntry;
                            }
                        }
                        else if (!previousEntry.IsLocked)
                        {
                            sortedEntries[index].RemoveAt(position - 1);
                            previousEntry = currentEntry;
                            position--;
                            count--;
                        }
                        else if (!currentEntry.IsLocked)
                        {
                            sortedEntries[index].RemoveAt(position);
                            position--;
                            count--;
                        }
                        else
                        {
                            previousEntry = currentEntry;
                        }
                    }
                    else
                    {
                        previousEntry = currentEntry;
                    }
                    position++;
                }
            }
            // hasNetworkEntries reflects whether any session has been joined, not whether entries
            // were actually received.
            hasNetworkEntries = knownHosts.Count > 0;
            if (entriesChanged != null && sortedEntries[index].Count > 0)
            {
                entriesChanged(this, sortedEntries[index][0]);
            }
        }
    }

    /// <summary>
    /// A lock-free add. It combines the handler with the delegate it read, then swaps the result in
    /// only if the field still holds that delegate; if another thread changed the field in between,
    /// it retries.
    /// </summary>
    public void AddEntriesChangedHandler(SceneEventHandler handler)
    {
        SceneEventHandler current = entriesChanged;
        SceneEventHandler previous;
        do
        {
            previous = current;
            SceneEventHandler combined = (SceneEventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange<SceneEventHandler>(ref entriesChanged, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// The same compare-and-swap loop as the add. Removing a handler that is not registered leaves
    /// the delegate unchanged.
    /// </summary>
    public void RemoveEntriesChangedHandler(SceneEventHandler handler)
    {
        SceneEventHandler current = entriesChanged;
        SceneEventHandler previous;
        do
        {
            previous = current;
            SceneEventHandler remaining = (SceneEventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange<SceneEventHandler>(ref entriesChanged, remaining, previous);
        }
        while (current != previous);
    }
}
