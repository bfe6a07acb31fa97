/*
 * Stamps documents with the name of either the application or the assembly and checks those stamps
 * when a document is loaded. The constructors replace the document type name with the name of the
 * identity assembly. VerifyIdentity then compares the loaded application name, version and type
 * name against the running process. For each mismatch, a static switch chooses whether to throw or
 * only write a trace line. The switches and the identity mode are static, so they apply to every
 * instance at once.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;

using System.Diagnostics;

namespace ZenraTra.Config
{
    /// <summary>
    ///   class facilitates file I/O documents identifyable as to type and application/version affinity
    /// </summary>
    public class SerializedDocument : UtilitySerializer
    {
        /// <summary>
        ///   throw exceptions on a mismatch
        /// </summary>
        public static bool    ThrowApplicationMismatch   { get; set; }
        public static bool    ThrowVersionMismatch       { get; set; }
        public static bool    ThrowDocumentTypeMismatch  { get; set; }
        /// <summary>
        ///   change this to switch between application identity and assembly identity 
        /// </summary>
        public static bool UseAssemblyIdentity { get; set; }

        /// <summary>
        /// By default all three checks throw, and the identity comes from the application assembly.
        /// </summary>
        static SerializedDocument()
        {
            ThrowApplicationMismatch  = ThrowVersionMismatch 
                = ThrowDocumentTypeMismatch = true;
            UseAssemblyIdentity = false;
        }
 
        /// <summary>
        /// When UseAssemblyIdentity is set, this is the assembly that defines the runtime subclass,
        /// which may differ from this library's assembly.
        /// </summary>
        public virtual Assembly  IdentityAssembly
        { get { return ((UseAssemblyIdentity) ? GetType().Assembly : UtilitySerializer.ApplicationAssembly); } }

        public SerializedDocument()
            :base()
        {
            // The base constructor has already built DocumentFileName from the class name. The
            // saved type name therefore becomes the assembly name, while the file name still uses
            // the class name.
            DocumentTypeName = IdentityAssembly.GetName().Name;
        }
       /// <summary>
       ///   supply document name
       /// </summary>
       /// <param name="sDocumentFileName"></param>
        public SerializedDocument(string sDocumentFileName)
            : base(sDocumentFileName)
        {         
            DocumentTypeName = IdentityAssembly.GetName().Name;
        }

        /// <summary>
        /// VerifyIdentity compares against this value. An override that differs from
        /// IdentityAssembly's name makes a document saved by this class fail the type check when it
        /// is reloaded.
        /// </summary>
        public virtual string GetDocumentTypeInternalName() { return IdentityAssembly.GetName().Name; }

        public override string DefaultDocumentFileNamePath()
        {
            if (!string.IsNullOrEmpty(LoadedDocumentPath))
                return LoadedDocumentPath;
            string sFolderPath = UtilitySerializer.FolderPathDefault();
            string sPath = Path.Combine(sFolderPath, DocumentFileName);
            //
            return sPath;
        }
       /// <summary>
       ///  verify that doc is witin applications' tolerances
       /// </summary>
        protected override void VerifyIdentity()
        {            
            // The checks run in this order: application, version, then type. The first mismatch
            // whose switch is set throws. The string comparisons are case-sensitive.
            string sHomeApp = UtilitySerializer.DefaultApplicationName;
            if (0 != string.Compare(ApplicationName, sHomeApp))
            {
                if(ThrowApplicationMismatch)
                    throw new ApplicationException("SerializedDocument: loaded document is not from this application ");
 
                Trace.WriteLine(string.Format("SerializedDocument: document from application {0} loaded into application {1}",
                    ApplicationName, sHomeApp));
            }
            //
            //
            if (!IsCompatibleVersion())
            {
                if (ThrowVersionMismatch)
                    throw new ApplicationException("SerializedDocument: loaded document from different version of this application ");

                Trace.WriteLine(string.Format("SerializedDocument: document from version {0} loaded into application version {1}", 
                    VersionInformation, DefaultVersion));
            }
            //
            string sIdn = GetDocumentTypeInternalName();
            if (0 != string.Compare(DocumentTypeName, sIdn))
            {
                if(ThrowDocumentTypeMismatch)
                    throw new ApplicationException("SerializedDocument: loaded document is not of same type"); 

                Trace.WriteLine(string.Format("SerializedDocument: document type {0} loaded into document type {1}",
                    DocumentTypeName, sIdn));
            }
       }
    }
}
