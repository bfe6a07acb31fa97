using System.Xml.Serialization;
using ZenraTra.General;

namespace ZenraTra.Config
{
    /// <summary>
    /// A dictionary of generic values and string keys.
    /// </summary>
    public class StringKeySerializableDictionary<TValue> : SerializableDictionary<string, TValue>
    {
        /// <summary>
        /// The comparer is handed to the base dictionary and decides how keys compare.
        /// </summary>
        public StringKeySerializableDictionary(StringInsensitiveComparer cmp)
        : base(cmp)
        { }
        //Pass through constructor for Sharp Serializer 
        public StringKeySerializableDictionary()
        { }
    }//EMD: Class StringKeySerializableDictionary
    /// <summary>
    /// Self documenting class for string dictionaries, case insensitive keys
    /// </summary>
    public class CaseInsensitiveStringKeySerializableDictionary<TValue> : StringKeySerializableDictionary<TValue>
    {
        /// <summary>
        /// Default constructor for case insensitive key
        /// </summary>
        public CaseInsensitiveStringKeySerializableDictionary()
            : base(new StringInsensitiveComparer())
        {
        }

    }//EMD: CaseInsensitiveStringKeySerializableDictionary
}
