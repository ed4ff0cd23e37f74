using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace RENLEREN.Common
{
    public class Desenho
    {
        #region Métodos estáticos
        /// <summary>
        /// Stretches to exactly pNewWidth x pNewHeight and does not keep the aspect ratio. The
        /// caller owns the returned bitmap and must dispose it.
        /// </summary>
        public static Image Resize(Image pImg, int pNewWidth, int pNewHeight)
        {
            Bitmap bmpRedimensionado = new Bitmap(pNewWidth, pNewHeight);

            // The Graphics only draws onto the new bitmap, so disposing it leaves the returned
            // image intact.
            Graphics g = Graphics.FromImage(bmpRedimensionado);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(pImg, 0, 0, pNewWidth, pNewHeight);
            g.Dispose();
            return bmpRedimensionado;
        }

        public static Image GenerateThumbnail(Image pImg, int thumbWidth, int thumbHeight)
        {
            // GDI+ requires the abort callback and callback data arguments but does not use them,
            // so null and IntPtr.Zero (new IntPtr()) are passed.
            Image.GetThumbnailImageAbort callback = null;
            var IntPtr = new IntPtr();
            return pImg.GetThumbnailImage(thumbWidth, thumbHeight, callback, IntPtr);
        }

        /// <summary>
        /// Gera uma imagem apartir de um array de bytes
        /// </summary>
        /// <param name="image">Array identificando a imagem</param>
        /// <returns>retorna a imagem</returns>
        public static Image LoadFromBinary(byte[] image)
        {
            if (image == null) return null;

            // The stream stays open on purpose, because an Image loaded with FromStream keeps
            // reading it for its whole lifetime.
            var ms = new MemoryStream(image);
            return Image.FromStream(ms);
        }

        /// <summary>
        /// Gera um array de bytes a partir de uma imagem
        /// </summary>
        /// <param name="image">imagem em questão</param>
        /// <param name="extension">extenção da imagem</param>
        /// <returns>Retorna um array de bytes</returns>
        public static byte[] ImageToBinary(Image image, string extension = "png")
        {
            if (image == null) return null;

            var format = ImageFormat.Png;
            // The extension is matched without a leading dot, so ".jpg" or any unknown value falls
            // back to PNG. A null extension throws here.
            switch (extension.ToLower())
            {
                case "gif":
                    format = ImageFormat.Gif;
                    break;
                case "jpeg":
                case "jpg":
                    format = ImageFormat.Jpeg;
                    break;
                case "bmp":
                    format = ImageFormat.Bmp;
                    break;
            }
            var ms = new MemoryStream();
            image.Save(ms, format);
            return ms.ToArray();
        }
        #endregion

    }
}
