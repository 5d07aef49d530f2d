using System;

namespace CommonTypesParms
{
    //Material held by a slide or a cap.
    public enum materialType
    {
        noTissue,
        LCMTissue
    }

    //Kinds of container on the stage. LCMSlide is 1, the default slide type.
    public enum containerType
    {
        None,
        LCMSlide,
        Microlafinator,
        SlideCap,
        OffloadContainer,
        QCContainer,
        StageWell
    }

    //Positions on the stage. Each group is contiguous and in order, since callers add to its first member.
    public enum containerPosition
    {
        NoPos,
        Load1,
        Load2,
        Load3,
        Load4,
        Unload1,
        Unload2,
        Unload3,
        Offload1,
        Offload2,
        Offload3,
        Offload4,
        QC1,
        QC2,
        QC3,
        QC4,
        CameraWC
    }

    /// <summary>
    /// A location on the stage and the geometry of what stands there, in microns.
    /// Fields rather than properties, since callers pass them as out and ref.
    /// </summary>
    public class containerLocation
    {
        public string name;
        public string Annotation;
        public containerType type = containerType.None;
        public containerPosition position = containerPosition.NoPos;
        public float locationX;
        public float locationY;
        public float currentLocationX;
        public float currentLocationY;
        public float depth;
        public float height;
        public float width;
        public float radius;
        public float slideOffsetTop;
        public float slideOffsetBottom;
        public float slideOffsetLeft;
        public float slideOffsetRight;
        public bool WeightOn;

        //Copies every field into target, creating it when it is null.
        public void CopyContainer (ref containerLocation target)
        {
            if (target == null)
                target = new containerLocation ();

            target.name = name;
            target.Annotation = Annotation;
            target.type = type;
            target.position = position;
            target.locationX = locationX;
            target.locationY = locationY;
            target.currentLocationX = currentLocationX;
            target.currentLocationY = currentLocationY;
            target.depth = depth;
            target.height = height;
            target.width = width;
            target.radius = radius;
            target.slideOffsetTop = slideOffsetTop;
            target.slideOffsetBottom = slideOffsetBottom;
            target.slideOffsetLeft = slideOffsetLeft;
            target.slideOffsetRight = slideOffsetRight;
            target.WeightOn = WeightOn;
        }
    }
}
