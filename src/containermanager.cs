/*
 * Keeps a fixed array of container objects for a stage and answers queries about their geometry,
 * position and state. The constructor runs LoadOptions, which creates plugin containers from an
 * XML list, appends four offload containers, and reads stage geometry into the shared locations
 * array. Initialize must run next: it gives slides and caps their starting positions, parks the
 * caps at NoPos and clears the cap history table. The cap methods (AddCap, SetContainer,
 * SetLowestCapIndex, GetNextCapIndex) share activeCapIndex, a zero-based cap index where 99 means
 * no cap is active. Most lookups scan the first maxContainers slots for a matching ID and type and
 * copy the fields into a containerLocation, while point tests use circles for caps and rectangles
 * whose stored X and Y are the maximum corner.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;

namespace ContainerManager
{
    /// <summary>
    /// Manages Containers in the system
    /// </summary>
    public class containerManager
    {
        /// <summary>
        /// Backing field for Area. The setter stores any value as given, including zero and
        /// negatives, and nothing else in this class reads it.
        /// </summary>
        protected float _Area = 0.0f;
        /// <summary>
        /// Backing field for MaterialType. It starts as noTissue and is separate from the
        /// MaterialType that each container carries.
        /// </summary>
        protected CommonTypesParms.materialType _MaterialType = CommonTypesParms.materialType.noTissue;

        /// <summary>
        /// Set by the constructor before LoadOptions runs. It resolves the XML options file and the
        /// binary container-info file, and the methods that use it do not check it for null.
        /// </summary>
        public FileManager.fileManager files = null;
        /// <summary>
        /// Indexed by slide ID minus 1, so it covers IDs 1..MAXLCMSLIDES. The constructor fills it
        /// with LCMSlide, and LoadOptions then overwrites each entry with the type of the created
        /// plugin container in that slot. The ID-based LCM lookups, resets, offsets and tag methods
        /// read it.
        /// </summary>
        private CommonTypesParms.containerType [] LCMContainerType = new CommonTypesParms.containerType [FileManager.fileManager.MAXLCMSLIDES];
        //Geometries of the stages determines the geometric positions of containers
        private FileManager.StageGeometries sg = new FileManager.StageGeometries();
        
        /// <summary>
        /// Holds 15 slots. Plugins fill them from index 0, the four offload containers come next,
        /// and AddCap appends caps after those, refusing once the next index reaches 15. Most
        /// methods scan only the first maxContainers entries, but the serialize and deserialize
        /// methods walk all 15 and skip nulls.
        /// </summary>
        private Container.container [] containers = new Container.container[15];
        /// <summary>
        /// Allocated in LoadOptions with 40 entries and kept parallel to containers by slot index.
        /// It holds the plugin type names, or "Containers.Cap" for caps that AddCap creates, and
        /// GetLCMTag reads it.
        /// </summary>
        private string[] containerTypeNames = null;
        //Actual number of containers we are dealing with, Right 3 LCM 15 containers.
        private int maxContainers = 0;
        /// <summary>
        /// Column count of capPositions: up to 7 recorded positions per cap.
        /// </summary>
        private static int maxrecords = 7;
        /// <summary>
        /// Number of cap IDs tracked in capPositions and scanned by GetNextCapIndex, so IDs run
        /// 1..4.
        /// </summary>
        private static int maxcaps = 4;
        /// <summary>
        /// Each row records one cap's movement history (row = cap ID minus 1). Initialize sets
        /// every cell to -1 to mark it free, AddCap writes the load position into column 0, and
        /// SetContainer writes each new position into the first free column.
        /// </summary>
        private int[,] capPositions = new int[maxcaps, maxrecords];
        /// <summary>
        /// Sentinel for "no cap to load". SetContainer's clamp excludes it explicitly, and
        /// ActiveCapOnSlide then looks for a cap with ID 100.
        /// </summary>
        private const int NOCAPS2LOAD = 99;
        /// <summary>
        /// Zero-based, so the active cap is the SlideCap container whose ID equals activeCapIndex +
        /// 1.
        /// </summary>
        private int activeCapIndex = NOCAPS2LOAD;
        //Locations of containers
        public CommonTypesParms.containerLocation [] locations;

        /// <summary>
        /// Captures the working directory at construction. GetLocationAtPoint switches back to it
        /// before reading geometry whenever the current directory has changed.
        /// </summary>
        private string appFolder = Directory.GetCurrentDirectory();

        /// <summary>
        /// Every LCM slot defaults to LCMSlide so that slots without a created plugin still report
        /// a type.
        /// </summary>
        public containerManager (FileManager.fileManager fileMgr)
        {
            //Get list of container dlls from license options
            for (int i=0; i<FileManager.fileManager.MAXLCMSLIDES; i++)
                LCMContainerType[i] = CommonTypesParms.containerType.LCMSlide;
            // This assignment must come before LoadOptions, because LoadOptions dereferences files
            // to find the container options XML.
            files = fileMgr;
            LoadOptions ();
        }

        /// <summary>
        /// Plain pass-through to _Area. The System.ComponentModel attributes only label it for
        /// property grids and designers.
        /// </summary>
        [System.ComponentModel.Description("The total area captured in this capture group"), System.ComponentModel.Category("Attributes")]
            public float Area
        {
            get
            {
                return _Area;
            }
            set
            {
                _Area = value;  
            }
        }

        /// <summary>
        /// Plain pass-through to _MaterialType. It does not read or change any container's own
        /// material type.
        /// </summary>
        [System.ComponentModel.Description("The material type of container,set in UI")]
        [System.ComponentModel.Category("Attributes")]
        public CommonTypesParms.materialType MaterialType
        {
            get
            {
                return _MaterialType;
            }
            set
            {
                _MaterialType = value;
            }
        }

        /// <summary>
        /// Containers are loaded from the plugin list first. The four offload containers are then
        /// appended directly after them, so maxContainers equals the created plugin count plus 4.
        /// </summary>
        private void LoadOptions ()
        {
            // Resolves the XML file that lists the container plugins by assembly name and type
            // name.
            string xfile = files.GetXMLFilename (FileManager.XMLFile.CMContainersOptions, false );
            // Uses the same capacity of 40 as containerTypeNames.
            LicenseOptions.licenseOptions licenses = new LicenseOptions.licenseOptions (40);
            LicenseOptions.licenseOptions.assemblyTypeNamesSerializer plugins = licenses.GetOptions (xfile);

            // i counts the containers created so far and is also the next free slot.
            int i = 0;
            //Assuming first three are the LCM slides as defined in the XML file.
            containerTypeNames = new string[40];
            for (int p=0; p<plugins.names.Length; p++)
            {
                if (plugins.names[p] != null)
                {
                    // Slots are filled in order, so a null entry or a failed creation leaves no gap.
                    containers[i] = (Container.container) licenses.CreateLateBoundInstance(plugins.names[p].assemblyName,plugins.names[p].typeName);
                    if (containers[i] != null)
                    {
                        containerTypeNames[i] = plugins.names[p].typeName;
                        // Only the first MAXLCMSLIDES created containers set LCMContainerType, so
                        // slide ID n maps to the nth plugin that was created successfully, not to
                        // the nth XML entry.
                        if (i < FileManager.fileManager.MAXLCMSLIDES)
                            LCMContainerType[i] = containers[i].Type;
                        i ++;
                    }
                }
            }

            //this type is irrelevant since the position specifies we are in offload on stage.
            //Create 4 containers dynamically for cap diagram, but note that only ONE cap will be active at a time.
            //These four containers may never become a part of the container configuration options for consistency
            //reasons. This value may be changed by the container in the future.
            int j;
            // k runs 0..3 and gives IDs 1..4, names Offload1..Offload4 and positions Offload1 + k,
            // which relies on those enum values being consecutive. For example, with three plugins
            // the offload containers fill slots 3..6.
            int k = 0;
            for (j=i; j<i+4; j++)
            {
                containers[j] = new Container.container();
                containers[j].ID = k + 1;
                containers[j].Type = CommonTypesParms.containerType.OffloadContainer;
                containers[j].Name = "Offload" + (k+1);
                containers[j].Position = CommonTypesParms.containerPosition.Offload1 + k;
                k ++;
            }
            maxContainers = j;

            //ALWAYS CALL FILEMGR SO THAT GEOMETRY CAN BE PICKED UP FROM ALTERNATE LOCATIONS
            if (sg == null)
                sg = new FileManager.StageGeometries();

            // Loads stage geometry into the shared locations array. The loop below copies depth,
            // radius and X/Y into the offload containers only.
            sg.GetLocations (ref locations, true);

            //Initialize containers
            int offloadIndex = 0;
            // Plugin containers get no geometry in this loop. Their coordinates come from
            // RefreshContainerXY or SetContainer.
            for ( j=0; j<maxContainers; j++)
            {
                if (containers[j].Type == CommonTypesParms.containerType.OffloadContainer)
                {
                    for (i=0; i<locations.Length; i++)
                    {
                        if (locations[i] != null)
                        {
                            // offloadIndex moves on only after a match, so the offload containers
                            // are paired in order with Offload1, Offload2 and so on. If the
                            // geometry has no entry for Offload2, every later offload container
                            // keeps looking for Offload2 and finds none.
                            if (locations[i].type == CommonTypesParms.containerType.OffloadContainer && locations[i].position == CommonTypesParms.containerPosition.Offload1 + offloadIndex)
                            {
                                containers[j].Depth = locations[i].depth;
                                containers[j].Radius = locations[i].radius;
                                containers[j].PhysicalCoordinateX = locations[i].locationX;
                                containers[j].PhysicalCoordinateY = locations[i].locationY;
                                offloadIndex ++;
                                // Stops at the first matching location, so a duplicate entry for
                                // the same position is never used.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads the geometry and copies X/Y only. Depth and radius keep the values LoadOptions
        /// set. A container whose type and position match no location keeps its old coordinates,
        /// and a cap parked at NoPos matches only a location at NoPos.
        /// </summary>
        public void RefreshContainerXY ()
        {

            //ALWAYS CALL FILEMGR SO THAT GEOMETRY CAN BE PICKED UP FROM ALTERNATE LOCATIONS
            if (sg == null)
                sg = new FileManager.StageGeometries();

            sg.GetLocations (ref locations, true);

            for (int j=0; j<maxContainers; j++)
            {
                // This returns rather than continues, so one empty slot ends the whole refresh and
                // no later container is updated.
                if (containers[j] ==  null)
                        return;
                for (int i=0; i<locations.Length; i++)
                {
                    if (locations[i] != null)
                    {
                        if (locations[i].type == containers[j].Type && locations[i].position == containers[j].Position)
                        {
                            containers[j].PhysicalCoordinateX = locations[i].locationX;
                            containers[j].PhysicalCoordinateY = locations[i].locationY;
                            break;
                        }
                    }   
                }
            }
        }
        /// <summary>
        /// Initializes the container configuration for all containers.
        /// </summary>
        public bool Initialize (out string errormsg)
        {
            // The out message stays empty on success.
            errormsg = "";
            bool ret = true;

            //The idea is to divide slides with separate IDs to allow loading.
            int capPosition = (int)CommonTypesParms.containerPosition.Load1;
            int slidePosition = (int) CommonTypesParms.containerPosition.Unload1;

            try
            {
                for (int i=0; i<maxContainers; i++)
                {
                    if (containers[i] != null)
                    {
                        if (containers[i].Type == CommonTypesParms.containerType.SlideCap)
                            containers[i].Initialize ((CommonTypesParms.containerPosition) capPosition++ );
                        else if (containers[i].Type == CommonTypesParms.containerType.LCMSlide)
                            containers[i].Initialize ((CommonTypesParms.containerPosition) slidePosition ++);
                        else if (containers[i].Type == CommonTypesParms.containerType.Microlafinator)
                            containers[i].Initialize ((CommonTypesParms.containerPosition) slidePosition ++);              

                        // Right after its own Initialize, a cap is parked at NoPos.
                        // GetContainer(id, type) then returns null for it, and the load-position
                        // scans skip it until AddCap or SetContainer places it.
                        if (containers[i].Type == CommonTypesParms.containerType.SlideCap)
                            containers[i].Position = CommonTypesParms.containerPosition.NoPos;
                    }
                }
            }
            catch (Exception e)
            {
                // A throw from any container stops the loop, so later containers stay
                // uninitialized and the cap history below is not cleared.
                errormsg = e.Message;
                ret = false;
                return ret;
            }

            // Clears every history cell to -1, the marker SetContainer looks for when it appends a
            // position. This runs only after all containers initialized without an exception.
            for (int j=0; j < maxcaps; j++)
            {
                for (int k=0; k < maxrecords; k++)
                    capPositions[j,k] = -1;
            }
            return ret;
        }

        public bool Shutdown (out string errormsg)
        {
            // Containers shut down in slot order. An exception from one ends the loop, so the
            // containers after it are not shut down, and the message is returned with false.
            bool ret = true;
            errormsg = "";
            try
            {
                //shut down all containers.
                for (int i=0; i<maxContainers; i++)
                {
                    if (containers[i] != null)
                    {
                        containers[i].Shutdown ();
                    }
                }
                return ret;
            }
            catch (Exception e)
            {
                errormsg = e.Message;
                ret = false;
                return ret;
            }
        }


        public void SerializeContainerInfo ()
        {
            // Writes the same container-info path that DeserializeContainerInfo tries first.
            string filename = files.GetFilename (FileManager.BinaryFile.ContainerInfo, false);
            //delete the file if present
            if (File.Exists (filename))
                File.Delete (filename);

            // The using blocks close the writer and the stream even when a write throws.
            using (FileStream fs = new FileStream (filename, FileMode.Create)
            )
            using (BinaryWriter w = new BinaryWriter (fs)
            )
            {
                try
                {
                    //for each container, write essential information to file.
                    for (int i=0; i<containers.Length ; i++)
                    {
                        // Scans all 15 slots rather than maxContainers and skips the empty ones.
                        if (containers[i] != null)
                        {
                            // Only slide-type containers are saved. Each record is an Int32 ID, an
                            // Int32 material type, then the name and the annotation as
                            // length-prefixed strings, which is the order DeserializeContainerInfo
                            // reads back.
                            if (containers[i].Type == CommonTypesParms.containerType.LCMSlide || containers[i].Type == CommonTypesParms.containerType.Microlafinator)
                            {
                                w.Write (containers[i].ID);
                                w.Write ((int) containers[i].MaterialType);
                                // BinaryWriter.Write(string) throws on null, so a null name or
                                // annotation is saved as an empty string and comes back as empty
                                // rather than null.
                                w.Write (containers[i].Name ?? "");
                                w.Write (containers[i].Annotation ?? "");
                            }
                        }
                    }
                }
                catch(SerializationException e)
                {
                    throw e;
                }
            }
        }

        public void DeserializeContainerInfo ()
        {
            // Tries the primary location first and then the alternate one (the true flag). If
            // neither file exists, the method returns and no container changes.
            string filename = files.GetFilename (FileManager.BinaryFile.ContainerInfo, false);
            if(!File.Exists (filename))
            {
                filename = files.GetFilename (FileManager.BinaryFile.ContainerInfo, true);
                if(!File.Exists (filename))
                    return;
            }

            try
            {
                using (FileStream fs = new FileStream (filename, FileMode.Open)
                )
                using (BinaryReader r = new BinaryReader (fs)
                )
                {
                    // Reads records until the end of the stream. A truncated last record throws
                    // EndOfStreamException, which the catch below absorbs.
                    while (fs.Position < fs.Length)
                    {
                        int id = r.ReadInt32 ();
                        int type = r.ReadInt32 ();
                        string name = r.ReadString ();
                        string notes = r.ReadString ();

                        // A record goes to the first slide-type container with that ID. The break
                        // sits inside the type check, so an offload container or cap that shares
                        // the ID is passed over and the search goes on. Records whose ID matches
                        // no slide are read and dropped.
                        for (int i=0; i<containers.Length; i++)
                        {
                            if (containers[i] != null && id == containers[i].ID)   
                            {
                                if (containers[i].Type == CommonTypesParms.containerType.LCMSlide || containers[i].Type == CommonTypesParms.containerType.Microlafinator)
                                {
                                    // The stored Int32 is cast back to the enum with no range
                                    // check.
                                    containers[i].MaterialType = (CommonTypesParms.materialType)type;
                                    containers[i].Name = name;
                                    containers[i].Annotation = notes;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Every failure, a partial read included, ends quietly. Records applied before the
                // failure stay applied.
                return;
            }
        }

        public int GetActiveCapIndex ()
        {
            // Returns the zero-based index or 99 when no cap is active.
            return activeCapIndex;
        }

        public void SetActiveCapIndex (int activeIndex)
        {
            // Stores any value with no range check. Later lookups search for the cap whose ID is
            // this value plus 1.
            activeCapIndex = activeIndex;
        }

        public bool SetLowestCapIndex (out int activeIndex)
        {
            bool ret = false;
            // Starts at 100, above any valid cap ID, so that the range check below can tell when
            // no cap was found.
            int lowindex = 100;			

            //on slide - NOT CHANGEABLE
            if ( ActiveCapOnSlide() )
            {
                activeIndex = activeCapIndex;
                return true;
            }


            //Actually check for lowest cap. QC's beat load.
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.SlideCap)
                {
                    if (containers[i].Position == CommonTypesParms.containerPosition.Load1 ||
                        containers[i].Position == CommonTypesParms.containerPosition.Load2 ||
                        containers[i].Position == CommonTypesParms.containerPosition.Load3 ||
                        containers[i].Position == CommonTypesParms.containerPosition.Load4)
                    {
                        if (lowindex > containers[i].ID)
                            lowindex = containers[i].ID;
                    }
                }
            }
            // Only IDs 1..4 become active. For example, caps with ID 3 at Load3 and ID 2 at Load2
            // give lowindex 2 and activeCapIndex 1. If no cap sits at a load position, lowindex
            // stays 100, the index becomes 99 and the method returns false.
            if (lowindex > 0 && lowindex <5 )
            {
                activeCapIndex = lowindex -1;
                ret = true;
            }
            else
            {
                activeCapIndex = NOCAPS2LOAD;
            }

            activeIndex = activeCapIndex;
            return ret;
        }

        public bool GetCapsAtQC (bool returnList,ref ArrayList capQCList)
        {
            // Returns true if any cap sits at QC1..QC4. With returnList false it stops at the
            // first one and never touches capQCList. With returnList true it appends the ID of
            // every such cap to capQCList, which must not be null and is not cleared first.
            bool found = false;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.SlideCap)
                {
                    if (containers[i].Position == CommonTypesParms.containerPosition.QC1 ||
                        containers[i].Position == CommonTypesParms.containerPosition.QC2 ||
                        containers[i].Position == CommonTypesParms.containerPosition.QC3 ||
                        containers[i].Position == CommonTypesParms.containerPosition.QC4)
                    {
                        found = true; 
                        if (returnList == false)
                            break;
                        else
                            capQCList.Add(containers[i].ID);
                    }
                }
            }
            return found;
        }

        public bool GetActiveCapPosition (out float capX,out float capY)
        {
            // Gives coordinates only when the active cap is at Unload1..Unload3, the same test
            // ActiveCapOnSlide uses. Otherwise X and Y stay 0 and the method returns false.
            capX = capY = 0;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.SlideCap &&
                    containers[i].ID == activeCapIndex + 1)
                {
                    if (containers[i].Position == CommonTypesParms.containerPosition.Unload1 ||
                        containers[i].Position == CommonTypesParms.containerPosition.Unload2 ||
                        containers[i].Position == CommonTypesParms.containerPosition.Unload3 )
                    {
                        capX = containers[i].currentLocationX;
                        capY = containers[i].currentLocationY;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool ActiveCapOnSlide ()
        {
            // Scans every container with no early exit. With the index at 99 the search is for a
            // cap with ID 100, which normally gives false.
            bool ret = false;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.SlideCap &&
                    containers[i].ID == activeCapIndex +1)
                {
                    if (containers[i].Position == CommonTypesParms.containerPosition.Unload1 ||
                        containers[i].Position == CommonTypesParms.containerPosition.Unload2 ||
                        containers[i].Position == CommonTypesParms.containerPosition.Unload3 )
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }

        //add to end of configuration file
        public bool AddCap (CommonTypesParms.containerPosition loadPosition, CommonTypesParms.materialType capType)
        {
            // The new cap takes the slot right after the last used one.
            int newIndex = maxContainers;

            // The maxContainers > 0 clause is false only when no container exists, and slot 0 is
            // in range in that case anyway.
            if (maxContainers > 0 && newIndex >= containers.Length)
            {
                return false;
            }

            // The cap comes from the fixed assembly "Containers" and type "Containers.Cap" rather
            // than from the XML plugin list.
            LicenseOptions.licenseOptions licenses = new LicenseOptions.licenseOptions (40);
            // If the late-bound creation yields null, the slot ends up empty and maxContainers is
            // not incremented.
            containers[newIndex] = (Container.container) licenses.CreateLateBoundInstance ("Containers","Containers.Cap");
            if (containers[newIndex] != null)
            {
                containerTypeNames[newIndex] = "Containers.Cap";
                // The count goes up before the checks below, so ActiveCapOnSlide and the reset
                // loop already include the new cap.
                maxContainers ++;

                //is initialized but not used as container therefore this is the right type (we only care for liquid lab containers)
                containers[newIndex].Initialize (loadPosition);
                containers[newIndex].MaterialType = capType;

                // Caps with IDs 1..maxcaps get a starting position recorded in their history row.
                if (containers[newIndex].ID >= 1 && containers[newIndex].ID <= maxcaps)
                {
                    // The history row is chosen by the ID read back from the new instance after
                    // Initialize, since this method does not assign one.
                    capPositions[containers[newIndex].ID - 1,0] = (int) loadPosition;
                }

                //If it is already on slide all is set
                if (ActiveCapOnSlide() == true)
                    return true;

                //Reset the new active index.
                for (int i=0; i<maxContainers; i++)
                {
                    if (containers[i].Type == CommonTypesParms.containerType.SlideCap)
                    {
                        if (containers[i].ID -1 <  activeCapIndex)
                            activeCapIndex = containers[i].ID - 1;
                    }
                }
                return true;
            }
            return false;
        }

        public bool AddCap (int id, bool capPresent,bool bLoad,CommonTypesParms.materialType capType)
        {
            // The target position is the ID's offset from Load1 or Offload1. For example, id 2
            // with bLoad false gives Offload2.
            CommonTypesParms.containerPosition position;
            if (bLoad == true)
                position = CommonTypesParms.containerPosition.Load1 + (id-1); 
            else
                position = CommonTypesParms.containerPosition.Offload1 + (id-1); 

            // i is declared outside the loop so that the check below can tell whether the search
            // ended without a break, meaning no cap has this ID.
            int i=0;
            for (; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.SlideCap && containers[i].ID == id)
                {
                    //if cap is not present, remove it and start from scratch.
                    if (capPresent == false)
                    {
                        // A cap reported absent is parked at NoPos and its items are cleared, but
                        // it is not reset. The break also skips the creation branch below.
                        RemoveContainer (id,CommonTypesParms.containerType.SlideCap,false);
                        break;                      
                    }
                    else
                    {
                        //found: we have to update it with a new position, clear items
                        //before new items are added, this is done by the UI (event)
                        containers[i].Position = position;
                        // Items are cleared before the UI adds the new ones.
                        containers[i].ItemsInfo.Clear ();
                        containers[i].MaterialType = capType;

                        //if now located on loading deck update coordinates.
                        if (bLoad == true)
                        {
                            // On the loading deck the current location becomes the cap container's
                            // own physical coordinates.
                            containers[i].currentLocationX = containers[i].PhysicalCoordinateX;
                            containers[i].currentLocationY = containers[i].PhysicalCoordinateY;
                            break;
                        }
                        
                        //otherwise	compute new x-y from offload deck
                        float x,y;
                        // Off the deck the location comes from the offload container whose ID
                        // matches this cap. If there is none, the current location keeps its old
                        // value.
                        if (GetOffloadXY (id-1,out x, out y) == false)
                            break;

                        containers[i].currentLocationX = x;
                        containers[i].currentLocationY = y;
                        break;
                    }
                }
            }

            // Reached only when no cap has this ID. If capPresent is false as well, nothing
            // happens and the method still returns true.
            if (i == maxContainers)
            {
                if (capPresent == true)
                {
                    if (bLoad == true)
                    {
                        // The result of the inner AddCap is ignored, so a full container array
                        // leaves no cap added while this method still returns true.
                        AddCap (position,capType);
                    }
                    else
                    {
                        //bounce first to loader so that geometry adds up
                        CommonTypesParms.containerPosition loadpos = CommonTypesParms.containerPosition.Load1 + (id-1);
                        // The cap is created at its load position first. Its history therefore
                        // records the load position in column 0, and the loop below then moves it
                        // to the offload position with the offload container's coordinates.
                        AddCap (loadpos,capType);
                        
                        //make sure everything in there is cool
                        for (i=0; i<maxContainers; i++)
                        {
                            if (containers[i].Type == CommonTypesParms.containerType.SlideCap && containers[i].ID == id)
                            {
                                containers[i].Position = position;
                                float x,y;
                                if (GetOffloadXY (id-1,out x, out y) == true)
                                {
                                    containers[i].currentLocationX = x;
                                    containers[i].currentLocationY = y;
                                }
                            }
                        }

                    }	

                    //reset the active cap if we are not currently on the slide
                    if (ActiveCapOnSlide() == false)
                        activeCapIndex = GetNextCapIndex ();
                }
            }
            
            // Returns true in every branch, including when nothing changed.
            return true;
        }

        /// <summary>
        /// Only the first container matching type and ID is changed: it is parked at NoPos and its
        /// items are cleared, and Reset runs only when bReset is true. The method returns true even
        /// when nothing matched.
        /// </summary>
        public bool RemoveContainer (int id, CommonTypesParms.containerType type, bool bReset)
        {
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == type && containers[i].ID == id)
                {
                    containers[i].Position = CommonTypesParms.containerPosition.NoPos;
                    if (containers[i].ItemsInfo != null)
                    {
                        containers[i].ItemsInfo.Clear ();
                    }
                    if (bReset == false)
                        break;
                    else
                    {
                        containers[i].Reset ();
                    }
                    break;
                }
            }
            return true;
        }

        public bool ResetContainer (int id, CommonTypesParms.containerType type)
        {
            bool retval = false;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == type && containers[i].ID == id)
                {
                    // Here Reset runs before the items are cleared, the reverse of
                    // RemoveContainer. The position is left unchanged. Returns true only when a
                    // container matched.
                    containers[i].Reset ();
                    if (containers[i].ItemsInfo != null)
                    {
                        containers[i].ItemsInfo.Clear ();
                    }
                    retval = true;
                    break;
                }
            }
            return retval;
        }

        public bool ResetLCMContainer (int id)
        {
            bool retval = false;
            // id must be 1..MAXLCMSLIDES. Any other value indexes outside LCMContainerType and
            // throws IndexOutOfRangeException.
            CommonTypesParms.containerType type = this.LCMContainerType[id-1];
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == type && containers[i].ID ==id)
                {
                    containers[i].Reset ();
                    if (containers[i].ItemsInfo != null)
                    {
                        containers[i].ItemsInfo.Clear ();
                    }
                    retval = true;
                    break;
                }
            }
            return retval;
        }
        
        private bool GetOffloadXY (int capIndex, out float offloadX, out float offloadY)
        {
            // capIndex is zero-based, so cap index 0 reads the offload container with ID 1.
            // Returns its physical coordinates, or 0,0 and false when that offload container is
            // missing.
            offloadX = offloadY = 0.0f;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.OffloadContainer &&
                    containers[i].ID == capIndex +1)
                {
                    offloadX = containers[i].PhysicalCoordinateX;
                    offloadY = containers[i].PhysicalCoordinateY;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Gets the number of containers in the system.
        /// </summary>
        public int GetNumberContainers (CommonTypesParms.containerType type)
        {
            // Counts every container of the type among the first maxContainers slots, including
            // those parked at NoPos.
            int noContainers = 0;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == type)
                    noContainers++;
            }
            return noContainers;
        }

        public Container.container GetLCMContainer (int id)
        {
            // Valid IDs run 1..MAXLCMSLIDES. The type comes from LCMContainerType, and a container
            // at NoPos is treated as absent. The object returned is the live container, not a
            // copy.
            if (id < 1 || id > FileManager.fileManager.MAXLCMSLIDES)
                return null;

            CommonTypesParms.containerType type = this.LCMContainerType[id-1];
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].ID == id && containers[i].Type == type && containers[i].Position != CommonTypesParms.containerPosition.NoPos)
                {
                    return containers[i];
                }
            }
            return null;
        }

        public bool GetLCMContainer (int id, out CommonTypesParms.containerLocation outContainer)
        {
            bool found = false;
            // Unlike the overload above, this one also returns a container parked at NoPos.
            if (id < 1 || id > FileManager.fileManager.MAXLCMSLIDES)
            {
                outContainer = null;
                return false;
            }
            CommonTypesParms.containerType type = this.LCMContainerType[id-1];
            outContainer = new CommonTypesParms.containerLocation();
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].ID == id && containers[i].Type == type)
                {
                    outContainer.name = containers[i].Name;
                    outContainer.Annotation = containers[i].Annotation;
                    outContainer.position = containers[i].Position;
                    outContainer.locationX = containers[i].PhysicalCoordinateX;
                    outContainer.locationY = containers[i].PhysicalCoordinateY;
                    outContainer.currentLocationX = containers[i].currentLocationX;
                    // A current location of zero or less falls back to the physical coordinate.
                    // For example, currentLocationX 0 with PhysicalCoordinateX 120 reports 120, so
                    // a real current value of zero or less cannot be reported.
                    if (outContainer.currentLocationX <= 0)
                        outContainer.currentLocationX = containers[i].PhysicalCoordinateX;
                    outContainer.currentLocationY = containers[i].currentLocationY;
                    if (outContainer.currentLocationY <= 0)
                        outContainer.currentLocationY = containers[i].PhysicalCoordinateY;    
                    outContainer.depth  = containers[i].Depth;
                    outContainer.height  = containers[i].Height;
                    outContainer.width  = containers[i].Width;
                    outContainer.type = containers[i].Type;
                    outContainer.radius = containers[i].Radius;

                    // Offsets are taken for LCMTissue rather than the container's own material
                    // type. GetLCMOffsets uses the container's material type instead.
                    GetSlideOffsets (CommonTypesParms.materialType.LCMTissue,out outContainer.slideOffsetTop,out outContainer.slideOffsetBottom,
                        out outContainer.slideOffsetLeft,out outContainer.slideOffsetRight,true);
                    found = true;
                    break;
                }
            }
            return found;
        }

        public Container.container GetContainer (int id, CommonTypesParms.containerType type)
        {
            for (int i=0; i<maxContainers; i++)
            {
                // Returns the live container. A container at NoPos counts as not found.
                if (containers[i].ID == id && containers[i].Type == type && containers[i].Position != CommonTypesParms.containerPosition.NoPos)
                {
                    return containers[i];
                }
            }
            return null;
        }

        public bool GetContainer (int id, CommonTypesParms.containerType type, out CommonTypesParms.containerLocation outContainer)
        {
            // outContainer is created before the search, so callers get an object even when the
            // method returns false.
            outContainer = new CommonTypesParms.containerLocation();
            bool found = false;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].ID == id && containers[i].Type == type)
                {
                    outContainer.name = containers[i].Name;
                    outContainer.Annotation = containers[i].Annotation;
                    outContainer.position = containers[i].Position;
                    outContainer.locationX = containers[i].PhysicalCoordinateX;
                    outContainer.locationY = containers[i].PhysicalCoordinateY;
                    outContainer.currentLocationX = containers[i].currentLocationX;
                    if (outContainer.currentLocationX <= 0)
                        outContainer.currentLocationX = containers[i].PhysicalCoordinateX;
                    outContainer.currentLocationY = containers[i].currentLocationY;
                    if (outContainer.currentLocationY <= 0)
                        outContainer.currentLocationY = containers[i].PhysicalCoordinateY;    
                    outContainer.depth  = containers[i].Depth;
                    outContainer.height  = containers[i].Height;
                    outContainer.width  = containers[i].Width;
                    outContainer.type = containers[i].Type;
                    outContainer.radius = containers[i].Radius;

                    if (type == CommonTypesParms.containerType.LCMSlide ||
                        type == CommonTypesParms.containerType.Microlafinator)
                    {
                        GetSlideOffsets (CommonTypesParms.materialType.LCMTissue,out outContainer.slideOffsetTop,out outContainer.slideOffsetBottom,
                            out outContainer.slideOffsetLeft,out outContainer.slideOffsetRight,true);
                    }
                    else if (type == CommonTypesParms.containerType.SlideCap)
                    {
                        // A parked cap does not count: continue skips the found flag and the
                        // break, and the search goes on to later slots. outContainer keeps the
                        // fields already copied from the parked cap, even if the method then
                        // returns false.
                        if (containers[i].Position == CommonTypesParms.containerPosition.NoPos)
                            continue;
                        // The cap's stored radius is replaced by the geometry radius for its
                        // material type, if one exists for that type.
                        GetCapTypeRadius ( containers[i].MaterialType,ref outContainer.radius);
                        // Reading WeightOn relies on the cap being a Containers.Cap instance, the
                        // type AddCap creates.
                        outContainer.WeightOn = ( (Containers.Cap)containers[i] ).WeightOn ;
                    }
                    found = true;
                    break;
                }
            }
            return found;
        }

        public bool GetContainer (string name, int id, CommonTypesParms.containerType type, out CommonTypesParms.containerLocation outContainer)
        {
            bool found = false;
            outContainer = new CommonTypesParms.containerLocation();
            for (int i=0; i<maxContainers; i++)
            {
                // A non-empty name matches regardless of ID and type, and the first container
                // matching either test wins. The offset and cap branches below are chosen by the
                // type argument, not by the matched container's type.
                if ((name != "" && containers[i].Name == name) ||
                    (containers[i].ID == id && containers[i].Type == type))
                {
                    outContainer.name = containers[i].Name;
                    outContainer.Annotation = containers[i].Annotation;
                    outContainer.position = containers[i].Position;
                    outContainer.locationX = containers[i].PhysicalCoordinateX;
                    outContainer.locationY = containers[i].PhysicalCoordinateY;
                    outContainer.currentLocationX = containers[i].currentLocationX;
                    if (outContainer.currentLocationX <= 0)
                        outContainer.currentLocationX = containers[i].PhysicalCoordinateX;
                    outContainer.currentLocationY = containers[i].currentLocationY;
                    if (outContainer.currentLocationY <= 0)
                        outContainer.currentLocationY = containers[i].PhysicalCoordinateY;   
                    outContainer.depth  = containers[i].Depth;
                    outContainer.height  = containers[i].Height;
                    outContainer.width  = containers[i].Width;
                    outContainer.type = containers[i].Type;
                    outContainer.radius = containers[i].Radius;

                    if (type == CommonTypesParms.containerType.LCMSlide ||
                        type == CommonTypesParms.containerType.Microlafinator)
                    {
                        GetSlideOffsets (CommonTypesParms.materialType.LCMTissue,out outContainer.slideOffsetTop,out outContainer.slideOffsetBottom,
                            out outContainer.slideOffsetLeft,out outContainer.slideOffsetRight,true);
                    }
                    else if (type == CommonTypesParms.containerType.SlideCap)
                    {
                        if (containers[i].Position == CommonTypesParms.containerPosition.NoPos)
                            continue;
                        GetCapTypeRadius (containers[i].MaterialType , ref outContainer.radius);
                        outContainer.WeightOn = ( (Containers.Cap)containers[i] ).WeightOn;
                    }
                    found = true;
                    break;
                }
            }
            return found;
        }
        
        public void GetCapTypeRadius (CommonTypesParms.materialType mtype, ref float capradius)
        {
            float radius = 0.0f;
            CommonTypesParms.materialType mattype = mtype;
            // LCMTissue is taken to mean the active cap's material. If the active cap is missing
            // or parked, noTissue is used instead.
            if (mtype == CommonTypesParms.materialType.LCMTissue)
            {
                Container.container record = GetContainer (activeCapIndex+1,CommonTypesParms.containerType.SlideCap);
                if (record != null)
                    mattype = record.MaterialType;
                else
                    mattype = CommonTypesParms.materialType.noTissue;
            }
            // capradius is overwritten only when the geometry has a radius for the type, so the
            // caller's value stays as the default otherwise.
            if (sg.GetCapTypeRadius (mattype,ref radius, true) == true)
            {
                capradius = radius;
            }
        }
        
        public bool GetSlideInfo (int slideID,out float xorigin, out float yorigin, out float width, out float height)
        {
            // Returns the first slide-type container with this ID. The origin is the corner the
            // point tests here treat as maximum X and Y, and the slide spans back to X - width and
            // Y - height.
            xorigin = yorigin  = width = height = 0.0f;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.LCMSlide ||
                    containers[i].Type == CommonTypesParms.containerType.Microlafinator)
                {
                    if (containers[i].ID == slideID)
                    {
                        xorigin = containers[i].PhysicalCoordinateX;
                        yorigin = containers[i].PhysicalCoordinateY;
                        width = containers[i].Width;
                        height = containers[i].Height;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool GetLCMOffsets (int id,out float widthTop,out float widthBottom,out float heightLeft,out float heightRight,bool inMicrons)
        {
            bool found = false;
            // id must be 1..MAXLCMSLIDES, like in ResetLCMContainer.
            CommonTypesParms.containerType type = this.LCMContainerType[id-1];
            int i=0;
            for (; i<maxContainers; i++)
            {
                if (containers[i].ID == id && containers[i].Type == type)
                {
                    found = true;
                    break;
                }
            }
            // Uses the matched container's material type, or LCMTissue when no LCM container has
            // this ID.
            if (found == true)
                found = GetSlideOffsets (containers[i].MaterialType, out widthTop,out widthBottom,out heightLeft,out heightRight,inMicrons);
            else
                found = GetSlideOffsets (CommonTypesParms.materialType.LCMTissue, out widthTop,out widthBottom,out heightLeft,out heightRight,inMicrons);
            // Returns true whatever the search or the offset lookup found.
            return true;
        }

        public bool GetSlideOffsets (CommonTypesParms.materialType mtype,out float widthTop,out float widthBottom,out float heightLeft,out float heightRight,bool inMicrons)
        {
            // The outputs start at zero and the geometry fills them by reference. The method
            // returns true whether or not any offset was found.
            widthTop = widthBottom = heightLeft = heightRight = 0;

            //ALWAYS CALL FILEMGR SO THAT GEOMETRY CAN BE PICKED UP FROM ALTERNATE LOCATIONS
            if (sg == null)
                sg = new FileManager.StageGeometries();

            sg.GetSlideOffsets (mtype,ref widthTop,ref widthBottom,ref heightLeft,ref heightRight, inMicrons);
            return true;
        }

        public bool GetCoordinates (CommonTypesParms.containerType type, int id,out float x, out float y, out float height,out float width,out float radius)
        {
            // Takes the first container matching type and ID, whatever its position. Note that the
            // signature lists height before width.
            x = y = width = height = radius = 0.0f;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == type && containers[i].ID == id)
                {
                    x = containers[i].PhysicalCoordinateX;
                    y = containers[i].PhysicalCoordinateY;
                    width = containers[i].Width; 
                    height = containers[i].Height;
                    radius = containers[i].Radius;
                    return true;
                }
            }
            return false;
        }
        public bool PointCrossesRegion(float x, float y,float toX, float toY)
        {
            // Returns true when the start and end points fall in different containers. Slides are
            // rectangles from X - Width to X and Y - Height to Y, while caps and offload
            // containers are circles, so a point at (11,11) with center (10,10) and radius 2 gives
            // 1 + 1 <= 4 and is inside. Overlaps go to the lower slot.
            int fromIndex = -1;
            int toIndex = -1;

            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.LCMSlide  || 
                    containers[i].Type == CommonTypesParms.containerType.Microlafinator )
                {
                    if (containers[i].PhysicalCoordinateX >= x && 
                        (containers[i].PhysicalCoordinateX -containers[i].Width) <= x &&
                        containers[i].PhysicalCoordinateY >= y &&
                        (containers[i].PhysicalCoordinateY -containers[i].Height) <= y)
                    {
                        fromIndex = i;
                        break;
                    }
                }
                if (containers[i].Type == CommonTypesParms.containerType.SlideCap || 
                    containers[i].Type == CommonTypesParms.containerType.OffloadContainer)
                {
                    if ( (x - containers[i].PhysicalCoordinateX)*(x - containers[i].PhysicalCoordinateX) +
                        (y - containers[i].PhysicalCoordinateY)*(y - containers[i].PhysicalCoordinateY)
                        <= containers[i].Radius*containers[i].Radius)
                    {
                        fromIndex = i;
                        break;
                    }
                }
            }

            // A start point outside every container gives false, even if the end point lies inside
            // one.
            if (fromIndex == -1)
                return false;

            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.LCMSlide  || 
                    containers[i].Type == CommonTypesParms.containerType.Microlafinator)
                {
                    if (containers[i].PhysicalCoordinateX >= toX && 
                        (containers[i].PhysicalCoordinateX -containers[i].Width) <= toX &&
                        containers[i].PhysicalCoordinateY >= toY &&
                        (containers[i].PhysicalCoordinateY -containers[i].Height) <= toY)
                    {
                        toIndex = i;
                        break;
                    }
                }
                if (containers[i].Type == CommonTypesParms.containerType.SlideCap || 
                    containers[i].Type == CommonTypesParms.containerType.OffloadContainer)
                {
                    if ( (toX - containers[i].PhysicalCoordinateX)*(toX - containers[i].PhysicalCoordinateX) +
                        (toY - containers[i].PhysicalCoordinateY)*(toY - containers[i].PhysicalCoordinateY)
                        <= containers[i].Radius*containers[i].Radius)
                    {
                        toIndex = i;
                        break;
                    }
                }
            }

            // An end point outside every container (-1) while the start is inside one gives true.
            // Both points in the same container give false.
            if (fromIndex != toIndex)
                return true;

            return false;
        }

        public int GetNumberOfContainers ()
        {
            // Counts all slots in use, including offload containers and caps that AddCap appended.
            return maxContainers;
        }

        public void GetAllContainers (out CommonTypesParms.containerLocation [] outContainer)
        {
            // Returns copies. Unlike GetContainer, the annotation is not copied and current
            // locations of zero or less are not replaced by physical ones.
            outContainer = new CommonTypesParms.containerLocation [maxContainers];
            for (int i=0; i<maxContainers; i++)
            {
                outContainer[i] = new CommonTypesParms.containerLocation();
                outContainer[i].name = containers[i].Name;
                outContainer[i].position = containers[i].Position;
                outContainer[i].locationX = containers[i].PhysicalCoordinateX;
                outContainer[i].locationY = containers[i].PhysicalCoordinateY;
                outContainer[i].currentLocationX = containers[i].currentLocationX;
                outContainer[i].currentLocationY = containers[i].currentLocationY;
                outContainer[i].depth  = containers[i].Depth;
                outContainer[i].height  = containers[i].Height;
                outContainer[i].width  = containers[i].Width;
                outContainer[i].type = containers[i].Type;
                outContainer[i].radius = containers[i].Radius;
                if ((outContainer[i].type == CommonTypesParms.containerType.LCMSlide)  ||
                    (outContainer[i].type == CommonTypesParms.containerType.Microlafinator))
                {
                    GetSlideOffsets (CommonTypesParms.materialType.LCMTissue,out outContainer[i].slideOffsetTop,out outContainer[i].slideOffsetBottom,
                        out outContainer[i].slideOffsetLeft,out outContainer[i].slideOffsetRight,true);
                }
            }
        }

        public bool GetContainerAtPosition (int x, int y, out CommonTypesParms.containerLocation outContainer)
        {
            // Tests the stored geometry in locations, not the live containers. If nothing is hit,
            // type stays None and the method still returns true.
            outContainer = new CommonTypesParms.containerLocation();
            outContainer.type = CommonTypesParms.containerType.None;
            for (int i=0; i<locations.Length; i++)
            {
                if (locations[i] == null)
                    continue;
                if (locations[i].type == CommonTypesParms.containerType.SlideCap)
                {
                    // Caps are circles around their current location. Slides, stage wells and
                    // Microlafinators are rectangles with the current location as the maximum
                    // corner, and other types are never hit.
                    if ( (x - locations[i].currentLocationX)*(x - locations[i].currentLocationX) +
                        (y - locations[i].currentLocationY)*(y - locations[i].currentLocationY)
                        <= locations[i].radius*locations[i].radius)
                    {
                        locations[i].CopyContainer (ref outContainer);
                        break;
                    }
                }
                else if (locations[i].type == CommonTypesParms.containerType.LCMSlide ||
                    locations[i].type == CommonTypesParms.containerType.StageWell  ||
                    locations[i].type == CommonTypesParms.containerType.Microlafinator )
                {
                    if (x <= locations[i].currentLocationX && x >= (locations[i].currentLocationX - locations[i].width) &&
                        y <= locations[i].currentLocationY && y >= (locations[i].currentLocationY - locations[i].height))
                    {
                        locations[i].CopyContainer (ref outContainer);
                        break;
                    }
                }
                
            }
            return true;
        }

        public bool GetSlideIDAtPosition (float x, float y, out int slideID)
        {
            // 0 means no slide at the point, and the method returns true either way. The test uses
            // the slides' physical coordinates as the maximum corner.
            slideID = 0;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].Type == CommonTypesParms.containerType.LCMSlide ||
                    containers[i].Type == CommonTypesParms.containerType.Microlafinator )
                {
                    if (x <= containers[i].PhysicalCoordinateX && x >= (containers[i].PhysicalCoordinateX - containers[i].Width) &&
                        y <= containers[i].PhysicalCoordinateY && y >= (containers[i].PhysicalCoordinateY - containers[i].Height))
                    {
                        slideID = containers[i].ID;
                        break;
                    }
                }
            }
            return true;
        }

        //this function sets a given container with a given name and type with given attributes.
        public void SetContainer (string name, int id, CommonTypesParms.containerType type, CommonTypesParms.containerLocation outContainer)
        {
            for (int i=0; i<maxContainers; i++)
            {
                // A non-empty name or the ID and type pair selects the container, and only the
                // first match is updated.
                if ((name != "" && containers[i].Name == name) ||
                    (containers[i].ID == id && containers[i].Type == type))
                {
                    if (type == CommonTypesParms.containerType.SlideCap)
                    {
                        int j=0;
                        for (j=0;j<maxrecords;j++)
                        {
                            // Appends the new position into the first free (-1) column of the
                            // cap's history row, and only for IDs below 5. When all 7 columns are
                            // full the move is not recorded.
                            if (containers[i].ID - 1 < maxcaps && capPositions[containers[i].ID-1,j] == -1)
                            {
                                capPositions[containers[i].ID-1,j] = (int) outContainer.position;
                                break;
                            }
                        }

                        if (outContainer.position == CommonTypesParms.containerPosition.QC1 ||
                            outContainer.position == CommonTypesParms.containerPosition.QC2 ||
                            outContainer.position == CommonTypesParms.containerPosition.QC3 ||
                            outContainer.position == CommonTypesParms.containerPosition.QC4)
                        {
                            // This runs before the container's Position is overwritten below, so
                            // GetNextCapIndex still sees this cap at its previous position.
                            activeCapIndex = GetNextCapIndex ();
                        }

                        // Any index from 4 to 98 is clamped to 3, and 99 is kept.
                        if (this.activeCapIndex > 3 && activeCapIndex != NOCAPS2LOAD)
                            activeCapIndex = 3;
                    }

                    // The name argument always replaces the name, so matching by ID with an empty
                    // name clears it. Type is also replaced from outContainer, while depth,
                    // annotation and material type are not copied.
                    containers[i].Name = name;
                    containers[i].Position = outContainer.position;
                    containers[i].PhysicalCoordinateX = outContainer.locationX;
                    containers[i].PhysicalCoordinateY = outContainer.locationY;
                    containers[i].currentLocationX = outContainer.currentLocationX;
                    containers[i].currentLocationY = outContainer.currentLocationY;
                    containers[i].Height = outContainer.height;
                    containers[i].Width = outContainer.width;
                    containers[i].Type = outContainer.type;
                    containers[i].Radius = outContainer.radius;
                    return;
                }
            }
        }
        public bool UpdateItemsInContainer (int id,CommonTypesParms.containerType type,ArrayList itemsInfo, bool uvCut)
        {
            bool found  = false;
            for (int i=0; i<maxContainers; i++)
            {
                if (containers[i].ID == id && containers[i].Type == type)
                {
                    // Delegates to the first container matching ID and type and returns its
                    // result, or false if there is none.
                    found = containers[i].UpdateItemsInContainer (itemsInfo, uvCut);
                    break;
                }
            }
            return found;
        }

        public int GetNextCapIndex ()
        {
            int index = 0;
            int i=0;
            int returnIndex = NOCAPS2LOAD;

            // Checks cap IDs 1..4 in order and looks only at the first slot holding each ID. It
            // returns the zero-based index of the first cap at a load position. For example, cap 1
            // at QC1 and cap 2 at Load2 give 1, and no loaded cap gives 99.
            for (i=0; i< maxcaps; i++)
            {
                for (index=0; index<maxContainers; index++)
                {
                    if (containers[index].Type == CommonTypesParms.containerType.SlideCap &&
                        containers[index].ID == i + 1)
                        break;
                }
                if (index < maxContainers)
                {
                    if (containers[index].Position == CommonTypesParms.containerPosition.Load1 ||
                        containers[index].Position == CommonTypesParms.containerPosition.Load2 ||
                        containers[index].Position == CommonTypesParms.containerPosition.Load3 ||
                        containers[index].Position == CommonTypesParms.containerPosition.Load4 )
                    {
                        //cap present
                        returnIndex = i;
                        break;
                    }
                }
            }


            return returnIndex;
        }

        public bool GetLocation (CommonTypesParms.containerPosition conposition, out CommonTypesParms.containerLocation conInfo)
        {
            bool retVal = false;

            //ALWAYS CALL FILEMGR SO THAT GEOMETRY CAN BE PICKED UP FROM ALTERNATE LOCATIONS
            if (sg == null)
                sg = new FileManager.StageGeometries();

            CommonTypesParms.containerLocation [] locs = null;
            // Reads the geometry into a local array each call, so the shared locations array is
            // not refreshed here.
            sg.GetLocations (ref locs, true);

            // conInfo stays null when no location has the requested position.
            conInfo = null;
            for (int i=0; i<locs.Length; i++)
            {
                if (locs[i] != null && locs[i].position == conposition)
                {
                    locs[i].CopyContainer (ref conInfo);
                    retVal = true;
                    break;
                }
            }
            return retVal;

        }

        public bool GetLocation (int id,CommonTypesParms.containerType type, out CommonTypesParms.containerLocation outContainer)
        {
            bool retVal = false;
            outContainer = null;
            for (int i=0; i<this.locations.Length; i++)
            {
                // id is compared with the integer value of the position enum, not with a container
                // ID, and the search reads the shared locations array.
                if (locations[i] != null && (int) locations[i].position == id && locations[i].type == type)
                {
                    locations[i].CopyContainer (ref outContainer);
                    retVal = true;
                    break;
                }
            }
            return retVal;
        }
        public bool GetLocationAtPoint (float x, float y, out CommonTypesParms.containerLocation conInfo)
        {
            float Xmax,Ymax,lenX,lenY;
            // Discards the extents that the full overload returns.
            return GetLocationAtPoint (x,y,out conInfo,out Xmax,out lenX,out Ymax,out lenY);
        }

        public bool GetLocationAtPoint (float x, float y, out CommonTypesParms.containerLocation conInfo, out float Xmax, out float lenX, out float Ymax, out float lenY)
        {
            bool retVal = false;
            conInfo = null;
            Xmax = Ymax = lenX = lenY = 0;
            // Switches back to the directory captured at construction, so that geometry is read
            // from the same working directory as when the object was built.
            if (appFolder != Directory.GetCurrentDirectory())
                Directory.SetCurrentDirectory (appFolder);
            //ALWAYS CALL FILEMGR SO THAT GEOMETRY CAN BE PICKED UP FROM ALTERNATE LOCATIONS
            if (sg == null)
                sg = new FileManager.StageGeometries();

            try
            {
                CommonTypesParms.containerLocation [] locs = null;
                sg.GetLocations (ref locs, true);
                for (int i=0; i<locs.Length; i++)
                {
                    if (locs[i] != null)
                    {
                        if (locs[i].type == CommonTypesParms.containerType.OffloadContainer)
                        {
                            // Offload locations use a square test with strict bounds, |dx| < R and
                            // |dy| < R, not a circle. For example, with the center at (100,50) and
                            // R 10, the point (105,55) hits, giving Xmax 105, Ymax 55 and lengths
                            // 10.
                            if ( (locs[i].radius > Math.Abs (x - locs[i].locationX)) && (locs[i].radius > Math.Abs (y - locs[i].locationY)))
                            {
                                Xmax = locs[i].locationX  + (locs[i].radius / 2);
                                Ymax = locs[i].locationY  + (locs[i].radius / 2);
                                lenX = lenY = locs[i].radius;
                                locs[i].CopyContainer (ref conInfo);
                                retVal = true;
                                break;
                            }
                        }
                        else if (locs[i].type == CommonTypesParms.containerType.SlideCap ||
                            locs[i].type == CommonTypesParms.containerType.QCContainer	||
                            locs[i].position == CommonTypesParms.containerPosition.CameraWC)
                        {
                            // Caps, QC containers and the CameraWC position use the same square
                            // test but report the full box. With R 10 at (100,50) that gives Xmax
                            // 110, Ymax 60 and lengths 20.
                            if ( (locs[i].radius > Math.Abs (x - locs[i].locationX)) && (locs[i].radius > Math.Abs (y - locs[i].locationY)))
                            {
                                Xmax = locs[i].locationX  + locs[i].radius ;
                                Ymax = locs[i].locationY  + locs[i].radius ;
                                lenX = lenY = locs[i].radius * 2;
                                locs[i].CopyContainer (ref conInfo);
                                retVal = true;
                                break;
                            }
                        }
                        else if (locs[i].type == CommonTypesParms.containerType.LCMSlide ||
                            locs[i].type == CommonTypesParms.containerType.Microlafinator || 
                            locs[i].type == CommonTypesParms.containerType.StageWell )
                        {
                            // Rectangles are anchored at their maximum corner, so Xmax and Ymax
                            // are the stored location itself.
                            if (x <= locs[i].locationX && x >= (locs[i].locationX - locs[i].width) &&
                                y <= locs[i].locationY && y >= (locs[i].locationY - locs[i].height))
                            {
                                Xmax = locs[i].locationX;
                                Ymax = locs[i].locationY;
                                lenX = locs[i].width;
                                lenY = locs[i].height;
                                locs[i].CopyContainer (ref conInfo);
                                retVal = true;
                                break;
                            }
                        }


                    }
                }
            }
            catch
            {
                // Any failure while reading or testing, including a null geometry array, is
                // replaced by a generic Exception whose message names the stage geometry file.
                throw new Exception(string.Format("Problem reading {0} file.","stage geometry"));
            }

            return retVal;
        }

        public bool GetOverviewDimensions (out int width, out int height)
        {
            // 480 by 160 is returned with false when the stage has no insert info.
            width = 480;
            height = 160;
            bool retVal = false;

            FileManager.StageInsertInfo info = this.sg.GetStageInsertInfo ();
            if (info != null)
            {
                width= info.OverviewWidth;
                height = info.OverviewHeight;
                retVal = true;
            }

            return retVal;
        }

        public int GetTotalCapLocations ()
        {
            // Defaults to 4 cap locations when the stage has no insert info.
            int totalCapLocs = 4;

            FileManager.StageInsertInfo info = this.sg.GetStageInsertInfo ();
            if (info != null)
                totalCapLocs = info.CapPositions;

            return totalCapLocs;
        }

        public FileManager.StageInsertInfo GetStageInsertInfo ()
        {
            // Passes the geometry's insert info through, which may be null.
            return this.sg.GetStageInsertInfo ();
        }

        //Save Stage Offsets in the Admin created file.
        public bool SaveStageOffsets (float xOffset, float yOffset)
        {
            //ALWAYS CALL FILEMGR SO THAT GEOMETRY CAN BE PICKED UP FROM ALTERNATE LOCATIONS
            if (sg == null)
                sg = new FileManager.StageGeometries();

            // Returns whatever the geometry's save reports.
            return sg.SaveStageOffsets (xOffset, yOffset);
        }
        public string GetLCMTag (int index)
        {
            string sType = "Slide";
            // index here is zero-based, unlike the 1-based IDs of the other LCM methods. An
            // in-range index can still give null when fewer plugins were created, and an
            // out-of-range one gives "Slide".
            if (index >=0 && index <= (FileManager.fileManager.MAXLCMSLIDES - 1))
            {
                sType = this.containerTypeNames [index];
            }
            return sType;
        }

        public string GetLCMContainerString (int id)
        {
            if (id < 1 || id > FileManager.fileManager.MAXLCMSLIDES)
            {
                // IDs outside 1..MAXLCMSLIDES report the default LCMSlide name.
                return CommonTypesParms.containerType.LCMSlide.ToString ();
            }
            return this.LCMContainerType[id-1].ToString ();
        }

        /// <summary>
        /// Get the container type directly as enum types. 1 for default type director.
        /// </summary>
        /// <param name="id">index id whether 1..3 for now</param>
        public int GetLCMContainerType(int id)
        {
            if (id < 1 || id > FileManager.fileManager.MAXLCMSLIDES)
            {
                return (int) CommonTypesParms.containerType.LCMSlide;
            }
            // Returns the enum's integer value, with LCMSlide for out-of-range IDs.
            return (int) this.LCMContainerType[id-1];
        }
    }
}
