using System;

namespace Containers
{
    /// <summary>
    /// A slide cap; containerManager.AddCap creates it late-bound.
    /// </summary>
    public class Cap : Container.container
    {
        private bool _WeightOn = false;

        public Cap ()
        {
            Type = CommonTypesParms.containerType.SlideCap;
        }

        public bool WeightOn
        {
            get
            {
                return _WeightOn;
            }
            set
            {
                _WeightOn = value;
            }
        }
    }

    /// <summary>
    /// An LCM slide, the default plugin of each slide slot.
    /// </summary>
    public class LCMSlide : Container.container
    {
        public LCMSlide ()
        {
            Type = CommonTypesParms.containerType.LCMSlide;
        }
    }

    /// <summary>
    /// A Microlafinator, which the container options file may name in a slide slot.
    /// </summary>
    public class Microlafinator : Container.container
    {
        public Microlafinator ()
        {
            Type = CommonTypesParms.containerType.Microlafinator;
        }
    }
}
