/*
 * Collects enum values of T as a set of chosen columns and turns them into SQL select-list text.
 * An empty collection means every name defined by T; otherwise only the added items are used. Each
 * column is written as "alias.column AS prefixcolumn", in lower case, with items joined by commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENLEREN.Common.Types.Enums;

namespace RENLEREN.Common.Types
{
    public class ColumnEnumCollection<T> : List<T> where T : struct
    {
        public bool Load { get; set; }

        public string ColumnPrefix { get; set; }

        public string TableAlias { get; set; }

        /// <summary>
        /// Retorna todas as colunas disponíveis de um EnumColumns
        /// </summary>
        /// <returns>Array com todos os campos</returns>
        public string[] GetAllColumns()
        {
            // Enum.GetNames throws ArgumentException when T is a struct that is not an enum, so T
            // must be an enum type.
            return Enum.GetNames(typeof(T));
        }

        public string[] GetColumns()
        {
            // An empty collection falls back to all of T's names, so "nothing chosen" selects
            // every column.
            if (this.Count > 0)
                return this.Select(item => item.ToString()).ToArray();
            else
                return GetAllColumns();
        }

        public override string ToString()
        {
            string columns = "";
            // For items A and B this builds "a,b," and the trailing comma is trimmed below; an
            // empty collection yields "".
            foreach (T item in this)
                columns += item.ToString().ToLower() + ",";

            return columns.TrimEnd(new char[] { ',' });
        }

        public string CreateSelectClausule()
        {
            string result = "";
            foreach (string item in this.GetColumns())
                result += CreateSelectClausule(item);

            return result.TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// Example: with TableAlias "c", ColumnPrefix "cli_" and fieldName "Nome", this returns
        /// "c.nome AS cli_nome,". Without an alias, T's type name in lower case is used as the
        /// qualifier. The trailing comma is trimmed by the parameterless overload.
        /// </summary>
        public string CreateSelectClausule(string fieldName)
        {
            string result = "";

            if (String.IsNullOrEmpty(TableAlias))
                result = String.Format("{0}.{1} AS {2},", typeof(T).Name.ToLower(), fieldName.ToLower(), (ColumnPrefix + fieldName).ToLower());
            else
                result = String.Format("{0}.{1} AS {2},", TableAlias, fieldName.ToLower(), (ColumnPrefix + fieldName).ToLower());

            return result;
        }

        /// <summary>
        /// Adiciona um item se ele não existir
        /// </summary>
        /// <param name="item">Item</param>
        public new void Add(T item)
        {
            // Skips duplicates. Because this hides List<T>.Add with new, only calls made through
            // this type are filtered; calls through a List<T> reference or AddRange are not.
            if (!this.Contains(item))
                base.Add(item);
        }
    }
}
