using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;

using System.Drawing;

namespace ZenraTra.Config
{
    /// <summary>
    ///   Base class for self-describing, serialized objects. 
    /// </summary>
    public abstract class UtilitySerializer 
    {
        /// <summary>
        /// The depth is counted per thread, so a save or load on one thread does not make
        /// IsSerializationActiveOnThisThread true on another thread.
        /// </summary>
        [ThreadStatic]
        protected static int cSerializationDepth = 0;

        ///------------------- statics ---------------------- ///

        public static bool IsSerializationActiveOnThisThread { get { return cSerializationDepth > 0; } }

        internal static void enterSerialization() { cSerializationDepth++; }
        /// <summary>
        /// The count is clamped at zero because every finally block calls leave, even when the
        /// matching enter was never reached. One example is an exception thrown before
        /// enterSerialization in Load.
        /// </summary>
        internal static void leaveSerialization() { if ((--cSerializationDepth) < 0) cSerializationDepth = 0; }

        protected static System.IO.FileStream OutputFileStream(string sFile)
        {
            // OpenOrCreate does not truncate the file. Save therefore trims the file with
            // SetLength after writing, or a shorter document would keep the tail bytes of the old
            // file.
            return new System.IO.FileStream(sFile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
        }
        //
        //-------------- statics that control default behaviour
        //
        private static string sApp;
        private static Version vApp;

        public static Assembly ApplicationAssembly
        {
            get
            {
                // The entry assembly is null when the entry point is unmanaged, for example when
                // the host is a test runner or COM. This library's own assembly stands in then.
                return Assembly.GetEntryAssembly() ?? typeof(UtilitySerializer).Assembly;
            }
        }
        /// <summary>
        ///   default product name
        /// </summary>
        public static string DefaultApplicationName
        {
            get { return sApp; }
            protected set { sApp = value; }
        }
        /// <summary>
        ///   version number
        /// </summary>
        public static Version DefaultApplicationVersion
        {
            get { return vApp; }
            protected set { vApp = value; }
        }
        /// <summary>
        ///   default folder path to store, document names appended to end of path
        /// </summary>
        public static string DefaultPath { get; set; }
        /// <summary>
        ///   launch version of application product 
        /// </summary>
        public static string DefaultVersion { get; set; }
        public static string DefaultDocumentExtension { get; set; }
        public static string DefaultDocumentExtensionCompressed { get; set; }
        /// <summary>
        /// default file identifier 
        /// </summary>
        protected static FileIdentifier DefaultFileIdentities { get; private set; }
        [XmlIgnore]
        public static Dictionary<string, FileIdentifier> ExtensionDictionary { get; private set; }
        //
        // ------ static initializer
        //
        static UtilitySerializer()
        {
            // This runs on only one thread. Every other thread starts from the default value of a
            // ThreadStatic field, which is zero.
            cSerializationDepth = 0;

            //
            // product version
            //
            DefaultApplicationName = ApplicationAssembly.GetName().Name;
            DefaultApplicationVersion = ApplicationAssembly.GetName().Version;
            DefaultVersion = DefaultApplicationVersion.ToString();
            //
            // default path
            // use My Documents path and append product folder
            //
            string sPersonalFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            // For example, if the folder is C:\Users\x\Documents and the assembly is App, the
            // result is C:\Users\x\Documents\App. The folder is only created later, by
            // FolderPathDefault.
            DefaultPath = Path.Combine(sPersonalFolder, DefaultApplicationName);

            DefaultDocumentExtension = ".xml";
            DefaultDocumentExtensionCompressed = ".zxml";
            
            // Entries are keyed by the short type name, with no namespace. Two document types that
            // share a class name in different namespaces therefore share one entry.
            ExtensionDictionary = new Dictionary<string, FileIdentifier>();
            FileIdentifier fid = new FileIdentifier();
            fid.Add(new FileIdentifier.Extension
                (FileIdentifier.Extension.EMode.Both,
                    FileIdentifier.Extension.EStore.XML, ".xml", "XML Document", true));
            fid.Add(new FileIdentifier.Extension
                (FileIdentifier.Extension.EMode.Both,
                    FileIdentifier.Extension.EStore.Compressed, ".zxml", "Compressed XML Document", true));
            // All types that do not register their own identifier share this single instance.
            DefaultFileIdentities = fid;
        }
        /// <summary>
        /// register specific file extensions
        /// </summary>
        /// <param name="sTypeName"></param>
        /// <param name="fid"></param>
        public static void RegisterExtensions(string sTypeName, FileIdentifier fid)
        {
            // This overwrites any earlier registration for the name. To take effect it must run
            // before instances of that type are constructed, because the constructor copies the
            // extensions in at that point.
            ExtensionDictionary[sTypeName] = fid;
        }
        /// <summary>
        /// get the file identifier for the type 
        /// </summary>
        /// <param name="typ"></param>
        /// <param name="fid"></param>
        /// <returns></returns>
        public static bool GetFileIdentifier(Type typ, out FileIdentifier fid)
        {
            return ExtensionDictionary.TryGetValue(typ.Name, out fid);
        }
        //
        //------------- static utilities for resources streams
        //
        public static string ResourceName(string sName, string sFolder = null)
        {
            string sAsm = UtilitySerializer.DefaultApplicationName;
            return ResourceName(sAsm, sName, sFolder);
        }
        /// <summary>
        ///  Utilities for Resource Streams....
        /// </summary>
        /// <param name="sAssembly"></param>
        /// <param name="sName"></param>
        /// <param name="sFolder"></param>
        /// <returns></returns>
        public static string ResourceName(string sAssembly, string sName, string sFolder=null)
        {
            // If sFolder is "Images" and sName is "logo.png" in assembly App, the result is
            // "App.Images.logo.png". A null folder gives "App.logo.png".
            return
                (sFolder == null) ?
                string.Format("{0}.{1}", sAssembly, sName) :
                string.Format("{0}.{1}.{2}", sAssembly, sFolder, sName);
        }
        public static System.Drawing.Image GetImageByName(Assembly asm, string sFolder, string imgName, bool bDisposeStream = true)
        {
            // The resource name is prefixed with the name of the assembly that is searched.
            string sResName = ResourceName(asm.GetName().Name, imgName, sFolder);
            System.IO.Stream stream = asm.GetManifestResourceStream(sResName);
            if (stream == null)
                return null;
            Image imgRes = Image.FromStream(stream);
            // GDI+ needs the source stream for the whole life of the Image. Callers should pass
            // false when the image will be saved or redrawn after this returns.
            if (bDisposeStream)
            {
                stream.Close();
                stream.Dispose();
            } 
            return imgRes;
        }
        public static System.Drawing.Image GetImageByName(Type typeBase, string sFolder, string imgName, bool bDisposeStream = true)
        {
            return GetImageByName(typeBase.Assembly, sFolder, imgName, bDisposeStream);
        }
        public static System.Drawing.Image GetImageByName(string sFolder, string imgName, bool bDisposeStream = true)
        {
            return GetImageByName(ApplicationAssembly, sFolder, imgName, bDisposeStream);
        }
        public static System.IO.Stream GetResourceStream(Assembly asm, string sRes)
        {
            // The name is prefixed with asm's name, and no folder part is added.
            string sResName = ResourceName(asm.GetName().Name, sRes, null);
            return asm.GetManifestResourceStream(sResName);
        }
        public static System.IO.Stream GetResourceStream(Type typeBase, string sRes)
        {
            string sResName = ResourceName(typeBase.Assembly.GetName().Name, sRes, null);
            return typeBase.Assembly.GetManifestResourceStream(sResName);
        }
        public static string GetResourceString(Assembly asm, string sResName)
        {
            string sResult = null;
            // Any failure, including a missing resource, is reported as a null result and not as
            // an exception.
            try
            {
                using (System.IO.Stream streamTemplate = GetResourceStream(asm, sResName))
                {
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(streamTemplate))
                    {
                        sResult = reader.ReadToEnd();
                    }
                }
            }
            catch(Exception)
            {
            }
             return sResult;
        }
        public static string GetResourceString(Type typeBase, string sResName)
        {
            return GetResourceString(typeBase.Assembly, sResName);
        }

        public static string GetResourceString(string sResName)
        {
            return GetResourceString(ApplicationAssembly, sResName);
        }
        //
        /// //--------------- Universal properties
        //
        public SerializableOptions Options { get; set; }
        public DateTime LastUpdateTimeStamp { get; set; }
        public string DocumentTypeName { get; set; }
        public string VersionInformation { get; set; }
        public string ApplicationName { get; set; }
        [XmlIgnore]
        public string LoadedDocumentPath { get; set; }
        [XmlIgnore]
        public string DefaultExtension { get; set; }
        [XmlIgnore]
        public string DefaultExtensionCompressed { get; set; }
        [XmlIgnore]
        public string DocumentFileName { get; set; }
        [XmlIgnore]
        public string DocumentFileNameCompressed { get; set; }
        /// <summary>
        /// maintain file extensions management
        /// </summary>
        /// <param name="sTypeName"></param>
        /// <param name="fidOverride"></param>
        /// <param name="bForce"></param>
        protected void HandleExtensions(string sTypeName, FileIdentifier fidOverride, bool bForce=false)
        {
            FileIdentifier fid;
            // With bForce, the override replaces the registered identifier. Otherwise, a
            // registration that already exists wins over fidOverride.
            if (!(ExtensionDictionary.TryGetValue(sTypeName, out fid))
                || bForce)
                ExtensionDictionary[sTypeName] = fid = fidOverride;
            else if (bForce)
                fid = fidOverride;

            FileIdentifier.Extension ex, exc;
            // GetDefault may return null for a storage kind. In that case the extension already
            // set, from the constructor's static defaults, is kept.
            ex = fid.Extensions.GetDefault(FileIdentifier.Extension.EStore.XML);
            exc=fid.Extensions.GetDefault(FileIdentifier.Extension.EStore.Compressed);
            if (ex != null)
                DefaultExtension = ex.Text;
            if (exc != null)
                DefaultExtensionCompressed = exc.Text;
            // For example, a type named Settings with the default identifier gets "Settings.xml"
            // and "Settings.zxml".
            DocumentFileName = string.Format("{0}{1}", DocumentTypeName, DefaultExtension);
            DocumentFileNameCompressed = string.Format("{0}{1}", DocumentTypeName, DefaultExtensionCompressed);
        }
        public UtilitySerializer()
        {  // create options that we can save with info
            Options = new SerializableOptions();
            // extension defaults
            DefaultExtension = DefaultDocumentExtension;
            DefaultExtensionCompressed = DefaultDocumentExtensionCompressed;
            // time and configuration version 
            SetCreationInfo();

            // This must be set before HandleExtensions, which derives the document file names from
            // it. SerializedDocument later replaces the value after this constructor has run.
            DocumentTypeName = GetType().Name;
            HandleExtensions(DocumentTypeName, DefaultFileIdentities, false);
        }
        public UtilitySerializer(string sDocumentFileName)
            : this()
        {
            // This replaces the name derived from the type. The compressed name keeps its
            // type-based value.
            DocumentFileName = sDocumentFileName;
        }
        /// <summary>
        ///  take on the identity of the specified type and and in the application version
        /// </summary>
        /// <param name="typ"></param>
        public void AdoptIdentity(Type typ, string sAppName=null)
        {
            DocumentTypeName = typ.Name;
            VersionInformation = typ.Assembly.GetName().Version.ToString();
            if (!string.IsNullOrEmpty(sAppName))
                ApplicationName = sAppName;
        }
        /// <summary>
        ///  Time Stamp the document    
        /// </summary>
        protected void SetCreationInfo()
        {
            // creation time
            ApplicationName = DefaultApplicationName;
            // Every save calls this, so a loaded document's application name and version are
            // restamped with the running application's values.
            LastUpdateTimeStamp = DateTime.Now;
            VersionInformation = DefaultVersion;

            ApplicationName = DefaultApplicationName;
        }
        /// <summary>
        ///   return path to folder on disk to store documents to. If folder does not exist, create it.
        /// </summary>
        /// <returns></returns>
        public static string FolderPathDefault()
        {
            // DefaultPath has a public setter, so it should be changed before the first call if
            // documents belong somewhere else.
            string sPath = DefaultPath;

            if (!Directory.Exists(sPath))
                Directory.CreateDirectory(sPath);
            return sPath;
        }
        /// <summary>
        ///   override this to specify the default path to store document.
        /// </summary>
        /// <returns></returns>
        public abstract string DefaultDocumentFileNamePath();

        #region SavingLoadingEvent handlers
        /// <summary>
        ///  called before the document is saved
        /// </summary>
        protected virtual void OnBeforeSaving() { }
        /// <summary>
        ///  called after document has been sheduled in memory, before saving to disk
        /// </summary>
        protected virtual void OnAfterSaving() { }
        /// <summary>
        ///   called after the document has been rehydrated already
        /// </summary>
        protected virtual void OnAfterLoading() { }
        //
        // -------------------- process document information methods
        //
        /// <summary>
        /// verify the the currently loaded dsocument is comaptible with the current running 
        /// version of the application
        /// </summary>
        protected virtual void VerifyIdentity()
        { // do nothin
        }
        /// <summary>
        ///  override this to specify the id of the assembly document version is conencted with
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsCompatibleVersion()
        {
            // verify that its from text version
            if (string.IsNullOrEmpty(DefaultVersion)) return false;
            // The comparison is ordinal and case-sensitive on the full version string. Any
            // difference, including an older minor version, fails.
            if (string.IsNullOrEmpty(VersionInformation)) return false;
            // same version please
            return (0 == string.Compare(DefaultVersion, VersionInformation)) ? true : false;
        }
        #endregion
        #region create paths
        /// <summary>
        /// utility to cnructe full path to C:\{...}\{appname}\{name} to store a document
        /// called sName. Build Document Name with the Current Extension Policy
        /// </summary>
        /// <param name="bCompressed"></param>
        /// <returns></returns>
        public string CurrentDocumentFileNamePath(bool bCompressed)
        {
            // Once a document has been loaded or saved, that path wins over bCompressed. A
            // compressed save after loading a plain file goes back to the same path.
            if (!string.IsNullOrEmpty(LoadedDocumentPath))
                return LoadedDocumentPath;
            string sPath = DefaultDocumentFileNamePath();
            sPath = Path.ChangeExtension(sPath, (bCompressed) ? DefaultExtensionCompressed : DefaultExtension);
            return sPath;
        }
        #endregion
        #region create and save xml files using default values
        /// <summary>
        ///   save in default file location  C:/{...}/{appname}/appname/{docname}
        /// </summary>
        /// <param name="sMsg">string to hold the error message if necessary</param>
        /// <returns></returns>
        public virtual bool Save(out string sMsg)
        {
            // use default file specification
            return Save(null, null, out sMsg);
        }

        /// <summary>
        ///   save with full file specification
        /// </summary>
        /// <param name="sPath">doc path being saved to</param>
        /// <param name="sMsg">string to hold the error message if necessary</param>
        /// <returns></returns>
        public virtual bool Save(string sPath, string sPassword, out string sMsg)
        {
            sMsg = null;
            FileStream fs = null;
            // A null or empty password means the file is written without encryption.
            bool bPass = !string.IsNullOrEmpty(sPassword);
            try
            {
                TextWriter wrt = null;
                MemoryStream ms = null;
                //
                LastUpdateTimeStamp = DateTime.Now;
                // This is called after the timestamp line and sets the timestamp again, so the
                // value actually saved comes from here.
                SetCreationInfo();
                // This must come before the hooks and the serializer run, so that they and
                // property getters can check IsSerializationActiveOnThisThread.
                enterSerialization();
                OnBeforeSaving();
                // create the xml serializer
                if (string.IsNullOrEmpty(sPath))
                    sPath = CurrentDocumentFileNamePath(false);

                fs = OutputFileStream(sPath);
                if (fs == null)
                    throw new ApplicationException("SerializedDocument: Unable to open output XML document file.");
                // write the xml document to memory first, so the file receives bytes only once
                // the whole document has been serialized, and encrypted when there is a password
                ms = new MemoryStream();
                wrt = new StreamWriter(ms);
                 XmlSerializer xSer = new XmlSerializer(GetType());
                xSer.Serialize(wrt, this);
                // This is set before encryption and the after-save hook, so it can point at a file
                // whose write later failed.
                LoadedDocumentPath = sPath;
                byte[] bytes = ms.ToArray();
                // if we are processing encrypted to fie, encode it IAW full
                // target file specification
                if (bPass)
                    bytes = Encryption.RijndaelStream.EncryptOnce(bytes, sPassword, false);
                fs.Write(bytes, 0, bytes.Length);
                // This cuts off the leftover bytes of a longer earlier file, because OpenOrCreate
                // keeps the old content. A save that failed before this point leaves that file as
                // it was.
                fs.SetLength(fs.Position);
                ms.Dispose();
                OnAfterSaving();
            }
            catch(Exception ee) 
            { 
                sMsg = General.FormatableException.ExtractMessages(ee);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                leaveSerialization();
            }
            return (sMsg == null);
        }
        #endregion

        #region Load from xml file
        /// <summary>
        ///   load with default document file specification
        /// </summary>
        /// <typeparam name="TXML"></typeparam>
        /// <param name="sMsg"></param>
        /// <returns></returns>
        public static bool Load<TXML>(out TXML txout, out string sMsg) where TXML : UtilitySerializer, new()
        {
            return Load<TXML>(null, null, out txout, out sMsg);
        }
        /// <summary>
        ///   Load with specified file specification and password
        /// </summary>
        /// <typeparam name="TXML"></typeparam>
        /// <param name="sPath"></param>
        /// <param name="sPassword"></param>
        /// <param name="txout"></param>
        /// <param name="sErrorMessage"></param>
        /// <returns></returns>
        public static bool Load<TXML>(string sPath, string sPassword, out TXML txout, out string sErrorMessage) where TXML : UtilitySerializer, new()
        {
            sErrorMessage = null;
            // On any failure txout is null and the method returns false. Exceptions are turned
            // into the message text.
            txout = default(TXML);
            //
            TextReader xr = null;
            bool bPass = !string.IsNullOrEmpty(sPassword); // is it encrypted
            MemoryStream ms = null; // if so we need to use a memory stream 
            try
            {
                // create the xml deserializer
                if (string.IsNullOrEmpty(sPath))
                {
                    TXML tx = new TXML();
                    // A throwaway instance is built only to work out the default path. Its
                    // constructor side effects, including extension registration, still run.
                    sPath = tx.CurrentDocumentFileNamePath(false);
                }
                //
                // verify the file exists
                if (!File.Exists(sPath))
                    throw new ApplicationException(string.Format("UtilitySerializer: Configuration file does not exist: '{0}'", sPath));
                
                // is it encrypted or not
                if (bPass)
                {
                    // get the enitre infile into buffe4r
                    FileStream fstream = new FileStream(sPath, FileMode.Open, FileAccess.Read);
                    // The file is read in one buffer, so files of 2 GB or more cannot be loaded
                    // this way.
                    byte[] bufIn = new byte[fstream.Length];
                    int cnt = fstream.Read(bufIn, 0, (int)fstream.Length);
                    fstream.Close();
                    fstream.Dispose();
                    fstream = null;

                    // decrypt the buffer
                    byte[] bufOut = Encryption.RijndaelStream.DecryptOnce(bufIn, sPassword, false);
                    // transfer decrypted buffer to MemoryStream object so we can go to storage in this way
                    ms = new MemoryStream(bufOut);
                    //
                    // redirect the file input
                    // deserialize from the memory stream
                    xr = new StreamReader(ms);
                    string sXMLHeader = xr.ReadToEnd();
                    // The check looks at the first 19 characters of the decrypted text. A wrong
                    // password normally yields bytes that do not start with the XML declaration.
                    if (string.Compare(sXMLHeader, 0, "<?xml version=\"1.0\"", 0, "<?xml version=\"1.0\"".Length) != 0)
                        throw new ApplicationException("UtilitySerializer: decryption failed.");
                    // This rewinds to the start because the check above read the whole stream.
                    ms.Seek(0, SeekOrigin.Begin);
                    xr = new StreamReader(ms);
                }
                else
                {
                    xr = new StreamReader(sPath);
                }
                XmlSerializer xSer = new XmlSerializer(typeof(TXML));
                // This is entered after the serializer is built, so only deserialization and the
                // verify and load hooks run with the flag set.
                enterSerialization();
                // This throws InvalidCastException if the file's root element deserializes to a
                // different type.
                txout = (TXML)xSer.Deserialize(xr);
                txout.LoadedDocumentPath = sPath;
                // This runs after deserialization, so the comparisons use the stamped values read
                // from the file.
                txout.VerifyIdentity(); // test that we've loaded a file
                txout.OnAfterLoading();
                xr.Close();
                if (ms != null)
                    ms.Dispose();
            }
            catch (Exception ee)
            {
                sErrorMessage = string.Format("Error: {0}", General.FormatableException.ExtractMessages(ee));
            }
            finally
            {
                if (xr != null) { xr.Close(); xr.Dispose(); }
                leaveSerialization();
            }
            if (sErrorMessage != null)
            {
                txout = null;
            }
            return (txout!=null); 
        }
        /// <summary>
        ///   load a compresssed docstream with explicit path
        /// </summary>
        /// <typeparam name="TXML"></typeparam>
        /// <param name="sPath"></param>
        /// <param name="sPassword"></param>
        /// <param name="txout"></param>
        /// <param name="sErrorMessage"></param>
        /// <returns></returns>
        public static bool LoadCompressed<TXML>(string sPath, string sPassword, out TXML txout, out string sErrorMessage) where TXML : UtilitySerializer, new()
        {
            sErrorMessage = null;
            txout = default(TXML);
            //
            TextReader xr = null;
            bool bPass = !string.IsNullOrEmpty(sPassword); // is it encrypted
            try
            {
                // Unlike Load, the flag is set for the whole method, including the path lookup and
                // constructing the default instance.
                enterSerialization();
                // create the xml deserializer
                if (string.IsNullOrEmpty(sPath))
                {
                    TXML tx = new TXML();
                    sPath = tx.CurrentDocumentFileNamePath(true);
                }
                //
                // verify the file exists
                if (!File.Exists(sPath))
                    throw new ApplicationException(string.Format("UtilitySerializer: Configuration file does not exist: '{0}'", sPath));

                // is it encrypted or not
                if (bPass)
                {
                    // get the enitre infile into buffe4r
                    FileStream fstream = new FileStream(sPath, FileMode.Open, FileAccess.Read);
                    byte[] bufIn = new byte[fstream.Length];
                    int cnt = fstream.Read(bufIn, 0, (int)fstream.Length);
                    fstream.Close();
                    fstream.Dispose();
                    fstream = null;

                    // decrypt the buffer
                    byte[] bufOut = Encryption.RijndaelStream.DecryptOnce(bufIn, sPassword, false);
                    // deserialize from the memory stream
                    txout = ICSharpCode.SharpZipLib.Zip.Compression.Streams.ZStreamer<TXML>.LoadBinaryCompressed(bufOut);
                }
                else
                {
                    // This returns a document whose LoadedDocumentPath is set to the compressed
                    // file. A later Save() with no path writes plain XML into that file.
                    txout = ICSharpCode.SharpZipLib.Zip.Compression.Streams.ZStreamer<TXML>.Load(sPath, true);
                }
                txout.LoadedDocumentPath = sPath;
                txout.VerifyIdentity(); // test that we've loaded a file
                txout.OnAfterLoading();
            }
            catch (Exception ee)
            {
                // Only the outer exception message is kept here, unlike in Load.
                sErrorMessage = string.Format("Error: {0}", ee.Message);
            }
            finally
            {
                if (xr != null) { xr.Close(); xr.Dispose(); }
                leaveSerialization();
            }
            if (sErrorMessage != null)
            {
                txout = null;
            }
            return (txout != null);
        }
        #endregion
        #region Save as Compressed
        /// <summary>
        ///   save a compressed document, encrypted if a password is given
        /// </summary>
        /// <typeparam name="TXML"></typeparam>
        /// <param name="tx"></param>
        /// <returns></returns>
        public static bool SaveCompressed<TXML>(string sPath, string sPassword, TXML tx, out string sMsg) where TXML : UtilitySerializer, new()
        {
            sMsg = null;
            bool bPass = !string.IsNullOrEmpty(sPassword);
            try
            {
                // tx is stamped and has its hook run before it is written. The caller's object is
                // changed even if the save then fails.
                tx.LastUpdateTimeStamp = DateTime.Now;
                tx.SetCreationInfo();
                tx.OnBeforeSaving();

                if (string.IsNullOrEmpty(sPath))
                {
                    sPath = tx.CurrentDocumentFileNamePath(true);
                }
                enterSerialization();
                                // if we are processing encrypted to file, encode it IAW full
                // target file specification
                if (bPass)
                {

                    // This payload is UTF-16 compressed XML, so only LoadCompressed with the same
                    // password can read it. It is made before the file is opened, so a failure
                    // leaves no file stream open.
                    byte[] bytes = ICSharpCode.SharpZipLib.Zip.Compression.Streams.ZStreamer<TXML>.SaveBinaryCompresssed(tx, Encoding.Unicode);
                    byte[] bytesEncrypt = Encryption.RijndaelStream.EncryptOnce(bytes, sPassword, false);
                    // OpenOrCreate keeps old content, so the SetLength below is needed to drop any
                    // leftover tail.
                    using FileStream fs = new FileStream(sPath,System.IO.FileMode.OpenOrCreate, FileAccess.Write);
                    if (fs == null)  
                    {
                        throw new ApplicationException("UtilitySerializer: unable to create encrypted and compressed output file");
                    }
                    fs.Write(bytesEncrypt, 0, bytesEncrypt.Length);
                    fs.SetLength(fs.Position);
                    fs.Flush();
                    fs.Close();
                }
                else
                {
                    ICSharpCode.SharpZipLib.Zip.Compression.Streams.ZStreamer<TXML>.Save(tx, sPath, true);
                }
            }
            catch (Exception ee)
            {
                sMsg = ee.Message;
            }
            finally
            {
                leaveSerialization();
            }
            return (sMsg == null);
        }
        #endregion
    }
}
