/*
 * Walks an object graph by reflection through LateBindingHelper, cleaning and validating its
 * string fields against SchemaElementInfoAttribute rules before serialization. It then converts
 * objects to and from XML with XmlSerializer, DataContractSerializer or DataTable XML, and merges
 * values from an XML file into an existing instance. PreSerialize and Merge both recurse into
 * nested objects: PreSerialize passes each property name down as the parent group name for its
 * messages, while Merge matches child elements to properties by name. ServiceModelHelper builds
 * WCF HTTP bindings from a small flag set, and ErrorList turns exceptions into Portuguese user
 * messages.
 */
using RENLEREN.Common.Attributes;
using RENLEREN.Common.Exceptions;
using RENLEREN.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace RENLEREN.Common
{
    /// <summary>
    /// Only the Mensagens list is per instance; every serialization member is static. One instance
    /// therefore collects the messages of the last public PreSerialize call.
    /// </summary>
    public class SerializationHelper
    {
        #region Properties

        /// <summary>
        /// Created lazily by the Mensagens getter. The private PreSerialize adds to this field
        /// directly, which works because the public PreSerialize calls LimparMensagens first, and
        /// that touches Mensagens.
        /// </summary>
        private List<string> mensagens;

        public List<string> Mensagens
        {
            // The null-coalescing assignment creates the list on first read, so callers never get
            // null.
            get { return mensagens ?? (mensagens = new List<string>()); }
        }

        #endregion Properties

        #region Methods ( Public )

        #region Pre Serializadization Methods

        public void LimparMensagens()
        {
            Mensagens.Clear();
        }

        /// <summary>
        /// Clears earlier messages and then runs one recursive pass over the whole object graph.
        /// Both cleanup and validation happen in that single pass, so after it returns Mensagens
        /// holds only the problems found in this call.
        /// </summary>
        public void PreSerialize(object typeToProcess, PreSerializeOptions options)
        {
            LimparMensagens();
            // Each PreSerializeOptions flag becomes one boolean. For example, Validar |
            // TruncarTextosParaCaber validates and shortens over-long text but leaves accents,
            // line breaks and spaces as they are.
            PreSerialize(typeToProcess, options.HasFlag(PreSerializeOptions.Validar), options.HasFlag(PreSerializeOptions.RemoverCaracteresEspeciais), options.HasFlag(PreSerializeOptions.RemoverQuebrasLinha), options.HasFlag(PreSerializeOptions.RemoverEspacosDesnessarios), options.HasFlag(PreSerializeOptions.IgnorarElementosFilhos), options.HasFlag(PreSerializeOptions.TruncarTextosParaCaber));
        }

        /// <summary>
        /// Recursive worker. nomeElementoPai is the name used as the group in messages; at the root
        /// it falls back to the object's type name, and in recursive calls it is the property that
        /// held the child object.
        /// </summary>
        private void PreSerialize(object typeToProcess, bool validar, bool removerCaracteresEspeciais, bool removerQuebrasLinha, bool removerEspacosDesnecessarios, bool ignorarElementoFilhos, bool truncarTextoParaCaber, string nomeElementoPai = null)
        {
            if (typeToProcess == null) { return; }
            // XML node objects are not walked, so any property that holds raw XML passes through
            // untouched.
            if (typeToProcess is XmlDocument || typeToProcess is XmlElement) { return; }

            LateBindingHelper helper = new LateBindingHelper(typeToProcess);
            if (string.IsNullOrEmpty(nomeElementoPai)) { nomeElementoPai = typeToProcess.GetType().Name; }

            // Each property takes exactly one of four paths. A property with no schema info that
            // is not a list is only descended into if complex. A list has its items walked and is
            // counted. A complex object with schema info is checked for Required and then
            // descended into. Any other property is a leaf value that is cleaned and validated.
            foreach (PropertyRelevantInfo propertyInfo in helper.GetProperties())
            {
                XmlElementAttribute attrTeste = propertyInfo.GetAttribute<XmlElementAttribute>();
                // Elements in the XML Signature namespace are skipped entirely, so signature
                // content is never cleaned, validated or rewritten.
                if (attrTeste != null && attrTeste.Namespace == "http://www.w3.org/2000/09/xmldsig#") { continue; }

                SchemaElementInfoAttribute elemInfo = propertyInfo.GetAttribute<SchemaElementInfoAttribute>();

                // Without schema info there are no rules for this property itself, but its nested
                // objects may still carry their own attributes.
                if (elemInfo == null && !propertyInfo.IsList)
                {
                    //Possivelmente é um typo complexo, pois não possui a inmformação do Schema
                    //e pode ira acessar as propriedades deste objeto recursivamente
                    if (propertyInfo.IsComplexType)
                        PreSerialize(propertyInfo.Value, validar, removerCaracteresEspeciais, removerQuebrasLinha, removerEspacosDesnecessarios, ignorarElementoFilhos, truncarTextoParaCaber, propertyInfo.Name);
                }
                else if (propertyInfo.IsList)
                {
                    // When IgnorarElementosFilhos is set, lists are neither walked nor checked for
                    // occurrence counts.
                    if (!ignorarElementoFilhos)
                    {
                        // count is the number of items actually present; the Required, MinOccurs
                        // and MaxOccurs checks below compare against it. A null list leaves it at
                        // 0.
                        int count = 0;
                        IList lista = (IList)propertyInfo.Value;
                        if (lista != null)
                        {
                            foreach (var item in lista)
                            {
                                // Each item is processed with the list property's name as its
                                // parent group, so messages from inside the items name the list.
                                PreSerialize(item, validar, removerCaracteresEspeciais, removerQuebrasLinha, removerEspacosDesnecessarios, ignorarElementoFilhos, truncarTextoParaCaber, propertyInfo.Name);
                                count++;
                            }
                        }

                        if (elemInfo != null)   // Na Lista possui uma informação do schema
                        {
                            // Required is checked only on an empty list. Min and max are checked
                            // only when the list has items. For example, MinOccurs 2 with one item
                            // adds the minimum message; with zero items and Required false, no
                            // message is added.
                            if (validar && !propertyInfo.IsEnum)
                            {
                                //Checa o Required comparando com a quantidades de elemenos preenchidos
                                if (elemInfo.Required && count == 0)
                                {
                                    mensagens.Add(string.Format("O preenchimento do grupo \"{0}\" ({1}) é obrigatório.", propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name));
                                }
                                else if (count > 0)
                                {
                                    //Checa o MinOccurs comparando com a quantidades de elemenos preenchidos
                                    if (elemInfo.MinOccurs > 0 && count < elemInfo.MinOccurs)
                                    {
                                        mensagens.Add(string.Format("O grupo \"{0}\" ({1}) não alcançou a quantidade mínima de {2} ocorrência(s).", propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name, elemInfo.MinOccurs));
                                    }

                                    //Checa o MaxOccurs comparando com a quantidades de elemenos preenchidos
                                    if (elemInfo.MaxOccurs > 0 && count > elemInfo.MaxOccurs)
                                    {
                                        mensagens.Add(string.Format("O grupo \"{0}\" ({1}) excedeu o limite maximo de {2} ocorrência(s).", propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name, elemInfo.MaxOccurs));
                                    }
                                }
                            }
                        }
                    }
                }
                else if (propertyInfo.IsComplexType)
                {
                    //Checa o Required e se o tipo é Complexo. Assim chama recursivo esse metodo
                    if (validar && elemInfo.Required && propertyInfo.Value == null)
                    {
                        // elemInfo cannot be null here, because properties without schema info
                        // took the first branch. A required group that is null gets a message and
                        // is not descended into.
                        mensagens.Add(string.Format("O preenchimento do grupo \"{0}\" ({1}) é obrigatório.", propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name));
                    }
                    else if (!ignorarElementoFilhos)
                    {
                        // An optional null group reaches this recursion as well. The recursive
                        // call returns at once on null.
                        PreSerialize(propertyInfo.Value, validar, removerCaracteresEspeciais, removerQuebrasLinha, removerEspacosDesnecessarios, ignorarElementoFilhos, truncarTextoParaCaber, propertyInfo.Name);
                    }
                }
                else // Caso não seja campo complexo, começa a tratar conforme configuração de cada campo
                {
                    // Picks the wording used in every message below, depending on whether the
                    // value is written as an XML attribute or as an element.
                    string attrString = elemInfo.IsAttribute ? "do atributo" : "da tag";

                    // Kept so the code can tell later whether cleanup or truncation changed the
                    // value, and write back to the object only in that case.
                    object originalValue = propertyInfo.Value;  // Salva o Valor Original pois existem modificações

                    // Cleanup applies only to non-null strings; other value types go straight to
                    // validation. The steps run in this order, so length checks later see the
                    // cleaned text.
                    if (propertyInfo.Value != null && propertyInfo.ValueType == typeof(string))
                    {
                        if (removerCaracteresEspeciais)
                        {
                            //Remover caracteces acentuados e especiais
                            propertyInfo.Value = StringHelper.RemoveDiacritics(propertyInfo.Value as string);
                            // After diacritics are removed, any character outside the range from
                            // space to ÿ is deleted, including tabs and line breaks.
                            propertyInfo.Value = Regex.Replace(propertyInfo.Value as string, @"[^ -ÿ]", "");
                        }

                        // Removes CR and LF separately, so both Windows and Unix line endings
                        // disappear and the text around them is joined without a space.
                        if (removerQuebrasLinha)
                        {
                            //Remover quebras de Linhas
                            propertyInfo.Value = (propertyInfo.Value as string).Replace("\r", "");
                            propertyInfo.Value = (propertyInfo.Value as string).Replace("\n", "");
                        }

                        // Collapses every run of two or more whitespace characters into one space
                        // and trims both ends. For example, "  a   b  " becomes " a b " and then
                        // "a b".
                        if (removerEspacosDesnecessarios)
                        {
                            //Trata espaços em branco desnecessários e limpa espaço do começo e fim se houver
                            propertyInfo.Value = Regex.Replace(propertyInfo.Value as string, @"\s{2,}", " ").Trim();
                            // Text made only of spaces becomes null. It is written to the object
                            // at once, because the optional-field path below can skip the final
                            // write-back.
                            if (Convert.ToString(propertyInfo.Value) == string.Empty)
                            {
                                propertyInfo.Value = null;
                                helper.SetPropertyValue(propertyInfo.Name, null);
                            }
                        }
                    }

                    // When the value is not filled in, per IsEvaluated(false), a required field
                    // records a message and goes on to the remaining checks. An optional field
                    // skips the rest of the loop body, including the final write-back.
                    if (validar)
                    {
                        //Checa o Required e se o valor está preenchido
                        if (elemInfo.Required && !propertyInfo.IsEvaluated(false))
                        {
                            mensagens.Add(string.Format("O preenchimento {0} \"{1}\" ({2}) do grupo \"{3}\" é obrigatório.", attrString, propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name, nomeElementoPai));
                        }
                        else if (!elemInfo.Required && !propertyInfo.IsEvaluated(false))
                        { continue; }

                        //Checa o FixedLength no Valor
                        if (elemInfo.FixedLength > 0 && !propertyInfo.ValidateFixedLength(elemInfo.FixedLength))
                        {
                            // The fixed-length, minimum, maximum, total-digits, pattern and
                            // enumeration checks are independent. One value can add several
                            // messages, each showing the current value and the rule it broke.
                            mensagens.Add(string.Format("O preenchimento {0} \"{1}\" ({2}) do grupo \"{3}\" está incorreto ({4}). Preencha com {5} caracteres.", attrString, propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name, nomeElementoPai, propertyInfo.Value, elemInfo.FixedLength));
                        }

                        //Checa o MinLength no Valor
                        if (elemInfo.MinLength > 0 && !propertyInfo.ValidateMinLength(elemInfo.MinLength))
                        {
                            mensagens.Add(string.Format("O preenchimento {0} \"{1}\" ({2}) do grupo \"{3}\" está incorreto ({4}). O valor {0} precisa ter o mínimo {5} caractere(s).", attrString, propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name, nomeElementoPai, propertyInfo.Value, elemInfo.MinLength));
                        }

                        //Checa o MaxLength no Valor
                        if (elemInfo.MaxLength > 0 && !propertyInfo.ValidateMaxLength(elemInfo.MaxLength))
                        {
                            // Truncation happens only inside validation and only for rules with
                            // MaxLength. Without Validar, an over-long text is left as it is even
                            // if TruncarTextosParaCaber is set.
                            if (truncarTextoParaCaber)
                            {
                                // Keeps the first MaxLength characters; for example, MaxLength 5
                                // turns "ABCDEFG" into "ABCDE". No message is added, and the
                                // change is written back by the comparison below.
                                propertyInfo.Value = (propertyInfo.Value as string).Substring(0, elemInfo.MaxLength);
                            }
                            else
                            {
                                mensagens.Add(string.Format("O preenchimento {0} \"{1}\" ({2}) do grupo \"{3}\" está incorreto ({4}). O valor {0} não pode ultrapassar o tamanho de {5} caractere(s).", attrString, propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name, nomeElementoPai, propertyInfo.Value, elemInfo.MaxLength));
                            }
                        }

                        //Checa o TotalDigits no Valor
                        if (elemInfo.TotalDigits > 0 && !propertyInfo.ValidateTotalDigits(elemInfo.TotalDigits))
                        {
                            mensagens.Add(string.Format("O preenchimento {0} \"{1}\" ({2}) do grupo \"{3}\" está incorreto ({4}). O valor {0} deve ser preenchido com {5} digito(s).", attrString, propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name, nomeElementoPai, propertyInfo.Value, elemInfo.TotalDigits));
                        }

                        //Checa o Pattern no Valor
                        if (!string.IsNullOrEmpty(elemInfo.Pattern) && !propertyInfo.ValidatePattern(elemInfo.Pattern))
                        {
                            mensagens.Add(string.Format("O preenchimento {0} \"{1}\" ({2}) do grupo \"{3}\" está incorreto ({4}). Utilize o seguinte padrão de preenchimento: {5}.", attrString, propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name, nomeElementoPai, propertyInfo.Value, elemInfo.Pattern));
                        }

                        //Checa o Enumerators no Valor
                        if (!string.IsNullOrEmpty(elemInfo.Enumerators) && !propertyInfo.ValidateEnumerator(elemInfo.Enumerators.Split(',')))
                        {
                            // Enumerators is one comma-separated string; it is split on commas
                            // without trimming, so " B" in "A, B" keeps its leading space.
                            mensagens.Add(string.Format("O preenchimento {0} \"{1}\" ({2}) do grupo \"{3}\" está incorreto ({4}). Apenas os seguintes valores podem ser informados: {5}.", attrString, propertyInfo.Name, elemInfo.Description ?? propertyInfo.Name, nomeElementoPai, propertyInfo.Value, elemInfo.Enumerators));
                        }

                        //Só faz set quando altera
                        if (!object.Equals(originalValue, propertyInfo.Value))
                        {
                            //Grava modificações no Objeto pai
                            helper.SetPropertyValue(propertyInfo.Name, propertyInfo.Value);
                        }
                    }
                    else if (!object.Equals(originalValue, propertyInfo.Value))
                    {
                        //Grava as limpezas no Objeto pai também sem validação
                        helper.SetPropertyValue(propertyInfo.Name, propertyInfo.Value);
                    }
                }
            }
        }

        #endregion Pre Serializadization Methods

        #region Xml Serializadization Methods

        /// <summary>
        /// Função para serializar os objetos em XML
        /// Codificação sem (BOM)
        /// </summary>
        /// <param name="instanceToSerialize">Objeto a ser serializado</param>
        /// <returns>XmlDocument</returns>
        [Obsolete("Use 'LoadXmlDocument' instead.")]
        public static XmlDocument Serialize(object instanceToSerialize)
        {
            // Delegates unchanged; kept only as an obsolete alias.
            return LoadXmlDocument(instanceToSerialize);
        }

        /// <summary>
        /// Função para serializar os objetos em XML
        /// Codificação sem (BOM)
        /// </summary>
        /// <param name="instanceToSerialize">Objeto a ser serializado</param>
        /// <returns>XmlDocument</returns>
        public static XmlDocument LoadXmlDocument(object instanceToSerialize)
        {
            // A null instance fails here on GetType. The serializer is built for the runtime type,
            // so derived classes serialize with their own members.
            XmlSerializer xs = new XmlSerializer(instanceToSerialize.GetType());
            XmlDocument xdDoc = new XmlDocument();

            using (MemoryStream ms = new MemoryStream())
            {
                // UTF-8 without a byte order mark, indented with a single tab per level.
                XmlTextWriter xtw = new XmlTextWriter(ms, new UTF8Encoding(false));
                xtw.Formatting = Formatting.Indented;
                xtw.IndentChar = char.Parse("\t");
                xtw.Indentation = 1;
                xs.Serialize(xtw, instanceToSerialize);
                xtw.Flush();
                ms.Flush();
                // The stream must be rewound after flushing, otherwise Load would start reading at
                // the end and find no content.
                ms.Position = 0;
                // Set before Load so the tab indentation written above survives in the returned
                // document.
                xdDoc.PreserveWhitespace = true;
                xdDoc.Load(ms);
                xtw.Close();
            }

            return xdDoc;
        }

        /// <summary>
        /// Servee para serilizar objetos em XML com suporte para UTF-8
        /// </summary>
        /// <param name="instance">Objeto a ser serializado</param>
        /// <returns>String no formato do XML</returns>
        /// <remarks>A codificação de caracteres utilizada é UTF-8</remarks>
        public static string XmlSerialize(object instance, bool identetion = false, bool omitXmlDeclaration = false, IDictionary namespaces = null)
        {
            // By default a single empty prefix mapped to an empty namespace is registered. With
            // XmlSerializer this stops the default xsi and xsd declarations from being written on
            // the root.
            if (namespaces == null) namespaces = new Dictionary<string, string>() { { "", "" } };

            // Keys must be strings, because of the cast; a null value is passed as a null
            // namespace.
            var namespacesSerializer = new XmlSerializerNamespaces();
            foreach (var key in namespaces.Keys)
                namespacesSerializer.Add((string)key, namespaces[key]?.ToString());

            // CheckCharacters is off, so characters that are invalid in XML are written instead of
            // raising an error. Indentation uses tabs and CRLF only when identetion is true.
            var xmlWriterSettings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = omitXmlDeclaration,
                Indent = identetion,
                Encoding = new UTF8Encoding(false),
                IndentChars = "\t",
                NewLineChars = "\r\n",
                CheckCharacters = false
            };

            return XmlSerialize(instance, xmlWriterSettings, namespacesSerializer);
        }

        /// <summary>
        /// Método para serializar
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="xmlWriterSettings"></param>
        /// <param name="namespaces"></param>
        /// <returns></returns>
        public static string XmlSerialize(object instance, XmlWriterSettings xmlWriterSettings, XmlSerializerNamespaces namespaces)
        {
            // Unlike the namespaces argument, the settings are required, because their Encoding is
            // also used to decode the result.
            if (xmlWriterSettings == null)
                throw new ArgumentNullException("xmlWriterSettings");

            XmlSerializer xs = new XmlSerializer(instance.GetType());

            string result = null;

            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(ms, xmlWriterSettings))
                {
                    // Any namespaces supplied, including null, go straight to the serializer.
                    xs.Serialize(xmlWriter, instance, namespaces);

                    xmlWriter.Flush();
                    ms.Flush();
                    // The flush comes before reading the bytes, because XmlWriter buffers. ToArray
                    // copies the whole buffer whatever Position is.
                    ms.Position = 0;

                    // Decodes with the same encoding the writer used. A BOM-less UTF8Encoding
                    // yields a string with no leading BOM character.
                    result = xmlWriterSettings.Encoding.GetString(ms.ToArray());
                    xmlWriter.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Serializa e salva o XML no caminho especificado
        /// </summary>
        /// <param name="objetoToSerialize"></param>
        /// <param name="filePath">
        /// Caminho completo do arquivo a ser salvo em disco
        ///      Ex: C:\nomeDoPath\arquivo.xml
        /// </param>
        public static void SerializeAndSave(object objetoToSerialize, string filePath)
        {
            // Serialization runs outside the try, so its errors reach the caller unwrapped; only
            // folder and file errors are wrapped below.
            XmlDocument xmlDoc = LoadXmlDocument(objetoToSerialize);

            try
            {
                //Garante que a pasta esteja criada para salvar o arquivo
                string directoryPath = Path.GetDirectoryName(filePath);
                // Creates any missing folders on the path before saving, so a new nested folder
                // such as a per-day subfolder works in one call.
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // Keeps the tab indentation produced by LoadXmlDocument when the document is
                // written to disk.
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.Save(filePath);

                xmlDoc = null;
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException, and the message names the file
                // that could not be written.
                throw new Exception(string.Format("Não foi possível salvar o arquivo \"{0}\".", filePath, ex.Message), ex);
            }
        }

        #endregion Xml Serializadization Methods

        #region Xml Deserializadization Methods

        /// <summary>
        /// Deserializa um arquivo XML em alguma classe port@vel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlPath"></param>
        /// <returns></returns>
        public static T DeserializeFrom<T>(string xmlPath)
        {
            // A missing file is not an error: the caller gets default(T), which is null for
            // reference types, and must check for it.
            if (System.IO.File.Exists(xmlPath))
            {
                // Whitespace is preserved so that text nodes reach the serializer exactly as
                // stored in the file.
                XmlDocument doc = new XmlDocument() { PreserveWhitespace = true };
                doc.Load(xmlPath);
                return (T)Deserialize(doc, typeof(T));
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Deserializa uma string que contenha XML para um objeto do tipo especificado como parametro
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlContent"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string xmlContent)
        {
            XmlDocument doc = null;
            try
            {
                doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                // Only parsing is inside this try. Type-mapping errors are handled in
                // Deserialize(XmlDocument, Type).
                doc.LoadXml(xmlContent);
            }
            catch (Exception ex)
            {
                // The parser's message is appended, and the XML content is logged as details. The
                // exception thrown is a new XmlException carrying only this text.
                string resultMessage = string.Format("Ocorreu um erro ao tentar deserializar o XML para o tipo {0}. O Conteúdo do arquivo não corresponde a um Xml válido.\r\n", typeof(T)) + ex.Message;
                LogManager.Error(resultMessage, details: xmlContent);
                LogManager.EnterException(ex);
                throw new XmlException(resultMessage);
            }

            return Deserialize<T>(doc);
        }

        /// <summary>
        /// Deserializa um XmlDocument de acordo com o tipo informado como parametro.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="document">XmlDocument com o xml a ser deserializado</param>
        /// <returns>De acordo com o tipo informado como parametro</returns>
        public static T Deserialize<T>(XmlDocument document)
        {
            return (T)Deserialize(document, typeof(T));
        }

        /// <summary>
        /// Deserializa uma string que contenha XML para um objeto do tipo especificado como parametro
        /// </summary>
        /// <param name="xmlContent">String contendo XML</param>
        /// <param name="type">Tipo para deserializar</param>
        /// <returns>Instancia <see cref="object"/>do tipo especificado em <see cref="type"/></returns>
        public static object Deserialize(string xmlContent, Type type)
        {
            // Relies on the ToXmlDocument extension to parse the string, unlike the generic string
            // overload, which parses and logs here.
            return Deserialize(xmlContent.ToXmlDocument(), type);
        }

        /// <summary>
        /// Deserializa um XmlDocument de acordo com o tipo informado como parametro.
        /// </summary>
        /// <param name="document">XmlDocument com o xml a ser deserializado</param>
        /// <param name="type">Tipo para deserializar</param>
        /// <returns>De acordo com o tipo informado como parametro</returns>
        public static object Deserialize(XmlDocument document, Type type)
        {
            XmlNodeReader stream = null;

            try
            {
                // Reads from the root element, so the XML declaration and anything outside the
                // root are not fed to the serializer.
                stream = new XmlNodeReader(document.DocumentElement);

                XmlSerializer ser = new XmlSerializer(type);
                return ser.Deserialize(stream);
            }
            catch (Exception ex)
            {
                // Any failure, including a null document or a root that does not match the type,
                // is wrapped with the target type name. It is logged together with the full XML at
                // debug level and then rethrown.
                Exception wex = new Exception(string.Format("Ocorreu um erro ao tentar deserializar o XML para o tipo {0}.", type), ex);
                LogManager.EnterException(wex);
                LogManager.Debug("Conteúdo do Xml que não foi possível Deserializar.", details: document.OuterXml);
                throw wex;
            }
            finally
            {
                // The reader is disposed whether deserialization succeeds or fails.
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }

        #endregion Xml Deserializadization Methods

        #region Merge

        /// <summary>
        /// Merges o objeto informado
        /// </summary>
        /// <param name="objectToMerge">Objeto a ser mesclado</param>
        /// <param name="xmlPath">Caminho do XML a ser utilizado como base no mesclamento</param>
        public static void Merge(object objectToMerge, string xmlPath)
        {
            // The file's root element is matched against the object itself. Its child elements are
            // matched against the object's public properties by name.
            XmlDocument xmlConfiguracoes = new XmlDocument();
            xmlConfiguracoes.Load(xmlPath);
            Merge(objectToMerge, xmlConfiguracoes.DocumentElement);
        }

        /// <summary>
        /// Metodo para mesclar o XML para unificar a instancia de um objeto com outro
        /// </summary>
        /// <param name="objectToMerge">Instancia do objeto a ser mesclado</param>
        /// <param name="xmlElemToReintegrate">Elemento do XML exportado</param>
        /// <remarks>Este comportamento so funciona para objetos Serializaveis pelo XMLSerializer</remarks>
        private static void Merge(object objectToMerge, XmlElement xmlElemToReintegrate)
        {
            // A null objectToMerge throws here. Nested nulls never reach this point, because the
            // caller creates an instance before recursing.
            Type objMergeType = objectToMerge.GetType();

            // FileInfo instances are left alone rather than walked property by property.
            if (objMergeType == typeof(FileInfo)) { return; }

            //Tipos de Itens multiplos - Collections podem possui diferentes tratamentos
            Type typeList = objMergeType.GetInterface("IList", true);
            // The interface lookups ignore case, and the list lookup happens before the
            // List<string> test. List<string> is checked first below, so it is the one collection
            // that is merged instead of rejected.
            Type typeDictionary = objMergeType.GetInterface("IDictionary", true);
            Type typeEnumerable = objMergeType.GetInterface("ICollection`1", true);

            // Each child element's text is appended to the existing list without clearing it. For
            // example, ["a"] merged with two children "b" and "c" becomes ["a","b","c"], and
            // merging the same file twice adds them again.
            if (objectToMerge is List<string>)
            {
                if (objectToMerge == null) objectToMerge = new List<string>();
                foreach (XmlNode child in xmlElemToReintegrate.ChildNodes)
                {
                    var newLista = (List<string>)objectToMerge;
                    newLista.Add(child.InnerText);
                }
            }
            else
            {
                if (typeList != null)
                {
                    throw new NotImplementedException("IList não está implementado.");
                }
                if (typeDictionary != null)
                {
                    throw new NotImplementedException("IDictionary não está implementado.");
                }
                if (typeEnumerable != null)
                {
                    throw new NotImplementedException("IEnumerable não está implementado.");
                }

                //Object normal - sem multiplos itens
                foreach (var property in objMergeType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {

                    // Find on the child nodes is keyed by the CLR property name, so XmlElement
                    // renames are not taken into account. A null result leaves the property
                    // untouched.
                    XmlNode xmlNode = xmlElemToReintegrate.ChildNodes.Find(property.Name);
                    if (xmlNode != null)
                    {
                        var valRX = property.GetValue(objectToMerge, null);
                        // For an element node Value is null, so InnerText is used, which
                        // concatenates all descendant text.
                        object valCN = xmlNode.Value ?? xmlNode.InnerText;
                        // Value types, strings, Nullable types and byte arrays are converted and
                        // assigned directly. Any other property type is treated as a nested object
                        // and merged recursively.
                        if (property.PropertyType.IsValueType || property.PropertyType.Equals(typeof(string)) || property.PropertyType.Name.StartsWith("Nullable") || valCN == null || property.PropertyType.Name.Equals("Byte[]"))
                        {
                            valCN = ConvertMergedValue(valCN, property.PropertyType);
                            // Assigns only when the converted value differs, so setters are not
                            // called for unchanged values.
                            if (!Object.Equals(valRX, valCN))
                                property.SetValue(objectToMerge, valCN, null);
                        }
                        else
                        {
                            if (valRX == null && xmlNode != null)
                            {
                                // A null nested object is replaced by a new instance of the
                                // declared property type, which needs a public parameterless
                                // constructor. It is assigned before recursing, so the merged
                                // values land in the object graph.
                                valRX = Activator.CreateInstance(property.PropertyType);
                                property.SetValue(objectToMerge, valRX, null);
                            }

                            Merge(valRX, xmlNode as XmlElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converte o texto de um elemento do XML reintegrado para o tipo da propriedade (também Nullable, enum e byte[]).
        /// </summary>
        internal static object ConvertMergedValue(object value, Type propertyType)
        {
            // Unwraps Nullable, so int? converts as int. For example, "42" with int? becomes 42,
            // and an empty string with int? becomes null instead of failing.
            var targetType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (targetType != propertyType && string.Empty.Equals(value)) return null;
            // Enum text is parsed by member name or numeric value. Byte arrays are read as Base64,
            // and any other type goes through Convert.ChangeType with the current culture.
            if (targetType.IsEnum) return Enum.Parse(targetType, (string)value);
            if (targetType == typeof(byte[])) return Convert.FromBase64String((string)value);
            return Convert.ChangeType(value, targetType);
        }

        #endregion Merge

        #region Serialize / Deserialize DataTable

        /// <summary>
        /// Método que serializa o DataTable
        /// </summary>
        /// <param name="dt">DataTable que será serializado</param>
        /// <returns>XmlDocument</returns>
        public static XmlDocument SerializeDataTable(DataTable dt)
        {
            XmlDocument doc = new XmlDocument();

            using (System.IO.TextWriter textWriter = new System.IO.StringWriter())
            {
                // WriteSchema embeds the table schema, so DeserializeDataTable can rebuild columns
                // and types from the XML alone.
                dt.WriteXml(textWriter, XmlWriteMode.WriteSchema);
                doc.LoadXml(textWriter.ToString());
            }

            return doc;
        }

        /// <summary>
        /// Expects XML carrying an inline schema, such as the output of SerializeDataTable. The
        /// string is read back as UTF-8 bytes.
        /// </summary>
        public static DataTable DeserializeDataTable(string xml)
        {
            DataTable dt = new DataTable();

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(UTF8Encoding.UTF8.GetBytes(xml)))
            {
                dt.ReadXml(stream);
            }

            return dt;
        }

        #endregion Serialize / Deserialize DataTable

        #region Xml tipado

        public static XElement XSerialize(object obj)
        {
            return XSerialize(obj, Encoding.UTF8);
        }

        /// <summary>
        /// The encoding argument only decodes the bytes written by the StreamWriter, which is
        /// created without an explicit encoding.
        /// </summary>
        public static XElement XSerialize(object obj, Encoding encoding)
        {
            using (var memStm = new MemoryStream())
            using (TextWriter textWriter = new StreamWriter(memStm))
            {
                var xmlSerializer = new XmlSerializer(obj.GetType());
                xmlSerializer.Serialize(textWriter, obj);
                // Parsing into XElement drops the XML declaration, so the result is just the root
                // element.
                return XElement.Parse(encoding.GetString(memStm.ToArray()));
            }
        }

        public static T XDeserialize<T>(XElement xElement)
        {
            return XDeserialize<T>(xElement, Encoding.UTF8);
        }

        /// <summary>
        /// The element is turned into text and encoded with the given encoding before the
        /// serializer reads it back as the requested type.
        /// </summary>
        public static T XDeserialize<T>(XElement xElement, Encoding encoding)
        {
            using (var memStm = new MemoryStream(encoding.GetBytes(xElement.ToString())))
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                return (T)xmlSerializer.Deserialize(memStm);
            }
        }

        #endregion Xml tipado

        #region DataContract

        public static string DataContractSerialize(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");
            // Both the writer target and the reader share the same stream. Disposing the reader at
            // the end of the using also closes the stream.
            using (MemoryStream ms = new MemoryStream())
            using (StreamReader reader = new StreamReader(ms))
            {
                DataContractSerializer serializer = new DataContractSerializer(instance.GetType());
                serializer.WriteObject(ms, instance);
                // The stream is rewound after WriteObject so the reader starts at the beginning of
                // the written XML.
                ms.Position = 0;
                return reader.ReadToEnd();
            }
        }

        public static T DataContractDeserialize<T>(string xmlContent)
        {
            return (T)DataContractDeserialize(xmlContent, typeof(T));
        }

        public static object DataContractDeserialize(string xmlContent, Type type)
        {
            // The string is encoded as UTF-8 and written into a stream, which is rewound before
            // reading. The type must be one the DataContractSerializer accepts for this XML.
            using (Stream stream = new MemoryStream())
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(xmlContent);
                stream.Write(data, 0, data.Length);
                stream.Position = 0;

                DataContractSerializer deserializer = new DataContractSerializer(type);
                return deserializer.ReadObject(stream);
            }
        }

        #endregion DataContract

        #endregion Methods ( Public )
    }

    #region Class ServiceModelHelper

    public class ServiceModelHelper
    {
        /// <summary>
        /// Each value is a distinct bit and can be combined with the bitwise or. None is 1, not 0,
        /// so HasFlag(None) is true only when that bit is actually set.
        /// </summary>
        [Flags]
        public enum HttpBindingOptions
        {
            /// <summary>
            /// Recebe configuração padrão
            /// </summary>
            None = 1,

            /// <summary>
            /// Define a utilizalização do MaxDataLength (usa trafegar grande quantidade de dados)
            /// </summary>
            UseMaxDataLength = 2,

            /// <summary>
            /// Define o maior timeOut possivel para o Binding
            /// </summary>
            UseMaxTimeOut = 4
        }

        public static WSHttpBinding NewWSHttpBinding()
        {
            return NewWSHttpBinding(HttpBindingOptions.None);
        }

        /// <summary>
        /// UseMaxTimeOut sets ten-minute send and receive timeouts. UseMaxDataLength raises the
        /// reader quotas and MaxReceivedMessageSize to int.MaxValue; without it the binding keeps
        /// its default limits.
        /// </summary>
        public static WSHttpBinding NewWSHttpBinding(HttpBindingOptions options)
        {
            WSHttpBinding bind = new WSHttpBinding();
            ConfigureBinding(bind, options);
            
            if (options.HasFlag(HttpBindingOptions.UseMaxDataLength))
            {
                ConfigureReaderQuotas(bind.ReaderQuotas, options);
                bind.MaxReceivedMessageSize = int.MaxValue;
            }

            return bind;
        }

        public static WSHttpBinding NewWSHttpBinding(HttpBindingOptions options, string url)
        {
            WSHttpBinding bind = NewWSHttpBinding(options);

            if (url != null)
            {
                // The scheme check ignores case. A null url leaves the binding's default security
                // mode in place.
                bind.Security.Mode = url.ToLower().StartsWith("https://") ? SecurityMode.Transport : SecurityMode.None;
            }
            return bind;
        }

        public static BasicHttpBinding NewBasicHttpBinding()
        {
            return NewBasicHttpBinding(HttpBindingOptions.None);
        }

        public static BasicHttpBinding NewBasicHttpBinding(HttpBindingOptions options)
        {
            // The cast holds because a null url always selects BasicHttpBinding below.
            return (BasicHttpBinding)NewBasicHttpBinding(options, null);
        }

        public static HttpBindingBase NewBasicHttpBinding(HttpBindingOptions options, string url)
        {
            HttpBindingBase bind;

            bool isSecure = url != null && !url.ToLower().StartsWith("http://");
            if (isSecure)
                bind = new BasicHttpsBinding();
            else
                bind = new BasicHttpBinding();

            ConfiguraBasicHttpBinding(bind, options);

            return bind;
        }

        private static void ConfiguraBasicHttpBinding(HttpBindingBase bind, HttpBindingOptions options)
        {
            ConfigureBinding(bind, options);

            if (options.HasFlag(HttpBindingOptions.UseMaxDataLength))
            {
                ConfigureReaderQuotas(bind.ReaderQuotas, options);
                bind.MaxReceivedMessageSize = int.MaxValue;
            }
        }

        public static CustomBinding NewCustomBinding(HttpBindingOptions options, MessageVersion messageVersion)
        {
            return NewCustomBinding(options, messageVersion, false);
        }

        /// <summary>
        /// Always builds a text encoding over an HTTPS transport, whatever the options. Reader
        /// quotas are passed the options and are raised only when UseMaxDataLength is set.
        /// </summary>
        public static CustomBinding NewCustomBinding(HttpBindingOptions options, MessageVersion messageVersion, bool requireClientCertificate)
        {
            var textBindingElement = new TextMessageEncodingBindingElement();
            textBindingElement.MessageVersion = messageVersion;
            ConfigureReaderQuotas(textBindingElement.ReaderQuotas, options);

            var httpsBindingElement = new HttpsTransportBindingElement();
            httpsBindingElement.RequireClientCertificate = requireClientCertificate;
            if (options.HasFlag(HttpBindingOptions.UseMaxDataLength))
            {
                httpsBindingElement.MaxReceivedMessageSize = int.MaxValue;
            }

            var customBinding = new CustomBinding(new BindingElement[] { textBindingElement, httpsBindingElement });
            // The binding name is the same for every binding built here.
            customBinding.Name = "customBinding1";

            if (options.HasFlag(HttpBindingOptions.UseMaxTimeOut))
            {
                customBinding.SendTimeout = new TimeSpan(0, 10, 0);
                customBinding.ReceiveTimeout = new TimeSpan(0, 10, 0);
            }

            return customBinding;
        }

        /// <summary>
        /// Accepts any binding type, so the WS, basic and custom builders share the same ten-minute
        /// timeout rule.
        /// </summary>
        private static void ConfigureBinding(System.ServiceModel.Channels.Binding bind, HttpBindingOptions options)
        {
            if (options.HasFlag(HttpBindingOptions.UseMaxTimeOut))
            {
                bind.SendTimeout = new TimeSpan(0, 10, 0);
                bind.ReceiveTimeout = new TimeSpan(0, 10, 0);
            }
        }

        /// <summary>
        /// Checks the flag itself, so callers may pass any options; all five quota limits are
        /// raised together.
        /// </summary>
        private static void ConfigureReaderQuotas(XmlDictionaryReaderQuotas readerQuotas, HttpBindingOptions options)
        {
            if (options.HasFlag(HttpBindingOptions.UseMaxDataLength))
            {
                readerQuotas.MaxDepth = int.MaxValue;
                readerQuotas.MaxStringContentLength = int.MaxValue;
                readerQuotas.MaxArrayLength = int.MaxValue;
                readerQuotas.MaxBytesPerRead = int.MaxValue;
                readerQuotas.MaxNameTableCharCount = int.MaxValue;
            }
        }
    }

    #endregion

    public class ErrorList
    {
        /// <summary>
        /// Este método verifia as excessões conhecidas no serviços e retorna uma mensagem especializada
        /// </summary>
        /// <param name="ex">Exceção retornada no serviço</param>
        /// <param name="defatulErroType">Mensagem retornada caso não exista nenhum especialista</param>
        /// <returns></returns>
        public static string DetectExceptionAndGetMessage(Exception ex, Enums.ErrorTypes defatulErroType)
        {
            Enums.ErrorTypes errotype = defatulErroType;

            if (ex is DbConnectionException)
            {
                DbConnectionException cutomEx = ex as DbConnectionException;
                if (!cutomEx.ConnectionNameSpecified)
                {
                    errotype = Enums.ErrorTypes.AcessingDataBaseGenericError;
                }
                else if (cutomEx.IsWecDBConnection)
                {
                    errotype = Enums.ErrorTypes.AcessingInternalDataBaseError;
                }
                else
                {
                    errotype = Enums.ErrorTypes.AcessingExternalDataBaseError;
                }
            }
            else if (ex is SqlException)
            {
                SqlException cutomEx = ex as SqlException;
                if (!cutomEx.ConnectionNameSpecified)
                {
                    errotype = Enums.ErrorTypes.AcessingDataBaseGenericError;
                }
                else if (cutomEx.IsWecDBConnection)
                {
                    errotype = Enums.ErrorTypes.AcessingInternalDataBaseError;
                }
                else
                {
                    errotype = Enums.ErrorTypes.AcessingExternalDataBaseError;
                }
            }
            return GetMessage(errotype, ex);
        }

        /// <summary>
        /// The result is a fixed Portuguese heading per error type, then a colon, a line break, the
        /// exception message, a tab and the inner exception's text. An unknown type uses the
        /// default heading, and a null ex throws when its message is read.
        /// </summary>
        public static string GetMessage(Enums.ErrorTypes erroType, Exception ex)
        {
            string mensagembase = string.Empty;
            string mensagemerro = string.Empty;

            switch (erroType)
            {
                case Enums.ErrorTypes.AssessingParametersGenericError:
                    mensagembase = "Ocorreu um erro ao acessar os parâmetros";
                    // Concatenating a null InnerException adds nothing after the tab.
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.LoadingDataGenericError:
                    mensagembase = "Ocorreu um erro ao carregar os parâmetros";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.AcessingDataBaseGenericError:
                    mensagembase = "Ocorreu um erro ao acessar o banco de dados";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.AcessingInternalDataBaseError:
                    mensagembase = "Ocorreu um erro ao acessar o banco de dados do RENLEREN";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.AcessingExternalDataBaseError:
                    // The database name appears only for DbConnectionException; any other
                    // exception gets the generic client-database heading.
                    RENLEREN.Common.Exceptions.DbConnectionException cutomEx = ex as RENLEREN.Common.Exceptions.DbConnectionException;
                    if (cutomEx != null)
                        mensagembase = string.Format("Ocorreu um erro ao acessar o banco de dados \"{0}\"", cutomEx.DataBaseName);
                    else
                        mensagembase = string.Format("Ocorreu um erro ao acessar o banco de dados do Cliente");
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.ExecutingInternalSqlError:
                    mensagembase = "Ocorreu um erro ao executar o comando SQL no banco do RENLEREN";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.ExecutingExternalSqlError:
                    mensagembase = "Ocorreu um erro ao executar o comando SQL no banco do cliente";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.CreatingComponentError:
                    mensagembase = "Ocorreu um erro durante a criação do componente";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.CreatingParametersError:
                    mensagembase = "Ocorreu um erro durante a criação dos parâmetros na tela";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.CreatingPDFError:
                    mensagembase = "Ocorreu um erro durante a geração do PDF";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                case Enums.ErrorTypes.CreatingFile:
                    mensagembase = "Ocorreu um erro durante a criação do arquivo";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;

                default:
                    mensagembase = "Ocorreu um erro não identificado";
                    mensagemerro = ex.Message + "\t" + ex.InnerException;
                    break;
            }

            return mensagembase + ":" + Environment.NewLine + mensagemerro;
        }
    }
}
