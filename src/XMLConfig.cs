using System;
using System.Diagnostics;
using System.IO;

namespace ZenraTra.Config
{
    /// <summary>
    /// Utility class to derive from that provides serialization management and document/localization/Indentity management
    /// </summary>
    public class XMLConfig : UtilitySerializer
    {
        /// <summary>
        /// Overriable folder path for configuration files.
        /// </summary>
        /// Defaults to the Personal folder path. However, this would typically be set 
        /// to appropriate value by the prime app
        public static string ConfigurationPath { get; set; }
        /// <summary>
        /// Default to true
        /// </summary>
        public static bool ApplyVersionInfo { get; set; }
        /// <summary>
        /// Default settings file name
        /// </summary>
        public static string SettingsFileNameDefault { get; set; }
        /// <summary>
        /// Static constructor
        /// </summary>
        static XMLConfig()
        {
            // Personal folder is the base unless the application assigns another path before first
            // use.
            ConfigurationPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            ApplyVersionInfo = true;
            SettingsFileNameDefault = "Settings.xml";
        }
        /// <summary>
        /// Returns the default configuration folder, creating it when missing
        /// </summary>
        /// <returns></returns>
        public static string FolderPathDefault()
        {

            string sPath = ConfigurationPath;
            //Folder must exist
            sPath = Path.Combine(sPath, DefaultApplicationName);
            if (!Directory.Exists(sPath))
                Directory.CreateDirectory(sPath);
            if (ApplyVersionInfo)
            {
                sPath = Path.Combine(sPath, DefaultVersion);
                if (!Directory.Exists(sPath))
                    Directory.CreateDirectory(sPath);
            }
            return sPath;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public XMLConfig()
            : base(SettingsFileNameDefault)
        {
            // Only the default-file constructor records creation info; the named-file constructor
            // does not.
            SetCreationInfo();
        }

        public XMLConfig(string sSettingsFileName)
            : base(sSettingsFileName)
        { }

        /// <summary>
        /// Returns the default document path/file name.
        /// </summary>
        /// <returns></returns>
        public override string DefaultDocumentFileNamePath()
        {
            //If we have loaded a file, this is the path of choice.
            if (!string.IsNullOrEmpty(LoadedDocumentPath))
                return LoadedDocumentPath;
            //Use default path
            string sPath = FolderPathDefault();
            //Apply Default settings file name
            return Path.Combine(sPath, DocumentFileName);

        }
        /// <summary>
        /// Compares two version info by checking the 1st two values.
        /// </summary>
        /// <returns>True, if compatible</returns>
        /// Overridable to establish custom version compatibilities.
        /// (We may have incompatibilities that we need to manage)
        protected override bool IsCompatibleVersion()
        {
            //If versions not available, then incompatible
            if (string.IsNullOrEmpty(UtilitySerializer.DefaultVersion))
                return false;
            if (string.IsNullOrEmpty(VersionInformation))
                return false;
            string[] vApp = UtilitySerializer.DefaultVersion.Split(new char[] { '.' });
            string[] vFile = VersionInformation.Split(new char[] { '.' });
            if ((vFile.Length != 4) || (vApp.Length != 4))
                return false;
            // Parts are compared as text, so "01" and "1" differ.
            if ((vFile[0] != vApp[0]) || (vFile[1] != vApp[1]))
                return false;
            return true;
        }//END: bool IsCompatibleVersion
        /// <summary>
        /// Check Identity
        /// </summary>
        /// Overridable - this implementation checks application name, type name, and version information
        /// Document verification that document came from this application v/v other applications
        /// request should be incompatible (we cannot know that the type provided is - nor should we type check)
        /// Consequently we simply verify that the file request application name and version match this 
        /// running version
        /// <exception cref="ApplicationException">Thrown if document identity is verification fails.</exception>
        protected override void VerifyIdentity()
        {
            string sAppName = UtilitySerializer.DefaultApplicationName;
            // Ordinal, case-sensitive comparison; a name differing only in case is rejected.
            if (string.Compare(this.ApplicationName, sAppName) != 0)
            {
                //Serious error. Likely a mistake has occured
                Trace.WriteLine(string.Format("XMLConfig: document from application {0} loaded into application {1}", this.ApplicationName, sAppName));
                throw new ApplicationException("XMLConfig: loaded document is not from this application ");
            }
            // Only the short type name is checked, so same-named types in different namespaces
            // pass.
            string sTypeName = GetType().Name;
            if (string.Compare(this.DocumentTypeName, sTypeName) != 0)
            {
                //Serious error. Likely a mistake has occured
                Trace.WriteLine(string.Format("XMLConfig: document type {0} loaded into document type {1}", this.DocumentTypeName, sTypeName));
                throw new ApplicationException("XMLConfig: loaded document is not of same type");
            }
            // Checked last, after the application name and type name have matched.
            if (!IsCompatibleVersion())
            {
                //Serious error. Likely a mistake has occured
                Trace.WriteLine(string.Format("XMLConfig: document from version {0} loaded into application version {1}", VersionInformation, UtilitySerializer.DefaultVersion));
                throw new ApplicationException(
                    string.Format("XMLConfig: document version incompatibilty: file is {0}, application is {1}."
                    , VersionInformation, UtilitySerializer.DefaultVersion));

            }


        }//END: override VerifyIdentity
    }//END: XMLConfig
}
