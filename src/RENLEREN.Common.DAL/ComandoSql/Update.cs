/*
 * Builds an UPDATE statement for one table from a collection of column assignments and a
 * WhereCollection, with an optional RETURNING list. The table, columns and filters are set by the
 * caller, and ToString produces the final SQL text, e.g. "UPDATE s.t SET a=1, b='x' WHERE ...
 * RETURNING id".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RENLEREN.Common.DAL.ComandoSql
{
    public class Update
    {
        public string Schema { get; set; }
        public string Tabela { get; set; }
        public ParameterDefinitionCollection Colunas { get; set; }
        public WhereCollection Where { get; set; }

        private List<String> outputColumns;

        /// <summary>
        /// Created the first time it is read, so callers can add to it without setting it first.
        /// </summary>
        public List<string> OutputColumns {
            get {
                if (outputColumns == null)
                {
                    outputColumns = new List<string>();
                }
                return outputColumns;
            }
        }

        /// <summary>
        /// The other constructors chain here, so Colunas and Where are not null after construction.
        /// </summary>
        public Update()
        {
            Colunas = new ParameterDefinitionCollection();
            Where = new WhereCollection();
        }

        public Update(string tabela)
            : this()
        {
            Tabela = tabela;
        }

        public Update(string schema, string tabela)
            : this()
        {
            Schema = schema;
            Tabela = tabela;
        }

        public override string ToString()
        {
            // Schema is prefixed only when it is not empty.
            string tabela = string.IsNullOrEmpty(Schema) ? Tabela : Schema + "." + Tabela;
            var colunas = new StringBuilder();

            foreach (var item in this.Colunas)
            {
                // The value is chosen in this order: special function value, then parameter mark,
                // then explicit text, and finally the converted Valor.
                string valor = item.SpecialValueSpecified ? Helper.RetornaValorEspecial(item.SpecialValue) :
                                 item.MarkSpecified ? item.Parameter :
                                 item.ExplicitlyValueSpecified ? item.ExplicitValue :
                                 DAL.BancoDados.Cast.ToDbValue(item.Valor, item.TipoSql);

                if (colunas.Length == 0)
                {
                    colunas.AppendFormat("{0}={1}", item.Nome, valor);
                }
                else
                {
                    colunas.AppendFormat(", {0}={1}", item.Nome, valor);
                }
            }

            var where = string.Empty;

            // The WHERE clause is added only when there is at least one entry. With none, the
            // update applies to every row.
            if (this.Where.Count > 0)
            {
                where = " WHERE " + this.Where.ToString();
            }

            return "UPDATE " + tabela + " SET " + colunas.ToString() + @where + (OutputColumns.Count > 0 ? " RETURNING " + String.Join(",", OutputColumns) : "");
        }
    }
}
