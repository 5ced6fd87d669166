/*
 * Groups static helpers shared by tool windows. They create an object from an assembly file, copy
 * an object's public properties to and from FolderEntry arrays, serialize XML to and from files,
 * strings and streams, and find a resource stream in a culture's satellite assembly or the main
 * assembly. Each XML helper that takes a Type builds a new XmlSerializer and passes it to the
 * overload taking a serializer. PaddingEdges holds four integer margins whose XML form omits edges
 * left at the default.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Workbench.Lab
{
	/// <summary>
	/// ObjectStorage クラスは、ツール ウィンドウにより共有されるメソッドを分類する。
	/// </summary>
	public sealed class ObjectStorage
	{
		#region Private Constructors

        /// <summary>
        /// ObjectStorage クラスの新しいインスタンスを初期化する。
        /// プラグイン作者にはコンストラクタの使用は禁止する。
        /// </summary>
		private ObjectStorage() { }

        #endregion

        #region Public メソッド

        /// <summary>
        /// DLL ファイルに基づくオブジェクトを作成。
        /// </summary>
        /// <param name="path">新しく作られるオブジェクトが所属するアセンブリ。</param>
        /// <param name="typeName">新しい作成オブジェクトの返された型の厳密な名前。</param>
        /// <returns>新しく作成されたオブジェクト。DLL ファイルに定義されてないオブジェクトの場合、null。</returns>
        public static object LoadFromAssembly(string path, string typeName)
        {
            // The assembly is identified by the file name without extension and located through a
            // CodeBase set to the given path.
            object instance = null;
            AssemblyName assemblyName = new AssemblyName();
            assemblyName.Name = Path.GetFileNameWithoutExtension(path);
            assemblyName.CodeBase = path;
            try
            {
                Assembly assembly = Assembly.Load(assemblyName);
                // CreateInstance returns null when the assembly has no type of that name; the type
                // must have a public parameterless constructor.
                instance = assembly.CreateInstance(typeName);
            }
            catch( FileNotFoundException e )
            {
                // These three load failures are reported through AppHost.ShowError and leave the
                // result null; other exceptions reach the caller.
                AppHost.ShowError(e.Message);
            }
            catch( BadImageFormatException e )
            {
                AppHost.ShowError(e.Message);
            }
            catch( FileLoadException e )
            {
                AppHost.ShowError(e.Message);
            }
            return instance;
        }

        /// <summary>
        /// 指定したオブジェクトのパラメータ一覧を返す。
        /// </summary>
        /// <param name="obj">パラメータ一覧を取得する対象となるオブジェクト。</param>
        /// <returns>対象オブジェクトのパラメータ一覧。</returns>
        public static FolderEntry[] ReadProperties(object obj)
        {
            // A null object throws ArgumentNullException; the returned array has one entry per
            // property and is empty when there are none.
            if(obj != null)
            {
                Type type = obj.GetType();
                // DeclaredOnly limits the list to public instance properties declared on the
                // object's own class, so inherited ones are not read; WriteProperties looks names
                // up without that limit.
                PropertyInfo[] ary = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                FolderEntry[] ret = new FolderEntry[ary.Length];
                int i = 0;
                foreach(PropertyInfo p in ary)
                {
                    // Each entry pairs a property name with its current value, in the order
                    // GetProperties returns them.
                    ret[i] = new FolderEntry(p.Name, p.GetValue(obj, null));
                    i++;
                }
                return ret;
            }
            else
            {
                throw new ArgumentNullException("obj");
            }
        }

        /// <summary>
        /// 指定したオブジェクトにパラメータを設定する。
        /// </summary>
        /// <param name="obj">対象となるオブジェクト。</param>
        /// <param name="parameters">パラメータ一覧。</param>
        public static void WriteProperties(object obj, FolderEntry[] parameters)
        {
            // Each entry's value is set on the property of the same name, found with the default
            // public lookup that includes inherited properties; a value of the wrong type makes
            // SetValue throw.
            if(obj != null && parameters != null)
            {
                Type type = obj.GetType();
                PropertyInfo pi;
                foreach(FolderEntry p in parameters)
                {
                    // Names with no matching property on the object's type are skipped without
                    // error.
                    pi = type.GetProperty(p.GetName());
                    if(pi != null)
                    {
                        pi.SetValue(obj, p.GetValue(), null);
                    }
                }
            }
            else
            {
                // When both arguments are null, the error for obj is the one thrown.
                if(obj == null)
                    throw new ArgumentNullException("obj");
                if(parameters == null)
                    throw new ArgumentNullException("parameters");
            }
        }

		/// <summary>
		/// XMLファイルからインスタンスを生成。
		/// </summary>
		/// <param name="fileName">書き出しファイルのパス</param>
		/// <param name="type">書き出しオブジェクトの型</param>
		/// <returns>取得されたオブジェクト</returns>
        public static object ReadXmlFile(string fileName, System.Type type)
        {
            return ReadXmlFile(fileName, new XmlSerializer(type));
        }

		/// <summary>
		/// XMLファイルからインスタンスを生成。
		/// </summary>
		/// <param name="fileName">書き出しファイルのパス</param>
		/// <param name="serializer">使用する XmlSerializer</param>
		/// <returns>取得されたオブジェクト</returns>
        public static object ReadXmlFile(string fileName, XmlSerializer serializer)
        {
            if(serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }
            // FileMode.Open throws when the file does not exist. Read access, sharing writers, opens
            // a read-only file and one another process holds open for writing.
            using(FileStream fs = new FileStream (fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The stream is closed when Deserialize returns or throws.
                return serializer.Deserialize(fs);
            }
        }

		/// <summary>
		/// オブジェクトからXMLファイルを生成。
		/// </summary>
		/// <param name="obj">対象オブジェクト。</param>
		/// <param name="fileName">XMLファイルパス。</param>
        public static void WriteXmlFile(object obj, string fileName)
        {
            WriteXmlFile(obj, new XmlSerializer(obj.GetType()), fileName);
        }

		/// <summary>
		/// オブジェクトからXMLファイルを生成。
		/// </summary>
		/// <param name="obj">対象オブジェクト。</param>
		/// <param name="serializer">使用する XmlSerializer。</param>
		/// <param name="fileName">XMLファイルパス。</param>
        public static void WriteXmlFile(object obj, XmlSerializer serializer, string fileName)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

			// 対象となるパスの存在を確認し、
			string folder = Path.GetDirectoryName(fileName);
			// GetDirectoryName returns an empty string for a bare file name, which names the
			// current directory, so there is nothing to create.
			if (folder.Length != 0 && !Directory.Exists(folder))
			{
				// CreateDirectory also makes any missing parent folders.
				Directory.CreateDirectory(folder);
			}

			// XMLファイルを生成
            using(StreamWriter sw = new StreamWriter(fileName))
            {
                // StreamWriter(fileName) replaces an existing file and writes UTF-8.
                serializer.Serialize(sw, obj);
            }
        }

		/// <summary>
		/// オブジェクトからシリアル化されたXML文字列を取得。
		/// </summary>
		/// <remarks>
		/// XmlWriter.Formatting.Indentedで生成された文字列のため
		/// 文字列が複数行返ります。
		/// </remarks>
		/// <param name="obj">対象オブジェクト。</param>
		/// <returns>生成された文字列。</returns>
        public static string ToXmlString(object obj)
        {
            // Serialization uses the object's runtime type, so the XML root comes from that type
            // rather than a declared base type.
            if (obj != null)
            {
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                using (StringWriter writer = new StringWriter())
                {
                    // An XmlTextWriter over a StringWriter writes a declaration naming UTF-16, the
                    // StringWriter's encoding.
                    XmlWriter xmlwriter = new XmlTextWriter(writer);
                    ((XmlTextWriter)xmlwriter).Formatting = Formatting.Indented;
                    serializer.Serialize(xmlwriter, obj);
                    return writer.ToString();
                }
            }
            else
            {
                throw new ArgumentNullException("obj");
            }
        }

		/// <summary>
		/// シリアル化されたXML文字列からオブジェクトを再生成。
		/// </summary>
		/// <param name="xml">XML文字列。</param>
		/// <param name="type">作成するオブジェクトの型</param>
		/// <returns>生成成功時にはオブジェクト。</returns>
        public static object FromXmlString(string xml, System.Type type)
        {
            XmlSerializer serializer = new XmlSerializer(type);
            using (StringReader reader = new StringReader(xml))
            {
                XmlTextReader xmlreader = new XmlTextReader(reader);
                // With XmlResolver set to null, external DTDs and entities named in the XML are
                // not fetched; ReadXmlStream uses the same setting.
                xmlreader.XmlResolver = null;
                return serializer.Deserialize(xmlreader);
            }
        }

		/// <summary>
		/// 配置ファイルからインスタンスを生成。
		/// </summary>
		/// <param name="stream">配置ファイルのストリーム。</param>
		/// <param name="type">書き出しオブジェクトの型。</param>
		/// <returns>取得されたオブジェクト。</returns>
        public static object ReadXmlStream(Stream stream, System.Type type)
        {
            return ReadXmlStream(stream, new XmlSerializer(type));
        }

		/// <summary>
		/// 配置ファイルからインスタンスを生成。
		/// </summary>
		/// <param name="stream">配置ファイルのストリーム。</param>
		/// <param name="serializer">使用する XmlSerializer</param>
		/// <returns>取得されたオブジェクト。</returns>
        public static object ReadXmlStream(Stream stream, XmlSerializer serializer)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }
            // The stream belongs to the caller: it is read from its current position and not
            // closed here.
            XmlTextReader xmlreader = new XmlTextReader(stream);
            xmlreader.XmlResolver = null;
            return serializer.Deserialize(xmlreader);
        }

		/// <summary>
		/// 指定されたタイプと同じアセンブリのリソースマネージャから対応するストリームの取得。
		/// </summary>
		/// <remarks>
		/// リソース未定義の場合はnullを返す事もあるので使用用途によっては例外処理が必要です。
		/// </remarks>
		/// <param name="type">取得対象の名前空間を含むクラス。</param>
		/// <param name="resName">取得対象のリソース名。</param>
		/// <returns>取得されたストリーム。</returns>
		public static System.IO.Stream GetResourceStream(Type type, string resName)
		{
			// The UI culture sets the lookup order; e.g. "ja-JP" tries the ja-JP satellite, then
			// ja, then the main assembly's own resources.
			string szCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
			System.Globalization.CultureInfo ciFull = new System.Globalization.CultureInfo(szCulture);
			System.Globalization.CultureInfo ciTwoL = new System.Globalization.CultureInfo(szCulture.Substring(0, 2));
			System.Reflection.Assembly asCore = type.Assembly;
			System.Reflection.Assembly asResourceLib = null;
			System.IO.Stream str = null;

			try
			{
				// 完全なCODE（例 "ja-JP"）LibraryType.Assembly.SatelliteAssemblyをもとに取得
				// LibraryType.Assembly.ja-JP.dll
				asResourceLib = asCore.GetSatelliteAssembly(ciFull);
				// A missing satellite assembly is caught below and leaves asResourceLib null,
				// which sends the lookup on to the next step.
				str = asResourceLib.GetManifestResourceStream(resName);
			}
			catch (System.IO.FileNotFoundException)
			{
			}
			catch (System.IO.FileLoadException)
			{
			}
			catch (System.BadImageFormatException)
			{
			}

			// The next step runs when the satellite is missing or holds no resource of that name.
			if (asResourceLib == null || str == null)
			{
				try
				{
					// 2文字コード（例 "ja"）LibraryType.Assembly.SatelliteAssemblyをもとに取得
					// LibraryType.Assembly.ja.dll
					asResourceLib = asCore.GetSatelliteAssembly(ciTwoL);
					str = asResourceLib.GetManifestResourceStream(resName);
				}
				catch (System.IO.FileNotFoundException)
				{
				}
				catch (System.IO.FileLoadException)
				{
				}
				catch (System.BadImageFormatException)
				{
				}
			}

			if (asResourceLib == null || str == null)
			{
				// 本体アセンブリの埋め込みリソースを参照
				asResourceLib = asCore;
				// The main assembly's embedded resource is the final fallback.
				str = asCore.GetManifestResourceStream(resName);
			}
			return str;
		}

        #endregion
	}

    /// <summary>
    /// PaddingEdges は四辺の余白を表すために使われる。
    /// </summary>
    public class PaddingEdges
    {
        /// <summary>
        /// Every edge starts at 32, and DefaultValue on each property uses the same constant, so
        /// XmlSerializer leaves out edges still equal to 32.
        /// </summary>
        private const int DefaultEdge = 32;

        private int left = DefaultEdge;

        private int top = DefaultEdge;

        private int right = DefaultEdge;

        private int bottom = DefaultEdge;

        [DefaultValue(DefaultEdge)]
        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        [DefaultValue(DefaultEdge)]
        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        [DefaultValue(DefaultEdge)]
        public int Right
        {
            get { return right; }
            set { right = value; }
        }

        [DefaultValue(DefaultEdge)]
        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        /// <summary>
        /// All is not serialized, since the four edges carry its state.
        /// </summary>
        [XmlIgnore, DefaultValue(DefaultEdge)]
        public int All
        {
            get
            {
                // Returns the shared value when all four edges agree and -1 otherwise, e.g. 10,
                // 10, 10, 20 gives -1; setting All assigns all four edges.
                if(left == top && left == right && left == bottom)
                    return left;
                return -1;
            }
            set { left = top = right = bottom = value; }
        }
    }
}
