/*
 * Holds one stage container's state: its identity, type, position and material, its geometry in
 * microns, where it stands now, and an untyped list of the items it holds. Initialize places the
 * container. It derives the ID from the position's number within its group and copies geometry
 * from the stage geometry location whose type and position both match. Type must therefore be set
 * before Initialize is called, as the subclass constructors in containers.cs do. Reset, Shutdown
 * and UpdateItemsInContainer each touch only part of that state.
 */
using System;
using System.Collections;

namespace Container
{
    /// <summary>
    /// A container on the stage: a slide, a cap or an offload spot, with its geometry in microns
    /// and the items it holds.
    /// </summary>
    public class container
    {
        /// <summary>
        /// Keeps its last value when Initialize gets a position outside the four numbered groups,
        /// such as NoPos or CameraWC.
        /// </summary>
        private int _ID = 0;
        private CommonTypesParms.containerType _Type = CommonTypesParms.containerType.None;
        private string _Name = null;
        private string _Annotation = null;
        private CommonTypesParms.containerPosition _Position = CommonTypesParms.containerPosition.NoPos;
        private CommonTypesParms.materialType _MaterialType = CommonTypesParms.materialType.noTissue;
        private float _Depth = 0.0f;
        private float _Radius = 0.0f;
        private float _PhysicalCoordinateX = 0.0f;
        private float _PhysicalCoordinateY = 0.0f;
        private float _Height = 0.0f;
        private float _Width = 0.0f;
        /// <summary>
        /// Never null, because the ItemsInfo setter swaps null for an empty list, so Shutdown and
        /// UpdateItemsInContainer use it without a check.
        /// </summary>
        private ArrayList _ItemsInfo = new ArrayList ();

        //Where the container is now, when it is away from its physical coordinate.
        public float currentLocationX = 0.0f;
        /// <summary>
        /// Initialize sets only the physical coordinates, so these keep whatever they held before,
        /// which is zero on a new container.
        /// </summary>
        public float currentLocationY = 0.0f;

        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }

        public CommonTypesParms.containerType Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public string Annotation
        {
            get
            {
                return _Annotation;
            }
            set
            {
                _Annotation = value;
            }
        }

        public CommonTypesParms.containerPosition Position
        {
            get
            {
                return _Position;
            }
            set
            {
                _Position = value;
            }
        }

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

        public float Depth
        {
            get
            {
                return _Depth;
            }
            set
            {
                _Depth = value;
            }
        }

        public float Radius
        {
            get
            {
                return _Radius;
            }
            set
            {
                _Radius = value;
            }
        }

        public float PhysicalCoordinateX
        {
            get
            {
                return _PhysicalCoordinateX;
            }
            set
            {
                _PhysicalCoordinateX = value;
            }
        }

        public float PhysicalCoordinateY
        {
            get
            {
                return _PhysicalCoordinateY;
            }
            set
            {
                _PhysicalCoordinateY = value;
            }
        }

        public float Height
        {
            get
            {
                return _Height;
            }
            set
            {
                _Height = value;
            }
        }

        public float Width
        {
            get
            {
                return _Width;
            }
            set
            {
                _Width = value;
            }
        }

        public ArrayList ItemsInfo
        {
            get
            {
                return _ItemsInfo;
            }
            set
            {
                // Assigning null yields a new empty list, which keeps the field's never-null rule.
                _ItemsInfo = value ?? new ArrayList ();
            }
        }

        /// <summary>
        /// Places the container at position. Its ID becomes the position's number within its group
        /// (Load3 gives 3, Unload2 gives 2), and its geometry comes from the stage location of its
        /// type at that position, left as it is when there is none.
        /// </summary>
        public void Initialize (CommonTypesParms.containerPosition position)
        {
            Position = position;
            // Each branch subtracts its group's first member, so every group must stay contiguous:
            // Unload3 is 7 and Unload1 is 5, giving 7 - 5 + 1 = 3.
            if (position >= CommonTypesParms.containerPosition.Load1 && position <= CommonTypesParms.containerPosition.Load4)
                ID = position - CommonTypesParms.containerPosition.Load1 + 1;
            else if (position >= CommonTypesParms.containerPosition.Unload1 && position <= CommonTypesParms.containerPosition.Unload3)
                ID = position - CommonTypesParms.containerPosition.Unload1 + 1;
            else if (position >= CommonTypesParms.containerPosition.Offload1 && position <= CommonTypesParms.containerPosition.Offload4)
                ID = position - CommonTypesParms.containerPosition.Offload1 + 1;
            else if (position >= CommonTypesParms.containerPosition.QC1 && position <= CommonTypesParms.containerPosition.QC4)
                ID = position - CommonTypesParms.containerPosition.QC1 + 1;

            CommonTypesParms.containerLocation [] locs = null;
            // Reads the geometry file afresh on each call, preferring the Admin copy, with
            // locations already shifted by the stage offsets. A missing or malformed file throws
            // out of Initialize after Position and ID have already changed.
            new FileManager.StageGeometries ().GetLocations (ref locs, true);
            foreach (CommonTypesParms.containerLocation loc in locs)
            {
                // Null entries are skipped and the first entry matching both type and position
                // wins. With no match, the geometry keeps its previous values.
                if (loc != null && loc.type == Type && loc.position == position)
                {
                    PhysicalCoordinateX = loc.locationX;
                    PhysicalCoordinateY = loc.locationY;
                    Width = loc.width;
                    Height = loc.height;
                    Depth = loc.depth;
                    Radius = loc.radius;
                    break;
                }
            }
        }

        //Clears what was set in the UI.
        public void Reset ()
        {
            // ID, position, geometry and items stay as they are; only the fields the UI sets
            // return to their defaults.
            Name = null;
            Annotation = null;
            MaterialType = CommonTypesParms.materialType.noTissue;
        }

        //Releases what the container holds.
        public void Shutdown ()
        {
            // Only the items go; name, position and geometry remain.
            ItemsInfo.Clear ();
        }

        /// <summary>
        /// Appends to the items already held rather than replacing them, and always reports true; a
        /// null list makes AddRange throw ArgumentNullException.
        /// </summary>
        public bool UpdateItemsInContainer (ArrayList itemsInfo, bool uvCut)
        {
            ItemsInfo.AddRange (itemsInfo);
            return true;
        }
    }
}
