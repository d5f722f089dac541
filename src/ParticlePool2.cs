using System.Collections.Generic;

/// <summary>
/// Reusable pool of flame bullets sharing one particle pool
/// </summary>
sealed class ParticlePool2 : List<FlameBullet>
{
    /// <summary>
    /// Number of bullets currently in use
    /// </summary>
    public int ActiveCount;

    /// <summary>
    /// Particles shared by all bullets
    /// </summary>
    private ParticlePool particles;

    public ParticlePool2()
    {
        ActiveCount = 0;
        particles = new ParticlePool();
    }

    public void Spawn()
    {
        Spawn(false);
    }

    /// <summary>
    /// Reuses an inactive bullet or adds a new one
    /// </summary>
    public void Spawn(bool reverse)
    {
        // ActiveCount goes up straight away; UpdateParticles recounts it on the next update.
        ActiveCount++;
        // The first inactive bullet found is reused, so the list only grows when every bullet is
        // in use.
        foreach (FlameBullet bullet in this)
        {
            if (!bullet.IsActive)
            {
                bullet.Reset(reverse);
                return;
            }
        }
        Add(new FlameBullet(particles, reverse));
    }

    public void UpdateParticles(float deltaSeconds)
    {
        int activeBullets = 0;
        foreach (FlameBullet bullet in this)
        {
            if (bullet.IsActive)
            {
                bullet.Update(deltaSeconds);
                activeBullets++;
            }
        }
        // The count is rebuilt from the bullets' flags, correcting any drift caused by Spawn.
        ActiveCount = activeBullets;

        // Shared particles go on updating after their bullet is inactive, until they themselves
        // die.
        foreach (Particle particle in particles)
        {
            if (particle.IsAlive)
            {
                particle.Update(deltaSeconds);
            }
        }
    }

    public void DrawParticles(float deltaSeconds)
    {
        foreach (FlameBullet bullet in this)
        {
            if (bullet.IsActive)
            {
                bullet.Draw(deltaSeconds);
            }
        }

        foreach (Particle particle in particles)
        {
            if (particle.IsAlive)
            {
                particle.Draw(deltaSeconds);
            }
        }
    }
}
