/*
 * Carries a password change: current and new password, user, IP, creation time, version and
 * encrypted flag. It converts to XML via SerializationHelper or to a seven-field tab-separated
 * line. Unlike the login request, the delimited time carries no offset, so it round-trips as the
 * same clock reading with no time zone.
 */
using System;
using System.Xml.Serialization;

namespace RENLEREN.SecurityCommons
{
    [XmlRoot("changePwdRequest")]
    public class ChangePasswordRequest
    {
        [XmlAttribute("ver")]
        public String Version { get; set; } = SecurityCommonsInfo.AssemblyVersion.ToString();

        [XmlElement("ct")]
        public DateTime CreationTime { get; set; }

        [XmlElement("ip")]
        public String IP { get; set; }

        [XmlElement("usr")]
        public String UserName { get; set; }

        [XmlElement("pwd")]
        public String Password { get; set; }

        [XmlElement("pwdNew")]
        public String NewPassword { get; set; }

        [XmlElement("pwdEncrypt")]
        public Boolean EncryptedPassword { get; set; }

        public static ChangePasswordRequest FromXmlString(String xmlContent)
        {
            return SerializationHelper.Deserialize<ChangePasswordRequest>(xmlContent);
        }

        public String ToXmlString()
        {
            return SerializationHelper.Serialize(this).OuterXml;
        }

        #region Parsers
        public static ChangePasswordRequest FromDelimitedString(String delimitedString)
        {
            if (delimitedString == null)
            {
                throw new ArgumentNullException("delimitedString");
            }

            String[] items = delimitedString.Split('\t');

            // Fewer than seven fields is rejected and extra fields are ignored. The order is
            // version, user, password, new password, time, IP and encrypted flag.
            if (items.Length < 7)
            {
                throw new ArgumentOutOfRangeException("delimitedString");
            }

            // The time must match 'yyyy-MM-dd HH:mm:ss' exactly under the current culture. The
            // flag is true only for the integer 1, and a non-numeric flag throws.
            return new ChangePasswordRequest()
            {
                Version = items[0],
                UserName = items[1],
                Password = items[2],
                NewPassword = items[3],
                CreationTime = DateTime.ParseExact(items[4], "yyyy-MM-dd HH:mm:ss", null),
                IP = items[5],
                EncryptedPassword = Convert.ToInt32(items[6]) == 1
            };
        }

        public String ToDelimitedString()
        {
            String[] items = new String[]
            {
                this.Version,
                this.UserName,
                this.Password,
                this.NewPassword,
                this.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"),
                this.IP,
                (this.EncryptedPassword == true ? "1" : "0"),
            };

            return String.Join("\t", items);
        }
        #endregion
    }
}
