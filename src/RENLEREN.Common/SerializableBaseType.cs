using System;
using System.Xml.Linq;
using System.Text;
using System.IO;

namespace RENLEREN.Common
{
    /// <summary>
    /// Implements a base type that can be persisted to/from XML
    /// </summary>
    public class SerializableBaseType<T>
    {
        /// <summary>
        /// Serializes the current instance.
        /// </summary>
        /// <returns>XML text.</returns>
        public virtual string Serialize()
        {
            return SerializationHelper.XmlSerialize(this, false, false, null);
        }

        /// <summary>
        /// Deserialize XML data
        /// </summary>
        /// <param name="xml">XML data</param>
        /// <param name="obj">Result object</param>
        /// <param name="exception">If a error occours, contains the exception.</param>
        /// <returns>
        /// Returns true if obj contains an instance.
        /// If error occours, see the "exception" param.
        /// </returns>
        public static bool Deserialize(string xml, out T obj, out Exception exception)
        {
            exception = null;
            // obj is assigned before the try, so it still holds default(T) (null for reference
            // types) when deserialization throws.
            obj = default(T);
            try
            {
                obj = SerializationHelper.Deserialize<T>(xml);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Deserialize XML data
        /// </summary>
        /// <param name="xml">XML data</param>
        /// <param name="obj">Result object</param>
        /// <returns>
        /// Returns true if obj contains an instance.
        /// </returns>
        public static bool Deserialize(string xml, out T obj)
        {
            Exception exception = null;
            // The exception is discarded; only the returned bool reports failure.
            return SerializableBaseType<T>.Deserialize(xml, out obj, out exception);
        }

        /// <summary>
        /// Deserialize XML data
        /// </summary>
        /// <param name="xml">XML data</param>
        /// <returns>
        /// Returns an object instance.
        /// </returns>
        public static T Deserialize(string xml)
        {
            // Throws on invalid XML, unlike the bool-returning overloads.
            return SerializationHelper.Deserialize<T>(xml);
        }

        public static T DataContractDeserialize(string xml)
        {
            return SerializationHelper.DataContractDeserialize<T>(xml);
        }

        public static T XDeserialize(XElement xelement)
        {
            return SerializationHelper.XDeserialize<T>(xelement);
        }

        public static T XDeserialize(XElement xelement, Encoding encoding)
        {
            return SerializationHelper.XDeserialize<T>(xelement, encoding);
        }

        public XElement XSerialize()
        {
            return SerializationHelper.XSerialize(this);
        }

        public XElement XSerialize(Encoding encoding)
        {
            return SerializationHelper.XSerialize(this, encoding);
        }

        public string DataContractSerialize()
        {
            return SerializationHelper.DataContractSerialize(this);
        }

        /// <summary>
        /// Saves the current instance to a XML file.
        /// </summary>
        /// <param name="fileName">The XML file name.</param>
        /// <param name="exception">If a error occours, contains the exception.</param>
        /// <returns>
        /// Returns true if ok.
        /// If error occours, see the "exception" param.
        /// </returns>
        public virtual bool SaveToFile(string fileName, out Exception exception)
        {
            exception = null;
            try
            {
                // Any failure from the throwing overload is captured here, including failure to
                // serialize or to write.
                this.SaveToFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }
        
        /// <summary>
        /// Saves the current instance to a XML file.
        /// </summary>
        /// <param name="fileName">The XML file name.</param>
        public virtual void SaveToFile(string fileName)
        {
            StreamWriter sw = null;
            try
            {
                // Serializing before the file is opened leaves an existing file untouched if
                // serialization throws.
                string xml = this.Serialize();
                FileInfo fi = new FileInfo(fileName);
                // CreateText creates or truncates the file, so a failure while writing can leave
                // it empty or partly written.
                sw = fi.CreateText();
                // WriteLine adds a line terminator after the XML.
                sw.WriteLine(xml);
                sw.Close();
            }
            finally
            {
                // Covers a failure in WriteLine; calling Dispose after Close is harmless.
                if (sw != null)
                    sw.Dispose();
            }
        }

        /// <summary>
        /// Reads an XML file and returns an instance of this type.
        /// </summary>
        /// <param name="fileName">XML File name.</param>
        /// <param name="obj">The object isntance result.</param>
        /// <param name="exception">If a error occours, contains the exception.</param>
        /// <returns>
        /// Returns true if obj contains a value.
        /// If error occours, see the "exception" param.
        /// </returns>
        public static bool LoadFromFile(string fileName, out T obj, out Exception exception)
        {
            exception = null;
            obj = default(T);
            try
            {
                obj = SerializableBaseType<T>.LoadFromFile(fileName);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Reads an XML file and returns an instance of this type.
        /// </summary>
        /// <param name="fileName">XML File name.</param>
        /// <param name="obj">The object isntance result.</param>
        /// <returns>
        /// Returns true if obj contains a value.
        /// </returns>
        public static bool LoadFromFile(string fileName, out T obj)
        {
            Exception exception = null;
            return SerializableBaseType<T>.LoadFromFile(fileName, out obj, out exception);
        }

        /// <summary>
        /// Reads an XML file and returns an instance of this type.
        /// </summary>
        /// <param name="fileName">XML File name.</param>
        /// <returns>
        /// Object instance.
        /// </returns>
        public static T LoadFromFile(string fileName)
        {
            FileStream fs = null;
            StreamReader sr = null;
            try
            {
                // The file is opened read-only and must already exist.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                sr = new StreamReader(fs);
                string xml = sr.ReadToEnd();
                sr.Close();
                fs.Close();
                // Both streams are closed before deserializing, so the file is released even when
                // the XML is invalid; deserialization errors still propagate to the caller.
                return SerializableBaseType<T>.Deserialize(xml);
            }
            finally
            {
                // On success both streams are already closed, and repeated Dispose calls are
                // harmless.
                if (fs != null)
                    fs.Dispose();

                if (sr != null)
                    sr.Dispose();
            }
        }

        public virtual T Clone()
        {
            // The copy is shallow, so reference fields are shared with the original. The cast
            // throws unless this instance is a T, so T must be the deriving type itself.
            return (T)this.MemberwiseClone();
        }
    }
}
