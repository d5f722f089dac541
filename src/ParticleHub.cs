using System.Collections.Generic;

/// <summary>
/// A named list of Player objects. It adds no members to List&lt;Player&gt;.
/// </summary>
internal sealed class ParticleHub : List<Player>
{
}
