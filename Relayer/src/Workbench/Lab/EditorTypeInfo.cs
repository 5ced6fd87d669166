/*
 * Pairs an extensible type with the editor that opens its files, the extensions it handles, and a
 * ready-made file-dialog filter built from a description and those extensions.
 */
using System;
using System.Xml.Serialization;

namespace Workbench.Lab
{
    /// <summary>
    /// Describes an editor type and the files it handles.
    /// </summary>
    internal class EditorTypeInfo : TypeInfo
    {
        private readonly string editorName;
        internal readonly string extensions;
        internal readonly string fileFilter;

        /// <summary>
        /// Name of editor to use when editing file.
        /// </summary>
        public string EditorName
        {
            get
            {
                return editorName;
            }
        }

        /// <summary>
        /// The type is named by type name and assembly file and only resolved later, when the base
        /// class creates an instance.
        /// </summary>
        internal EditorTypeInfo(string name, string fileDescription, string extensions,
            string editorName, string typeName, string assemblyFile) :
            base(name, typeName, assemblyFile)
        {
            this.editorName = editorName;
            this.extensions = extensions;
            this.fileFilter = TextUtil.BuildFileFilter(fileDescription, extensions);
        }

        /// <summary>
        /// This overload takes a type that is already loaded, so no assembly lookup is needed.
        /// </summary>
        internal EditorTypeInfo(string name, string fileDescription, string extensions,
            string editorName, Type type) : base(name, type)
        {
            this.editorName = editorName;
            this.extensions = extensions;
            this.fileFilter = TextUtil.BuildFileFilter(fileDescription, extensions);
        }
    }
}
