using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZenraTra.General;
using System.Text;
using System.IO;

namespace ZenraTra.Config
{
    /// <summary>
    /// Handle file id's and application filtering
    /// </summary>
    /// Uses a corpuse of file extensions with assigned description with mode of input and/or output
    public class FileIdentifier : IEnumerable<FileIdentifier.Extension>
    {
        /// <summary>
        /// Handle one extension entry
        /// </summary>
        public class Extension
        {
            /// <summary>
            /// Enumeration mode: define whether the extensions apply to input, output, or both
            /// </summary>
            public enum EMode { Input = 0x01, Output = 0x02, Both = Input | Output }
            /// <summary>
            /// Enumeration file storage
            /// </summary>
            public enum EStore { Unknown=0, Standard=1, XML = 2, Compressed=3 };
            /// <summary>
            /// Extenstion definition
            /// </summary>
            public string Text { get; private set; }
            /// <summary>
            /// Extension mode
            /// </summary>
            public EMode Mode { get; private set; }
            /// <summary>
            /// File storage mode
            /// </summary>
            public EStore Store { get; private set; }
            /// <summary>
            /// The extension description
            /// </summary>
            /// Typically, this is used in the select of file dialog. In association with the Extension, the Description
            /// typically a string presented to the user to provide an idication of the nature fo the extension
            public string Description { get; private set; }
            /// <summary>
            /// Flag that indicates the default extension
            /// </summary>
            public bool IsDefault { get; private set; }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="md">Mode for this extension (input/output/both)</param>
            /// <param name="str">File storage type</param>
            /// <param name="sText">The extension text</param>
            /// <param name="sDescription">The description</param>
            /// <param name="bDefault">True if the default</param>
            public Extension(EMode md, EStore str, string sText, string sDescription, bool bDefault = false)
            {
                Mode = md;
                Store = str;
                // The extension must start with '.' and have at least one character after it, so
                // ".txt" passes while "txt", "." and null throw.
                if (string.IsNullOrEmpty(sText) || (sText.Length < 2) || (sText[0] != '.'))
                    throw new ApplicationException("FileIdentifier.Extension: invalid extension");
                // Stored lower-case so it can serve as the ExtensionSet key that Find looks up
                // after lowering its own input.
                Text = sText.ToLower();
                if (string.IsNullOrEmpty(sDescription))
                    sDescription = string.Format("Extension {0}", Text);
                Description = sDescription;
                IsDefault = bDefault;
            }
            /// <summary>
            /// Compares the string to the extension Text
            /// </summary>
            /// <param name="sText">String to compare to Text</param>
            /// <returns></returns>
            public bool Compare(string sText)
            {
                // Case-insensitive, so ".TXT" matches a stored ".txt".
                return string.Compare(sText, Text, true) == 0;
            }
            /// <summary>
            /// ToString
            /// </summary>
            /// <returns>string conversion.</returns>
            public override string ToString()
            {
                // Builds one dialog filter pair, for example "Text files (*.txt)|*.txt"; Filter
                // joins several pairs with further '|' characters.
                return string.Format("{0} (*{1})|*{1}", Description, Text);
            }
        }//end: Extension
        /// <summary>
        /// Provide a key array for the Extension Dictionary with case insensitive string keys
        /// </summary>
        public class ExtensionSet : Dictionary<string, Extension>
        {
            /// <summary>
            /// Add a filter extension
            /// </summary>
            /// <param name="ext"></param>
            public void Add(Extension ext)
            {
                // Keyed by the lower-cased Text, so adding the same extension again replaces the
                // earlier entry instead of throwing.
                this[ext.Text] = ext;
            }//END: AddFilter
            /// <summary>
            /// Add a filter to the selection
            /// </summary>
            /// <param name="md">Mode: input / output / both</param>
            /// <param name="str">Type of storage: e.g. Zipped, XML, or standard binary</param>
            /// <param name="sText">The Extension file type. Must begin with '.'</param>
            /// <param name="sDescription">A string that describes this extension.</param>
            public void Add(Extension.EMode md, Extension.EStore str, string sText, string sDescription)
            {
                // Entries added this way are never marked as default.
                Add(new Extension(md, str, sText, sDescription));
            }//END: AddFilter
            /// <summary>
            /// Exist? If so, return the Extension entry
            /// </summary>
            /// <param name="sText">File name or path or extension</param>
            /// <returns>The Extension with the matching string</returns>
            /// Supports the usage of a path or file as sText. If path, then simply extracts the extension
            public Extension Find(Extension.EMode md, string sText)
            {
                Extension ext;
                if (string.IsNullOrEmpty(sText))
                    return null;

                // Anything not starting with '.' is treated as a file name or path, so
                // "C:\data\report.TXT" reduces to ".TXT".
                if (sText[0] != '.')
                    sText = Path.GetExtension(sText);

                // A name with no extension yields an empty string, which is rejected here.
                if (string.IsNullOrEmpty(sText) || sText[0] != '.')
                    return null;

                // The extension must also be in the asked mode.
                if (TryGetValue(sText.ToLower(), out ext) && ((ext.Mode & md) != 0))
                    return ext;
                return null;
            }
            /// <summary>
            /// Get default file extension
            /// </summary>
            /// <param name="efmt">Storage type to match; Unknown matches any</param>
            /// <returns></returns>
            public Extension GetDefault(Extension.EStore efmt= Extension.EStore.Unknown)
            {
                Extension etcDefault = null;
                // Returns the first default in dictionary enumeration order, so with several
                // defaults of the same store kind the one returned depends on that order; null if
                // none matches.
                foreach (Extension ext in Values)
                    if (ext.IsDefault && ((efmt == Extension.EStore.Unknown) || (efmt == ext.Store)))
                    {
                        etcDefault = ext;
                        break;
                    }
                return etcDefault;
            }
        }//end: class ExtensionSet        
        /// <summary>
        /// Access to the extensions
        /// </summary>
        public ExtensionSet       Extensions   { get; private set; }

        /// <summary>
        /// Constructor for auto components
        /// </summary>
        public FileIdentifier()
        {
            Extensions = new ExtensionSet();
        }//END: Constructor

        /// <summary>
        /// Constructor for selelected extensions
        /// </summary>
        /// <param name="enumExt">An enumerable collection of Extension instances</param>
        public FileIdentifier(IEnumerable<Extension>enumExt)
            : this()
        {
            foreach (Extension et in enumExt)
                Extensions.Add(et);
        }
        /// <summary>
        /// Provide a filter to use with OpenFileDialogs
        /// </summary>
        /// <param name="md">External Filter mode: Input/Output/Both - zero value returns no Extensions</param>
        /// <returns></returns>
        public string Filter(Extension.EMode md)
        {
            StringBuilder sbFilter = new StringBuilder();
            foreach (Extension etc in Extensions.Values)
            {
                //Apply our filter
                if ((etc.Mode&md) == 0)
                    continue;

                //Apply any necessary OpenFileDialog filter spacer chars
                if (sbFilter.Length > 0)
                    sbFilter.Append('|');

                sbFilter.Append(etc.ToString());
            }
            return sbFilter.ToString();
        }
        /// <summary>
        /// Implementation for interface
        /// </summary>
        /// <returns>Extension enumerator</returns>
        IEnumerator<Extension> IEnumerable<Extension>.GetEnumerator()
        {
            return getEnumerator();
        }
        /// <summary>
        /// Implementation for interface
        /// </summary>
        /// <returns>Standard enumerator interface</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return getEnumerator();
        }
        /// <summary>
        /// internal enumerator 
        /// </summary>
        /// <returns></returns>
        private IEnumerator<Extension> getEnumerator()
        {
            // Enumerates the dictionary values, so order follows ExtensionSet's enumeration order.
            foreach (Extension ext in Extensions.Values)
                yield return ext;
        }
        /// <summary>
        /// Add an extension
        /// </summary>
        /// <param name="ext"></param>
        public void Add(Extension ext)
        {
            Extensions.Add(ext);
        }
        /// <summary>
        /// Exist? If so, return the Extension entry
        /// </summary>
        /// <param name="sText">File name or path or extension</param>
        /// <returns>The Extension with the matching string</returns>
        /// Supports the usage of a path or file as sText. If path, then simply extracts the extension
        public Extension Find(Extension.EMode md, string sText)
        {
            //Search for a matching extension that is in the right mode
            return Extensions.Find(md, sText);
        }
    }//END: FileIdentifier
}
