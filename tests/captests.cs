/*
 * Exercises containerManager through its cap operations: placing caps by position or by load
 * index, moving them the way the UI does, and removing them. The tests also cover the limit on the
 * number of containers, choosing and reporting the active cap, listing caps at QC, and adding
 * items to and resetting slides. Each test starts its own manager with StartManager, so no cap
 * state passes from one test to another.
 */
using System;
using System.Collections;
using CommonTypesParms;
using Xunit;

namespace ContainerManager.Tests
{
    //Placing, moving and removing caps, the active cap, and updating containers.
    public class capTests : stageFolder
    {
        //Moves cap id as the UI does: reads it, changes its position and sets it back.
        private void MoveCap (containerManager manager, int id, containerPosition position, float x, float y)
        {
            // The read, edit and write-back order matters, since the new position and current
            // location take effect only through SetContainer; later assertions read them back from
            // the manager.
            containerLocation loc;
            Assert.True (manager.GetContainer (id, containerType.SlideCap, out loc));
            loc.position = position;
            loc.currentLocationX = x;
            loc.currentLocationY = y;
            manager.SetContainer ("", id, containerType.SlideCap, loc);
        }

        [Fact]
        public void CapsArePlacedMovedAndRemoved ()
        {
            containerManager manager = StartManager ();
            // Placing by position gives the cap an ID equal to its load number, 3, the same number
            // container.Initialize derives from Load3. This lets GetContainer(3) find it, with the
            // coordinates and radius of a cap at Load3.
            Assert.True (manager.AddCap (containerPosition.Load3, materialType.noTissue));
            Container.container cap = manager.GetContainer (3, containerType.SlideCap);
            Assert.Equal (containerPosition.Load3, cap.Position);
            Assert.Equal (100000f, cap.PhysicalCoordinateX);
            Assert.Equal (40000f, cap.PhysicalCoordinateY);
            Assert.Equal (6000f, cap.Radius);

            // The index overload with its first flag set and its second clear moves the same cap
            // object to Offload3 and replaces its material. No new cap is made, and only the
            // current X moves to the offload spot.
            Assert.True (manager.AddCap (3, true, false, materialType.LCMTissue));
            Assert.Equal (containerPosition.Offload3, cap.Position);
            Assert.Equal (115000f, cap.currentLocationX);
            Assert.Equal (materialType.LCMTissue, cap.MaterialType);

            // Clearing the first flag takes the cap off the stage to NoPos, but it stays counted
            // and keeps its earlier material, ignoring the noTissue passed here.
            manager.AddCap (3, false, true, materialType.noTissue);
            Assert.Equal (containerPosition.NoPos, cap.Position);
            Assert.Equal (materialType.LCMTissue, cap.MaterialType);
            Assert.Equal (1, manager.GetNumberContainers (containerType.SlideCap));

            // Setting both flags brings it back to Load3, and its current location returns to the
            // load spot.
            manager.AddCap (3, true, true, materialType.LCMTissue);
            Assert.Equal (containerPosition.Load3, cap.Position);
            Assert.Equal (100000f, cap.currentLocationX);
            // Removal with the flag set resets the material of the cap object the test still
            // holds.
            manager.RemoveContainer (3, containerType.SlideCap, true);
            Assert.Equal (materialType.noTissue, cap.MaterialType);
        }

        [Fact]
        public void NewCapOnAnOffloadSpotTakesThatSpotsCoordinates ()
        {
            containerManager manager = StartManager ();
            manager.AddCap (2, true, false, materialType.noTissue);

            containerLocation loc;
            Assert.True (manager.GetContainer (2, containerType.SlideCap, out loc));
            Assert.Equal (containerPosition.Offload2, loc.position);
            // locationX stays at the load coordinate while the current location is the offload
            // spot; 99 is what the manager reports when no cap is active.
            Assert.Equal (100000f, loc.locationX);
            Assert.Equal (115000f, loc.currentLocationX);
            Assert.Equal (25000f, loc.currentLocationY);
            Assert.Equal (99, manager.GetActiveCapIndex ());
        }

        [Fact]
        public void NoMoreThanFifteenContainers ()
        {
            containerManager manager = StartManager ();
            // i % 4 cycles through Load1 to Load4 twice, so eight caps join the 3 slides and 4
            // offload containers the manager starts with, making 15, and a ninth cap is refused.
            for (int i=0; i<8; i++)
                Assert.True (manager.AddCap (containerPosition.Load1 + i % 4, materialType.noTissue));
            Assert.False (manager.AddCap (containerPosition.Load1, materialType.noTissue));
            Assert.Equal (15, manager.GetNumberOfContainers ());
        }

        [Fact]
        public void ActiveCapIsTheLowestOnALoadPositionUntilItIsOnASlide ()
        {
            containerManager manager = StartManager ();
            manager.AddCap (3, true, true, materialType.noTissue);
            manager.AddCap (2, true, true, materialType.noTissue);
            int active;
            // Active indexes are one below the cap number. With caps 3 and 2 on load positions,
            // the lowest, cap 2, gives 1, and caps 1 and 2 give 0 in a later test.
            Assert.Equal (1, manager.GetActiveCapIndex ());
            Assert.True (manager.SetLowestCapIndex (out active));
            Assert.Equal (1, active);

            // Cap 2 on Unload1 stays the active cap, now counted as on a slide, and its position
            // is the current location given to MoveCap. GetNextCapIndex then gives cap 3's index.
            MoveCap (manager, 2, containerPosition.Unload1, 20000, 50000);
            Assert.True (manager.ActiveCapOnSlide ());
            float x, y;
            Assert.True (manager.GetActiveCapPosition (out x, out y));
            Assert.Equal (20000f, x);
            Assert.Equal (50000f, y);
            Assert.True (manager.SetLowestCapIndex (out active));
            Assert.Equal (1, active);
            Assert.Equal (2, manager.GetNextCapIndex ());

            // Cap 3 still stands on Load3, so with it active there is no slide position to report.
            manager.SetActiveCapIndex (2);
            Assert.False (manager.ActiveCapOnSlide ());
            Assert.False (manager.GetActiveCapPosition (out x, out y));
        }

        [Fact]
        public void NoActiveCapWithoutCapsOnLoadPositions ()
        {
            containerManager manager = StartManager ();
            manager.AddCap (1, true, false, materialType.noTissue);
            int active;
            // The only cap is on Offload1, so nothing is on a load position: both queries give 99
            // and no cap is listed at QC.
            Assert.False (manager.SetLowestCapIndex (out active));
            Assert.Equal (99, active);
            Assert.Equal (99, manager.GetNextCapIndex ());
            ArrayList qc = new ArrayList ();
            Assert.False (manager.GetCapsAtQC (true, ref qc));
        }

        [Fact]
        public void CapMovedToQCHandsTheActiveRoleToTheNextLoadedCap ()
        {
            containerManager manager = StartManager ();
            manager.AddCap (1, true, true, materialType.noTissue);
            manager.AddCap (2, true, true, materialType.noTissue);
            Assert.Equal (0, manager.GetActiveCapIndex ());

            // Cap 1 passes through Unload2 before reaching QC1. Once it is at QC, the active role
            // goes to cap 2's index and GetCapsAtQC returns the single value 1.
            MoveCap (manager, 1, containerPosition.Unload2, 50000, 50000);
            MoveCap (manager, 1, containerPosition.QC1, 130000, 10000);
            Assert.Equal (1, manager.GetActiveCapIndex ());
            ArrayList qc = new ArrayList ();
            Assert.True (manager.GetCapsAtQC (true, ref qc));
            Assert.Equal (new object [] { 1 }, qc.ToArray ());

            //An active index past the last cap is brought back to it.
            manager.SetActiveCapIndex (7);
            MoveCap (manager, 2, containerPosition.Load2, 100000, 25000);
            Assert.Equal (3, manager.GetActiveCapIndex ());
        }

        [Fact]
        public void ItemsAreAddedAndContainersReset ()
        {
            containerManager manager = StartManager ();
            Assert.True (manager.UpdateItemsInContainer (2, containerType.LCMSlide, new ArrayList { "cut 1", "cut 2" }, true));
            // Slot 9 holds no slide, so this update is refused, while the accepted one appended
            // both strings to slide 2.
            Assert.False (manager.UpdateItemsInContainer (9, containerType.LCMSlide, new ArrayList { "cut 3" }, true));
            Container.container slide = manager.GetLCMContainer (2);
            Assert.Equal (2, slide.ItemsInfo.Count);

            slide.Name = "Biopsy";
            slide.MaterialType = materialType.LCMTissue;
            // Unlike container.Reset, resetting through the manager also empties the items.
            Assert.True (manager.ResetLCMContainer (2));
            Assert.Null (slide.Name);
            Assert.Equal (materialType.noTissue, slide.MaterialType);
            Assert.Empty (slide.ItemsInfo);

            manager.GetLCMContainer (3).Annotation = "note";
            Assert.True (manager.ResetContainer (3, containerType.LCMSlide));
            Assert.Null (manager.GetLCMContainer (3).Annotation);
            // Slot 3 is a slide, so resetting it as a cap fails.
            Assert.False (manager.ResetContainer (3, containerType.SlideCap));
        }
    }
}
