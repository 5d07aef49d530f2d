/*
 * Tests the slide offsets, stage insert data and stage offsets that a started manager reads from
 * the geometry file, which the base class copies into a fresh current folder. Some tests edit that
 * file after start-up and expect the next call to see the change. Offsets that are saved appear in
 * coordinates only after RefreshContainerXY.
 */
using System;
using System.IO;
using CommonTypesParms;
using Xunit;

namespace ContainerManager.Tests
{
    //Slide offsets, stage insert info and stage offsets from the geometry file.
    public class geometryTests : stageFolder
    {
        [Fact]
        public void SlideOffsetsInMicronsAndMillimetres ()
        {
            containerManager manager = StartManager ();
            float top, bottom, left, right;
            // The last argument picks the units: true gives microns and false gives millimetres,
            // so a top offset of 5000 comes back as 5.
            Assert.True (manager.GetSlideOffsets (materialType.LCMTissue, out top, out bottom, out left, out right, true));
            Assert.Equal (new float [] { 5000, 20000, 1000, 1000 }, new float [] { top, bottom, left, right });
            manager.GetSlideOffsets (materialType.LCMTissue, out top, out bottom, out left, out right, false);
            Assert.Equal (new float [] { 5, 20, 1, 1 }, new float [] { top, bottom, left, right });

            //GetLCMOffsets follows the slide's material, and LCM tissue for a slide not found.
            Assert.True (manager.GetLCMOffsets (1, out top, out bottom, out left, out right, true));
            // Slide 1 starts with a material whose offsets differ from LCM tissue. Once its
            // material is set to LCM tissue, the same call gives the LCM tissue values.
            Assert.Equal (new float [] { 2000, 2000, 500, 500 }, new float [] { top, bottom, left, right });
            manager.GetLCMContainer (1).MaterialType = materialType.LCMTissue;
            manager.GetLCMOffsets (1, out top, out bottom, out left, out right, false);
            Assert.Equal (new float [] { 5, 20, 1, 1 }, new float [] { top, bottom, left, right });
            // A manager that was never initialized holds no slides, so slide 2 is not found and
            // the LCM tissue top of 5000 microns is used.
            containerManager unstarted = new containerManager (new FileManager.fileManager ());
            unstarted.GetLCMOffsets (2, out top, out bottom, out left, out right, true);
            Assert.Equal (5000f, top);
        }

        [Fact]
        public void StageInsertInfoComesFromTheFileOrDefaults ()
        {
            containerManager manager = StartManager ();
            int width, height;
            Assert.True (manager.GetOverviewDimensions (out width, out height));
            Assert.Equal (480, width);
            Assert.Equal (160, height);
            Assert.Equal (4, manager.GetTotalCapLocations ());
            Assert.Equal (4, manager.GetStageInsertInfo ().CapPositions);

            // The manager is not restarted, so the next call must see the removed block. The
            // dimensions call returns false but still fills in 480 by 160, and the cap locations
            // stay at 4.
            ReplaceInFile ("StageGeometries.xml", "<insertInfo>.*</insertInfo>", "");
            Assert.False (manager.GetOverviewDimensions (out width, out height));
            Assert.Equal (480, width);
            Assert.Equal (160, height);
            Assert.Equal (4, manager.GetTotalCapLocations ());
            Assert.Null (manager.GetStageInsertInfo ());
        }

        [Fact]
        public void SavedStageOffsetsMoveTheContainers ()
        {
            containerManager manager = StartManager ();
            // Saving writes the file under an Admin folder. After the refresh, slide 1 moves from
            // 30000, 80000 to 30100, 79800, and offload spot 4 moves from 115000, 55000 to 115100,
            // 54800.
            Assert.True (manager.SaveStageOffsets (100, -200));
            Assert.True (File.Exists (Path.Combine ("Admin", "StageGeometries.xml")));
            manager.RefreshContainerXY ();
            float x, y, height, width, radius;
            manager.GetCoordinates (containerType.LCMSlide, 1, out x, out y, out height, out width, out radius);
            Assert.Equal (30100f, x);
            Assert.Equal (79800f, y);
            manager.GetCoordinates (containerType.OffloadContainer, 4, out x, out y, out height, out width, out radius);
            Assert.Equal (115100f, x);
            Assert.Equal (54800f, y);

            //Saved offsets replace the earlier ones.
            Assert.True (manager.SaveStageOffsets (50, 0));
            manager.RefreshContainerXY ();
            manager.GetCoordinates (containerType.LCMSlide, 1, out x, out y, out height, out width, out radius);
            // With 50, 0 the slide lands at 30050, 80000, which is measured from its base position
            // rather than from the earlier 30100, 79800.
            Assert.Equal (30050f, x);
            Assert.Equal (80000f, y);
        }

        [Fact]
        public void StageOffsetsThatCannotBeWrittenAreRefused ()
        {
            containerManager manager = StartManager ();
            // A plain file named Admin takes the place of the folder the offsets are saved in, so
            // the write fails and the save returns false.
            File.WriteAllText ("Admin", "");
            Assert.False (manager.SaveStageOffsets (100, 0));
        }
    }
}
