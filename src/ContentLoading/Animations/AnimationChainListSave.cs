/*
 * An XML-serializable root that reads and writes a list of animation chains as repeated
 * AnimationChain elements under an AnimationChainArraySave element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Minecolony.ContentLoading.Animations
{
    [XmlTypeAttribute("AnimationChainArraySave")]
    public class AnimationChainListSave
    {
        [XmlElement("AnimationChain")]
        public List<AnimationChainSave> AnimationChains;
    }
}
