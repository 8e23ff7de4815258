/*
 * Holds the XML-loaded settings of one animation frame: its texture, how long it shows, texture
 * coordinates, offset, flips and hand position.
 */
namespace Minecolony.ContentLoading.Animations
{
    public class AnimationFrameSave
    {
        #region Fields

        public string TextureName;
        public float FrameLength;

        public float LeftCoordinate;
        /// <summary>
        /// Left and top default to 0 and right and bottom to 1, so a frame that leaves them unset
        /// spans 0 to 1 on both axes.
        /// </summary>
        public float RightCoordinate = 1;
        public float TopCoordinate;
        public float BottomCoordinate = 1;
        public float RelativeX;
        public float RelativeY;
        public bool FlipHorizontal { get; set; }
        public bool FlipVertical { get; set; }

        public int HandPositionX;
        public int HandPositionY;
        #endregion
    }
}
