/*
 * Reads the image property with id 36867 from a file or an open stream and parses it as a
 * DateTime, with a separate check for whether that property is present.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RENLEREN.Common
{
    public class PictureHelper
    {
        private static Regex r = new Regex(":", RegexOptions.Compiled);

        public static DateTime GetDateTakenFromImage(string path)
        {
            // The file is opened read-only and closed once the stream overload returns.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                return GetDateTakenFromImage(fs);
        }

        public static bool HasDateTakenProperty(FileStream fs)
        {
            using (Image image = Image.FromStream(fs, false, false))
                return image.PropertyIdList.Contains(36867);
        }

        public static DateTime GetDateTakenFromImage(FileStream fs)
        {
            // Only the Image is disposed; the FileStream stays owned by the caller.
            using (Image image = Image.FromStream(fs, false, false))
            {
                PropertyItem propItem = image.GetPropertyItem(36867);
                // Only the first two colons become dashes, so text shaped yyyy:MM:dd HH:mm:ss
                // turns into yyyy-MM-dd HH:mm:ss. GetPropertyItem throws when the property is
                // absent.
                return DateTime.Parse(r.Replace(Encoding.UTF8.GetString(propItem.Value), "-", 2));
            }
        }
    }
}
