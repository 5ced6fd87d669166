using System;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace Workbench.Lab
{
    /// <summary>
    /// Represents an extensible type.
    /// </summary>
    public class TypeInfo
    {
        private string assemblyFile;
        private string typeName;
        private Type systemType;
        private string name;

        /// <summary>
        /// Builds a type info from the specified information.
        /// </summary>
        /// <param name="name">A name of a registered name.</param>
        /// <param name="typeName"></param>
        /// <param name="assemblyFile"></param>
        public TypeInfo(string name, string typeName, string assemblyFile)
        {
            // Only typeName is checked here.
            if (TextUtil.IsEmpty(typeName))
            {
                throw new ArgumentNullException("assemblyFile");
            }
            // The assembly path keeps its case, as file names are case-sensitive on some systems;
            // paths are compared without regard to case.
            this.assemblyFile = assemblyFile;
            this.typeName = typeName;
            this.name = name;
        }

        /// <summary>
        /// Builds a type info from the specified information.
        /// </summary>
        /// <param name="name">A name of a registered name.</param>
        /// <param name="type"></param>
        public TypeInfo(string name, Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            this.systemType = type;
            this.name = name;
        }

        /// <summary>
        /// Creates a TypeInfo for serialization.
        /// </summary>
        public TypeInfo()
        {
        }

        #region Props

        /// <summary>
        /// Gets or sets the name to use in user interface.
        /// </summary>
        [XmlAttribute()]
		[System.ComponentModel.ParenthesizePropertyName(  true  )]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The assemblyFile in which the class is defined.
        /// </summary>
        [XmlAttribute()]
        public string AssemblyFile
        {
            get { return assemblyFile; }
            set { assemblyFile = value; }
        }

        /// <summary>
        /// The name of the class.
        /// </summary>
        [XmlAttribute()]
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Type"/>.
        /// </summary>
        [XmlIgnore()]
        public Type Type
        {
            get { return systemType; }
            set { systemType = value; }
        }

        #endregion

        /// <summary>
        /// Creates an instance of the specified type.
        /// </summary>
        public object CreateInstance()
        {
            // Type is not specified, search for assemblyFile and typeName.
            if (systemType == null)
            {
                // Create an instance.
                object instance;
                // Lookup order: with no assembly file the entry assembly is used; otherwise the
                // path as given if it exists, otherwise the path relative to the application base
                // directory.
                if (TextUtil.IsEmpty(assemblyFile))
                {
                    instance = Assembly.GetEntryAssembly().CreateInstance(
                        typeName);
                }
                else if (File.Exists(assemblyFile))
                {
                    instance = ObjectStorage.LoadFromAssembly(assemblyFile, typeName);
                }
                else
                {
                    string name = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        assemblyFile);
                    instance = ObjectStorage.LoadFromAssembly(name, typeName);
                }
                // The resolved type is cached, so later calls go straight to
                // Activator.CreateInstance, which also allows non-public constructors.
                // A type that could not be loaded (the error is already shown) leaves it unresolved.
                if (instance != null)
                    systemType = instance.GetType();
                return instance;
            }

			// Create an instance of the specified type.
            return Activator.CreateInstance(systemType, true);
        }
    }
}
