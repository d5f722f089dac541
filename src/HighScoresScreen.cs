/*
 * Loads a top-ten board and further leaderboards on a worker thread, then draws each list as a
 * column of ranked rows. A share prompt is offered when the signed-in player appears on the first
 * list. LoadContent starts a thread that runs LoadEntries and then base.LoadContent, while the
 * main thread keeps calling Update and Draw. That thread writes scoreLists, playerScore and the
 * two textures, and HandleInput and Draw read them. HandleInput and Draw test the same share
 * condition, so the Y hint and the Y button always agree.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Displays the high score lists
/// </summary>
sealed class HighScoresScreen : GameScreen
{
    #region Properties

    /// <summary>All score lists shown on the screen</summary>
    private List<ScoreList> scoreLists;
    /// <summary>
    /// Icon drawn beside a caption when its list is not dirty, and at half size beside row labels.
    /// </summary>
    private Texture2D image;
    /// <summary>
    /// Texture drawn at half opacity as a row separator, and once rotated as a divider.
    /// </summary>
    private Texture2D arrow;
    /// <summary>
    /// Score of the signed-in player on the first list, or -1 when that player is not on it.
    /// </summary>
    private long playerScore = -1;

    #endregion

    #region Initialization

    /// <summary>
    /// Create the score list container and set the transition times.
    /// </summary>
    public HighScoresScreen()
        : base()
    {
        // The first list is the regular board; input, ranking and hint checks all index it as
        // scoreLists[0].
        scoreLists = new List<ScoreList>();
        playerScore = -1;

        SetTransitionOnTime(TimeSpan.FromSeconds(0.5));
        SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
    }

    /// <summary>
    /// Load the screen's content on a separate thread
    /// </summary>
    public override void LoadContent()
    {
        // Returns immediately. Loading and the base LoadContent call happen later on the new
        // thread.
        new Thread(LoadingThread).Start();
    }

    public override void UnloadContent()
    {
        image = null;
        arrow = null;
        base.UnloadContent();
    }

    public void LoadEntries()
    {
        image = GetScreenManager().GetContent().Load<Texture2D>(@"Gui/overlay_Achievements");
        arrow = GetScreenManager().GetContent().Load<Texture2D>(@"Gui/tutorialArrow");

        // Clearing first means repeated calls rebuild the lists instead of appending to them.
        scoreLists.Clear();

        //Load the regular Leaderboards
        ScoreList leaders = GameContext.Instance.BuildEntryList(true, 10);

        //Fill out any unused spots
        if (leaders.Count < 10)
        {
            // Padding always leaves exactly ten rows on the first list. With 7 real entries,
            // placeholders are added for i = 7, 8 and 9, with Notes "8", "9" and "10", score 0,
            // and IsLocked set.
            for (int i = leaders.Count; i < 10; i++)
            {
                ScoreEntry temporary = new ScoreEntry();
                temporary.Deaths = 0;
                temporary.Duration = 0;
                temporary.PlayerName = StringTable.ResolveString(488861254);
                temporary.Label = string.Empty;
                temporary.Notes = (i + 1).ToString();
                temporary.IsCompleted = false;
                temporary.IsLocked = true;
                temporary.Tag = string.Empty;
                temporary.Stage = 0;
                temporary.Score = 0;

                leaders.Add(temporary);
            }
        }
        scoreLists.Add(leaders);

        #region Additional Leaderboards

        // Extra leaderboards follow the padded board, so list j is drawn in column j.
        scoreLists.AddRange(LeaderboardSource.GetScoreLists());

        #endregion

        // Stays -1 when the signed-in gamertag is not in the top ten; any value not above zero
        // hides the share option.
        playerScore = -1;
        string gamertag = Gamer.SignedInGamers[GameContext.ActivePlayerIndex].Gamertag;
        // The search stops at the first entry whose PlayerName equals the gamertag.
        for (int i = 0; i < scoreLists[0].Count; i++)
        {
            if (scoreLists[0][i].PlayerName == gamertag)
            {
                playerScore = scoreLists[0][i].Score;
                break;
            }
        }
    }

    private void FinishLoading()
    {
        // Runs on the loading thread once the entries exist, so the base content step follows the
        // lists being filled.
        base.LoadContent();
    }

    /// <summary>
    /// Loads the score lists away from the main thread, so the main thread
    /// can keep drawing while this thread is doing its job.
    /// </summary>
    private void LoadingThread()
    {
        LoadEntries();
        FinishLoading();
    }

    #endregion

    #region Handle Input

    /// <summary>
    /// Leave the screen, or share the player's score.
    /// </summary>
    public override void HandleInput(InputState input)
    {
        base.HandleInput(input);

        // B or Back exits and returns early, so the share check never runs on the frame the screen
        // closes.
        if (input.IsNewButtonPress(Buttons.B, GameContext.ActivePlayerIndex) ||
            input.IsNewButtonPress(Buttons.Back, GameContext.ActivePlayerIndex))
        {
            ExitScreen();
            return;
        }

        // The share prompt needs a player who may communicate, a positive score and a non-zero
        // top score; Draw repeats the same test so the Y hint matches what input accepts.
        if (GetScreenManager().CanPlayerCommunicate(GameContext.ActivePlayerIndex) && playerScore > 0 && 
            scoreLists.Count > 0 && scoreLists[0].Count > 0 && scoreLists[0][0].Score > 0)
        {
            if (input.IsNewButtonPress(Buttons.Y, GameContext.ActivePlayerIndex))
            {
                // The resolved string is used as a format pattern, with the player's score filled
                // into its first placeholder.
                GetScreenManager().ShowMessageComposer(GameContext.ActivePlayerIndex, string.Format(StringTable.ResolveString(488859359), playerScore.ToString()));
            }
        }
    }

    #endregion

    #region Update

    /// <summary>
    /// Allows the game screen to run logic, such as updating the transition position.
    /// </summary>
    public override void Update(float elapsedTime, bool screenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(elapsedTime, screenHasFocus, coveredByOtherScreen);
    }

    #endregion

    #region Draw

    /// <summary>
    /// Draw the score lists and the button hints.
    /// </summary>
    public override void Draw(float elapsedTime)
    {
        base.Draw(elapsedTime);
        
        // Squaring eases the slide. A transition alpha of 0.5 gives 0.25, so slideY is -5, and at
        // 1 the lists sit 20 units higher.
        float alpha = (float)Math.Pow(TransitionAlpha(), 2d);
        float slideY = -alpha * 20f;

        float baseScale = 0.45f;
        float realScale = baseScale * GameContext.ResolutionScale;
        // Each list takes a 650-unit column: list 0 starts at x 100 and list 1 at x 750.
        float incrementX = 650f;

        for (int j = 0; j < scoreLists.Count; j++)
        {
            Color captionColor = Color.Red;
            float captionAlpha = TransitionAlpha();
            
            Vector2 namePosition = new Vector2(100f + incrementX * j, 80f + slideY);

            // Only clean lists get the caption icon. Their caption text is then pushed right by
            // the scaled icon width plus 5.
            if (!scoreLists[j].IsDirty())
            {
                DrawingManager.DrawOnHudLayer(
                    image, namePosition, null, new Color(captionColor.A, 255, 255) * captionAlpha,
                    0f, new Vector2(0f, 0f),
                    GameContext.ResolutionScale, SpriteEffects.None, 0f, 1);
                namePosition.X += image.Width * GameContext.ResolutionScale + 5f;
            }
            DrawingManager.DrawOnHudLayer(
                GetScreenManager().GetMainFont(), scoreLists[j].Caption(), namePosition, captionColor * captionAlpha, 0f, Vector2.Zero, realScale,
                SpriteEffects.None, 0f, 1);


            // Ten rows are laid out whatever the list size. Rows past Count draw only the
            // separator.
            for (int i = 0; i < 10; i++)
            {
                Color c = Color.Yellow;
                float a = TransitionAlpha();
                
                // Rows are 50 units apart, starting at 115 plus the slide offset.
                Vector2 rankPosition = new Vector2(100f + incrementX * j, 115 + (i * 50) + slideY);
                float origX = rankPosition.X;

                if (i < scoreLists[j].Count)
                {
                    ScoreEntry data = scoreLists[j][i];

                    // The rank number is drawn only for entries whose ScoreText is non-empty.
                    if (data.ScoreText().Length > 0)
                    {
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), (i + 1).ToString(), rankPosition, c * a, 0f, Vector2.Zero, realScale,
                            SpriteEffects.None, 0f, 1);
                    }

                    rankPosition.X += 10f;

                    // Both branches move x by 34 in total (15 + 19, or 34), so names line up
                    // whether or not a label icon is drawn. Names start 84 units past the row
                    // start.
                    if (scoreLists[j].IsDirty() && data.Label.Length > 0 && !GameContext.IsTrialMode)
                    {
                        rankPosition.X += 15f;

                        c = Color.White;
                        DrawingManager.DrawOnHudLayer(
                            image, rankPosition + new Vector2(0f, 8f * GameContext.ResolutionScale), null, c * a,
                            0f, Vector2.Zero,
                            GameContext.ResolutionScale * 0.5f, SpriteEffects.None, 0f, 1);
                        rankPosition.X += 19f;

                        c = Color.Red;
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), data.Label, rankPosition, c * a, 0f, Vector2.Zero, realScale,
                            SpriteEffects.None, 0f, 1);
                    }
                    else
                    {
                        rankPosition.X += 34f;
                    }
                    rankPosition.X += 40f;

                    //Draw the gamer name
                    c = Color.White;
                    string displayName = data.PlayerName;
                    // Names longer than 11 characters are cut only on scored rows. A 14-character
                    // name becomes its first 11 characters plus "...".
                    if (displayName.Length > 11 && data.ScoreText().Length > 0)
                    {
                        displayName = displayName.Substring(0, 11) + "...";
                    }
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), displayName, rankPosition, c * a, 0f, Vector2.Zero, realScale,
                        SpriteEffects.None, 0f, 1);
                    // The score is drawn 150 units after the name, and the stage 170 units after
                    // the score.
                    rankPosition.X += 150f;

                    //Draw the score number
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), data.ScoreText(), rankPosition, c * a, 0f,
                        Vector2.Zero, realScale, SpriteEffects.None, 0f, 1);
                    rankPosition.X += 170f;

                    //Draw the stage
                    if (data.ScoreText().Length > 0)
                    {
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), data.StageText(), rankPosition, c * a, 0f,
                            Vector2.Zero, realScale, SpriteEffects.None, 0f, 1);
                    }
                }

                // The separator sits 15 units above the row, 100 units left of the column start,
                // and a further 100 units left per column index (at x 0 for list 0 and x 550 for
                // list 1).
                rankPosition.X = origX - 100;
                rankPosition.Y -= 15f;
                // No separator is drawn above the first row. For the second list, none are drawn
                // when it holds a single entry with empty ScoreText.
                if (i > 0 && !(j == 1 && scoreLists[j].Count == 1 && scoreLists[j][0].ScoreText().Length == 0))
                {
                    DrawingManager.DrawOnHudLayer(
                        arrow, rankPosition - new Vector2(100f * j, 0f), null, Color.White * TransitionAlpha() * 0.5f,
                        0f, Vector2.Zero,
                        1f, SpriteEffects.None, 0f, 1);
                }
            }
            
            // The divider is rotated a quarter turn about its centre and narrowed to 0.75 along
            // its own x axis. It is drawn at the same fixed point on each pass of the list loop.
            DrawingManager.DrawOnHudLayer(
                arrow, new Vector2(640f, 340f), null, Color.White * TransitionAlpha() * 0.5f,
                (float)(Math.PI * 0.5), new Vector2(arrow.Width * 0.5f, arrow.Height * 0.5f),
                new Vector2(0.75f, 1f), SpriteEffects.None, 0f, 1);
        }

        Vector2 hintPosition = new Vector2(150f, GameContext.ReferenceResolution.Y - 100);
        DrawingManager.DrawOnHudLayer(GetScreenManager().CancelButtonTexture, hintPosition, null,
            Color.White * TransitionAlpha(), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
        string description = StringTable.ResolveString(488858344);
        hintPosition.X += GetScreenManager().CancelButtonTexture.Width * 0.5f + 10f;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), description, hintPosition, Color.White * TransitionAlpha(), 
            0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f, 1);

        // The share hint appears under the same condition that lets the Y button open the message
        // composer.
        if (GetScreenManager().CanPlayerCommunicate(GameContext.ActivePlayerIndex) && playerScore > 0 &&
            scoreLists.Count > 0 && scoreLists[0].Count > 0 && scoreLists[0][0].Score > 0)
        {
            hintPosition = new Vector2(800f, GameContext.ReferenceResolution.Y - 100);
            DrawingManager.DrawOnHudLayer(GetScreenManager().HighlightTexture, hintPosition, null,
                Color.White * TransitionAlpha(), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);

            description = StringTable.ResolveString(488858804);
            hintPosition.X += GetScreenManager().HighlightTexture.Width * 0.5f + 10f;
            DrawingManager.DrawOnHudLayer(GetScreenManager().GetMainFont(), description, hintPosition, Color.White * TransitionAlpha(),
                0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f, 1);
        }
    }

    #endregion
}
