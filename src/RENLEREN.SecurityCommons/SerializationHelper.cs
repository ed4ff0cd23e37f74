/*
 * Converts objects to and from XML with XmlSerializer; the message classes use it for their XML
 * forms. Serialize writes UTF-8 without a BOM, tab-indented, into memory and loads the result into
 * an XmlDocument. Deserialize parses a string into a document and reads its root element back into
 * T. Failures inside the serializer paths are rethrown as a plain Exception whose message embeds
 * the type and the original message.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace RENLEREN.SecurityCommons
{
    internal static class SerializationHelper
    {
        #region Métodos estáticos...

        public static XmlDocument Serialize(object objetoToSerialize)
        {

            System.Xml.Serialization.XmlSerializer oXmlSerializer = new System.Xml.Serialization.XmlSerializer(objetoToSerialize.GetType());
            XmlDocument objetoXML = new XmlDocument();


            try
            {

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, new UTF8Encoding(false));
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xmlTextWriter.IndentChar = char.Parse("\t");
                    xmlTextWriter.Indentation = 1;

                    oXmlSerializer.Serialize(xmlTextWriter, objetoToSerialize);

                    xmlTextWriter.Flush();
                    memoryStream.Flush();
                    memoryStream.Position = 0;

                    objetoXML.Load(memoryStream);
                    xmlTextWriter.Close();
                }
                
                return objetoXML;
            }
            catch (Exception ex)
            {
                // Only the text of the original exception survives; its type and stack are not
                // attached as InnerException.
                throw new Exception(string.Format("Ocorreu um erro ao tentar serializar o tipo {0}:\r\n{1}\t{2}", objetoToSerialize.GetType(), ex.Message, ex.InnerException));
            }
        }

        public static T Deserialize<T>(String xmlContent) where T : new()
        {
            if (xmlContent == null)
            {
                throw new ArgumentNullException("xmlContent");
            }

            XmlDocument doc = new XmlDocument();
            // Clearing XmlResolver stops the document from fetching external resources such as
            // referenced DTDs. Null input throws ArgumentNullException, and malformed XML throws
            // XmlException from LoadXml; neither is wrapped.
            doc.XmlResolver = null;
            doc.LoadXml(xmlContent);

            return Deserialize<T>(doc);
        }

        public static T Deserialize<T>(XmlDocument objetoXML) where T : new()
        {
            XmlNodeReader xmlNodeReader = null;

            try
            {
                xmlNodeReader = new XmlNodeReader(objetoXML.DocumentElement);
                System.Xml.Serialization.XmlSerializer oXmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

                return (T)oXmlSerializer.Deserialize(xmlNodeReader);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ocorreu um erro ao tentar deserializar o Xml para o tipo {0}.\r\n{1}\t{2}", typeof(T), ex.Message, ex.InnerException));
            }
            finally
            {
                if (xmlNodeReader != null)
                {
                    // The node reader is disposed whether deserialization succeeds or fails.
                    xmlNodeReader.Dispose();
                }
            }
        }
        #endregion
    }
}
