/*
 * Holds a text file's name and content in memory, optionally with the FileInfo they came from;
 * nothing here reads or writes the disk.
 */
using System.IO;

namespace RENLEREN.Common
{
    public class ArquivoTexto
    {
        private string nome;
        private string conteudo;
        private FileInfo informacoes;

        public FileInfo Informacoes
        {
            get { return informacoes; }
            set { informacoes = value; }
        }

        public string Nome
        {
            get { return nome; }
            set { nome = value; }
        }
        public string Conteudo
        {
            get { return conteudo; }
            set { conteudo = value; }
        }

        public ArquivoTexto(string pNome, string pConteudo)
        {
            nome = pNome;
            conteudo = pConteudo;
        }


        /// <summary>
        /// The name is taken from FileInfo.Name, which has no folder part; for example,
        /// C:\tmp\dados.txt gives "dados.txt".
        /// </summary>
        public ArquivoTexto(FileInfo pFileInfo, string pConteudo)
        {
            nome = pFileInfo.Name;
            conteudo = pConteudo;
            informacoes = pFileInfo;
        }

        public ArquivoTexto()
        { }


    }
}
