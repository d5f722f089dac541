/*
 * Covers ScoreEntry's semicolon save string, its PacketWriter/PacketReader wire form and its
 * CompareTo order, then the list rules GameContext applies when it rebuilds its entries. Each list
 * test adds entries to a ContextScope and calls Rebuild, which sets the static dirty flag and runs
 * one frame. It then reads the result through BuildEntryList or CopyEntries. Entries returned by
 * BuildEntryList are edited in place, and the next Rebuild acts on those edits.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Xunit;

/// <summary>ScoreEntry's text and wire forms and its order, and the rules of the score lists.</summary>
[Collection("G2")]
public class RulesScoreTests
{
    /// <summary>
    /// Takes raw ticks for the timestamp so the order tests can set the final tie-break directly.
    /// The tag is fixed at "t".
    /// </summary>
    static ScoreEntry Entry(long score, string name = "P", long ticks = 5)
    {
        return new ScoreEntry { Score = score, PlayerName = name, Timestamp = new DateTime(ticks), Tag = "t" };
    }

    [Fact]
    public void ScoreEntry_SaveString_ParsesBack()
    {
        ScoreEntry saved = new ScoreEntry
        {
            Timestamp = new DateTime(2011, 5, 6, 7, 8, 9), PlayerName = "Ann", Score = 4321, Tag = "tag",
            Stage = 3, Deaths = 2, Duration = TimeSpan.FromSeconds(90.5).Ticks, IsCompleted = true, ListIndex = 0
        };
        ScoreEntry read = new ScoreEntry();

        Assert.True(read.TryParse(saved.ToSaveString()), "ToSaveString's text is not accepted by TryParse");
        Assert.Equal(saved.ToSaveString(), read.ToSaveString());
        // 90.5 seconds shows as "00:01:30", so the half second is dropped, not rounded.
        Assert.Equal("00:01:30", read.DurationText());
    }

    /// <summary>
    /// Eight fields are enough; a ninth goes to ListIndex. Seven fields, a non-numeric score or
    /// null are rejected.
    /// </summary>
    [Theory]
    [InlineData("10;Ann;300;t;4;2;99;True", true, 3)]
    [InlineData("10;Ann;300;t;4;2;99;False;7", true, 7)]
    [InlineData("10;Ann;300;t;4;2;99", false, 3)]
    [InlineData("10;Ann;many;t;4;2;99;True", false, 3)]
    [InlineData(null, false, 3)]
    public void ScoreEntry_TryParse_NeedsEightFieldsAndTakesBonusWhenGiven(string line, bool accepted, int bonus)
    {
        // ListIndex starts at 3 so the test can see whether a ninth field replaced it and that a
        // rejected line leaves it as it was.
        ScoreEntry entry = new ScoreEntry { ListIndex = 3 };

        Assert.Equal(accepted, entry.TryParse(line));
        Assert.Equal(bonus, entry.ListIndex);
        if (accepted)
        {
            // The fields are read in this order: timestamp ticks, name, score, tag, stage, deaths,
            // duration ticks, then the completed flag.
            Assert.Equal(new object[] { 10L, "Ann", 300L, "t", 4, 2, 99L }, new object[] { entry.Timestamp.Ticks, entry.PlayerName, entry.Score, entry.Tag, entry.Stage, entry.Deaths, entry.Duration });
            Assert.Equal(line.Contains("True"), entry.IsCompleted);
        }
    }

    [Fact]
    public void ScoreEntry_WriteTo_CutsNameAndTagTo32_AndReadsBack()
    {
        // The name (40 characters) and the tag (33) are both longer than the 32 that survive the
        // wire.
        ScoreEntry sent = Entry(77, new string('n', 40));
        sent.Tag = new string('t', 33);
        sent.ListIndex = 4;
        PacketWriter writer = new PacketWriter();
        PacketReader reader = new PacketReader();

        Assert.True(sent.WriteTo(writer));
        // Flush pushes the written bytes into the MemoryStream; they are then copied into the
        // reader's stream.
        writer.Flush();
        reader.BaseStream.Write(((MemoryStream)writer.BaseStream).ToArray());
        // Rewinds to the start, or ReadFrom would begin at the end of the copied bytes.
        reader.BaseStream.Position = 0;
        ScoreEntry received = new ScoreEntry();

        Assert.True(received.ReadFrom(reader));
        Assert.Equal(new string('n', 32), received.PlayerName);
        Assert.Equal(new string('t', 32), received.Tag);
        Assert.Equal(sent.ToSaveString(), received.ToSaveString());
    }

    [Theory]
    [InlineData(200, "P", 5, 100, "P", 5, -1)]   // higher score first
    [InlineData(100, "P", 5, 200, "P", 5, 1)]
    [InlineData(100, "B", 5, 100, "A", 5, -1)]   // same score: names in reverse order
    [InlineData(100, "A", 5, 100, "B", 5, 1)]
    [InlineData(100, "P", 9, 100, "P", 5, -1)]   // same name: newest first
    [InlineData(100, "P", 5, 100, "P", 5, 0)]
    public void ScoreEntry_CompareTo_OrdersByScoreThenNameDescendingThenNewest(long score, string name, long ticks, long otherScore, string otherName, long otherTicks, int expected)
    {
        // Only the sign is compared, so any negative value means this entry sorts first.
        Assert.Equal(expected, Math.Sign(Entry(score, name, ticks).CompareTo(Entry(otherScore, otherName, otherTicks))));
        // Any entry sorts before null.
        Assert.Equal(-1, Entry(score).CompareTo(null));
    }

    /// <summary>
    /// The same game seen twice (same player, time and score) is kept once, locked if either copy
    /// was locked.
    /// </summary>
    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void Rebuild_KeepsOneCopyOfTheSameGame_PreferringTheLockedOne(bool firstLocked, bool secondLocked)
    {
        using (ContextScope scope = new ContextScope())
        {
            scope.Context.AddEntryForTag("P", 100, "", 1, 0, 1f);
            // A different score lets both entries survive the first rebuild. 99 sorts below 100,
            // so both[1] is this one.
            scope.Context.AddEntryForTag("P", 99, "", 1, 0, 1f);
            scope.Rebuild();
            ScoreEntry[] both = scope.Context.BuildEntryList(true, 10).ToArray();
            // Turns the second entry into the same game as the first (same player, score and time)
            // before the next rebuild.
            both[1].Score = 100;
            both[1].Timestamp = both[0].Timestamp;
            both[0].IsLocked = firstLocked;
            both[1].IsLocked = secondLocked;

            scope.Rebuild();

            ScoreEntry[] kept = new ScoreEntry[4];
            // The array has room for four entries, so a count of 1 shows the copy was dropped, not
            // cut off.
            Assert.Equal(1, scope.Context.CopyEntries(kept));
            Assert.Equal(firstLocked || secondLocked, kept[0].IsLocked);
        }
    }

    [Fact]
    public void Rebuild_LowerScoreOfAPlayer_LosesCompleted_AndGoesOnceUnlocked()
    {
        using (ContextScope scope = new ContextScope())
        {
            scope.Context.AddEntryInternal(true, "P", 100, "", 1, 0, 1f);
            // A lower score of player P, so this is the entry that loses its completed flag.
            scope.Context.AddEntryInternal(true, "P", 50, "", 1, 0, 1f);
            scope.Context.AddEntryInternal(true, "Q", 70, "", 1, 0, 1f);
            scope.Rebuild();

            ScoreEntry[] entries = new ScoreEntry[4];
            Assert.Equal(3, scope.Context.CopyEntries(entries));
            Assert.Equal(new[] { 100L, 70, 50 }, entries.Take(3).Select(e => e.Score));
            Assert.Equal(new[] { true, true, false }, entries.Take(3).Select(e => e.IsCompleted));

            // Only an unlocked lower score is removed, so the rebuild below drops from three
            // entries to two.
            entries[2].IsLocked = false;
            scope.Rebuild();

            Assert.Equal(2, scope.Context.CopyEntries(entries));
        }
    }

    [Fact]
    public void Rebuild_KeepsElevenPerPlayer_AndTwoHundredInAll()
    {
        using (ContextScope scope = new ContextScope())
        {
            for (int score = 1; score <= 15; score++)
            {
                // P gets scores 1001 to 1015, fifteen entries.
                scope.Context.AddEntryForTag("P", 1000 + score, "", 1, 0, 1f);
            }
            for (int player = 1; player <= 250; player++)
            {
                // Players Q1 to Q250 score 1 to 250, one entry each.
                scope.Context.AddEntryForTag("Q" + player, player, "", 1, 0, 1f);
            }
            scope.Rebuild();

            ScoreList all = scope.Context.BuildEntryList(true, 1000);
            // P keeps its best eleven, 1015 down to 1005. 11 + 250 = 261 entries, cut to 200: P's
            // 11 plus Q's 189 best, 250 down to 62.
            Assert.Equal(200, all.Count);
            Assert.Equal(Enumerable.Range(1005, 11).Reverse().Select(s => (long)s), all.Where(e => e.PlayerName == "P").Select(e => e.Score));
            Assert.Equal(62, all.Min(e => e.Score));
        }
    }

    /// <summary>
    /// Board (locked) list: Notes ranks the locked entries, Label the completed ones counting every
    /// completed entry above. Shared list: completed entries only, ranked in Label.
    /// </summary>
    [Fact]
    public void BuildEntryList_AndCopyEntriesFiltered_RankAndLabel()
    {
        using (ContextScope scope = new ContextScope())
        {
            scope.Context.AddEntryInternal(true, "A", 300, "", 1, 0, 1f);
            scope.Context.AddEntryInternal(true, "X", 250, "", 1, 0, 1f);
            // B is added with false, so it is the entry left out of the shared list and given no
            // rank in Label.
            scope.Context.AddEntryInternal(false, "B", 200, "", 1, 0, 1f);
            scope.Context.AddEntryInternal(true, "C", 100, "", 1, 0, 1f);
            scope.Rebuild();
            // X stands for an entry received from another console: completed, not locked.
            scope.Context.BuildEntryList(true, 10)[1].IsLocked = false;

            ScoreList board = scope.Context.BuildEntryList(true, 10);
            Assert.True(board.IsDirty());
            Assert.Equal(StringTable.ResolveString(488859746), board.Caption());
            // Notes counts the locked entries A, B, C. Label counts completed entries, and X, now
            // unlocked, still takes rank 2, so C is 3.
            Assert.Equal(new[] { "A:1:1", "B:2:", "C:3:3" }, board.Select(e => e.PlayerName + ":" + e.Notes + ":" + e.Label));

            ScoreList shared = scope.Context.BuildEntryList(false, 10);
            Assert.False(shared.IsDirty());
            Assert.Equal(StringTable.ResolveString(488859787), shared.Caption());
            Assert.Equal(new[] { "A:1", "X:2", "C:3" }, shared.Select(e => e.PlayerName + ":" + e.Label));
            // The second argument caps the list, so only the top two completed entries come back.
            Assert.Equal(new[] { "A", "X" }, scope.Context.BuildEntryList(false, 2).Select(e => e.PlayerName));

            ScoreEntry kept = new ScoreEntry();
            // Every slot holds the same object, so any slot the copy did not write still holds
            // kept.
            ScoreEntry[] copy = { kept, kept, kept, kept, kept };
            Assert.Equal(3, scope.Context.CopyEntriesFiltered(copy, true));
            // In the copy, B's empty Label is replaced by a resolved string.
            Assert.Equal(new[] { "A:1:1", "B:2:" + StringTable.ResolveString(488859755), "C:3:3" }, copy.Take(3).Select(e => e.PlayerName + ":" + e.Notes + ":" + e.Label));
            // Three entries were copied, and slot 3 was left as it was.
            Assert.Same(kept, copy[3]);

            Assert.Equal(4, scope.Context.CopyEntriesFiltered(copy, false));
            // The unfiltered copy includes unlocked X, so Notes renumbers 1 to 4 in score order.
            Assert.Equal(new[] { "A:1", "X:2", "B:3", "C:4" }, copy.Take(4).Select(e => e.PlayerName + ":" + e.Notes));
            // Unlike the filtered copy, the slot after the last entry is set to null.
            Assert.Null(copy[4]);
        }
    }
}
