/*
 * Builds INSERT statement text. Insert holds the target table and an ordered
 * ParameterDefinitionCollection; ToString walks the columns in order and picks each value's SQL
 * text from a special value, a parameter marker, raw explicit text or, failing those,
 * Cast.ToDbValue on Valor. A RETURNING clause is appended only when output column names were
 * added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static RENLEREN.Common.Types.DataBase;

namespace RENLEREN.Common.DAL.ComandoSql
{
    public class Enums
    {
        public enum LogicOperator
        {
            AND,
            OR,
            Nothing
        };

        public enum RalationalOperator
        {
            Equal,
            NotEqualTo,
            GreatherThan,
            LessThan,
            GreatherThanOrEqualTo,
            LessThanOrEqualTo,
            In,
            NotIn
        }
    }

    public class Insert
    {
        public string Schema { get; set; }
        public string Tabela { get; set; }
        public ParameterDefinitionCollection Colunas { get; set; }

        private List<string> outputColumns;
        /// <summary>
        /// Created lazily so ToString can test Count without a null check; there is no setter, so
        /// callers add names to the returned list.
        /// </summary>
        public List<string> OutputColumns
        {
            get
            {
                if (outputColumns == null)
                {
                    outputColumns = new List<string>();
                }

                return outputColumns;
            }
        }

        public Insert()
        {
            Colunas = new ParameterDefinitionCollection();
        }

        public Insert(string pTabela) : this()
        {
            Tabela = pTabela;
        }

        public Insert(string pSchema, string pTabela) : this()
        {
            Schema = pSchema;
            Tabela = pTabela;
        }

        public override string ToString()
        {
            // With Schema "vendas" and Tabela "pedido" this gives "vendas.pedido"; a null or empty
            // Schema leaves the bare table name.
            var tabela = !string.IsNullOrEmpty(Schema)
                ? Schema + "." + Tabela
                : Tabela;

            var listaDeColunas = new List<string>();
            var listaDeValores = new List<string>();

            foreach (var param in Colunas)
            {
                listaDeColunas.Add(param.Nome);

                // Checked in this order, so a definition with both a special value and a parameter
                // marker emits only the special value.
                if (param.SpecialValueSpecified)
                {
                    listaDeValores.Add(Helper.RetornaValorEspecial(param.SpecialValue));
                }
                else if (param.MarkSpecified)
                {
                    listaDeValores.Add(param.Parameter);
                }
                else if (param.ExplicitlyValueSpecified)
                {
                    listaDeValores.Add(param.ExplicitValue);
                }
                else
                {
                    // Fallback literal formatting: DbType.String with "O'Neil" and Tamanho 0 gives
                    // 'O''Neil', a null Valor gives null, and a non-null value of an unhandled
                    // DbType throws unless it is an IPAddress.
                    listaDeValores.Add(RENLEREN.Common.DAL.BancoDados.Cast.ToDbValue(param.Valor, param.TipoSql, param.Tamanho));
                }
            }

            // Both lists grew in the same loop, so position i in each belongs to the same
            // definition, e.g. INSERT INTO vendas.pedido (id, nome) VALUES (1, 'a') RETURNING id.
            var query = new System.Text.StringBuilder();
            query.Append("INSERT INTO ");
            query.Append(tabela + " (");
            query.Append(String.Join(", ", listaDeColunas));
            query.Append(") VALUES (");
            query.Append(String.Join(", ", listaDeValores));
            query.Append(")");
            if (OutputColumns.Count > 0)
            {
                query.Append(" RETURNING ");
                query.Append(string.Join(", ", OutputColumns.ToArray()));
            }

            return query.ToString();
        }
    }

    /// <summary>
    /// One column of the INSERT; the three Specified properties decide which of its value sources
    /// is emitted.
    /// </summary>
    public class ParameterDefinition
    {
        public string Nome { get; set; }
        public DbType TipoSql { get; set; }
        public object Valor { get; set; }
        public int Tamanho { get; set; }
        public string Parameter { get; set; }
        public string ExplicitValue { get; set; }


        private FunctionValues specialValue;
        /// <summary>
        /// True whenever SpecialValue differs from default(FunctionValues), so that default value
        /// itself can never be selected as a special value.
        /// </summary>
        public bool SpecialValueSpecified => SpecialValue != default(FunctionValues);
        /// <summary>
        /// An empty string counts the same as null here, falling through to the next value source.
        /// </summary>
        public bool MarkSpecified => !string.IsNullOrEmpty(Parameter);
        public bool ExplicitlyValueSpecified => !string.IsNullOrEmpty(ExplicitValue);

        public FunctionValues SpecialValue
        {
            get => specialValue;
            set => specialValue = value;
        }

        public ParameterDefinition()
        {
        }
    }

    /// <summary>
    /// Ordered list of column definitions; insertion order becomes column order in the INSERT,
    /// duplicates are not checked, and the AddWith methods return this so calls can be chained.
    /// </summary>
    public class ParameterDefinitionCollection : IList<ParameterDefinition>
    {
        /// <summary>
        /// Chosen only when the argument is statically typed FunctionValues; one passed as object
        /// goes to the object overload and ends up as a plain Valor.
        /// </summary>
        public ParameterDefinitionCollection AddWithValue(string pNome, DbType pTipoSql, FunctionValues pValor)
        {
            Add(new ParameterDefinition()
            {
                Nome = pNome,
                TipoSql = pTipoSql,
                SpecialValue = pValor
            });

            return this;
        }

        /// <summary>
        /// Tamanho 0 means Cast.ToDbVarchar applies no truncation.
        /// </summary>
        public ParameterDefinitionCollection AddWithValue(string pNome, DbType pTipoSql, object pValor)
        {
            return AddWithValue(pNome, pTipoSql, pValor, 0);
        }

        public ParameterDefinitionCollection AddWithValue(string pNome, DbType pTipoSql, object pValor, int pTamanho)
        {
            Add(new ParameterDefinition()
            {
                Nome = pNome,
                TipoSql = pTipoSql,
                Valor = pValor,
                Tamanho = pTamanho
            });

            return this;
        }

        public ParameterDefinitionCollection AddWithParam(string columnName, string parameter)
        {
            Add(new ParameterDefinition()
            {
                Nome = columnName,
                Parameter = parameter
            });

            return this;
        }

        /// <summary>
        /// The text is emitted raw with no quoting or escaping, e.g. now().
        /// </summary>
        public ParameterDefinitionCollection AddWithExplicitlyValue(string pNome, string explicitlyValue)
        {
            Add(new ParameterDefinition()
            {
                Nome = pNome,
                ExplicitValue = explicitlyValue
            });

            return this;
        }

        #region ParameterDefinition List

        /// <summary>
        /// Backing store; every IList member below delegates straight to it.
        /// </summary>
        private List<ParameterDefinition> paramList = new List<ParameterDefinition>();

        #region IList<ParameterDefinition> Members

        public int IndexOf(ParameterDefinition item)
        {
            return paramList.IndexOf(item);
        }

        public void Insert(int index, ParameterDefinition item)
        {
            paramList.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            paramList.RemoveAt(index);
        }

        public ParameterDefinition this[int index]
        {
            get { return paramList[index]; }
            set { paramList[index] = value; }
        }

        #endregion

        #region ICollection<ParameterDefinition> Members

        public void Add(ParameterDefinition item)
        {
            paramList.Add(item);
        }

        public void Clear()
        {
            paramList.Clear();
        }

        public bool Contains(ParameterDefinition item)
        {
            return paramList.Contains(item);
        }

        public void CopyTo(ParameterDefinition[] array, int arrayIndex)
        {
            paramList.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return paramList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(ParameterDefinition item)
        {
            return paramList.Remove(item);
        }

        #endregion

        #region IEnumerable<ParameterDefinition> Members

        public System.Collections.Generic.IEnumerator<ParameterDefinition> GetEnumerator()
        {
            return paramList.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return paramList.GetEnumerator();
        }

        #endregion

        #endregion
    }
}
