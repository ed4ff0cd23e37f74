/*
 * Converts between DotNetDataProvider members and dotted provider names: GetName swaps underscores
 * for dots. SetProvider parses a name back, after GetCorrectName rewrites one display name to the
 * dotted name of Devart_Data_PostgreSql.
 */
using System;
using RENLEREN.Common.Enums;

namespace RENLEREN.Common
{
    public static class ProviderExtension
    {
        public static DotNetDataProvider SetProvider(this DotNetDataProvider pProvider, string pProviderName)
        {
            try
            {
                // The parse ignores case, and its result is returned. pProvider is passed by
                // value, so callers must use the return value. Any failure is rethrown as a plain
                // Exception naming the input.
                pProvider = (DotNetDataProvider)Enum.Parse(typeof(DotNetDataProvider), GetCorrectName(pProvider, pProviderName).Replace(".", "_"), true);
                return pProvider;
            }
            catch (Exception)
            {
                throw new Exception(String.Format("Nome do provider \"{0}\" não encontrado.", pProviderName));
            }
        }

        public static string GetName(this DotNetDataProvider pProvider)
        {
            return pProvider.ToString().Replace("_", ".");
        }

        public static string GetCorrectName(this DotNetDataProvider pProvider, string pProviderName)
        {
            if (pProviderName != null && pProviderName.Equals("dotConnect for PostgreSQL", StringComparison.InvariantCultureIgnoreCase))
            {
                pProviderName = DotNetDataProvider.Devart_Data_PostgreSql.GetName();
            }
            return pProviderName;
        }
    }
}
