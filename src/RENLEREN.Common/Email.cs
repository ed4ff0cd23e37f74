/*
 * Email holds sender, recipient, message and SMTP settings set through its constructors, and
 * Enviar turns them into a UTF-8 MailMessage and sends it over SSL with the stored credentials.
 * Contato builds each MailAddress used for the sender and recipients. AddressIsValid is static and
 * does not touch instance state.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Net.Mail;

namespace RENLEREN.Common
{
    public class Email
    {
        #region Propriedades

        private string assunto;
        private string emailDestinatario;
        private string emailRemetente;
        private string mensagem;
        private string nomeDestinatario;
        private string nomeRemetente;
        private string usuario;
        private string senha;
        private string smtpHost;
        private int smtpPort;

        #endregion

        #region Construtores
        public Email()
        {
        }

        /// <summary>
        /// This overload leaves usuario, senha and smtpHost null and smtpPort at 0, so Enviar would
        /// fall back to port 25 with empty credentials.
        /// </summary>
        public Email(string pNomeRemetente, string pEmailRemetente, string pNomeDestinatario, string pEmailDestinatario, string pAssunto, string pMensagem)
        {
            this.emailDestinatario = pEmailDestinatario;
            this.emailRemetente = pEmailRemetente;
            this.nomeDestinatario = pNomeDestinatario;
            this.nomeRemetente = pNomeRemetente;
            this.assunto = pAssunto;
            this.mensagem = pMensagem;
        }

        public Email(string pNomeRemetente, string pEmailRemetente, string pNomeDestinatario, string pEmailDestinatario, string pAssunto, string pMensagem
            , string pUsuario, string pSenha, string pHost, int pPort)
        {
            this.emailDestinatario = pEmailDestinatario;
            this.emailRemetente = pEmailRemetente;
            this.nomeDestinatario = pNomeDestinatario;
            this.nomeRemetente = pNomeRemetente;
            this.assunto = pAssunto;
            this.mensagem = pMensagem;
            this.usuario = pUsuario;
            this.senha = pSenha;
            this.smtpHost = pHost;
            this.smtpPort = pPort;
        }
        #endregion

        /// <summary>
        /// Retorna um objeto Contato configurado com os parametros passados
        /// </summary>
        public MailAddress Contato(string pEmail, string pNome)
        {
            return new MailAddress(pEmail, pNome);
        }

        /// <summary>
        /// Envia uma mensagem quando está configurado para a configuração SMTP solicita senha
        /// </summary> 
        public void Enviar(bool pFormatoHTML)
        {
            // The using block disposes the message, and any attachments it holds, once Send
            // returns or throws.
            using (MailMessage pMensagem = new MailMessage())
            {
                pMensagem.From = this.Contato(this.emailRemetente, this.nomeRemetente);
                for (int i = 0; i < this.emailDestinatario.Split(';').Length; i++) pMensagem.To.Add(this.Contato(this.emailDestinatario.Split(';')[i].Trim(), nomeDestinatario));
                pMensagem.Subject = this.assunto;
                pMensagem.SubjectEncoding = System.Text.Encoding.UTF8;
                pMensagem.Body = this.mensagem;
                pMensagem.BodyEncoding = System.Text.Encoding.UTF8;
                pMensagem.IsBodyHtml = pFormatoHTML;

                NetworkCredential credentials = new NetworkCredential();
                credentials.UserName = this.usuario;
                credentials.Password = this.senha;

                // SSL is always on, a port of 0 or below becomes 25, and Send waits up to 100000
                // ms (100 seconds) before timing out.
                SmtpClient smtp = new SmtpClient { Host = this.smtpHost, EnableSsl = true, Port = this.smtpPort > 0 ? this.smtpPort : 25, Timeout = 100000, Credentials = credentials };
                smtp.Send(pMensagem);
            }
        }

        /// <summary>
        /// Indica se um endereço de email é valido
        /// </summary>
        public static bool AddressIsValid(string mailAddress)
        {
            if (mailAddress == null)
            {
                return false;
            }

            // The input is trimmed first, so surrounding spaces still pass, and matching ignores
            // case. The domain needs no dot, so "a@b" is accepted, while "a..b@x" fails because
            // separators cannot repeat.
            return Regex.IsMatch(mailAddress.Trim(), @"^([_a-z0-9](([_.-]?[a-z0-9]+)*)[._]?@([a-z0-9]+)(([_.-]?[a-z0-9]+)*))$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }


    }
}
