/*
 * Keeps an ordered list of where entries built through fluent Add, AddBetween and AddLiteral calls
 * that return the collection for chaining. Add, Insert and the indexer setter each set the entry's
 * From to the table name given at construction, or null without one. ToString passes the entries
 * to WhereHelper.FormatWhere, one line per entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENLEREN.Common.DAL.ComandoSql
{
	public class WhereCollection<TColumn> : IList<IWhereEntry>, IWhereCollection<TColumn>
	{
		/// <summary>
		/// Backing store; all IList and ICollection members, public and explicit, read and write
		/// this one list.
		/// </summary>
		private List<IWhereEntry> whereList = new List<IWhereEntry>();

		/// <summary>
		/// Table name stamped onto each entry's From; it overwrites whatever From the entry already
		/// had.
		/// </summary>
		private string _from;
		protected OperadorLogico OperadorLogico { get; set; }

		private List<WhereCollection<IWhereEntry>> groups = new List<WhereCollection<IWhereEntry>>();
		public List<WhereCollection<IWhereEntry>> Groups
		{
			get { return groups; }
			set { groups = value; }
		}

		public WhereCollection()
		{
		}

		public WhereCollection(string from)
			: this()
		{
			_from = from;
		}

		public IWhereCollection<TColumn> Add(TColumn column, System.Data.DbType dbType, OperadorRelacional relationalOperator, object value)
		{
			// Without a connector the entry gets Nunhum, the value FormatWhere also forces onto
			// the first entry.
			return this.Add(column, dbType, relationalOperator, value, OperadorLogico.Nunhum);
		}

		public IWhereCollection<TColumn> Add(TColumn column, System.Data.DbType dbType, OperadorRelacional relationalOperator, object value, OperadorLogico logicalOperator)
		{
			// Single-value conditions keep the value in Value1 and leave Value2 unset.
			var where = new Where<TColumn>() { Column = column, SqlDataType = dbType, RelationalOperator = relationalOperator, Value1 = value, LogicalOperator = logicalOperator };
			this.Add(where);

			return this;
		}

		/// <summary>
		/// Monta a clausula WHERE BETWEEN usada no SQL.
		/// </summary>
		public IWhereCollection<TColumn> AddBetween(TColumn column, System.Data.DbType columnType, object value1, object value2)
		{
			return AddBetween(column, columnType, value1, value2, OperadorLogico.Nunhum);
		}

		/// <summary>
		/// Monta a clausula WHERE BETWEEN usada no SQL.
		/// </summary>
		public IWhereCollection<TColumn> AddBetween(TColumn column, System.Data.DbType columnType, object value1, object value2, OperadorLogico logicalOperator)
		{
			// The operator is always Entre here, with both bounds passed in order as value1 then
			// value2.
			IWhereEntry where = new Where<TColumn>(column, columnType, OperadorRelacional.Entre, value1, value2, logicalOperator);
			this.Add(where);

			return this;
		}

		public IWhereCollection<TColumn> AddLiteral(string literalWhere)
		{
			this.AddLiteral(literalWhere, OperadorLogico.Nunhum);
			return this;
		}
		/// <summary>
		/// Insere uma clausula Where com string literal
		/// </summary>
		/// <param name="literalWhere">A Clausula WHERE no formato string</param>
		public IWhereCollection<TColumn> AddLiteral(string literalWhere, OperadorLogico logicalOperator)
		{
			IWhereEntry where;
			// A literal that starts the list drops the requested connector, so AddLiteral("a",
			// AND) on an empty collection stores Nunhum; later literals keep theirs.
			if (this.Count == 0)
				where = new Where<TColumn>(literalWhere, OperadorLogico.Nunhum);
			else
				where = new Where<TColumn>(literalWhere, logicalOperator);

			this.Add(where);
			return this;
		}

		public override string ToString()
		{
			// Formatting writes Nunhum into the first entry's LogicalOperator, so calling ToString
			// changes that entry's state.
			return WhereHelper.FormatWhere(this);
		}

		#region IList<IWhereEntry> Members

		public int IndexOf(IWhereEntry item)
		{
			return whereList.IndexOf(item);
		}

		public void Insert(int index, IWhereEntry item)
		{
			// Inserting at index 0 does not reset the old first entry's connector; only formatting
			// does that.
			item.From = _from;
			whereList.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			// Removing an entry leaves the others' connectors as they are, so the new first one
			// may still hold AND or OR until formatted.
			whereList.RemoveAt(index);
		}

		public IWhereEntry this[int index]
		{
			get { return whereList[index]; }
			set { value.From = _from; whereList[index] = value; }
		}

		#endregion

		#region ICollection<IWhereEntry> Members

		public void Add(IWhereEntry item)
		{
			item.From = _from;
			whereList.Add(item);
		}

		public void Clear()
		{
			whereList.Clear();
		}

		public bool Contains(IWhereEntry item)
		{
			return whereList.Contains(item);
		}

		public void CopyTo(IWhereEntry[] array, int arrayIndex)
		{
			whereList.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return whereList.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(IWhereEntry item)
		{
			return whereList.Remove(item);
		}

		public IEnumerator<IWhereEntry> GetEnumerator()
		{
			return whereList.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return whereList.GetEnumerator();
		}

		#endregion

		#region ICollection<IWhereEntry> Members

		/// <summary>
		/// Explicit interface members repeat the public ones, so callers through ICollection get
		/// the same From stamping.
		/// </summary>
		void ICollection<IWhereEntry>.Add(IWhereEntry item)
		{
			item.From = _from;
			whereList.Add(item);
		}

		void ICollection<IWhereEntry>.Clear()
		{
			whereList.Clear();
		}

		bool ICollection<IWhereEntry>.Contains(IWhereEntry item)
		{
			return whereList.Contains(item);
		}

		void ICollection<IWhereEntry>.CopyTo(IWhereEntry[] array, int arrayIndex)
		{
			whereList.CopyTo(array, arrayIndex);
		}

		int ICollection<IWhereEntry>.Count
		{
			get { return whereList.Count; }
		}

		bool ICollection<IWhereEntry>.IsReadOnly
		{
			get { return false; }
		}

		bool ICollection<IWhereEntry>.Remove(IWhereEntry item)
		{
			return whereList.Remove(item);
		}

		#endregion

		#region IEnumerable<IWhereEntry> Members

		IEnumerator<IWhereEntry> IEnumerable<IWhereEntry>.GetEnumerator()
		{
			return whereList.GetEnumerator();
		}

		#endregion
	}

	/// <summary>
	/// Armazena uma lista de clausulas WHERE
	/// </summary>
	public class WhereCollection : WhereCollection<string>
	{
		public WhereCollection()
			: base()
		{
		}
	}
}
