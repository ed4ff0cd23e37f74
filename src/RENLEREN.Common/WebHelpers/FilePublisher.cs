using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.IO;
using System.Drawing;


namespace RENLEREN.Common.WebHelpers
{
    public class FilePublisher
    {
        /// <summary>
        /// Saves at the original size (width and height 0) and returns the relative URL.
        /// </summary>
        public static string PublishImage(System.Drawing.Image img, string relativeDirectory, string fileName, bool overwriteFile = false)
        {
            return PublishImage(img, relativeDirectory, fileName, 0, 0, false, overwriteFile);
        }

        /// <summary>
        /// Grava uma imagem em disco
        /// </summary>
        /// <param name="img">Objeto do tipo System.Drawing.Image</param>
        /// <param name="relativeDirectory">Caminho da pasta em formato relativo via Virtual Path. Se o diretorio não existir será criado</param>
        /// <param name="fileName">Nome do arquivo com extensão</param>
        /// <param name="width">Largura da imagem. Se não informado a imagem será gravada no tamanho original do objeto. Caso informado a imagem será redimensionada.</param>
        /// <param name="height">Altura da imagem. Se não informado a imagem será gravada no tamanho original do objeto. Caso informado a imagem será redimensionada.</param>
        /// <returns>URL da imagem gravada em disco. Se o parametro returnAbsoluteUrl for true a url será no formato absoluto</returns>
        public static string PublishImage(System.Drawing.Image img, string relativeDirectory, string fileName, int width, int height, bool returnAbsoluteUrl = false, bool overwriteFile = false)
        {
            // Leading '~' and '/' are stripped before "~/" is added, so "img", "/img" and "~/img"
            // all map to the same folder.
            var directory = HttpContext.Current.Server.MapPath("~/" + relativeDirectory.TrimStart('~', '/'));
            if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }
            //Nome do arquivo a ser salvo
            var returnRelativeUrl = ("~/" + relativeDirectory.TrimStart('~').Trim('/', '\\').Replace("\\", "/") + "/" + NormalizeFilePath(fileName));
            // Remove(0, 1) keeps the leading '/' to join onto the site URL; Remove(0, 2) drops
            // "~/", e.g. "~/img/a.png" gives "img/a.png".
            var returnUrl = returnAbsoluteUrl ? Ambiente.UrlWebSite + returnRelativeUrl.Remove(0, 1) : returnRelativeUrl.Remove(0, 2);
            string absoluteUrlFilePath = HttpContext.Current.Server.MapPath(returnRelativeUrl);
            // An existing file is kept unless overwriteFile is set, and the URL is returned either
            // way.
            if (overwriteFile || !File.Exists(absoluteUrlFilePath))
            {
                // Resizes only when both dimensions are positive; a single positive dimension is
                // ignored.
                if (width > 0 && height > 0)
                {
                    img = Desenho.GenerateThumbnail(img, width, height);
                }
                img.Save(absoluteUrlFilePath);
            }
            return returnUrl;
        }

        /// <summary>
        /// Grava um arquivo texto solicitado pelo Client em disco e retorna a URL para este arquivo
        /// </summary>
        /// <param name="fileContent">Conteúdo do arquivo texto</param>
        /// <param name="encoding">Codificação usada para gravar o arquivo</param>
        /// <param name="relativeDirectory">Caminho da pasta em formato relativo via Virtual Path. Se o diretorio não existir será criado</param>
        /// <param name="fileName">Nome do arquivo com extensão</param>
        /// <param name="returnAbsoluteUrl">Se true retorna URL completa (com domínio)</param>
        /// <returns></returns>
        public static string PublishTextFile(string fileContent, System.Text.Encoding encoding, string relativeDirectory, string fileName, bool returnAbsoluteUrl = false, bool overwriteFile = false)
        {
            var directory = HttpContext.Current.Server.MapPath("~/" + relativeDirectory.TrimStart('~', '/'));
            // CreateDirectory does nothing when the folder already exists, so no Exists check is
            // needed.
            Directory.CreateDirectory(directory);
            var returnRelativeUrl = ("~/" + relativeDirectory.TrimStart('~').Trim('/', '\\').Replace("\\", "/") + "/" + NormalizeFilePath(fileName));
            var returnUrl = returnAbsoluteUrl ? Ambiente.UrlWebSite + returnRelativeUrl.Remove(0, 1) : returnRelativeUrl.Remove(0, 2);
            string absoluteUrlFilePath = HttpContext.Current.Server.MapPath(returnRelativeUrl);
            if (overwriteFile || !File.Exists(absoluteUrlFilePath))
                File.WriteAllText(absoluteUrlFilePath, fileContent, encoding);
            return returnUrl;
        }

        /// <summary>
        /// Grava um arquivo solicitado pelo Client em disco e retorna a URL para este arquivo
        /// </summary>
        /// <param name="fileByteArray">Arquivo em Array de bytes</param>
        /// <param name="relativeDirectory">Caminho da pasta em formato relativo via Virtual Path. Se o diretorio não existir será criado</param>
        /// <param name="fileName">Nome do arquivo com extensão</param>
        /// <param name="returnAbsoluteUrl">Se true retorna URL completa (com domínio)</param>
        /// <returns></returns>
        public static string PublishBinaryFile(byte[] fileByteArray, string relativeDirectory, string fileName, bool returnAbsoluteUrl = false, bool overwriteFile = false)
        {
            // Normalized once here, so both branches below get a path without '~', without
            // surrounding slashes and with '/' separators.
            relativeDirectory = relativeDirectory.TrimStart('~').Trim('/', '\\').Replace("\\", "/");

            //Url (virtual ou física) para salvar a imagem
            string relativeDirectoryFinal;

            //tentar converter o relativeDirectory para URI (absoluta ou relativa)
            var isUriCreated = Uri.TryCreate(relativeDirectory, UriKind.RelativeOrAbsolute, out Uri fileFinalUri);

            //se existiu alguma URI (relativa ou absoluta) criada
            if (isUriCreated && fileFinalUri.IsAbsoluteUri)
            {
                //cria o diretório, se ainda não existir
                Directory.CreateDirectory(relativeDirectory);

                //URI relativa do MapPath '~/'
                var mapPathUri = new Uri(HttpContext.Current.Server.MapPath("~/"));

                //cria um caminho virtual baseado na URI MapPath x URI do filial 
                //(para o URL encurtado passar a ter: '~/SUBDIRETORIO-DO-CNES/img/placeholder-LOGO.png') 
                relativeDirectoryFinal = "~/" + mapPathUri.MakeRelativeUri(fileFinalUri).ToString() + "/" + NormalizeFilePath(fileName);
            }
            else
            {
                // A relative path is mapped under the application root, and the folder is created
                // there.
                Directory.CreateDirectory(HttpContext.Current.Server.MapPath("~/" + relativeDirectory.TrimStart('~', '/')));
                relativeDirectoryFinal = "~/" + relativeDirectory.TrimStart('~') + "/" + NormalizeFilePath(fileName);
            }
            // The same URL rule as in PublishImage: the absolute form keeps the leading '/', and
            // the relative form drops "~/".
            var returnUrl = returnAbsoluteUrl ? Ambiente.UrlWebSite + relativeDirectoryFinal.Remove(0, 1) : relativeDirectoryFinal.Remove(0, 2);
            var absoluteUrlFilePath = HttpContext.Current.Server.MapPath(relativeDirectoryFinal);
            // An existing file is kept unless overwriteFile is set.
            if (overwriteFile || !File.Exists(absoluteUrlFilePath))
                File.WriteAllBytes(absoluteUrlFilePath, fileByteArray);

            return returnUrl;
        }

        /// <summary>
        /// Each segment is normalized on its own, so subfolders inside fileName are kept, e.g.
        /// "a\b.png" becomes "a/" plus the normalized "b.png".
        /// </summary>
        private static string NormalizeFilePath(string fileName)
        {
            var fileNameParts = fileName.Replace("\\", "/").Split('/');
            fileName = "";
            for (var i = 0; i < fileNameParts.Length; i++)
            {
                fileName += "/" + FileHelper.NormalizeName(fileNameParts[i], true);
            }
            // Removes the '/' added before the first segment.
            return fileName.TrimStart('/');
        }
    }
}
