/*
 * Converts objects to and from XML with XmlSerializer, and saves failed input to timestamped files
 * so it can be inspected. Serialize produces an XmlDocument that SerializeAndSave writes to disk.
 * The DeSerialize overloads route strings and file paths, after a validity check, into the
 * XmlDocument overload. Merge walks the public properties of an existing object, overwrites them
 * from same-named child elements and recurses into class-typed properties. A DataTable pair
 * round-trips tables through XML that carries their schema.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;


namespace RENLEREN.Common
{
    public class Serializacao
    {
        #region Serialização
        /// <summary>
        /// Faz a serialização
        /// </summary>
        /// <param name="objetoToSerialize">Objeto a ser serializado</param>
        /// <returns>retorna a srialiazação</returns>
        public static XmlDocument Serialize(object objetoToSerialize)
        {
            // The serializer is built from the runtime type, so a derived instance is written with
            // its own members. A null argument fails here, outside the try.
            var ser = new XmlSerializer(objetoToSerialize.GetType());
            var xmlDoc = new XmlDocument();
            try
            {
                using (var writerToXml = new MemoryStream())
                {
                    // Writes UTF-8 without a byte order mark, indented one tab per level. The
                    // writer is flushed before the stream is rewound so the document is loaded
                    // from complete bytes.
                    var writerEncode = new XmlTextWriter(writerToXml, new UTF8Encoding(false)) { Formatting = Formatting.Indented, IndentChar = '\t', Indentation = 1 };
                    ser.Serialize(writerEncode, objetoToSerialize);

                    writerEncode.Flush();

                    writerToXml.Flush();
                    writerToXml.Position = 0;
                    xmlDoc.Load(writerToXml);

                    writerEncode.Close();
                }
            }
            catch (Exception ex)
            {
                // Any serializer error is rethrown with the class name and the original message;
                // the original exception object is not attached.
                throw new Exception(string.Format("Ocorreu um erro ao tentar serializar a classe {0}:\r\n{1}\t{2}", objetoToSerialize.GetType().FullName, ex.Message, ex.InnerException));
            }
            return xmlDoc;
        }

        /// <summary>
        /// Faz a serialização do objeto
        /// </summary>
        /// <param name="objetoToSerialize">Objeto a ser serializado</param>
        /// <param name="filePath">Caminho do arquivo a ser salvo</param>
        public static void SerializeAndSave(object objetoToSerialize, string filePath)
        {
            var xmlDoc = Serialize(objetoToSerialize);

            // Grava o arquivo
            try
            {
                // Missing folders in the target path are created before saving, and an existing
                // file is overwritten. A bare file name gives an empty folder name, which makes
                // CreateDirectory throw into the catch below.
                var dir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                xmlDoc.Save(filePath);
            }
            catch (Exception ex)
            {
                // Only the path is formatted into the text; the cause is kept as the inner
                // exception.
                throw new Exception(string.Format("Não foi possível salvar o arquivo \"{0}\".", filePath, ex.Message), ex);
            }
        }
        #endregion

        #region Deserialização
        /// <summary>
        /// Faz a deserialização de uma classe
        /// </summary>
        /// <typeparam name="T">Tipo da classe que será retornada</typeparam>
        /// <param name="conteudoXml">conteúdo XML utilizado para</param>
        /// <returns>Retorna um objeto instanciado com os valores deserializados.</returns>
        public static T DeSerialize<T>(string conteudoXml) where T : class
        {
            // Invalid content is saved under ERROS\DeSerialize in Ambiente.CommonAppDataDirectory
            // before throwing, and the message points to that file. File names carry the time to
            // the second, so two failures within one second use the same name.
            if (!conteudoXml.IsXmlValid())
            {
                var dir = Path.Combine(Ambiente.CommonAppDataDirectory, "ERROS\\DeSerialize");
                var xml = Path.Combine(dir, String.Format("XML{0}.xml", DateTime.Now.ToString("yyyyMMddHHmmss")));
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                FileHelper.SaveStringFile(xml, conteudoXml);

                throw new Exception(string.Format("Ocorreu um erro ao tentar deserializar o XML para o tipo {0} pois o contúdo do arquivo não corresponde a um XML válido.\r\nVerifique o arquivo em: {1}", typeof(T).FullName, xml));
            }

            // Valid text is parsed by ToXmlDocument and passed to the XmlDocument overload, which
            // does the actual deserialization.
            return DeSerialize<T>(conteudoXml.ToXmlDocument());
        }

        public static T DeSerializeByPath<T>(string xmlPath) where T : class
        {
            // A missing file yields null instead of an exception. An existing file is parsed with
            // no XmlResolver, so external resources it references are not fetched, and its
            // OuterXml then goes through the string overload and its validity check.
            if (File.Exists(xmlPath))
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(xmlPath);
                return DeSerialize<T>(doc.OuterXml);
            }
            return default(T);
        }

        /// <summary>
        /// Converte um documento XML para uma classe determinada.
        /// </summary>
        /// <typeparam name="T">Tipo da Classe destino</typeparam>
        /// <param name="objetoXML">Objeto XML Redibido</param>
        /// <returns>Objeto Deserializado</returns>
        public static T DeSerialize<T>(XmlDocument objetoXML) where T : class
        {
            try
            {
                // Reads from the root element through an XmlNodeReader, so the root must match
                // what XmlSerializer expects for T.
                var xnr = new XmlNodeReader(objetoXML.DocumentElement);
                var xs = new XmlSerializer(typeof(T));
                object objetoDeserializado = xs.Deserialize(xnr);
                return (T)objetoDeserializado;
            }
            catch (Exception ex)
            {
                // On failure the whole document is saved under the same error folder and naming as
                // the string overload. The thrown message includes that path and the cause's
                // message.
                var dir = Path.Combine(Ambiente.CommonAppDataDirectory, "ERROS\\DeSerialize");
                string xml = Path.Combine(dir, String.Format("XML{0}.xml", DateTime.Now.ToString("yyyyMMddHHmmss")));
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                objetoXML.Save(xml);

                throw new Exception(string.Format("Ocorreu um erro ao tentar deserializar o XML para o tipo {0}.\r\nVerifique o arquivo em: {1}\r\n\r\n{2}\t{3}", typeof(T).FullName, xml, ex.Message, ex.InnerException));
            }
        }
        #endregion
        
        /// <summary>
        /// Metodo de que faz merge de dados entre um xml e um objeto ja existente de mesmo tipo.
        /// </summary>
        /// <param name="objectToMerge">Objeto que será reintegrado com os valores do xml</param>
        /// <param name="xmlPath">Path do arquivo xml</param>
        public static void Merge(object objectToMerge, string xmlPath)
        {
            // The file is loaded with no XmlResolver, and its root element is merged into the
            // object in place.
            var xml = new XmlDocument { XmlResolver = null };
            xml.Load(xmlPath);
            Merge(objectToMerge, xml.DocumentElement);
        }

        /// <summary>
        /// Método que faz o merge de um objeto com o conteúdo de um XmlElement.
        /// </summary>
        /// <param name="objectToMerge">Objeto da classe a ser mergeada com os valores do XmlElement</param>
        /// <param name="xmlElemToReintegrate">XmlElement para fazer o merge igual ao XML que é formado a partir do método Serialize</param>
        private static void Merge(object objectToMerge, XmlElement xmlElemToReintegrate)
        {
            var type = objectToMerge.GetType();
            
            // FileInfo objects are left untouched.
            if (type == typeof(FileInfo)) return;

            var iList = type.GetInterface("IList", true);
            var iDictionary = type.GetInterface("IDictionary", true);
            var iCollection = type.GetInterface("ICollection`1", true);

            // A List<string> is filled by appending the text of every child node. Existing items
            // are kept, so merging the same XML twice doubles the entries.
            if (objectToMerge is List<string>)
            {
                if (objectToMerge == null)
                    objectToMerge = new List<string>();

                foreach (XmlNode node in xmlElemToReintegrate.ChildNodes)
                {
                    (objectToMerge as List<string>).Add(node.InnerText);
                }
            }
            else
            {
                // Any other list, dictionary or generic collection type throws
                // NotImplementedException. The exception aborts the whole merge, and properties
                // already merged keep their new values.
                if (iList != null) throw new NotImplementedException("IList não está implementado.");
                else if (iDictionary != null) throw new NotImplementedException("IDictionary não está implementado.");
                else if (iCollection != null) throw new NotImplementedException("IEnumerable não está implementado.");
                else
                {
                    // Only public instance properties take part, each matched to a child node that
                    // Find locates with the property name; a property with no matching node keeps
                    // its current value.
                    var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    foreach (var property in properties)
                    {
                        var xmlNode = xmlElemToReintegrate.ChildNodes.Find(property.Name);
                        if (xmlNode != null)
                        {
                            var value = property.GetValue(objectToMerge, null);
                            // An element node's Value is null, so for elements the InnerText is
                            // used.
                            object newValue = xmlNode.Value != null ? xmlNode.Value : xmlNode.InnerText;

                            // Value types, strings, nullables and byte arrays are treated as leaf
                            // values. The text is converted to the property type by
                            // SerializationHelper.ConvertMergedValue and assigned only when
                            // object.Equals finds it different from the current value.
                            if (property.PropertyType.IsValueType || property.PropertyType.Equals(typeof(string)) || property.PropertyType.Name.StartsWith("Nullable") || newValue == null || property.PropertyType.Name.Equals("Byte[]"))
                            {
                                // reintregração de campos simples
                                newValue = SerializationHelper.ConvertMergedValue(newValue, property.PropertyType);
                                if (!Equals(value, newValue))
                                {
                                    property.SetValue(objectToMerge, newValue, null);
                                }
                            }
                            else
                            {
                                // reintegração de propriedades que são classes
                                if (value == null && xmlNode != null)
                                {
                                    // A null class-typed property is first replaced by a new
                                    // instance from its parameterless constructor, so the child
                                    // element has a target to merge into.
                                    value = Activator.CreateInstance(property.PropertyType);
                                    property.SetValue(objectToMerge, value, null);
                                }

                                Merge(value, xmlNode as XmlElement);
                            }
                        }
                    }
                }
            }
        }

        public static XmlDocument SerializeDataTable(DataTable dt)
        {
            var doc = new XmlDocument();
            using (TextWriter writer = new StringWriter())
            {
                // WriteSchema embeds the column definitions, so DeserializeDataTable can rebuild
                // the columns with their types instead of inferring them.
                dt.WriteXml(writer, XmlWriteMode.WriteSchema);
                doc.LoadXml(writer.ToString());
            }
            return doc;
        }

        public static DataTable DeserializeDataTable(string xml)
        {
            var resultDataTable = new DataTable();

            // The text is encoded to UTF-8 bytes and read by DataTable.ReadXml, which takes the
            // table structure from an embedded schema when one is present.
            using (var mem = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                resultDataTable.ReadXml(mem);
            }

            return resultDataTable;
        }
    }
}
