using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace LicenseOptions
{
    /// <summary>
    /// Reads the container options file, the list of container plugins by assembly and type name,
    /// and creates the plugins late-bound.
    /// </summary>
    public class licenseOptions
    {
        //One plugin: the assembly to load and the type to create from it.
        public class assemblyTypeName
        {
            public string assemblyName;
            public string typeName;
        }

        //Contents of the container options file, in slot order.
        [XmlRoot ("CMContainersOptions")]
        public class assemblyTypeNamesSerializer
        {
            public assemblyTypeName [] names;
        }

        private int maxOptions = 0;

        public licenseOptions (int maxOptions)
        {
            this.maxOptions = maxOptions;
        }

        //The plugins named in xmlFile, at most maxOptions of them.
        public assemblyTypeNamesSerializer GetOptions (string xmlFile)
        {
            assemblyTypeNamesSerializer options;
            using (FileStream fs = new FileStream (xmlFile, FileMode.Open, FileAccess.Read))
            {
                options = (assemblyTypeNamesSerializer) new XmlSerializer (typeof (assemblyTypeNamesSerializer)).Deserialize (fs);
            }
            if (options.names.Length > maxOptions)
                Array.Resize (ref options.names, maxOptions);
            return options;
        }

        //Null when the assembly or the type can't be had.
        public object CreateLateBoundInstance (string assemblyName, string typeName)
        {
            Type type;
            try
            {
                type = Assembly.Load (assemblyName).GetType (typeName);
            }
            catch (IOException)
            {
                return null;
            }
            if (type == null)
                return null;
            return Activator.CreateInstance (type);
        }
    }
}
