/*
 * Spawns a burst of particle entities into the current world. The constructor only stores the
 * burst's settings and a node that holds its position. Start then makes count particles of a type
 * looked up by name in Particle's namespace. Each particle gets the shared colours, life, floor
 * rule and fade, plus its own random speed offset and size. Each is added to MC.Curr.World at the
 * location of the node's position.
 */
using System;
using CocosSharp;
using Minecolony.Utils;

namespace Minecolony.Shared.Entities
{
	/// <summary>A burst of particles of one type, started from Node's position.</summary>
	public class Particles
	{
		readonly CCColor3B startColor, endColor;
		readonly int count;
		readonly CCPoint speed;
		readonly float minSize, maxSize, deviation, lifetime, fade;
		readonly bool diesOnFloor;
		readonly string particleType;

		public CCNode Node { get; private set; }
		/// <summary>
		/// Set this before Start, because each particle copies the value when it is made.
		/// </summary>
		public int ZOrder { get; set; }

		public Particles(CCPoint position, CCColor3B startColor, CCColor3B endColor, int count, CCPoint speed,
			float minSize, float maxSize, float deviation, float lifetime, bool diesOnFloor, float fade, string particleType)
		{
			Node = new CCNode { Position = position };
			this.startColor = startColor;
			this.endColor = endColor;
			this.count = count;
			this.speed = speed;
			this.minSize = minSize;
			this.maxSize = maxSize;
			this.deviation = deviation;
			this.lifetime = lifetime;
			this.diesOnFloor = diesOnFloor;
			this.fade = fade;
			this.particleType = particleType;
		}

		public void Start()
		{
			// Type.GetType with a namespace-qualified name and no assembly name looks only in the
			// calling assembly and the core library. If particleType names no type there, type is
			// null and CreateInstance throws. The type also needs a public parameterless
			// constructor.
			var type = Type.GetType(typeof(Particle).Namespace + "." + particleType);
			for (int i = 0; i < count; i++)
			{
				var particle = (Particle)Activator.CreateInstance(type);
				particle.StartColor = startColor;
				particle.EndColor = endColor;
				particle.Color = startColor;
				particle.InitialLife = lifetime;
				particle.DiesOnFloor = diesOnFloor;
				particle.Fade = fade;
				// Each axis gets its own offset in [-deviation, deviation]. For example, speed (0,
				// 50) with deviation 10 gives VelocityY between 40 and 60.
				particle.VelocityX = speed.X + CCRandom.GetRandomFloat(-deviation, deviation);
				particle.VelocityY = speed.Y + CCRandom.GetRandomFloat(-deviation, deviation);
				particle.Sprite.Scale = CCRandom.GetRandomFloat(minSize, maxSize);
				particle.Sprite.Color = startColor;
				particle.Node.Position = Node.Position;
				particle.Node.ZOrder = ZOrder;
				MC.Curr.World.AddEntity(particle, Location.GetLocX(Node.PositionX), Location.GetLocY(Node.PositionY), false, false);
			}
		}
	}
}
