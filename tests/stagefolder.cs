using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

//The library reads its files relative to the current directory, so the tests run one at a time.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace ContainerManager.Tests
{
    /// <summary>
    /// Runs a test in a new temporary folder, made the current directory, holding copies of the
    /// shipped XML files.
    /// </summary>
    public abstract class stageFolder : IDisposable
    {
        private string previousFolder = Directory.GetCurrentDirectory ();
        private string folder = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());

        protected stageFolder ()
        {
            Directory.CreateDirectory (folder);
            foreach (string name in new string [] { "CMContainersOptions.xml", "StageGeometries.xml" })
                File.Copy (Path.Combine (AppContext.BaseDirectory, name), Path.Combine (folder, name));
            Directory.SetCurrentDirectory (folder);
        }

        public void Dispose ()
        {
            Directory.SetCurrentDirectory (previousFolder);
            Directory.Delete (folder, true);
        }

        //A manager as the instrument software starts it.
        protected containerManager StartManager ()
        {
            containerManager manager = new containerManager (new FileManager.fileManager ());
            string errormsg;
            Assert.True (manager.Initialize (out errormsg), errormsg);
            return manager;
        }

        //Rewrites a file of the folder with the first match of pattern replaced.
        protected void ReplaceInFile (string name, string pattern, string newText)
        {
            Regex regex = new Regex (pattern, RegexOptions.Singleline);
            string text = File.ReadAllText (name);
            Assert.Matches (regex, text);
            File.WriteAllText (name, regex.Replace (text, newText, 1));
        }
    }
}
