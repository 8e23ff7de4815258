using Android.App;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Minecolony.ContentLoading
{
    /// <summary>
    /// Reads XML assets (such as the .achx animation files) into objects.
    /// </summary>
    public class XmlDeserializer
    {
        private static readonly Lazy<XmlDeserializer> self = new Lazy<XmlDeserializer>(() => new XmlDeserializer());

        public static XmlDeserializer Self
        {
            get
            {
                return self.Value;
            }
        }

        /// <summary>
        /// The activity whose assets are read; MainActivity sets it when it starts.
        /// </summary>
        public Activity Activity { get; set; }

        /// <summary>
        /// Opens the asset at fileName (for example "Content/Animations/playeranimations.achx")
        /// and reads it as a T with XmlSerializer.
        /// </summary>
        public T XmlDeserialize<T>(string fileName)
        {
            if (this.Activity == null)
            {
                throw new InvalidOperationException("XmlDeserializer.Activity must be set before reading " + fileName);
            }

            using (Stream stream = this.Activity.Assets.Open(fileName))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
