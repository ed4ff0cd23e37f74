/*
 * Carries a login request's version, time, IP, user name, password and encrypted-password flag. It
 * converts to and from two wire forms: XML through SerializationHelper, and a tab-separated line
 * of six fields. Version defaults to this library's version, so a new request reports it unless a
 * parser overwrites it.
 */
using System;
using System.Xml.Serialization;

namespace RENLEREN.SecurityCommons
{
    [XmlRoot("authRequest")]
    public class AuthenticationRequest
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

        [XmlElement("pwdEncrypt")]
        public Boolean EncryptedPassword { get; set; }

        public static AuthenticationRequest FromXmlString(String xmlContent)
        {
            return SerializationHelper.Deserialize<AuthenticationRequest>(xmlContent);
        }

        public String ToXmlString()
        {
            return SerializationHelper.Serialize(this).OuterXml;
        }

        #region Parsers
        public static AuthenticationRequest FromDelimitedString(String delimitedString)
        {
            if (delimitedString == null)
            {
                throw new ArgumentNullException("delimitedString");
            }

            String[] items = delimitedString.Split('\t');

            // Fewer than six tab-separated fields is rejected, and extra fields are ignored. A tab
            // inside any value would shift every field after it.
            if (items.Length < 6)
            {
                throw new ArgumentOutOfRangeException("delimitedString");
            }

            // suport legado
            var formatoEntrada = items[3].Length > 19 ? "yyyy-MM-dd HH:mm:ss zzz" : "yyyy-MM-dd HH:mm:ss";

            // EncryptedPassword is true only for the integer 1; any other integer clears it, and a
            // non-numeric field throws.
            return new AuthenticationRequest()
            {
                Version = items[0],
                UserName = items[1],
                Password = items[2],
                CreationTime = DateTime.ParseExact(items[3], formatoEntrada, null),
                IP = items[4],
                EncryptedPassword = Convert.ToInt32(items[5]) == 1
            };
        }

        public String ToDelimitedString()
        {
            String[] items = new String[]
            {
                this.Version,
                this.UserName,
                this.Password,
                this.CreationTime.ToString("yyyy-MM-dd HH:mm:ss zzz"),
                this.IP,
                (this.EncryptedPassword == true ? "1" : "0"),
            };

            return String.Join("\t", items);
        }
        #endregion
    }
}
