using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

namespace RENLEREN.Common
{
    /// <summary>
    /// Classe Auxiliar em desenvolvimento para tratar os metodos envolvidos em Email.cs
    /// </summary>
    public static class EmailHelper
    {
        /// <summary>
        /// Only these placeholders are ever replaced. Dictionary keys not listed here are ignored,
        /// and placeholders given no value stay in the template as written.
        /// </summary>
        static List<string> ListaMacros = new List<string>()
        {
            "{site}"
            , "{sitecte}"
            , "{sitexml}"
            , "{EmailContato}"
            , "{Numero}"
            , "{Vencimento}"
            , "{Nickname}"
            , "{NumerodaNota}"
            , "{RazaoSocialFilialEmissora}"
            , "{CNPJFilialEmissora}"
            , "{ChaveAcesso}"
            , "{RazaoSocialRemetente}"
            , "{RazaoSocialDestinatario}"
        };

        /// <summary>
        /// Formata um Email com as configurações básicas e o opçional. tem uma lista de Macros que serão substituidas do valor
        /// enviado no dicionario.
        /// Exemplo: caso exista uma macro com o nome {site} e na instancia dos valores para substituir, exista e indique um 
        /// valor, a Macro {site} será substituida pelo valor enviado na chave
        /// </summary>
        /// <param name="sender">Contato que envia o Email</param>
        /// <param name="toList">Lista de Contatos que irão receber o Email</param>
        /// <param name="bccList">Lista de Contatos que irão receber o Email em cópia oculta</param>
        /// <param name="tituloEmail">Titulo base do Email</param>
        /// <param name="caminhoTemplate">Caminho do Html a ser usado como Template</param>
        /// <param name="caminhoLogotipo">Caminho da imagem do logotipo</param>
        /// <param name="valorParaSubstituir">Conjunto de chaves de busca é os valores que substituiram as chaves, caso elas existam no Template</param>
        /// <returns>Email preenchido e pronto para o envio</returns>
        public static MailMessage FormatarEmail(MailAddress sender, List<MailAddress> toList, List<MailAddress> bccList, string tituloEmail, string caminhoTemplate, string caminhoLogotipo,
                                                Dictionary<string, string> valorParaSubstituir)
        {
            MailMessage Email = new MailMessage();

            // Prenchendo o objeto de retorno
            Email.From = sender;
            // toList must not be null; bccList may be.
            foreach (MailAddress ponto in toList)
            {
                Email.To.Add(ponto);
            }

            if (bccList != null)
            {
                foreach (MailAddress emailOculto in bccList)
                {
                    Email.Bcc.Add(emailOculto);
                }
            }
            Email.Subject = tituloEmail;

            // Carregando o Template
            string templateHTML;
            // The whole template is read into memory. StreamReader picks the encoding from a byte
            // order mark and defaults to UTF-8.
            StreamReader sr = new StreamReader(caminhoTemplate);
            templateHTML = sr.ReadToEnd();
            sr.Close();

            // Preenchendo as macros
            foreach (var valorChave in ListaMacros)
            {
                if (valorParaSubstituir.ContainsKey(valorChave))
                {
                    // The key is used as a regex pattern. Braces around a word are not a
                    // quantifier, so "{site}" matches literally. Matching ignores case, so
                    // "{SITE}" in the template is replaced too.
                    templateHTML = System.Text.RegularExpressions.Regex.Replace(templateHTML, valorChave, valorParaSubstituir[valorChave], RegexOptions.IgnoreCase);
                }

            }

            // Carregando logotipo
            LinkedResource logoToBeSent = new LinkedResource(@caminhoLogotipo);
            // The template refers to the logo as src="cid:companylogo", so changing this id breaks
            // the image in the delivered message.
            logoToBeSent.ContentId = "companylogo";

            // Criando o Conteudo da mensagem com o template preenchido
            AlternateView av = AlternateView.CreateAlternateViewFromString(templateHTML, null, "text/html");
            // The HTML goes in an alternate view so it can carry the logo as an inline linked
            // resource. Disposing the returned MailMessage also releases the logo file.
            av.LinkedResources.Add(logoToBeSent);

            // Atribuindo a Mensagem ao Email de retorno
            Email.AlternateViews.Add(av);

            Email.BodyEncoding = Encoding.UTF8;
            Email.IsBodyHtml = true;

            return Email;
        }

        /// <summary>
        /// Caso o Servidor de SMTP se exija autenticação
        /// </summary>
        /// <param name="servidorSmtp">Nome do Servidor Smtp</param>
        /// <param name="usuarioSmtp">Usuario</param>
        /// <param name="senhaSmtp">Senha</param>
        public static SmtpClient ConfigurarClienteSmtp(string servidorSmtp, string usuarioSmtp, string senhaSmtp)
        {
            // Defaults are no SSL and port 25.
            return ConfigurarClienteSmtp(servidorSmtp, usuarioSmtp, senhaSmtp, false, 25);
        }

        /// <summary>
        /// Caso o Servidor de SMTP exija autenticação e o SSL esteja habilitado
        /// </summary>
        /// <param name="servidorSmtp">Nome do Servidor Smtp</param>
        /// <param name="usuarioSmtp">Usuario</param>
        /// <param name="senhaSmtp">Senha</param>
        /// <param name="utilizarSsl">Indica se a conexão utiliza SSL</param>
        public static SmtpClient ConfigurarClienteSmtp(string servidorSmtp, string usuarioSmtp, string senhaSmtp, bool utilizarSsl)
        {
            // Keeps the default port 25.
            return ConfigurarClienteSmtp(servidorSmtp, usuarioSmtp, senhaSmtp, utilizarSsl, 25);
        }

        /// <summary>
        /// Caso o Servidor de SMTP exija autenticação, o SSL esteja habilitado e e o valor da porta seja diferente do padrão.
        /// </summary>
        /// <param name="servidorSmtp">Nome do Servidor Smtp</param>
        /// <param name="usuarioSmtp">Usuario</param>
        /// <param name="senhaSmtp">Senha</param>
        /// <param name="utilizarSsl">Indica se a conexão utiliza SSL</param>
        /// <param name="portaServidor">Porta do Servidor Smtp</param>
        public static SmtpClient ConfigurarClienteSmtp(string servidorSmtp, string usuarioSmtp, string senhaSmtp, bool utilizarSsl, int portaServidor)
        {
            // Credentials are always set, even when user and password are null.
            return new SmtpClient(servidorSmtp)
            {
                Credentials = new NetworkCredential(usuarioSmtp, senhaSmtp),
                EnableSsl = utilizarSsl,
                Port = portaServidor
            };

        }

    }
}
