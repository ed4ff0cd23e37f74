/*
 * Describes one join from a left Select to a right Select, plus its ON column pairs, and renders
 * the JOIN text with aliases. The right Select is owned by the join: the parent Select reaches it
 * through Select() to collect columns, nested joins and WHERE entries. JoinOn holds a single pair
 * of columns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Helpers = RENLEREN.Common.Helpers;

namespace RENLEREN.Common.DAL.ComandoSql
{ 
    /// <summary>
    /// Instances are created only through Select.Join or Select.LeftJoin via the internal
    /// constructor. The left side is the parent Select itself, not a copy.
    /// </summary>
    public class SelectJoin<TLTable, TRTable> : ISelectJoin
    {
        ISelect ISelectJoin.Select()
        {
            return Select();
        }

        ISelect ISelectJoin.Select(string alias)
        {
            return Select(alias);
        }

        ISelect ISelectJoin.Select(string alias, bool selectAllColumns)
        {
            return Select(alias, selectAllColumns);
        }

        private Select<TLTable> _left;
        private Select<TRTable> _right;
        private SelectJoinTypes _joinType;

        public Select<TLTable> From()
        {
            return _left;
        }

        public Select<TRTable> Select()
        {
            return _right;
        }

        public Select<TRTable> Select(string alias)
        {
            return Select(alias, false);
        }

        /// <summary>
        /// Sets FromAlias directly rather than through SetAlias, so the right side's
        /// WhereCollection keeps the alias it was built with. When selectAllColumns is true, the
        /// right side's column list is replaced with every column of its enum.
        /// </summary>
        public Select<TRTable> Select(string alias, bool selectAllColumns)
        {
            _right.FromAlias = alias;

            if (selectAllColumns)
                _right.AddAllColumns();

            return _right;
        }

        private List<JoinOn<TLTable, TRTable>> on = new List<JoinOn<TLTable, TRTable>>();

        internal SelectJoin(SelectJoinTypes joinType, Select<TLTable> left, Select<TRTable> right)
        {
            _joinType = joinType;
            _left = left;
            _right = right;
        }

        public SelectJoin<TLTable, TRTable> AddOn(TLTable leftColumn, TRTable rightColumn)
        {
            on.Add(new JoinOn<TLTable, TRTable>(leftColumn, rightColumn));
            return this;
        }

        /// <summary>
        /// Renders e.g. "INNER JOIN Pedido  AS p" followed by "ON c.Id = p.ClienteId" and "AND ..."
        /// lines. The join type prints as its enum name, and each side is qualified by its alias
        /// or, if none, its type name.
        /// </summary>
        public override string ToString()
        {
            var sWriter = new StringBuilder();

            string leftAlias = string.IsNullOrEmpty(_left.FromAlias) ? _left.From : _left.FromAlias;
            string rightAlias = string.IsNullOrEmpty(_right.FromAlias) ? _right.From : _right.FromAlias;

            string joinColumn;

            string joinLine = string.Format("{0} JOIN {1} ", _joinType, _right.From);
            joinLine = joinLine + (!string.IsNullOrEmpty(_right.FromAlias) ? " AS " + _right.FromAlias : "");
            sWriter.AppendLine(joinLine);

            int conNum = 0;

            foreach (var o in on)
            {
                // The first pair opens with ON and later pairs with AND. With no pairs, only the
                // JOIN line is written.
                joinColumn = conNum > 0 ? "AND " : "ON ";
                joinColumn += string.Format("{0}.{1} = {2}.{3}", leftAlias, o.LeftColumn, rightAlias, o.RightColumn);
                conNum++;

                sWriter.AppendLine(joinColumn);
            }

            return sWriter.ToString();
        }
    }

    /// <summary>
    /// Keeps the two table names from the generic type names. Its own ToString uses those names
    /// rather than aliases, and SelectJoin does not call it.
    /// </summary>
    public class JoinOn<TLTable, TRTable>
    {
        public string LeftTable { get; private set; }
        public string RightTable { get; private set; }
        public TLTable LeftColumn { get; set; }
        public TRTable RightColumn { get; set; }

        public JoinOn(TLTable leftColumn, TRTable rightColumn)
        {
            LeftTable = typeof(TLTable).Name;
            RightTable = typeof(TRTable).Name;
            LeftColumn = leftColumn;
            RightColumn = rightColumn;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1} = {2}.{3}", LeftTable, LeftColumn, RightTable, RightColumn);
        }
    }
}
