using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Text.RegularExpressions;

namespace RENLEREN.Common
{
    /// <summary>
    /// Classe Auxiliar que contém métodos de manipulação de arquivos em disco
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// Salva um arquivo a partir de um caminho
        /// </summary>
        /// <param name="pFilePath">Caminho do arquivo</param>
        /// <param name="pBuffer">Buffer do arquivo</param>
        public static void SaveFile(string pFilePath, byte[] pBuffer)
        {
            // Missing parent folders are created first. FileMode.Create truncates an existing
            // file.
            string fileDirectory = System.IO.Path.GetDirectoryName(pFilePath);

            if (!Directory.Exists(fileDirectory))
            {
                Directory.CreateDirectory(fileDirectory);
            }

            using (FileStream outStream = new FileStream(pFilePath, FileMode.Create))
            {
                outStream.Write(pBuffer, 0, pBuffer.Length);
                outStream.Close();
            }
        }

        /// <summary>
        /// Salva um arquivo Texto a partir de um caminho
        /// </summary>
        /// <param name="pFilePath">Caminho do arquivo</param>
        /// <param name="pFileContent">Conteúdo do arquivo</param>
        public static void SaveStringFile(string pFilePath, string pFileContent)
        {
            // StreamWriter(path) overwrites any existing file and writes UTF-8 without a byte
            // order mark. The folder must already exist.
            using (StreamWriter sr = new StreamWriter(pFilePath))
            {
                sr.Write(pFileContent);
                sr.Close();
            }
        }

        /// <summary>
        /// Le um arquivo
        /// </summary>
        /// <param name="pBase64Content">Conteudo em base64 do arquivo</param>
        /// <param name="pFileName">Nome do arquivo</param>
        /// <returns>Conteudo em texto do arquivo base64</returns>
        public static ArquivoTexto ReadTextFileFromBase64(string pBase64Content, string pFileName)
        {
            // Each call gets its own GUID folder, so parallel calls with the same pFileName do not
            // collide. The original name is kept so the result reflects it.
            string diretorioOrigem = Path.Combine(Ambiente.CommonTempDirectory, Guid.NewGuid().ToString());
            string nomeArqOrigem = Path.Combine(diretorioOrigem, pFileName);

            if (!Directory.Exists(diretorioOrigem))
            {
                Directory.CreateDirectory(diretorioOrigem);
            }
            using (FileStream outStream = new FileStream(nomeArqOrigem, FileMode.Create))
            {
                // Invalid Base64 throws FormatException out of this method.
                outStream.Write(Convert.FromBase64String(pBase64Content), 0, Convert.FromBase64String(pBase64Content).Length);
                outStream.Close();
            }

            // ReadTextFile may read the file twice, falling back to Encoding.Default.
            var file = ReadTextFile(nomeArqOrigem);
            // Deletion errors are swallowed. The result was built from a FileInfo of a path that
            // is removed here.
            TryDeleteDir(diretorioOrigem);
            return file;
        }

        /// <summary>
        /// Le um arquivo
        /// </summary>
        /// <param name="pTextFilePath">Nome do arquivo que será lido</param>
        /// <param name="encoding">Encoding utilizado na leitura</param>
        /// <returns>Conteudo do Arquivo</returns>
        public static ArquivoTexto ReadTextFile(string pTextFilePath, System.Text.Encoding encoding)
        {
            ArquivoTexto arqTexto = null;
            using (StreamReader sr = new StreamReader(pTextFilePath, encoding))
            {
                arqTexto = new ArquivoTexto(new FileInfo(pTextFilePath), sr.ReadToEnd());
                sr.Close();
            }
            return arqTexto;
        }

        /// <summary>
        /// Le um arquivo
        /// </summary>
        /// <param name="pTextFilePath">Nome do arquivo que será lido</param>
        /// <returns>Conteudo do Arquivo</returns>
        public static ArquivoTexto ReadTextFile(string pTextFilePath)
        {
            ArquivoTexto arqTexto = null;

            //Busca o enconding
            using (StreamReader sr = new StreamReader(pTextFilePath, true))
            {
                arqTexto = new ArquivoTexto(new FileInfo(pTextFilePath), sr.ReadToEnd());
                sr.Close();
            }

            //Verifica se tem caracteres estranhos, e caso sim, le o arquivo novamente usando o enconding padrão
            if (StringHelper.SeekAlienCharacters(arqTexto.Conteudo).Length > 0)
            {
                arqTexto = ReadTextFile(pTextFilePath, System.Text.Encoding.Default);
            }

            return arqTexto;
        }

        /// <summary>
        /// Le um arquivo
        /// </summary>
        /// <param name="pBuffer">Buffer do arquivo que será lido</param>
        /// <param name="pFileName">Nome do arquivo</param>
        /// <returns>Conteudo do Arquivo</returns>
        public static ArquivoTexto ReadTextFile(byte[] pBuffer, string pFileName)
        {
            ArquivoTexto arqTexto = null;
            using (MemoryStream memoryStream = new MemoryStream(pBuffer))
            {
                // Unlike the path overload, there is no Encoding.Default fallback. pFileName only
                // feeds FileInfo and is not read from disk.
                StreamReader sr = new StreamReader(memoryStream);
                arqTexto = new ArquivoTexto(new FileInfo(pFileName), sr.ReadToEnd());
                sr.Close();
            }
            return arqTexto;
        }

        /// <summary>
        /// Exclui um arquivo
        /// </summary>
        /// <param name="pFilePath">Caminho do arquivo que será excluido</param>
        public static void TryDeleteFile(string pFilePath)
        {
            // Every exception is swallowed, so callers cannot tell whether the file is gone.
            try
            {
                //Exclui o arquivo caso exista.
                if (File.Exists(pFilePath))
                    File.Delete(pFilePath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Exclui um diretorio
        /// </summary>
        /// <param name="pDirectoryPath">Caminho do diretorio que será excluido</param>
        public static void TryDeleteDir(string pDirectoryPath)
        {
            // Deletes recursively. Every exception is swallowed, including partial deletion.
            try
            {
                //Exclui o diretorio caso exista.
                if (Directory.Exists(pDirectoryPath))
                    Directory.Delete(pDirectoryPath, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tenta criar um diretorio
        /// </summary>
        /// <param name="directoryPath">Caminho do diretorio que será criado</param>
        /// <param name="addPrivileges">Indica se será concedido controle total a todos os usuários</param>
        public static void TryCreateDir(string directoryPath, bool addPrivileges)
        {
            // CreateDirectory on an existing folder does nothing, so the grant below is still
            // applied to it. If the grant fails, the folder remains without it and no error is
            // reported.
            try
            {
                Directory.CreateDirectory(directoryPath);
                if (addPrivileges)
                    SecurityHelper.SetDirectorySecurityForEveryone(directoryPath, FileSystemRights.FullControl);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Normaliza o nome do arquivo, evitando nomes reservados e caracteres inválidos do sistema operacional.
        /// </summary>
        /// <param name="fileName">Nome do arquivo que será formatado como padrão windows.</param>
        public static string NormalizeName(string fileName)
        {
            if (fileName == null)
                return null;

            // Matches only a reserved word followed by a dot, in any case, keeping the original
            // casing: "CON.txt" becomes "_CON.txt". A bare "con" is unchanged.
            var testRegex = new Regex(@"^(con|aux|lst|prn|nul|eof|inp|pun|out)\.", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            fileName = testRegex.Replace(fileName, @"_$1.");

            // Each listed character becomes "_": "a:b?.txt" becomes "a_b_.txt".
            return Regex.Replace(fileName, @"[\/:*?""<>|]", "_");
        }

        /// <summary>
        /// Normaliza o nome do arquivo, evitando nomes reservados e caracteres inválidos do sistema operacional.
        /// </summary>
        /// <param name="fileName">Caminho do arquivo.</param>
        /// <param name="webSafe">Indica se os caracteres + e & também serão substituídos.</param>
        public static string NormalizeName(string fileName, bool webSafe)
        {
            if (fileName == null)
                return null;

            fileName = NormalizeName(fileName);
            if (webSafe)
                fileName = fileName.Replace("+", "_").Replace("&", "_");
            return fileName;
        }

        /// <summary>
        /// Salva um arquivo XML a partir de um diretório, nome e o documento
        /// "Recommendation.xml"
        /// </summary>
        /// <param name="pDiretorio">Diretorio em que o arquivo será salvo</param>
        /// <param name="pNomeArquivo">Nome do arquivo que será salvo</param>
        /// <param name="pBlobArquivo">Blob do arquivo.</param>
        /// <param name="pSobrescrever">Não utilizado; o arquivo é sempre sobrescrito.
        /// <example>
        /// Recommendation:
        /// pNomeArquivo = "Recommendation.xml";
        /// pBlobArquivo = ASCIIEncoding.Default.GetBytes(rXMLRecommendationID);
        /// </example>
        /// </param>
        /// <returns>Retorna o caminho do arquivo salvo em disco.</returns>
        public static string SaveFile(string pDiretorio, string pNomeArquivo, Byte[] pBlobArquivo, bool pSobrescrever)
        {
            // Unlike the two-argument overload, this does not create pDiretorio. FileMode.Create
            // always overwrites.
            String caminhoArquivo = Path.Combine(pDiretorio, pNomeArquivo);
            FileStream arquivoDownload = new FileStream(caminhoArquivo, FileMode.Create);
            arquivoDownload.Write(pBlobArquivo, 0, pBlobArquivo.Length);
            arquivoDownload.Close();
            return caminhoArquivo;
        }

        /// <summary>
        /// Retorna o MD5 de um arquivo
        /// </summary>
        /// <param name="pFileName">Nome do Arquivo</param>
        /// <returns>MD5 do Arquivo</returns>
        public static string GetMD5(string pFileName)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(pFileName))
                {
                    // 32 lowercase hex digits, no dashes. ComputeHash below returns uppercase.
                    return System.BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                }
            }
        }

        /// <summary>
        /// Gera um nome único de arquivo no diretório
        /// </summary>
        /// <param name="directory">Diretório para mapear os arquivos</param>
        /// <param name="newFileName">Nome do arquivo que deseja gerar um nome único</param>
        /// <returns>Um nome único de arquivo no diretório especificado</returns>
        public static string GenerateUniqueName(string directory, string newFileName)
        {
            // Only top-level files are listed. The sequence is lazy, so each attempt in
            // GenerateUniqueName rescans the directory.
            var listFileNames = Directory.EnumerateFiles(directory).Select(Path.GetFileName);
            return GenerateUniqueName(listFileNames, newFileName);
        }

        /// <summary>
        /// Gera um nome único na lista de arquivos
        /// </summary>
        /// <param name="fileNameList">Lista de nomes de arquivos</param>
        /// <param name="newFileName">Nome do arquivo que deseja gerar um nome único </param>
        /// <returns>Um nome único de arquivo a partir do nome de arquivo especificado e a lista de nomes de arquivos</returns>
        public static string GenerateUniqueName(IEnumerable<string> fileNameList, string newFileName)
        {
            // The comparison is ordinal and case-sensitive.
            if (!fileNameList.Any(x => string.Equals(x, newFileName)))
            {
                return newFileName;
            }
            int count = 0;
            string newNameAttempt;
            do
            {
                // The counter restarts from the base name: if "report.pdf" is taken, the result is
                // "report(1).pdf", then "report(2).pdf". An input of "report(1).pdf" that is taken
                // yields "report(1)(1).pdf".
                newNameAttempt = string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(newFileName), ++count, Path.GetExtension(newFileName));
            } while (fileNameList.Any(x => string.Equals(x, newNameAttempt)));
            return newNameAttempt;
        }

        /// <summary>
        /// Formata o nome do arquivo com o sufixo passado como parametro
        /// </summary>
        /// <param name="fileName">Nome do arquivo</param>
        /// <param name="suffix">Sufixo do nome do arquivo com o texto desejado</param>
        /// <returns>Nome do arquivo formatado com o sufixo</returns>
        public static string GetFileNameWithSuffix(string fileName, string suffix)
        {
            // "C:\docs\a.png" with "thumb" gives "C:\docs\a.thumb.png". A bare "a.png" gives
            // "a.thumb.png".
            return Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "." + suffix + Path.GetExtension(fileName));
        }

        /// <summary>
        /// Retorna o nome do arquivo com sufixo thumb
        /// </summary>
        /// <param name="fileName">Nome do arquivo de imagem</param>
        /// <returns>Nome da minuatura do arquivo.</returns>
        public static string GetThumbnailName(string fileName)
        {
            return GetFileNameWithSuffix(fileName, "thumb");
        }

        /// <summary>
        /// Verifica se o nome do arquivo passado é de uma imagem.
        /// </summary>
        /// <param name="fileName">Caminho do arquivo.</param>
        public static bool IsImageFile(string fileName)
        {
            return IsImageExtension(Path.GetExtension(fileName).TrimStart('.').ToLower());
        }

        /// <summary>
        /// Verifica se a extensão do arquivo passado é de uma imagem.
        /// </summary>
        /// <param name="extension">Extensão do arquivo.</param>
        public static bool IsImageExtension(string extension)
        {
            // The leading dot is optional, so ".PNG" and "png" both match. The list is checked
            // against a lower-cased value, so its entries must stay lowercase.
            if (extension.TrimStart('.').ToLower().In("jpg", "jpeg", "gif", "bmp", "png", "tiff"))
                return true;
            return false;
        }

        /// <summary>
        /// Verifica se o tipo do arquivo passado é de texto
        /// </summary>
        /// <param name="fileName">Caminho do arquivo.</param>
        public static bool IsPlainTextFile(string fileName)
        {
            return IsPlainTextExtension(Path.GetExtension(fileName).TrimStart('.').ToLower());
        }

        /// <summary>
        /// Verifica se o tipo da extensão do arquivo passado é de texto
        /// </summary>
        /// <param name="extension">Extensão do arquivo.</param>
        public static bool IsPlainTextExtension(string extension)
        {
            if (extension.TrimStart('.').ToLower()
                .In("txt", "xml", "bat", "cs", "vb", "aspx", "ascx", "csproj", "css", "js", "sln", "json", "config", "log", "ini", "lnk", "url", "html", "htm", "php", "sql", "psql"))
                return true;
            return false;
        }

        /// <summary>
        /// Retorna o tamanho do arquivo em valor de leitura.
        /// Verifica o formato de acordo com o tamanho do arquivo sendo então modelo da tabela de periodo:
        /// B = bytes 
        /// KB = 1024bytes
        /// MB = 1024^2bytes
        /// GB = 1024^3bytes
        /// TB = 1024^4bytes
        /// PB = 1024^5bytes
        /// EB = 1024^6bytes
        /// </summary>
        /// <param name="fileSize">Tamanho do arquivo em bytes</param>
        /// <returns>String informando os dados formatados de tamanho do arquivo, acompanhado da sigla da unidade</returns>
        public static string GetFileSizeRepresentation(ulong fileSize)
        {
            // Above long.MaxValue the cast wraps to a negative number. Exactly 2^63 becomes
            // long.MinValue, which Math.Abs rejects with OverflowException.
            return GetPrettySize((long)fileSize);
        }

        /// <summary>
        /// Pega o tamanho do aquivo e retorna no formato de leitura, com até duas casas decimais
        /// </summary>
        /// <param name="fileSize">Tamanho do arquivo em bytes</param>
        /// <returns>String informando os dados formatados de tamanho do arquivo, acompanhado da sigla da unidade</returns>
        public static string GetPrettySize(long fileSize)
        {
            string[] sizes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

            // Log(0) is negative infinity, so zero is handled apart. Note there is no space in
            // "0B", unlike the other results.
            if (fileSize == 0)
            {
                return "0" + sizes[0];
            }

            long bytes = Math.Abs(fileSize);
            // The unit index is floor(log base 1024). For 1536, the log is about 1.06, giving
            // index 1 and "1.5 KB". The largest long is about 8 EB, so the index stays within the
            // array.
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 2);
            // The sign is restored for negative input: -2048 gives "-2 KB". ToString uses the
            // current culture's decimal separator.
            return (Math.Sign(fileSize) * num).ToString() + " " + sizes[place];
        }

        /// <summary>
        /// Método utilizado para computar o hash de determinado arquivo. Esse hash pode ser
        /// utilizado em processos de verificação.
        /// </summary>
        /// <param name="filePath">Caminho do arquivo que deseja computar o hash</param>
        /// <param name="hashType">Algoritmo de hash que será utilizado</param>
        /// <returns>Hash do arquivo</returns>
        public static string ComputeHash(string filePath, FileHashTypes hashType)
        {
            // Loads the whole file into memory, unlike GetMD5, which streams it.
            var fileBuffer = File.ReadAllBytes(filePath);
            return ComputeHash(fileBuffer, hashType);
        }

        /// <summary>
        /// Método utilizado para computar o hash de determinado conteúdo em formato de byte-array. Esse hash pode ser
        /// utilizado em processos de verificação.
        /// </summary>
        /// <param name="fileBuffer">Buffer do arquivo que deseja computar o hash</param>
        /// <param name="hashType">Algoritmo de hash que será utilizado</param>
        /// <param name="removeSeparator">Indica se o separador de hash (traço) será removido</param>
        /// <returns>Hash do arquivo</returns>
        public static string ComputeHash(byte[] fileBuffer, FileHashTypes hashType, bool removeSeparator = true)
        {
            byte[] result;

            // Any value other than SHA1 or SHA256 falls back to MD5.
            switch (hashType)
            {
                case FileHashTypes.SHA1:
                    using (var sha = new SHA1CryptoServiceProvider())
                        result = sha.ComputeHash(fileBuffer);
                    break;
                case FileHashTypes.SHA256:
                    using (var sha = new SHA256CryptoServiceProvider())
                        result = sha.ComputeHash(fileBuffer);
                    break;
                default:
                    using (var md5 = MD5.Create())
                        result = md5.ComputeHash(fileBuffer);
                    break;
            }
            // BitConverter gives uppercase pairs like "AB-CD". Removing the separator yields
            // "ABCD".
            if (removeSeparator)
                return BitConverter.ToString(result).Replace("-", "");
            else
                return BitConverter.ToString(result);
        }
    }
}
