using System;
using Microsoft.Xna.Framework;

public static class MathHelper2
{
	/// <summary>
	/// All helpers here draw from this one generator.
	/// </summary>
	static Random randomizer = new Random();

	public static Random GetRandom()
	{
		return randomizer;
	}

	public static float NextFloat(float min, float max)
	{
		// Returns a value in [min, max), since NextDouble is in [0, 1).
		return min + (float)randomizer.NextDouble() * (max - min);
	}

	/// <summary>
	/// Creates a Vector2 of random direction but fixed magnitude.
	/// </summary>
	/// <returns>
	/// A new random-valued Vector2 of unit length.
	/// </returns>
	public static Vector2 RandomUnitVector()
	{
		float angle = NextFloat(0, MathHelper.Pi * 2);
		return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
	}

	/// <summary>
	/// Creates a Vector2 of random direction but fixed magnitude.
	/// </summary>
	/// <param name="min">starting angle in degrees</param>
	/// <param name="max">ending angle in degrees</param>
	public static Vector2 RandomDirectionBetween(float min, float max)
	{
		// Degrees are measured from straight up: 90° is subtracted, so 0° gives (0, -1) and 90°
		// gives (1, 0).
		float angle = NextFloat(MathHelper.ToRadians(min), MathHelper.ToRadians(max)) - MathHelper.PiOver2;
		return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
	}
}
