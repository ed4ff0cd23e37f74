/*
 * One where condition: column, one or two values, operators, type, literal text and source;
 * LogicalOperator and From stay writable.
 */
using System.Data;

namespace RENLEREN.Common.DAL.ComandoSql
{
	public interface IWhereEntry
	{
		object Value1 { get; }
		object Value2 { get; }
		string Column { get; }
		OperadorRelacional RelationalOperator { get; }
		OperadorLogico LogicalOperator { get; set; }
		DbType SqlDataType { get; }
		string SqlLiteralDataType { get; }
		string LiteralWhere { get; }
		string From { get; set; }
	}

	
}
