/*
 * Holds one high-score record and lists of such records, with three ways to move a record in and
 * out: a semicolon-separated save line (ToSaveString and TryParse), a network packet (WriteTo and
 * ReadFrom), and sort order through CompareTo. The display texts are built lazily from the numeric
 * fields and then cached. ScoreList adds a caption and a dirty flag to a plain List of entries.
 * The packet writer and reader must visit the fields in the same order, and ListIndex, which comes
 * last in both, is the only field either reader treats as optional.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

/// <summary>
/// Represents a single highscore with the appropriate values, and public variables
/// </summary>
public sealed class ScoreEntry : IComparable<ScoreEntry>
{
    public DateTime Timestamp;
    public string PlayerName;
    public long Score;
    public string Tag;
    public int Stage;
    public int Deaths;
    public long Duration;
    public int ListIndex;
    public string Notes;
    public string Label;
    public bool IsLocked;
    public bool IsCompleted;
    private string _scoreText;
    private string _stageText;
    private string _deathsText;
    private string _durationText;

    public ScoreEntry()
    {

    }

    /// <summary>
    /// Built from Score on the first call and cached, so a later change to Score is not shown until
    /// SetScoreText replaces the cache. Passing null to SetScoreText makes the next call rebuild
    /// it.
    /// </summary>
    public string ScoreText()
    {
        if (_scoreText == null)
        {
            _scoreText = Score.ToString();
        }
        return _scoreText;
    }
    public void SetScoreText(string value)
    {
        _scoreText = value;
    }
    /// <summary>
    /// Cached the same way as ScoreText; a Stage of 4 gives "4 hops".
    /// </summary>
    public string StageText()
    {
        if (_stageText == null)
        {
            _stageText = Stage.ToString() + " hops";
        }
        return _stageText;
    }
    public string DeathsText()
    {
        if (_deathsText == null)
        {
            _deathsText = Deaths.ToString();
        }
        return _deathsText;
    }
    public string DurationText()
    {
        if (_durationText == null)
        {
            // Duration is in ticks: 754000000 ticks prints as "00:01:15.4000000", and the first 8
            // characters keep "00:01:15".
            _durationText = new TimeSpan(Duration).ToString().Substring(0, 8);
        }
        return _durationText;
    }
    public void SetDurationText(string value)
    {
        _durationText = value;
    }
    public string ToSaveString()
    {
        // Semicolon separated fields; a ';' in the name or tag is written as ',' so that no later
        // field shifts when the text is parsed back.
        return string.Format("hs;{0};{1};{2};{3};{4};{5};{6};{7};{8}", Timestamp.Ticks, PlayerName.Replace(';', ','), Score, Tag.Replace(';', ','), Stage, Deaths, Duration, IsCompleted, ListIndex);
    }
    public bool TryParse(string line)
    {
        string[] fields;
        try
        {
            if (line == null)
            {
                return false;
            }
            // The "hs" prefix written by ToSaveString is skipped, so field 0 is the timestamp ticks.
            fields = (line.StartsWith("hs;") ? line.Substring(3) : line).Split(';');
            // Only the first 8 fields are required; ListIndex is optional.
            if (fields.Length < 8)
            {
                return false;
            }
            Timestamp = new DateTime(long.Parse(fields[0]));
            PlayerName = fields[1];
            Score = long.Parse(fields[2]);
            Tag = fields[3];
            Stage = int.Parse(fields[4]);
            Deaths = int.Parse(fields[5]);
            Duration = long.Parse(fields[6]);
            IsCompleted = bool.Parse(fields[7]);
            if (fields.Length > 8)
            {
                ListIndex = int.Parse(fields[8]);
            }
        }
        catch (Exception)
        {
            // Any parse failure, such as a non-numeric or non-boolean field, ends here. Fields
            // assigned before the failing one keep their new values, so a false result can leave
            // the entry partly overwritten.
            return false;
        }
        return true;
    }
    public bool WriteTo(PacketWriter writer)
    {
        try
        {
            // Name and tag are cut to 32 characters on the entry itself, not only on the wire, so
            // sending changes the caller's object.
            if (PlayerName.Length > 32)
            {
                PlayerName = PlayerName.Substring(0, 32);
            }
            if (Tag.Length > 32)
            {
                Tag = Tag.Substring(0, 32);
            }
            // This order must match ReadFrom field for field. A null name or tag throws above, and
            // the method then returns false.
            writer.Write(Timestamp.Ticks);
            writer.Write(PlayerName);
            writer.Write(Score);
            writer.Write(Tag);
            writer.Write(Stage);
            writer.Write(Deaths);
            writer.Write(Duration);
            writer.Write(IsCompleted);
            writer.Write(ListIndex);
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }
    public bool ReadFrom(PacketReader reader)
    {
        try
        {
            Timestamp = new DateTime(reader.ReadInt64());
            PlayerName = reader.ReadString();
            Score = reader.ReadInt64();
            Tag = reader.ReadString();
            Stage = reader.ReadInt32();
            Deaths = reader.ReadInt32();
            Duration = reader.ReadInt64();
            IsCompleted = reader.ReadBoolean();
            // ListIndex is optional on the wire; when it is missing, ListIndex keeps its previous
            // value.
            try
            {
                ListIndex = reader.ReadInt32();
            }
            catch { }
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Sorts the higher Score first. Equal scores fall back to PlayerName compared in reverse, then
    /// to the newer Timestamp first, and a null other sorts after this entry. Example: this has 300
    /// and other has 500, so the result is 1 and this entry goes after.
    /// </summary>
    public int CompareTo(ScoreEntry other)
    {
        if (other == null)
        {
            return -1;
        }
        if (other.Score > Score)
        {
            return 1;
        }
        else if (other.Score < Score)
        {
            return -1;
        }

        int nameOrder = other.PlayerName.CompareTo(PlayerName);
        if (nameOrder != 0)
        {
            return nameOrder;
        }

        if (other.Timestamp > Timestamp)
        {
            return 1;
        }
        else if (other.Timestamp < Timestamp)
        {
            return -1;
        }
        return 0;
    }
}

/// <summary>
/// Represents a list of highscores
/// </summary>
public sealed class ScoreList : List<ScoreEntry>
{
    private string _caption;
    /// <summary>
    /// The flag is only stored here; callers decide when to set and clear it.
    /// </summary>
    private bool _isDirty;

    public ScoreList()
    {

    }

    public string Caption()
    {
        return _caption;
    }

    public void SetCaption(string value)
    {
        _caption = value;
    }

    public bool IsDirty()
    {
        return _isDirty;
    }

    public void SetDirty(bool value)
    {
        _isDirty = value;
    }
}
