/// <summary>
/// Shared enums for sound categories, effect kinds and intro smoke sides, and a delegate taking a
/// game context and score entry.
/// </summary>
public enum SoundCategory
{
    SFX, Music
}

public enum EffectKind
{
    BombSmoke, BombExplosion,BombExplosion2,
    CarExplosion, CarExplosion2,
    ShipSmoke,
    StarFilled, StarThin, StarEmpty,
    MothershipExplosion, MothershipExplosion2
}

public enum IntroSmokeSide
{
    IntroSmokeLeft, IntroSmokeRight
}

public delegate void SceneEventHandler(GameContext context, ScoreEntry entry);
