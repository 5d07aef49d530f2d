using System;
using System.IO;

namespace FileManager
{
    //XML files of the instrument, named after their members.
    public enum XMLFile
    {
        CMContainersOptions,
        StageGeometries
    }

    //Binary files of the instrument, named after their members.
    public enum BinaryFile
    {
        ContainerInfo
    }

    /// <summary>
    /// Names the files the instrument reads and writes. The primary file stands in the current
    /// directory, the alternate (admin-created) copy in its subfolder Admin.
    /// </summary>
    public class fileManager
    {
        //Right 3 LCM slides.
        public const int MAXLCMSLIDES = 3;
        private const string ALTERNATEFOLDER = "Admin";

        public fileManager ()
        {
        }

        public string GetXMLFilename (XMLFile file, bool alternate)
        {
            return GetPath (file.ToString () + ".xml", alternate);
        }

        public string GetFilename (BinaryFile file, bool alternate)
        {
            return GetPath (file.ToString () + ".bin", alternate);
        }

        private string GetPath (string name, bool alternate)
        {
            if (alternate)
                return Path.Combine (ALTERNATEFOLDER, name);
            return name;
        }
    }
}
