using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace Workbench.Lab {
    /// <summary>
    /// Base class for settings that are saved to a file together with build options.
    /// </summary>
    public partial class BuildFileWriter {
        bool buildOptionsSet;
        BuildOptions buildOptions;
        /// <summary>
        /// Creates an instance with default build options.
        /// </summary>
        public BuildFileWriter() {
            // Default options stay in place until BuildOptions is assigned; that assignment can
            // happen only once.
            buildOptions=new BuildOptions();
        }
        /// <summary>
        /// Derived classes override this method to persist its properties in a String
        /// that must be assigned to the Value property.
        /// </summary>
        protected virtual void PersistParameters() {}
        /// <summary>
        /// Derived classes override this method to load the properties from the string in the
        /// Value property.
        /// </summary>
        protected virtual void RetrieveParameters() {}
        /// <summary>
        /// Derived classes override this method to write themselves to the file.
        /// </summary>
        protected virtual void WriteFile(string fileName) {}
        /// <summary>
        /// Saves the settings to a file.
        /// </summary>
        /// <param name="fileName">The file system path to save to.</param>
        public void SaveToFile(string fileName) {
            // PersistParameters runs first so derived classes can fill Value before the file is
            // written.
            PersistParameters();
            WriteFile(fileName);
        }
        /// <summary>
        /// Gets the build options to accompany the settings.
        /// </summary>
        [Browsable(false)]
        public BuildOptions BuildOptions {
            get {
                return buildOptions;
            }
            set {
                // Only one assignment is allowed; a second throws InvalidOperationException, even
                // when the same instance is assigned again.
                if(!buildOptionsSet) {
                    buildOptions=value;
                    buildOptionsSet=true;
                } else {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
