using MIConvexHull;

/// <summary>
/// A point handed to MIConvexHull when the AOEEngine wraps a cluster of areas of effect in a hull.
/// </summary>
public class HullVertex : IVertex
{
	public double[] Position { get; set; }
}

/// <summary>
/// A triangle of the hull MIConvexHull builds for the AOEEngine.
/// </summary>
public class Face : ConvexFace<HullVertex, Face>
{
}
