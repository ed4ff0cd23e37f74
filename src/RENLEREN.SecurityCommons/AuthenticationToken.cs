/*
 * Carries an issued session token: version, creation time, user, session ID and an optional
 * lifetime. It converts to XML via SerializationHelper or to a tab-separated line of four or five
 * fields. The lifetime is kept as a TimeSpan but crosses both wire forms as whole seconds. The
 * delimited form writes the time in UTC without an offset, and the parser reads it back as UTC.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace RENLEREN.SecurityCommons
{
    [XmlRoot("authToken")]
    public class AuthenticationToken
    {
        [XmlAttribute("ver")]
        public String Version { get; set; } = SecurityCommonsInfo.AssemblyVersion.ToString();

        [XmlElement("ct")]
        public DateTime CreationTime { get; set; }

        [XmlElement("usr")]
        public String UserName { get; set; }

        [XmlElement("ssid")]
        public String SessionID { get; set; }

        [XmlIgnore]
        public TimeSpan? Expiration { get; set; }

        /// <summary>
        /// Whole-second view of Expiration, used as the 'exp' element because Expiration itself is
        /// ignored by the serializer. The getter truncates, so 90.7 s becomes 90, and null maps to
        /// null in both directions.
        /// </summary>
        [XmlElement("exp")]
        public int? ExpirationSeconds
        {
            get { return this.Expiration.HasValue ? (int)this.Expiration.Value.TotalSeconds : default(int?); }
            set { this.Expiration = value.HasValue ? TimeSpan.FromSeconds(value.Value) : default(TimeSpan?); }
        }

        public static AuthenticationToken FromXmlString(String xmlContent)
        {
            return SerializationHelper.Deserialize<AuthenticationToken>(xmlContent);
        }

        public String ToXmlString()
        {
            return SerializationHelper.Serialize(this).OuterXml;
        }

        #region Parsers
        public static AuthenticationToken FromDelimitedString(String delimitedString)
        {
            if (delimitedString == null)
            {
                throw new ArgumentNullException("delimitedString");
            }

            String[] items = delimitedString.Split('\t');

            if (items.Length < 4)
            {
                throw new ArgumentOutOfRangeException("delimitedString");
            }

            // AssumeUniversal treats the offset-less time as UTC, matching the ToUniversalTime
            // conversion in ToDelimitedString.
            AuthenticationToken authToken = new AuthenticationToken()
            {
                Version = items[0],
                UserName = items[1],
                SessionID = items[2],
                CreationTime = DateTime.ParseExact(items[3], "yyyy-MM-dd HH:mm:ss", null, DateTimeStyles.AssumeUniversal)
            };

            // The fifth field is optional; when present it must parse as an integer count of
            // seconds, so '3600' gives one hour and text that is not a number throws.
            authToken.Expiration = items.Length > 4 ? TimeSpan.FromSeconds(int.Parse(items[4])) : default(TimeSpan?);

            return authToken;
        }

        public String ToDelimitedString()
        {
            List<String> items = new List<String>()
            {
                this.Version,
                this.UserName,
                this.SessionID,
                this.CreationTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"),
            };

            if (this.Expiration.HasValue == true)
            {
                items.Add(this.ExpirationSeconds.ToString());
            }

            return String.Join("\t", items);
        }
        #endregion
    }
}
