using System;
using System.IO;
using System.Xml.Serialization;

namespace FileManager
{
    /// <summary>
    /// Overview image size and number of cap positions of the stage insert.
    /// </summary>
    public class StageInsertInfo
    {
        private int _OverviewWidth = 0;
        private int _OverviewHeight = 0;
        private int _CapPositions = 0;

        public int OverviewWidth
        {
            get
            {
                return _OverviewWidth;
            }
            set
            {
                _OverviewWidth = value;
            }
        }

        public int OverviewHeight
        {
            get
            {
                return _OverviewHeight;
            }
            set
            {
                _OverviewHeight = value;
            }
        }

        public int CapPositions
        {
            get
            {
                return _CapPositions;
            }
            set
            {
                _CapPositions = value;
            }
        }
    }

    /// <summary>
    /// The stage geometry file, in microns. It is read afresh on every call, from the Admin copy
    /// when there is one, so that geometry saved since is picked up.
    /// </summary>
    public class StageGeometries
    {
        //Cap radius of one material type.
        public class capRadius
        {
            public CommonTypesParms.materialType material;
            public float radius;
        }

        //Slide offsets of one material type.
        public class slideOffset
        {
            public CommonTypesParms.materialType material;
            public float top;
            public float bottom;
            public float left;
            public float right;
        }

        //Contents of the geometry file. Locations are stored without the stage offsets.
        [XmlRoot ("StageGeometries")]
        public class stageGeometriesSerializer
        {
            public float stageOffsetX;
            public float stageOffsetY;
            public StageInsertInfo insertInfo;
            public capRadius [] capRadii;
            public slideOffset [] slideOffsets;
            public CommonTypesParms.containerLocation [] locations;
        }

        private const float MICRONSPERMM = 1000.0f;

        public StageGeometries ()
        {
        }

        //Reads the Admin copy when it exists and alternate is set, else the primary file.
        private stageGeometriesSerializer Read (bool alternate)
        {
            fileManager files = new fileManager ();
            string filename = files.GetXMLFilename (XMLFile.StageGeometries, true);
            if (alternate == false || !File.Exists (filename))
                filename = files.GetXMLFilename (XMLFile.StageGeometries, false);

            using (FileStream fs = new FileStream (filename, FileMode.Open, FileAccess.Read))
            {
                return (stageGeometriesSerializer) new XmlSerializer (typeof (stageGeometriesSerializer)).Deserialize (fs);
            }
        }

        private float ToUnits (float microns, bool inMicrons)
        {
            if (inMicrons)
                return microns;
            return microns / MICRONSPERMM;
        }

        //A new array of the file's locations, moved by the stage offsets; the current location starts there too.
        public void GetLocations (ref CommonTypesParms.containerLocation [] locs, bool alternate)
        {
            stageGeometriesSerializer geometry = Read (alternate);
            foreach (CommonTypesParms.containerLocation loc in geometry.locations)
            {
                if (loc == null)
                    continue;
                loc.locationX += geometry.stageOffsetX;
                loc.locationY += geometry.stageOffsetY;
                loc.currentLocationX = loc.locationX;
                loc.currentLocationY = loc.locationY;
            }
            locs = geometry.locations;
        }

        //Null when the file holds no insert info.
        public StageInsertInfo GetStageInsertInfo ()
        {
            return Read (true).insertInfo;
        }

        //False, with radius unchanged, when the file has no radius for this material.
        public bool GetCapTypeRadius (CommonTypesParms.materialType mtype, ref float radius, bool inMicrons)
        {
            foreach (capRadius cap in Read (true).capRadii)
            {
                if (cap.material == mtype)
                {
                    radius = ToUnits (cap.radius, inMicrons);
                    return true;
                }
            }
            return false;
        }

        //False, with the offsets unchanged, when the file has none for this material.
        public bool GetSlideOffsets (CommonTypesParms.materialType mtype, ref float top, ref float bottom, ref float left, ref float right, bool inMicrons)
        {
            foreach (slideOffset offset in Read (true).slideOffsets)
            {
                if (offset.material == mtype)
                {
                    top = ToUnits (offset.top, inMicrons);
                    bottom = ToUnits (offset.bottom, inMicrons);
                    left = ToUnits (offset.left, inMicrons);
                    right = ToUnits (offset.right, inMicrons);
                    return true;
                }
            }
            return false;
        }

        //Writes the geometry with these stage offsets to the Admin copy.
        public bool SaveStageOffsets (float xOffset, float yOffset)
        {
            try
            {
                stageGeometriesSerializer geometry = Read (true);
                geometry.stageOffsetX = xOffset;
                geometry.stageOffsetY = yOffset;

                string filename = new fileManager ().GetXMLFilename (XMLFile.StageGeometries, true);
                Directory.CreateDirectory (Path.GetDirectoryName (filename));
                using (FileStream fs = new FileStream (filename, FileMode.Create))
                {
                    new XmlSerializer (typeof (stageGeometriesSerializer)).Serialize (fs, geometry);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
