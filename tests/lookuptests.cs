/*
 * Tests finding containers in a started manager by id, type, name and position, and hit-testing
 * points on the stage against holder boxes taken from the copied geometry file. Each hit test
 * reports a box as its largest x and y together with its lengths. The later tests edit the
 * geometry file to check that missing or empty entries are passed over.
 */
using System;
using CommonTypesParms;
using Xunit;

namespace ContainerManager.Tests
{
    //Looking up containers and hit-testing the stage.
    public class lookupTests : stageFolder
    {
        [Fact]
        public void ContainersAreLookedUpByIdTypeAndName ()
        {
            containerManager manager = StartManager ();
            // Weight is set on the cap object itself. The location returned by the out overload
            // then reports it, along with the cap radius of 4000.
            manager.AddCap (1, true, true, materialType.noTissue);
            ((Containers.Cap) manager.GetContainer (1, containerType.SlideCap)).WeightOn = true;
            containerLocation loc;
            Assert.True (manager.GetContainer (1, containerType.SlideCap, out loc));
            Assert.Equal (4000f, loc.radius);
            Assert.True (loc.WeightOn);

            manager.GetLCMContainer (2).Name = "Biopsy";
            // Slide 2 is found by name after it is renamed, and its location also carries the
            // slide offsets, such as the bottom offset of 20000.
            Assert.True (manager.GetContainer ("Biopsy", 0, containerType.LCMSlide, out loc));
            Assert.Equal (containerPosition.Unload2, loc.position);
            Assert.Equal (20000f, loc.slideOffsetBottom);

            Assert.True (manager.GetLCMContainer (3, out loc));
            Assert.Equal (90000f, loc.currentLocationX);
            Assert.Equal (5000f, loc.slideOffsetTop);
            // Slides 1 to 3 exist here. Id 4 gives false from the out overload, and id 0 gives
            // null from the plain one.
            Assert.False (manager.GetLCMContainer (4, out loc));
            Assert.Null (manager.GetLCMContainer (0));

            float x, y, height, width, radius;
            Assert.True (manager.GetCoordinates (containerType.OffloadContainer, 2, out x, out y, out height, out width, out radius));
            Assert.Equal (115000f, x);
            Assert.Equal (25000f, y);
            Assert.Equal (6000f, radius);
            // No QC container is loaded, so this lookup fails even though the file defines a QC2
            // location.
            Assert.False (manager.GetCoordinates (containerType.QCContainer, 1, out x, out y, out height, out width, out radius));
            // The out order here is x, y, width, height, unlike GetCoordinates, which gives height
            // before width.
            Assert.True (manager.GetSlideInfo (1, out x, out y, out width, out height));
            Assert.Equal (30000f, x);
            Assert.Equal (76000f, height);
            Assert.False (manager.GetSlideInfo (4, out x, out y, out width, out height));
        }

        [Fact]
        public void UnloadedCapIsNotFound ()
        {
            containerManager manager = StartManager ();
            manager.AddCap (1, true, true, materialType.noTissue);
            // After RemoveContainer the cap is not found by any of the three lookups, including
            // the name form with an empty name.
            manager.RemoveContainer (1, containerType.SlideCap, false);

            containerLocation loc;
            Assert.Null (manager.GetContainer (1, containerType.SlideCap));
            Assert.False (manager.GetContainer (1, containerType.SlideCap, out loc));
            Assert.False (manager.GetContainer ("", 1, containerType.SlideCap, out loc));
        }

        [Fact]
        public void CapRadiusOfLCMTissueFollowsTheActiveCap ()
        {
            containerManager manager = StartManager ();
            float radius = 0;
            // The radius is passed by reference. With no cap loaded, LCM tissue gives 4000; after
            // an LCM tissue cap is added, it gives 3000.
            manager.GetCapTypeRadius (materialType.LCMTissue, ref radius);
            Assert.Equal (4000f, radius);
            manager.AddCap (1, true, true, materialType.LCMTissue);
            manager.GetCapTypeRadius (materialType.LCMTissue, ref radius);
            Assert.Equal (3000f, radius);

            //No radius in the file for the material leaves the radius as it is.
            ReplaceInFile ("StageGeometries.xml", "<capRadius>\\s*<material>noTissue</material>.*?</capRadius>", "");
            radius = 1;
            manager.GetCapTypeRadius (materialType.noTissue, ref radius);
            Assert.Equal (1f, radius);
        }

        [Fact]
        public void LocationAtPointGivesTheBoxOfTheSpotOrSlideHit ()
        {
            containerManager manager = StartManager ();
            containerLocation loc;
            float xMax, lenX, yMax, lenY;
            // The box is given by its largest corner and its lengths. Offload 1 spans x 112000 to
            // 118000 and y 7000 to 13000, so 116000, 11000 falls inside it.
            Assert.True (manager.GetLocationAtPoint (116000, 11000, out loc, out xMax, out lenX, out yMax, out lenY));
            Assert.Equal (containerPosition.Offload1, loc.position);
            Assert.Equal (new float [] { 118000, 13000, 6000, 6000 }, new float [] { xMax, yMax, lenX, lenY });

            Assert.True (manager.GetLocationAtPoint (101000, 26000, out loc, out xMax, out lenX, out yMax, out lenY));
            Assert.Equal (containerPosition.Load2, loc.position);
            Assert.Equal (new float [] { 106000, 31000, 12000, 12000 }, new float [] { xMax, yMax, lenX, lenY });

            // Slide boxes are larger: Unload1 spans x 4000 to 30000 and y 4000 to 80000, which
            // holds 20000, 50000.
            Assert.True (manager.GetLocationAtPoint (20000, 50000, out loc, out xMax, out lenX, out yMax, out lenY));
            Assert.Equal (containerPosition.Unload1, loc.position);
            Assert.Equal (new float [] { 30000, 80000, 26000, 76000 }, new float [] { xMax, yMax, lenX, lenY });

            // For a point outside every box, the short overload returns false and a null location.
            // GetContainerAtPosition below instead returns a location of type None.
            Assert.False (manager.GetLocationAtPoint (2000, 2000, out loc));
            Assert.Null (loc);
        }

        [Fact]
        public void ContainerAndSlideAtPosition ()
        {
            containerManager manager = StartManager ();
            containerLocation loc;
            manager.GetContainerAtPosition (50000, 50000, out loc);
            Assert.Equal (containerPosition.Unload2, loc.position);
            manager.GetContainerAtPosition (100000, 10000, out loc);
            Assert.Equal (containerType.SlideCap, loc.type);
            Assert.Equal (containerPosition.Load1, loc.position);
            manager.GetContainerAtPosition (2000, 2000, out loc);
            Assert.Equal (containerType.None, loc.type);

            int slideID;
            // Slide 3 lies under 80000, 10000, while 95000, 10000 holds no slide, and that is
            // reported as id 0.
            manager.GetSlideIDAtPosition (80000, 10000, out slideID);
            Assert.Equal (3, slideID);
            manager.GetSlideIDAtPosition (95000, 10000, out slideID);
            Assert.Equal (0, slideID);
        }

        [Fact]
        public void PointCrossesRegionWhenItLeavesItsHolder ()
        {
            containerManager manager = StartManager ();
            // Leaving Unload1 for x 50000 or 95000 counts as crossing, while moving within Unload1
            // or within offload 1 does not. Reversing the second move gives false, so the result
            // depends on where the move starts.
            Assert.True (manager.PointCrossesRegion (20000, 50000, 50000, 50000));
            Assert.True (manager.PointCrossesRegion (20000, 50000, 95000, 50000));
            Assert.False (manager.PointCrossesRegion (20000, 50000, 25000, 70000));
            Assert.False (manager.PointCrossesRegion (116000, 11000, 117000, 12000));
            Assert.False (manager.PointCrossesRegion (95000, 50000, 20000, 50000));
        }

        [Fact]
        public void LocationsAreLookedUpByPosition ()
        {
            containerManager manager = StartManager ();
            containerLocation loc;
            Assert.True (manager.GetLocation (containerPosition.QC2, out loc));
            Assert.Equal (containerType.QCContainer, loc.type);
            Assert.Equal (130000f, loc.locationX);
            Assert.Equal (25000f, loc.locationY);

            Assert.True (manager.GetLocation ((int) containerPosition.Offload2, containerType.OffloadContainer, out loc));
            Assert.Equal (115000f, loc.locationX);
            // The int overload also checks the type, so asking for offload 2's position as a slide
            // cap fails and sets the location to null.
            Assert.False (manager.GetLocation ((int) containerPosition.Offload2, containerType.SlideCap, out loc));
            Assert.Null (loc);

            //An empty entry in the geometry file is passed over.
            ReplaceInFile ("StageGeometries.xml", "<containerLocation>.*?</containerLocation>",
                "<containerLocation xsi:nil=\"true\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />");
            manager = StartManager ();
            Assert.True (manager.GetLocation ((int) containerPosition.Offload2, containerType.OffloadContainer, out loc));
            manager.GetContainerAtPosition (50000, 50000, out loc);
            Assert.Equal (containerPosition.Unload2, loc.position);
        }
    }
}
