/*
 * Reads an attribute's value from an XElement by name and returns null when the attribute is
 * absent.
 */
using System;
using System.Xml.Linq;

namespace System.Xml.Linq
{
    public static class ExtensionMethods
    {
        public static string GetAttributeValue(this XElement xml, string attributeName)
        {
            XAttribute att = xml.Attribute(attributeName);
            if (att != null)
            {
                return att.Value;
            }
            return null;
        }
    }
}
