/*
 * Checks GameContext's static values: wave multiplier rounding, the animated score counter, the
 * scaled resolution, and the settings file round trip. Every test puts the statics it changes back
 * afterwards, since other tests in the same collection read them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>The wave multiplier, the score counter, the resolution and the settings file.</summary>
[Collection("G2")]
public class RulesValueTests
{
    [Theory]
    [InlineData(1.26f, 1.3f)]
    [InlineData(0.25f, 0.2f)]   // midpoints go to the even digit
    [InlineData(2.35f, 2.4f)]
    [InlineData(3.04f, 3f)]
    public void SetWaveMultiplier_RoundsToOneDecimal(float value, float expected)
    {
        try
        {
            GameContext.SetWaveMultiplier(value);
            Assert.Equal(expected, GameContext.GetWaveMultiplier());
            // The text must end with the value formatted with no decimals, "1" for 1.3.
            Assert.EndsWith(expected.ToString("0"), GameContext.WaveMultiplierText);
        }
        finally
        {
            // Restores the default, because the multiplier is static and other tests read it.
            GameContext.SetWaveMultiplier(1f);
        }
    }

    /// <summary>
    /// The shown score steps toward the target each frame, by 1000, 100, 10 or 2 going up and 100,
    /// 50 or 2 going down, by the size of the gap; a target of 0 is shown at once.
    /// </summary>
    [Theory]
    [InlineData(0, 250, "+10x15 +2x50")]
    [InlineData(0, 20000, "+1000x10 +100x90 +10x90 +2x50")]
    [InlineData(1000, 1, "-100x8 -50x2 -2x49 -1x1")]
    [InlineData(500, 0, "-500x1")]   // 0 is shown on the next frame
    public void AnimatedCounter_StepsByTheGap(int from, int to, string steps)
    {
        try
        {
            // A target of 0 is shown at once, so the counter starts each run from 0.
            GameContext.SetTargetCounterValue(0);
            GameContext.SetTargetCounterValue(from);
            // Each call moves the counter one frame, so this loop runs until it shows the start
            // value.
            while (GameContext.GetAnimatedCounterText() != from.ToString()) { }
            GameContext.SetTargetCounterValue(to);

            List<string> runs = new List<string>();
            int shown = from, last = 0, count = 0;
            // The 1000-frame cap ends the loop if the counter never reaches the target.
            for (int frame = 0; frame < 1000 && shown != to; frame++)
            {
                int next = int.Parse(GameContext.GetAnimatedCounterText());
                // Groups equal steps into runs. For 0 to 250: +10 fifteen times is 150, then +2
                // fifty times reaches 250.
                if (next - shown != last && count > 0)
                {
                    // The format prints a signed step and its count, as "-100x8".
                    runs.Add(string.Format("{0:+0;-0}x{1}", last, count));
                    count = 0;
                }
                last = next - shown;
                count++;
                shown = next;
            }
            if (count > 0)
            {
                runs.Add(string.Format("{0:+0;-0}x{1}", last, count));
            }

            Assert.Equal(steps, string.Join(" ", runs));
            // The last step may be smaller than the usual step: from 1000 to 1, the run of -2
            // stops at 2 and one step of -1 ends on 1.
            Assert.Equal(to.ToString(), GameContext.GetAnimatedCounterText());
        }
        finally
        {
            GameContext.SetTargetCounterValue(0);
        }
    }

    /// <summary>The width is at least 1280, the height 9/16 of it, the scale relative to 1280 wide.</summary>
    [Theory]
    [InlineData(1920, 1080, 1920, 1080, 1.5f, 1f)]
    [InlineData(1000, 500, 1280, 720, 1f, 0.6667f)]
    [InlineData(2560, 0, 2560, 1440, 2f, 1.3333f)]
    public void ComputeScaledResolution_KeepsSixteenByNineFromTheWidth(int width, int height, int x, int y, float scale, float widthScale)
    {
        try
        {
            // The height given is ignored: 2560 by 0 gives 1440. ResolutionScale is 2560/1280 = 2,
            // while WidthScale is 2560/1920 = 1.3333.
            Assert.Equal(new Microsoft.Xna.Framework.Point(x, y), GameContext.ComputeScaledResolution(width, height));
            Assert.Equal(new Microsoft.Xna.Framework.Point(x, y), GameContext.ReferenceResolution);
            Assert.Equal(GameContext.ReferenceResolution, GameContext.ScaledBackBufferSize);
            Assert.Equal(scale, GameContext.ResolutionScale, 4);
            Assert.Equal(widthScale, GameContext.WidthScale, 3);
        }
        finally
        {
            // Puts the resolution back to 1280 by 720 for later tests.
            GameContext.ComputeScaledResolution(1280, 720);
        }
    }

    /// <summary>Volumes are kept as whole percents (cut, not rounded); the limit comes back as LoadedLimit.</summary>
    [Theory]
    [InlineData(0.337f, 0.999f, 0.33f, 0.99f)]
    [InlineData(0f, 1f, 0f, 1f)]
    public void SettingsFile_RoundTrip_KeepsWholePercents(float music, float effects, float musicRead, float effectsRead)
    {
        using (SaveDirScope dir = new SaveDirScope())
        using (ContextScope scope = new ContextScope(dir.SelectDevice()))
        {
            int limit = GameContext.TargetLimit;
            try
            {
                // The saved TargetLimit comes back through LoadedLimit, not TargetLimit.
                GameContext.TargetLimit = 77;
                GameContext.MusicVolume = music;
                GameContext.EffectsVolume = effects;
                Assert.True(scope.Context.SaveSettingsFile(null));
                // Changes the volumes after saving, so the asserts only pass if loading sets them
                // back.
                GameContext.MusicVolume = GameContext.EffectsVolume = 0.5f;

                Assert.True(scope.Context.LoadSettingsFile(null));

                Assert.True(GameContext.HasSettingsFile);
                Assert.Equal(77, GameContext.LoadedLimit);
                Assert.Equal(musicRead, GameContext.MusicVolume, 4);
                Assert.Equal(effectsRead, GameContext.EffectsVolume, 4);
            }
            finally
            {
                GameContext.TargetLimit = limit;
                // Restores both limits, since loading changed LoadedLimit.
                GameContext.LoadedLimit = 1001;
            }
        }
    }

    /// <summary>A missing or unreadable settings file leaves the volumes as they were.</summary>
    [Theory]
    [InlineData(null, false)]
    [InlineData("not xml", true)]
    public void SettingsFile_MissingOrUnreadable_LeavesVolumes(string content, bool hasFile)
    {
        using (SaveDirScope dir = new SaveDirScope())
        using (ContextScope scope = new ContextScope(dir.SelectDevice()))
        {
            string path = dir.FileInContainer(488860112);
            // Starts from no file; File.Delete does not throw when the file is absent.
            File.Delete(path);
            if (content != null)
            {
                File.WriteAllText(path, content);
            }
            GameContext.MusicVolume = 0.2f;
            GameContext.EffectsVolume = 0.3f;

            // Loading still succeeds with a missing or unreadable file. HasSettingsFile is true
            // whenever the file exists, even if it can't be read.
            Assert.True(scope.Context.LoadSettingsFile(null));

            Assert.Equal(hasFile, GameContext.HasSettingsFile);
            Assert.Equal(new[] { 0.2f, 0.3f }, new[] { GameContext.MusicVolume, GameContext.EffectsVolume });
        }
    }
}
