/*
 * Builds a SELECT statement for one table, whose columns are the values of an enum. The enum's
 * type name is the table name. Joins hold a child Select for the joined table, so column lists,
 * JOIN lines and WHERE entries are gathered recursively through the whole join tree when ToString
 * runs. Calls can be chained in any order before ToString, but at least one column must be
 * selected somewhere in the tree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RENLEREN.Common.DAL.ComandoSql
{
    /// <summary>
    /// TTable is expected to be an enum: AddAllColumns casts Enum.GetValues to TTable[], and column
    /// and table names come from ToString and the type's Name.
    /// </summary>
    public class Select<TTable> : ISelect
    {
        public string From { get; private set; }
        public string FromAlias { get; set; }
        private List<ISelectJoin> _joins = new List<ISelectJoin>();

        public IList<ISelectJoin> Joins { get { return _joins; } }

        public IList<IWhereEntry> WhereEntries { get { return Where; } }

        /// <summary>
        /// Holds TTable values. ToString qualifies each one with this table's alias.
        /// </summary>
        private List<object> orderby = new List<object>();

        public List<TTable> Columns { get; private set; } = new List<TTable>();
        /// <summary>
        /// When true and an alias is set, each column is output as "alias.col AS alias_col", which
        /// keeps same-named columns from different joined tables apart. Joins copy the flag when
        /// they are created.
        /// </summary>
        public bool UseColumnNamesAlias { get; set; }

        public Select()
        {
            From = typeof(TTable).Name;
            // FromAlias is not set yet here, so the WhereCollection is keyed by the type name.
            Where = new WhereCollection<TTable>(string.IsNullOrEmpty(FromAlias) ? From : FromAlias);
        }

        public Select(string alias)
        {
            From = typeof(TTable).Name;
            FromAlias = alias;
            // The WhereCollection gets the alias as given. SetAlias rebuilds it if the alias
            // changes later.
            Where = new WhereCollection<TTable>(alias);
        }

        public SelectJoin<TTable, TJoin> Join<TJoin>()
        {
            return Join<TJoin>(string.Empty);
        }

        public SelectJoin<TTable, TJoin> Join<TJoin>(string alias)
        {
            // The child Select uses the alias passed in. With string.Empty it is qualified by its
            // type name.
            var rSel = new Select<TJoin>(alias) { UseColumnNamesAlias = this.UseColumnNamesAlias };
            var rJoin = new SelectJoin<TTable, TJoin>(SelectJoinTypes.INNER, this, rSel);
            AddJoin(rJoin);

            return rJoin;
        }

        /// <summary>
        /// Callback form. It configures the join, for example with AddOn, and returns this Select
        /// instead of the join, so chaining continues on the parent.
        /// </summary>
        public Select<TTable> Join<TJoin>(Action<SelectJoin<TTable, TJoin>> callBack)
        {
            var j = Join<TJoin>();

            if (callBack != null)
                callBack(j);

            return this;
        }

        // Left Joins

        public SelectJoin<TTable, TJoin> LeftJoin<TJoin>()
        {
            return LeftJoin<TJoin>(string.Empty);
        }

        public SelectJoin<TTable, TJoin> LeftJoin<TJoin>(string alias)
        {
            var rSel = new Select<TJoin>(alias) { UseColumnNamesAlias = this.UseColumnNamesAlias };
            var rJoin = new SelectJoin<TTable, TJoin>(SelectJoinTypes.LEFT, this, rSel);
            AddJoin(rJoin);

            return rJoin;
        }

        public Select<TTable> LeftJoin<TJoin>(Action<SelectJoin<TTable, TJoin>> callBack)
        {
            var j = LeftJoin<TJoin>();

            if (callBack != null)
                callBack(j);

            return this;
        }

        public Select<TTable> AddJoin(params ISelectJoin[] join)
        {
            _joins.AddRange(join);
            return this;
        }

        /// <summary>
        /// Assembles the query as SELECT columns, FROM table [alias], the JOIN lines from the whole
        /// tree, WHERE, then ORDER BY. It throws if neither this table nor any joined table
        /// selected a column.
        /// </summary>
        public override string ToString()
        {
            var selectedColumns = GetSelectedColumns();
            if (selectedColumns.Count == 0)
                throw new InvalidOperationException("Nenhuma coluna foi selecionada. Utilize o método 'AddColumn' ou AddAllColumns.");

            var finalSelect = "SELECT " + string.Join("\r\n, ", selectedColumns);
            finalSelect = finalSelect + "\r\nFROM " + From;
            finalSelect += (!string.IsNullOrEmpty(FromAlias) ? " " + FromAlias : "");
            finalSelect += "\r\n";

            if (_joins.Count > 0)
            {
                finalSelect += GetJoin(this);
            }

            var wheres = new List<IWhereEntry>();

            // Where entries come from this Select and, recursively, from every joined Select. The
            // same entry object is included only once.
            GetWhere(wheres, this);

            if (wheres.Count > 0)
                finalSelect = finalSelect + "WHERE " + WhereHelper.FormatWhere(wheres);

            // ORDER BY columns are always qualified with this table's alias, e.g. "ORDER BY
            // c.Name,c.Id". The trailing comma is trimmed afterwards.
            var defAlias = (!string.IsNullOrEmpty(FromAlias) ? FromAlias : From);

            if (orderby.Count > 0)
            {
                finalSelect += " ORDER BY ";

                foreach (var o in orderby)
                {
                    finalSelect += string.Format("{0}.{1},", defAlias, o);
                }

                finalSelect = finalSelect.TrimEnd(',');
            }

            return finalSelect;
        }

        /// <summary>
        /// Depth-first walk: first this select's entries, then each join's right-hand select, in
        /// the order the joins were added.
        /// </summary>
        void GetWhere(List<IWhereEntry> whereOut, ISelect sel)
        {
            foreach (var w in sel.WhereEntries)
            {
                if (!whereOut.Contains(w))
                    whereOut.Add(w);
            }

            foreach (var j in sel.Joins)
                GetWhere(whereOut, j.Select());
        }

        List<string> ISelect.GetSelectedColumns() { return GetSelectedColumns(); }

        internal List<string> GetSelectedColumns()
        {
            var columns = new List<string>();
            string[] selArray;

            if (Columns.Count >= 0)
                selArray = Columns.Select(x => x.ToString()).Distinct().ToArray();
            else
                selArray = new string[0];

            var defAlias = string.IsNullOrEmpty(FromAlias) ? From : FromAlias;

            if (UseColumnNamesAlias && !string.IsNullOrEmpty(FromAlias))
            {
                foreach (var c in selArray)
                    columns.Add(defAlias + "." + c + " AS " + defAlias + "_" + c);
            }
            else
            {
                foreach (var c in selArray)
                    columns.Add(defAlias + "." + c);
            }

            // se existem colunas, de tabelas realizando join, adiciona no select
            foreach (var j in _joins)
            {
                var subSel = j.Select();
                columns.AddRange(subSel.GetSelectedColumns());
            }

            return columns;
        }

        /// <summary>
        /// Each join's ON text is followed right away by the joins of its right-hand select, so
        /// nested joins come out after their parent.
        /// </summary>
        private string GetJoin(ISelect select)
        {
            StringBuilder sWriter = new StringBuilder();
            foreach (var j in select.Joins)
            {
                sWriter.Append(j.ToString());
                sWriter.Append(GetJoin(j.Select()));
            }

            return sWriter.ToString();
        }

        public Select<TTable> AddColumn(TTable column)
        {
            Columns.Add(column);
            return this;
        }

        public Select<TTable> AddColumns(IEnumerable<TTable> columns)
        {
            // Columns already present, and duplicates within the input, are skipped because Except
            // works as a set difference.
            var colFiltered = columns.Except(Columns);
            this.Columns.AddRange(colFiltered);

            return this;
        }

        public Select<TTable> AddAllColumns()
        {
            // Clears first, so any columns chosen earlier are replaced by the full enum in
            // declaration order.
            Columns.Clear();
            Columns.AddRange((TTable[])Enum.GetValues(typeof(TTable)));

            return this;
        }

        /// <summary>
        /// The WhereCollection is built with the alias, so it is recreated under the new alias.
        /// Existing groups and entries are copied across so no filters are lost.
        /// </summary>
        public Select<TTable> SetAlias(string alias)
        {
            FromAlias = alias;
            var wheres = Where;
            Where = new WhereCollection<TTable>(alias) { Groups = wheres.Groups };
            foreach (var where in wheres)
                Where.Add(where);

            return this;
        }

        public Select<TTable> OrderBy(TTable column)
        {
            orderby.Add(column);

            return this;
        }

        public WhereCollection<TTable> Where { get; private set; }

        /// <summary>
        /// Shortcut for an equality filter joined with AND.
        /// </summary>
        public Select<TTable> AddWhere(TTable column, DbType columnType, object value)
        {
            Where.Add(column, columnType, OperadorRelacional.Igual, value, OperadorLogico.AND);

            return this;
        }
    }
}
