using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using RENLEREN.Common.Results;
using System.Linq;

namespace RENLEREN.Common
{
    public class FtpHelper
    {

        public string Address { get; set; }
        public string Password { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Appended as ":port" only when greater than zero. Zero, which the three-argument
        /// constructor passes, leaves the port out of the URL.
        /// </summary>
        public int Port { get; set; }

        public FtpHelper(string address, string userName, string password)
            : this(address, 0, userName, password)
        {
        }

        public FtpHelper(string address, int port, string userName, string password)
        {
            this.Address = address;
            this.Port = port;
            this.UserName = userName;
            this.Password = password;
        }

        public void Upload(string localFilePath, string remoteDirectory)
        {
            var request = (FtpWebRequest)WebRequest.Create(new Uri(this.CreateFtpUrl(remoteDirectory, Path.GetFileName(localFilePath))));
            request.Credentials = new NetworkCredential(this.UserName, this.Password);
            request.KeepAlive = false;
            request.Method = WebRequestMethods.Ftp.UploadFile;
            request.UsePassive = true;
            request.UseBinary = true;

            try
            {
                using (FileStream fs = File.OpenRead(localFilePath))
                {
                    using (Stream str = request.GetRequestStream())
                    {
                        request.ContentLength = fs.Length;
                        int bufferSize = 2048;
                        byte[] buffer = new byte[bufferSize];
                        // Copies the file in 2048-byte chunks. Read returns 0 at end of file,
                        // which ends the loop.
                        int contentLen = fs.Read(buffer, 0, bufferSize);
                        while (contentLen != 0)
                        {
                            str.Write(buffer, 0, contentLen);
                            contentLen = fs.Read(buffer, 0, bufferSize);
                        }
                        str.Close();
                        fs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing local file, becomes a plain Exception. Its
                // message embeds the original message and the inner exception text, but the
                // original is not attached as InnerException.
                throw new Exception(string.Format("Ocorreu um erro ao tentar fazer o Upload do arquivo:\r\n{0}\t{1}", ex.Message, ex.InnerException));
            }
            finally
            {
                request = null;
            }
        }

        /// <summary>
        /// remoteFilePath may be an absolute URL or a path relative to Address. Missing local
        /// folders are created first, and FileMode.Create overwrites an existing local file.
        /// </summary>
        public void Download(string remoteFilePath, string localFilePath)
        {
            var request = (FtpWebRequest)WebRequest.Create(new Uri(this.ParseAbsoluteOrRelativeURL(remoteFilePath)));
            request.Credentials = new NetworkCredential(this.UserName, this.Password);
            request.KeepAlive = false;
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.UsePassive = true;
            request.UseBinary = true;

            try
            {
                // GetDirectoryName returns an empty string for a bare file name; the file then
                // goes to the current directory and no folder is created.
                var localDirectory = Path.GetDirectoryName(localFilePath);
                if (!string.IsNullOrEmpty(localDirectory) && !Directory.Exists(localDirectory))
                    Directory.CreateDirectory(localDirectory);

                // The local file is opened only after GetResponse succeeds, so a refused request
                // leaves an existing file untouched. A failure during the copy leaves a partial
                // file.
                using (var response = (FtpWebResponse)request.GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var fileStream = new FileStream(localFilePath, FileMode.Create))
                {
                    var buffer = new byte[2048];
                    var readCount = responseStream.Read(buffer, 0, buffer.Length);
                    while (readCount > 0)
                    {
                        fileStream.Write(buffer, 0, readCount);
                        readCount = responseStream.Read(buffer, 0, buffer.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Ocorreu um erro ao tentar fazer o Download do Arquivo:\r\n{0}\t{1}", ex.Message, ex.InnerException));
            }
            finally
            {
                request = null;
            }
        }

        public List<FtpDirectoryList> GetFiles()
        {
            return this.GetFiles(string.Empty);
        }

        public List<FtpDirectoryList> GetFiles(string remoteDirectory)
        {
            return this.GetChildrens(remoteDirectory).Where(item => item.IsNormalFile).ToList();
        }

        public List<FtpDirectoryList> GetFolders(string remoteDirectory)
        {
            return GetChildrens(remoteDirectory).Where(x => x.IsDirectory).ToList();
        }

        public List<FtpDirectoryList> GetFolders()
        {
            // Same result as GetFolders(string.Empty), because GetFilesDetailed lists the empty
            // path.
            return GetFilesDetailed().Where(x => x.IsDirectory).ToList();
        }

        public List<FtpDirectoryList> GetFilesDetailed()
        {
            return this.GetChildrens(string.Empty);
        }

        /// <summary>
        /// Sends LIST and reads the whole reply into one string. It tries the Unix-style regex
        /// first and uses the Windows-style one only if the first matches nowhere; each match is
        /// one line. A WebException, such as a missing directory or a refused login, gives an empty
        /// list, so an error looks like an empty directory. Other exceptions propagate.
        /// </summary>
        public List<FtpDirectoryList> GetChildrens(string remoteFilePath)
        {
            List<FtpDirectoryList> result = new List<FtpDirectoryList>();

            var request = (FtpWebRequest)WebRequest.Create(new Uri(this.ParseAbsoluteOrRelativeURL(remoteFilePath)));
            request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            request.Credentials = new NetworkCredential(this.UserName, this.Password);
            request.KeepAlive = false;
            request.UsePassive = true;
            request.UseBinary = true;

            try
            {
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string line = reader.ReadToEnd();

                            // Without Singleline, "." stops at '\n'. Each match is therefore one
                            // line, but it keeps the trailing '\r' of a CRLF reply, which the
                            // Replace calls strip. For example, "drwxr-xr-x 2 u g 4096 Jan 05
                            // 10:20 docs" gives month Jan, day 05, yearTime 10:20 and fileName
                            // docs.
                            Regex defaultRegex = new Regex(@".*(?<month>(Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec))\s*(?<day>[0-9]*)\s*(?<yearTime>([0-9]|:)*)\s*(?<fileName>.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                            // A Windows-style line such as "10:20AM  <DIR>  docs" has <DIR> or a
                            // byte count in flag, followed by the name.
                            Regex regexWindowsWeb = new Regex(@".*(AM|PM)\s+(?<flag><DIR>|[\d]+)\s+(?<fileName>.*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

                            if (defaultRegex.IsMatch(line))
                            {
                                var matches = defaultRegex.Matches(line);

                                foreach (Match match in matches)
                                {
                                    if (!match.Groups["fileName"].Value.StartsWith(false, ".", ".."))
                                    {
                                        var fileName = match.Groups["fileName"].Value.Replace("\r", "");
                                        // Each match starts at the beginning of its line, so the
                                        // first character sets the kind: "d" is a directory, "-" a
                                        // normal file and "s" a symbolic link. Any other first
                                        // character leaves all three flags false, so both GetFiles
                                        // and GetFolders drop the entry. Names without "/" keep
                                        // RelativePath null.
                                        result.Add(new FtpDirectoryList
                                        {
                                            RawLine = match.Value.Replace("\r", ""),
                                            IsDirectory = match.Value.StartsWith("d"),
                                            IsSymbolicLink = match.Value.StartsWith("s"),
                                            IsNormalFile = match.Value.StartsWith("-"),
                                            Name = fileName.Contains("/") ? fileName.SubstringAfterLast("/") : fileName,
                                            RelativePath = fileName.Contains("/") ? fileName.SubstringBeforeLast("/") : null,
                                        });
                                    }
                                }
                            }
                            else if (regexWindowsWeb.IsMatch(line))
                            {
                                var matches = regexWindowsWeb.Matches(line);

                                foreach (Match match in matches)
                                {
                                    if (!match.Groups["fileName"].Value.StartsWith(false, ".", ".."))
                                    {
                                        var fileName = match.Groups["fileName"].Value.Replace("\r", "");

                                        // Only <DIR> marks a directory here. Every other entry
                                        // counts as a normal file, and none as a symbolic link.
                                        result.Add(new FtpDirectoryList
                                        {
                                            RawLine = match.Value.Replace("\r", ""),
                                            IsDirectory = match.Groups["flag"].Value == "<DIR>",
                                            IsSymbolicLink = false,
                                            IsNormalFile = match.Groups["flag"].Value != "<DIR>",
                                            Name = fileName.Contains("/") ? fileName.SubstringAfterLast("/") : fileName,
                                            RelativePath = fileName.Contains("/") ? fileName.SubstringBeforeLast("/") : null,
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException)
            {
                // Não há nenhum resultado para exibir
            }
            finally
            {
                request = null;
            }

            return result;
        }

        /// <summary>
        /// Sends DELE. Failures from building the URI or from the server go into the result through
        /// SetException instead of being thrown, and Status becomes Sucess only once a response
        /// arrives.
        /// </summary>
        public GenericResult DeleteFile(string remoteFilePath)
        {
            GenericResult result = new GenericResult();

            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(this.ParseAbsoluteOrRelativeURL(remoteFilePath)));
                request.Method = WebRequestMethods.Ftp.DeleteFile;
                request.Credentials = new NetworkCredential(this.UserName, this.Password);
                request.KeepAlive = false;
                request.UsePassive = true;
                request.UseBinary = true;

                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    result.Status = ResultStatus.Sucess;
                    result.Message = response.StatusDescription;
                }
            }
            catch (Exception ex)
            {
                result.SetException("Ocorreu um erro ao tentar excluir o arquivo do FTP.", ex);
            }
            finally
            {

            }

            return result;
        }

        /// <summary>
        /// Removes a tree depth first: files are deleted and subdirectories are handled recursively
        /// before RMD is sent, because servers generally refuse to remove a non-empty directory.
        /// Child results are discarded, so only the final RMD sets the returned status. Entries
        /// that are neither directories nor normal files are left in place.
        /// </summary>
        public GenericResult DeleteDirectory(string remoteDirectory)
        {
            var result = new GenericResult();

            var children = GetChildrens(remoteDirectory);

            foreach(var item in children)
            {
                if (item.IsDirectory)
                {
                    DeleteDirectory(FtpPathCombine(remoteDirectory, item.Name));
                }
                else if (item.IsNormalFile)
                {
                    DeleteFile(FtpPathCombine(remoteDirectory, item.Name));
                }
            }

            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(this.ParseAbsoluteOrRelativeURL(remoteDirectory)));
                request.Method = WebRequestMethods.Ftp.RemoveDirectory;
                request.Credentials = new NetworkCredential(this.UserName, this.Password);
                request.KeepAlive = false;
                request.UsePassive = true;
                request.UseBinary = true;

                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    result.Status = ResultStatus.Sucess;
                    result.Message = response.StatusDescription;
                }
            }
            catch (Exception ex)
            {
                result.SetException("Ocorreu um erro ao tentar excluir o arquivo do FTP.", ex);
            }
            finally
            {

            }

            return result;
        }

        /// <summary>
        /// Joins the non-empty parts and adds "/" only when the text so far doesn't end with one
        /// and the next part doesn't start with one. Null and empty parts are skipped, and existing
        /// slashes are kept. For example, ("host", "in", "/x.txt") gives "host/in/x.txt", ("a/",
        /// "/b") gives "a//b", and all-empty input gives "".
        /// </summary>
        public static string FtpPathCombine(params string[] path)
        {
            var result = "";

            foreach (var item in path.ToList())
            {
                if (!string.IsNullOrEmpty(item))
                {
                    if (result.Length > 0 && !result.EndsWith("/") && !item.StartsWith("/"))
                    {
                        result += "/";
                    }

                    result += item;
                }
            }

            return result;
        }

        /// <summary>
        ///  Returns the URL unchanged when it is already an ftp:// or ftps:// address; otherwise builds one from the server address.
        /// </summary>
        /// <param name="url">The URL or relative path to parse</param>
        /// <returns>
        /// An absolute FTP URL.
        /// </returns>
        private string ParseAbsoluteOrRelativeURL(string url)
        {
            // A null url is passed on as a single null part, which FtpPathCombine skips. Null
            // therefore resolves to the server root, which is what TestConnection gets by default.
            return (url != null
                   && (url.StartsWith("ftp://", StringComparison.InvariantCultureIgnoreCase)
                   || url.StartsWith("ftps://", StringComparison.InvariantCultureIgnoreCase)))
                       ? url
                       : this.CreateFtpUrl(url);
        }

        /// <summary>
        ///  Formatar uma url para ser compatível com o padrão esperado de uma url de ftp.
        /// </summary>
        /// <param name="path">Parte do caminho.</param>
        /// <returns>
        /// Uma url no formato ftp://host:[port=21]/pathPart1/pathPart2/nPartPath
        /// </returns>
        public string CreateFtpUrl(params string[] path)
        {
            List<string> pathList = new List<string>(path);

            if (this.Port > 0)
            {
                pathList.Insert(0, this.Address + ":" + this.Port);
            }
            else
            {
                pathList.Insert(0, this.Address);
            }

            string result = FtpHelper.FtpPathCombine(pathList.ToArray());

            if (!result.StartsWith("ftp://", StringComparison.InvariantCultureIgnoreCase))
            {
                result = "ftp://" + result;
            }

            return result;
        }

        /// <summary>
        /// With testAllLevels, builds the path one segment at a time from the root ("/a/", then
        /// "/a/b/") and skips empty segments. Levels are probed with DirectoryExists until one is
        /// missing. After that, needCreate stays true and deeper levels are created without
        /// probing, since they can't exist under a new parent. For example, "a/b/c" with only /a
        /// present creates /a/b/ and /a/b/c/. Only the last MKD result is returned, or a new
        /// GenericResult when every level already existed.
        /// </summary>
        public GenericResult CreateDirectory(string newDirectory, bool testAllLevels)
        {
            GenericResult result = null;

            if (testAllLevels)
            {
                string[] parts = newDirectory.Split('/');

                string currentDirectory = "/";

                bool needCreate = false;

                foreach (var part in parts)
                {
                    if (part != "")
                    {
                        currentDirectory += part + "/";

                        if (needCreate || !DirectoryExists(currentDirectory))
                        {
                            result = CreateDirectory(currentDirectory);
                            needCreate = true;
                        }
                    }
                }
            }
            else
            {
                result = CreateDirectory(newDirectory);
            }

            return result ?? new GenericResult();
        }

        /// <summary>
        ///  Cria um diretorio.
        /// </summary>
        /// <param name="newDirectory">Endereço do diretorio a ser criado, completo (ftp://...) ou relativo ao endereço do servidor.</param>
        /// <returns>
        /// Uma instancia da classe GenericResult com as informações do resultado da requisição.
        /// </returns>
        public GenericResult CreateDirectory(string newDirectory)
        {
            // Sends MKD. A directory that already exists or a missing parent usually comes back as
            // an error in the result, not as an exception.
            GenericResult result = new GenericResult();

            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(this.ParseAbsoluteOrRelativeURL(newDirectory)));
                request.Credentials = new NetworkCredential(this.UserName, this.Password);
                request.KeepAlive = false;
                request.UseBinary = true;
                request.UsePassive = true;
                request.Method = WebRequestMethods.Ftp.MakeDirectory;
                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    result.Status = ResultStatus.Sucess;
                    result.Message = response.StatusDescription;
                }
            }
            catch (Exception ex)
            {
                result.SetException("Ocorreu um erro ao tentar criar um diretório no FTP", ex);
            }
            finally
            { }

            return result;
        }

        /// <summary>
        ///  Verifica se um diretório existe.
        /// </summary>
        /// <param name="directoryPath">Diretorio a ser verificado</param>
        /// <returns>
        /// True caso exista, false caso o contrário.
        /// </returns>
        public bool DirectoryExists(string directoryPath)
        {
            // Probes with NLST on the path that CreateFtpUrl resolves under Address. Any
            // WebException, including a login or connection failure, counts as false.
            bool result = true;

            try
            {
                var ftpAddress = this.CreateFtpUrl(directoryPath);

                if (!ftpAddress.StartsWith("ftp://", StringComparison.InvariantCultureIgnoreCase))
                {
                    ftpAddress = "ftp://" + ftpAddress;
                }

                var request = (FtpWebRequest)WebRequest.Create(new Uri(ftpAddress));
                request.Credentials = new NetworkCredential(this.UserName, this.Password);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.KeepAlive = false;
                request.UsePassive = true;
                request.UseBinary = true;

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    response.Close();
                }
            }
            catch (WebException)
            {
                result = false;
            }
            finally
            {

            }

            return result;
        }

        /// <summary>
        ///  Verifica se um arquivo existe.
        /// </summary>
        /// <param name="filePath">Arquivo a ser verificado</param>
        /// <returns>
        /// True caso exista, false caso o contrário.
        /// </returns>
        public bool FileExists(string filePath)
        {
            // Probes with MDTM (GetDateTimestamp). Any WebException, including a refused login,
            // counts as false.
            bool result = true;

            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(this.ParseAbsoluteOrRelativeURL(filePath)));
                request.Credentials = new NetworkCredential(this.UserName, this.Password);
                request.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                request.KeepAlive = false;
                request.UsePassive = true;
                request.UseBinary = true;

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    response.Close();
                }
            }
            catch (WebException)
            {
                result = false;
            }
            finally
            {

            }

            return result;
        }

        public GenericResult Rename(string source, string destination)
        {
            var result = new GenericResult();

            // Compares the raw strings, so "a.txt" and "/a.txt" are not treated as equal.
            if (source == destination)
            {
                result.Status = ResultStatus.Sucess;
                result.Message = "Não foi preciso mover pois o endereço de origem e destino são iguais.";

                return result;
            }

            Uri sourceAbsoluteUrl = new Uri(this.ParseAbsoluteOrRelativeURL(source), UriKind.Absolute);
            Uri destinationAbsoluteUrl = new Uri(this.ParseAbsoluteOrRelativeURL(destination), UriKind.Absolute);

            // AbsolutePath is passed back into FileExists, which resolves it under Address again.
            if (!this.FileExists(sourceAbsoluteUrl.AbsolutePath))
            {
                result.Status = ResultStatus.Failed;
                result.Message = string.Format("Origem '{0}' não encontrado!", sourceAbsoluteUrl.AbsolutePath);

                return result;
            }

            // An existing destination ends the call with Sucess and a message, without renaming or
            // overwriting anything.
            if (this.FileExists(destinationAbsoluteUrl.AbsolutePath))
            {
                result.Status = ResultStatus.Sucess;
                result.Message = string.Format("Destino '{0}' já existe!", destinationAbsoluteUrl.AbsolutePath);

                return result;
            }

            var fileNameTarget = sourceAbsoluteUrl.MakeRelativeUri(destinationAbsoluteUrl);

            try
            {
                // Unlike the other requests, this one leaves KeepAlive, UsePassive and UseBinary
                // at the FtpWebRequest defaults.
                var request = (FtpWebRequest)WebRequest.Create(sourceAbsoluteUrl);
                request.Credentials = new NetworkCredential(this.UserName, this.Password);
                request.Method = WebRequestMethods.Ftp.Rename;
                request.RenameTo = Uri.UnescapeDataString(fileNameTarget.OriginalString);

                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    result.Message = response.StatusDescription;
                    result.Status = ResultStatus.Sucess;
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                result.SetException(string.Format("Não foi possível renomear. Origem: {0}, Destino: {1}", source, destination), ex);
            }
            finally
            {
            }

            return result;
        }

        /// <summary>
        /// Sends NLST to remoteDirectory, or to the root when it is null. WebException and
        /// UriFormatException, such as one from a malformed Address, are stored in the result;
        /// other exceptions propagate.
        /// </summary>
        public GenericResult TestConnection(string remoteDirectory = null)
        {
            var result = new GenericResult();

            try
            {
                var request = (FtpWebRequest)WebRequest.Create(new Uri(this.ParseAbsoluteOrRelativeURL(remoteDirectory)));
                request.Credentials = new NetworkCredential(this.UserName, this.Password);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.KeepAlive = false;
                request.UsePassive = true;
                request.UseBinary = true;

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    result.Status = ResultStatus.Sucess;
                    result.Message = response.StatusDescription;
                    response.Close();
                }
            }
            catch (WebException ex)
            {
                result.SetException("Não foi possível listar o conteúdo do diretório.", ex);
            }
            catch (UriFormatException ex)
            {
                result.SetException("Formato da URL é inválido.", ex);
            }
            finally
            {
            }

            return result;
        }
    }
}
