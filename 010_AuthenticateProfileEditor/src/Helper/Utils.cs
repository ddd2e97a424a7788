/*
 * Holds XML helpers that round-trip objects through XmlSerializer via in-memory strings and
 * XmlDocument, plus an AddRange extension for ObservableCollection.
 */
using AuthenticateProfileEditor.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace AuthenticateProfileEditor.Helper
{
    public static class Utils
    {
        /// <summary>
        /// UTF8 Output Serializer
        /// </summary>
        private class UTF8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        private class ASCIIStringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.ASCII; }
            }
        }

        /// <summary>
        /// Serialize an Object into XMLDocument
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="objectToSerialize"></param>
        /// <returns></returns>
        public static XmlDocument Serialize<T>(T objectToSerialize) where T : class
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            XmlDocument result = new XmlDocument();
            using (StringWriter str = new UTF8StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(str))
                {
                    serializer.Serialize(writer, objectToSerialize);
                    // The serialized text is reparsed into a new XmlDocument, so the result holds
                    // no reference to the writer.
                    result.LoadXml(str.ToString());
                    return result;
                }
            }
        }

        /// <summary>
        /// Items are added one at a time, so each addition raises its own CollectionChanged event.
        /// </summary>
        public static void AddRange<T>(this System.Collections.ObjectModel.ObservableCollection<T> oCollection, IEnumerable<T> collection)
        {
            foreach (var item in collection)
            {
                oCollection.Add(item);
            }
        }

        public static T Deserialize<T>(XmlDocument xmlDoc) where T : class
        {
            object obj = null;
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // The document is re-read from its InnerXml text rather than from its nodes.
            using (StringReader sr = new StringReader(xmlDoc.InnerXml))
            {
                using (XmlReader reader = XmlReader.Create(sr))
                {
                    obj = serializer.Deserialize(reader);
                }
            }
            // A root element that doesn't match T makes Deserialize throw
            // InvalidOperationException before this cast is reached.
            return (T)obj;
        }
    }
}
