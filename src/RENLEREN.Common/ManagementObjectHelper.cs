/*
 * Runs WMI SELECT * queries against the class named by an Enums.Win32Object value, returning
 * either the first match or all matches with an optional WHERE filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace RENLEREN.Common
{
    public class ManagementObjectHelper
    {
        public static ManagementObject GetObject(Enums.Win32Object objectType)
        {
            // Returns null when the query yields no objects.
            return new ManagementObjectSearcher("SELECT * FROM " + objectType).Get().OfType<ManagementObject>().Select(x => x).FirstOrDefault();
        }

        public static IEnumerable<ManagementObject> GetObjects(Enums.Win32Object objectType, string where = null)
        {
            string query = "SELECT * FROM " + objectType;
            // The where text is appended verbatim; null or empty leaves out the WHERE clause.
            if (!String.IsNullOrEmpty(where))
                query += " WHERE " + where;

            return new ManagementObjectSearcher(query).Get().OfType<ManagementObject>().Select(x => x);
        }
    }
}
