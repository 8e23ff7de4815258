using System.Collections.Generic;

namespace Minecolony.ContentLoading.Animations
{
    /// <summary>
    /// One named animation whose frames come from repeated Frame child elements, with no wrapper.
    /// </summary>
    public class AnimationChainSave
    {
        #region Fields

        public string Name;

        // Initialized here so the list exists even when an animation has no frames
        [System.Xml.Serialization.XmlElementAttribute("Frame")]
        public List<AnimationFrameSave> Frames = new List<AnimationFrameSave>();

        #endregion
    }
}
