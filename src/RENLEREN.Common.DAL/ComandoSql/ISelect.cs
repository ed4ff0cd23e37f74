/*
 * Contract for a SELECT description exposing its source table and alias, where entries, joins and
 * the list of selected columns.
 */
using System.Collections.Generic;

namespace RENLEREN.Common.DAL.ComandoSql
{
	public interface ISelect
	{
		string From { get; }

		string FromAlias { get; set; }

		/// <summary>
		/// Clausulas Where no formato objeto
		/// </summary>
		IList<IWhereEntry> WhereEntries { get; }

		bool UseColumnNamesAlias { get; set; }

		IList<ISelectJoin> Joins { get; }

		List<string> GetSelectedColumns();
	}
}
