/*
 * Joins entries' ToString output one per line, first forcing the first entry's LogicalOperator to
 * Nunhum, a change that persists on that entry.
 */
using System.Text;
using System.Collections.Generic;

namespace RENLEREN.Common.DAL.ComandoSql
{
	public static class WhereHelper
	{
		internal static string FormatWhere(IEnumerable<IWhereEntry> whereEntries)
		{
			var whereBuilder = new StringBuilder();
			var count = 0;
			foreach (var item in whereEntries)
			{
				if (count == 0)
					item.LogicalOperator = OperadorLogico.Nunhum;

				whereBuilder.AppendLine(item.ToString());
				count++;
			}
			return whereBuilder.ToString();
		}
	}
}
