using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;

namespace RENLEREN.Common
{
    /// <summary>
    /// Descrição resumida de XmlHelper
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// Filled by reader_ValidationEventHandler during ValidarSchema and reset at the start of
        /// each call.
        /// </summary>
        private string mensagemErro;

        /// <summary>
        /// Método utilizado para gravar um conteúdo xml no disco local, informando o caminho completo
        /// </summary>
        /// <param name="pConteudoXML">
        /// conteúdo do XML que será gravado no disco local
        /// </param>
        /// <param name="pCaminhoXML">
        /// Caminho do XML que será gravado no disco local
        /// </param>
        /// <param name="pCriarDiretorio">
        /// Se 'true' irá criar o diretório caso não exista, senão irá retornar exceção
        /// </param>
        public static void SaveAtFileSystem(string pConteudoXML, string pCaminhoXML, bool pCriarDiretorio)
        {
            // Without pCriarDiretorio, a missing folder makes Save throw.
            if (pCriarDiretorio)
            {
                if (!Directory.Exists(Path.GetDirectoryName(pCaminhoXML)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(pCaminhoXML));
                }
            }

            // Loading comes first, so malformed content throws XmlException before anything is
            // written.
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.LoadXml(pConteudoXML);
            xml.Save(pCaminhoXML);
        }
 
        /// <summary>
        /// Método utilizado para gravar um conteúdo xml no disco local, informando o caminho completo
        /// </summary>
        /// <param name="pXml">
        /// documento xml que será gravado no disco local
        /// </param>
        /// <param name="pCaminhoXml">
        /// caminho completo de onde será salvo o conteúdo xml
        /// </param>
        public static void SaveAtFileSystem(XmlDocument pXml, string pCaminhoXml)
        {
            if (!Directory.Exists(Path.GetDirectoryName(pCaminhoXml)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(pCaminhoXml));
            }

            // A null document still gets its folder created, but no file is written.
            if (pXml != null)
            {
                pXml.Save(pCaminhoXml);
            }
        }

        /// <summary>
        /// Método utilizado para validar um XML com um XSD
        /// </summary>
        /// <param name="xmlNode">
        /// XML que deverá ser validado
        /// </param>
        /// <param name="caminhoXsd">
        /// Caminho do local do XSD, podendo ser URL ou absoluto em disco
        /// </param>
        /// <returns>
        /// String que representa o resultado da validação, em caso de erro retornará a mensagem do erro
        /// </returns>
        public string ValidarSchema(System.Xml.XmlNode xmlNode, string caminhoXsd)
        {
            // Reset so that messages from an earlier call on this instance are not returned.
            mensagemErro = null;
            // Every exception becomes a message, so the method never throws; null means the node
            // is valid.
            try
            {
                //Informa o Schema que será utilizado
                XmlSchemaSet schema = new XmlSchemaSet();
                // The target namespace comes from the xmlns attribute of the node's last child; if
                // the attribute is missing, the generic catch below reports it.
                schema.Add(xmlNode.LastChild.Attributes.GetNamedItem("xmlns").Value, caminhoXsd);

                //Recebe o XML e estabelece o modelo schema de validação
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas = schema;
                settings.ValidationType = System.Xml.ValidationType.Schema;
                // Errors are collected by the handler instead of being thrown, so all errors in
                // the document are reported, not only the first.
                settings.ValidationEventHandler += new ValidationEventHandler(reader_ValidationEventHandler);

                //Cria o Reader com o XML e executa a validação
                XmlReader reader = XmlReader.Create(new System.IO.StringReader(xmlNode.InnerXml), settings);

                while (reader.Read()) ;

                //Se não detectar problema retorne vazio
                if (!String.IsNullOrEmpty(mensagemErro))
                {
                    // Adds a header in front of the collected lines only when at least one error
                    // was reported.
                    mensagemErro = String.Format("Erro no layout XML\r\n{0}", mensagemErro);
                }
            }
            catch (FileNotFoundException ex)
            {
                mensagemErro = String.Format("\nArquivo {0} não encontrado!\n{1}", ex.FileName, ex.Message);
            }
            catch (XmlException ex)
            {
                mensagemErro = String.Format("\nDocumento não é bem formado!\n{0}\t{1}", ex.Message, ex.InnerException);
            }
            catch (XmlSchemaException ex)
            {
                mensagemErro = String.Format("\nDocumento não é valido!\n{0}\t{1}", ex.Message, ex.InnerException);
            }
            catch (Exception ex)
            {
                mensagemErro = String.Format("{0}\t{1}", ex.Message, ex.InnerException);
            }

            return mensagemErro;
        }
        private void reader_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            // One line per error with its position, appended so that all errors build up in one
            // message.
            this.mensagemErro += String.Format("Linha: {0} Coluna: {1} Erro: {2}\r\n", e.Exception.LineNumber, e.Exception.LinePosition, e.Exception.Message);
        }

        /// <summary>
        /// Método utilizado para carregar um nó XML a partir de um conteúdo XML
        /// </summary>
        /// <param name="pConteudoXml">Conteúdo XML que será carregado</param>
        /// <returns>Retorna o nó XML lido do conteúdo informado</returns>
        public static XmlNode LoadXmlNode(string pConteudoXml)
        {
            // Removes the declaration and any text before it, so the declaration is not the node
            // that ReadNode returns.
            if (Regex.IsMatch(pConteudoXml, "^.*?<\\?xml\\s", RegexOptions.IgnoreCase))
            {
                pConteudoXml = Regex.Replace(pConteudoXml, "^.*?<\\?xml\\s.*?/?>", "", RegexOptions.IgnoreCase);
            }

            using (StringReader leitorTexto = new StringReader(pConteudoXml))
            using (XmlTextReader leitorXml = new XmlTextReader(leitorTexto))
            {
                // Without a resolver, external resources referenced by the content are not
                // fetched.
                leitorXml.XmlResolver = null;
                return new XmlDocument().ReadNode(leitorXml);
            }
        }

        /// <summary>
        /// Normaliza o XML, escapando o conteúdo das tags 
        /// </summary>
        /// <param name="inputXml"></param>
        /// <returns></returns>
        public static string NormalizeXml(String inputXml)
        {
            // Only leaf elements without attributes or nested tags match, e.g. <a>x & y</a>; the
            // backreference requires the closing tag to have the same name.
            var regex = new Regex("<(?<tagname>[a-zA-Z0-9]+)>(?<value>[^><]+)</\\1>", RegexOptions.Multiline);

            return regex.Replace(inputXml, delegate (Match m)
            {
                string tagName = m.Groups["tagname"].Value;
                // '&' is replaced first so the entities added afterwards are not escaped again.
                string value = m.Groups["value"].Value.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("\"", "&quot;").Replace("'", "&apos;");
                return String.Format("<{0}>{1}</{0}>", tagName, value);
            });
        }

        /// <summary>
        /// Converte uma string XML escapada para valor original
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static String XmlUnEscape(String text)
        {
            XmlElement element = new XmlDocument().CreateElement("text");
            // Setting InnerXml parses the text, so entities are decoded, e.g. "a &amp; b" gives "a
            // & b"; any markup is parsed and only its text is kept.
            element.InnerXml = text;
            return element.InnerText;
        }

        /// <summary>
        /// Converte um valor string em valor XML seguro
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static String XmlEscape(String text)
        {
            // The OuterXml of a text node escapes markup characters, e.g. "a<b" gives "a&lt;b".
            return (new XmlDocument()).CreateTextNode(text).OuterXml;
        }
    }
    
}
