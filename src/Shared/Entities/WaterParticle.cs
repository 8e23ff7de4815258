namespace Minecolony.Shared.Entities
{
	/// <summary>A drop of a water splash.</summary>
	public class WaterParticle : Particle
	{
	}
}
