using System;
using System.IO;
using Workbench.Lab;

namespace MenuReaders.Lab.Forms
{
    internal partial class HighlightSet
    {
        /// <summary>
        /// Loads relativePath under userRoot into primarySet and under appRoot into fallbackSet,
        /// so the user's configurations win over the shipped ones. A missing file leaves its set
        /// empty.
        /// </summary>
        static void LoadSets(string relativePath, string appRoot, string userRoot)
        {
            primarySet = ReadSet(userRoot, relativePath);
            fallbackSet = ReadSet(appRoot, relativePath);
            loaded = true;
        }

        static HighlightSet ReadSet(string root, string relativePath)
        {
            if (root != null)
            {
                string path = Path.Combine(root, relativePath.Replace('\\', Path.DirectorySeparatorChar));
                if (File.Exists(path))
                {
                    HighlightSet set = ObjectStorage.ReadXmlFile(path, new HighlightFileSerializer()) as HighlightSet;
                    if (set != null)
                        return set;
                }
            }
            return new HighlightSet();
        }
    }
}
