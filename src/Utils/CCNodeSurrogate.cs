using System.Runtime.Serialization;
using CocosSharp;

namespace Minecolony.Utils
{
	/// <summary>A bare CCNode is written as nothing and read back as a new node.</summary>
	public class CCNodeSurrogate : ISerializationSurrogate
	{
		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			return new CCNode();
		}
	}
}
