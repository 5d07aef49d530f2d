/*
 * Checks what containerManager builds from its configuration files and keeps across runs. This
 * covers slide plugins from the container options file followed by offload containers placed from
 * the stage geometry, placement by Initialize and emptying by Shutdown. It also covers saving and
 * restoring slide info through the container info file, and the type of each slide slot. Tests
 * that edit a file with ReplaceInFile build a new manager afterwards, because a manager reads the
 * files when it is built.
 */
using System;
using System.Collections;
using System.IO;
using CommonTypesParms;
using Xunit;

namespace ContainerManager.Tests
{
    //Loading the configuration, start and shut-down, saved slide info and the slide slot types.
    public class configurationTests : stageFolder
    {
        [Fact]
        public void LoadsPluginsThenOffloadContainersPlacedFromGeometry ()
        {
            containerManager manager = new containerManager (new FileManager.fileManager ());

            // The constructor alone, without Initialize, yields 3 slides, as the options are cut
            // to MAXLCMSLIDES, then 4 offload containers. Slides come first, and Offload4 is last
            // at index 6.
            Assert.Equal (7, manager.GetNumberOfContainers ());
            Assert.Equal (3, manager.GetNumberContainers (containerType.LCMSlide));
            Assert.Equal (4, manager.GetNumberContainers (containerType.OffloadContainer));
            containerLocation [] all;
            manager.GetAllContainers (out all);
            Assert.Equal (containerType.LCMSlide, all[0].type);
            Assert.Equal (containerPosition.Offload4, all[6].position);
            Assert.Equal (115000f, all[6].locationX);
            Assert.Equal (55000f, all[6].locationY);
            Assert.Equal (6000f, all[6].radius);

            //A plugin that can't be created leaves no gap before the offload containers.
            ReplaceInFile ("CMContainersOptions.xml", "<assemblyName>Containers</assemblyName>", "<assemblyName>Missing</assemblyName>");
            // With the assembly missing, Assembly.Load throws FileNotFoundException, an
            // IOException, so CreateLateBoundInstance gives null and that slot is dropped. That
            // leaves 2 slides, and Offload4 moves up to index 5.
            manager = new containerManager (new FileManager.fileManager ());
            Assert.Equal (2, manager.GetNumberContainers (containerType.LCMSlide));
            manager.GetAllContainers (out all);
            Assert.Equal (containerPosition.Offload4, all[5].position);
        }

        [Fact]
        public void InitializePlacesSlidesAndParksCapsAndShutdownEmptiesThem ()
        {
            containerManager manager = new containerManager (new FileManager.fileManager ());
            manager.AddCap (containerPosition.Load2, materialType.noTissue);
            string errormsg;

            // Initialize sends the slides to Unload1 through Unload3 with their geometry and slide
            // offsets, so slide 3 gets ID 7 - 5 + 1 = 3 from Unload3. The cap added before it ends
            // at NoPos, after the seven other containers.
            Assert.True (manager.Initialize (out errormsg));
            containerLocation [] all;
            manager.GetAllContainers (out all);
            Assert.Equal (containerPosition.Unload1, all[0].position);
            Assert.Equal (containerPosition.Unload3, all[2].position);
            Assert.Equal (90000f, all[2].locationX);
            Assert.Equal (80000f, all[2].locationY);
            Assert.Equal (26000f, all[2].width);
            Assert.Equal (76000f, all[2].height);
            Assert.Equal (5000f, all[2].slideOffsetTop);
            Assert.Equal (3, manager.GetLCMContainer (3).ID);
            Assert.Equal (containerPosition.NoPos, all[7].position);

            manager.UpdateItemsInContainer (1, containerType.LCMSlide, new ArrayList { "cut" }, false);
            // Shutdown empties slide 1's items, as container.Shutdown clears ItemsInfo.
            Assert.True (manager.Shutdown (out errormsg));
            Assert.Empty (manager.GetLCMContainer (1).ItemsInfo);
        }

        [Fact]
        public void SlideInfoIsSavedAndRestored ()
        {
            containerManager manager = StartManager ();
            Container.container slide = manager.GetLCMContainer (2);
            slide.Name = "Biopsy 7";
            slide.Annotation = "left lobe";
            slide.MaterialType = materialType.LCMTissue;
            // Name, annotation and material are written to the container info file and read back
            // by a separate manager. A slide with no saved name comes back with an empty string,
            // not null.
            manager.SerializeContainerInfo ();

            containerManager restored = StartManager ();
            restored.DeserializeContainerInfo ();
            slide = restored.GetLCMContainer (2);
            Assert.Equal ("Biopsy 7", slide.Name);
            Assert.Equal ("left lobe", slide.Annotation);
            Assert.Equal (materialType.LCMTissue, slide.MaterialType);
            Assert.Equal ("", restored.GetLCMContainer (1).Name);
        }

        [Fact]
        public void SlideInfoIsReadFromAdminCopyAndLeftAsItIsWithoutAFile ()
        {
            containerManager manager = StartManager ();
            manager.GetLCMContainer (1).Name = "Saved";
            manager.SerializeContainerInfo ();
            Directory.CreateDirectory ("Admin");
            // With the file only in Admin, the restore reads that copy; once it is gone, restoring
            // leaves the in-memory name as it was.
            File.Move ("ContainerInfo.bin", Path.Combine ("Admin", "ContainerInfo.bin"));

            containerManager restored = StartManager ();
            restored.DeserializeContainerInfo ();
            Assert.Equal ("Saved", restored.GetLCMContainer (1).Name);

            File.Delete (Path.Combine ("Admin", "ContainerInfo.bin"));
            restored.GetLCMContainer (1).Name = "Kept";
            restored.DeserializeContainerInfo ();
            Assert.Equal ("Kept", restored.GetLCMContainer (1).Name);
        }

        [Fact]
        public void SlideSlotTypesFollowTheOptionsFile ()
        {
            containerManager manager = StartManager ();
            Assert.Equal ("Containers.LCMSlide", manager.GetLCMTag (0));
            // GetLCMTag counts slots from 0 and gives Slide outside them, here for 3 and -1, while
            // GetLCMContainerString and GetLCMContainerType count from 1.
            Assert.Equal ("Slide", manager.GetLCMTag (3));
            Assert.Equal ("LCMSlide", manager.GetLCMContainerString (1));
            Assert.Equal ((int) containerType.LCMSlide, manager.GetLCMContainerType (1));

            // Only the first slot changes type, since slot 1 still reads Containers.LCMSlide.
            ReplaceInFile ("CMContainersOptions.xml", "Containers.LCMSlide", "Containers.Microlafinator");
            manager = StartManager ();
            Assert.Equal ("Containers.Microlafinator", manager.GetLCMTag (0));
            Assert.Equal ("Containers.LCMSlide", manager.GetLCMTag (1));
            Assert.Equal ("Slide", manager.GetLCMTag (-1));
            Assert.Equal ("Microlafinator", manager.GetLCMContainerString (1));
            // Out-of-range slots, 4 here and 0 below, fall back to LCMSlide.
            Assert.Equal ("LCMSlide", manager.GetLCMContainerString (4));
            Assert.Equal ((int) containerType.Microlafinator, manager.GetLCMContainerType (1));
            Assert.Equal ((int) containerType.LCMSlide, manager.GetLCMContainerType (0));
            // The slot holds a Microlafinator object, whose constructor set its Type.
            Assert.Equal (containerType.Microlafinator, manager.GetLCMContainer (1).Type);
        }
    }
}
