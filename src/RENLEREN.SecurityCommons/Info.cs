/*
 * Reads this assembly's version by reflection; the request and token classes default their Version
 * to it.
 */
using System;

namespace RENLEREN.SecurityCommons
{
    public static class SecurityCommonsInfo
    {
        public static Version AssemblyVersion
        {
            get
            {
                return typeof(SecurityCommonsInfo).Assembly.GetName().Version;
            }
        }
    }
}
