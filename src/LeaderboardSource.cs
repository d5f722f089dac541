using System.Collections.Generic;

/// <summary>
/// Score lists shown after the regular board on the high score screen.
/// </summary>
internal static class LeaderboardSource
{
    /// <summary>
    /// The shared list of completed entries, top ten, as GameContext builds it.
    /// </summary>
    public static List<ScoreList> GetScoreLists()
    {
        List<ScoreList> lists = new List<ScoreList>();
        lists.Add(GameContext.Instance.BuildEntryList(false, 10));
        return lists;
    }
}
