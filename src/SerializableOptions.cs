/*
 * Stores a dictionary as XML in which each entry becomes an Item element holding a Key and a Value
 * element, and each of those wraps the element that XmlSerializer writes for the key or value
 * type. ReadXml reads the element that wraps the dictionary, while WriteXml writes only the items
 * because the caller's serializer writes that wrapper itself. The string-to-string subclass adds
 * typed store and fetch helpers. Storing null deletes the entry, and the numeric getters return
 * the type's MinValue as a marker.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections;
using System.Collections.Generic;

namespace ZenraTra.Config
{
    /// <summary>
    /// Serializable dictionary to co-exist with config tag
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    [XmlRoot("Dictionary")]
    public class SerializableDictionary<TKey, TValue>: Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }
        /// <summary>
        /// ReadXml adds keys through this comparer, so two keys in the XML that it treats as equal
        /// make Add throw during loading.
        /// </summary>
        public SerializableDictionary(IEqualityComparer<TKey> eqcomp)
            : base(eqcomp)
        {
        }
        public XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));


            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Each pass consumes one whole Item. MoveToContent skips whitespace so that the check
            // sees either the next Item or the closing tag of the wrapper.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("Item");

                reader.ReadStartElement("Key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("Value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                reader.ReadEndElement();
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag, which leaves the reader after the dictionary for the
            // caller.
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Writes Key before Value, which is the order ReadXml expects.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("Item");

                writer.WriteStartElement("Key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("Value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }
    /// <summary>
    /// uses the serializable dictionary so ppl can store things like configuration properties
    /// for serializable 
    /// </summary>
    public class SerializableOptions : SerializableDictionary<string, string>
    {
        /// <summary>
        /// An empty or null key throws. A null value removes the entry, so Get later returns null,
        /// just as it does for a key that was never stored.
        /// </summary>
        public void Save(string sKey, string sValue)
        {
            if (string.IsNullOrEmpty(sKey))
                throw new ApplicationException("Invalid option storage in SerializableOptions");

            if (sValue == null)
            {
                if (ContainsKey(sKey))
                    Remove(sKey);
            }
            else
            {
                this[sKey] = sValue;
            }
        }
        public void Save(string sKey, int iValue)
        {
            Save(sKey, iValue.ToString());
        }

        /// <summary>
        /// A null o throws NullReferenceException at ToString, and it never reaches the
        /// null-removal path.
        /// </summary>
        public void Save(string sKey, object o)
        {
            Save(sKey, o.ToString());
        }
        public string Get(string sKey)
        {
            if (string.IsNullOrEmpty(sKey))
                throw new ApplicationException("Invalid option storage in SerializableOptions");

            if (!ContainsKey(sKey))
                return null;
            return this[sKey];
        }
        /// <summary>
        /// The result is int.MinValue when the entry is missing, empty or not parseable. For
        /// example, "12a" gives int.MinValue, so a stored int.MinValue can't be told apart from a
        /// failure.
        /// </summary>
        public int GetInteger(string sKey)
        {
            string sValue = Get(sKey);
            if (string.IsNullOrEmpty(sValue))
                return int.MinValue;
            int iValue;
            if (!int.TryParse(sValue,out iValue))
                return int.MinValue;
            return iValue;
        }
        public double GetDouble(string sKey)
        {
            string sValue = Get(sKey);
            if (string.IsNullOrEmpty(sValue))
                return double.MinValue;
            double dValue;
            // double.TryParse uses the current culture, so a decimal point such as in "1.5" may
            // not parse under a culture that uses a comma, and the method then returns
            // double.MinValue.
            if (!double.TryParse(sValue, out dValue))
                return double.MinValue;
            return dValue;
        }
    }
}
