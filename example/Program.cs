using System;
using System.IO;

namespace ContainerManagerExample
{
    /// <summary>
    /// Starts the container manager as the instrument software does, loads cap 1 and prints the
    /// containers on the stage.
    /// </summary>
    public class Program
    {
        public static int Main ()
        {
            //The library reads its XML files from the current directory, where the build copies them.
            Directory.SetCurrentDirectory (AppContext.BaseDirectory);

            FileManager.fileManager files = new FileManager.fileManager ();
            ContainerManager.containerManager manager = new ContainerManager.containerManager (files);

            string errormsg;
            if (manager.Initialize (out errormsg) == false)
            {
                Console.WriteLine (errormsg);
                return 1;
            }

            //Cap 1 is present on load position 1.
            manager.AddCap (1, true, true, CommonTypesParms.materialType.noTissue);

            CommonTypesParms.containerLocation [] all;
            manager.GetAllContainers (out all);
            foreach (CommonTypesParms.containerLocation loc in all)
                Console.WriteLine ("{0,-16} {1,-9} x {2,7} y {3,7}", loc.type, loc.position, loc.locationX, loc.locationY);
            return 0;
        }
    }
}
