using System.Data;

namespace RENLEREN.Common.DAL.ComandoSql
{
	/// <summary>
	/// Classe que representa uma cláusula Where.
	/// </summary>
	public class Where : Where<string>
	{
		/// <summary>
		/// Uses plain string column names. Every constructor only forwards to Where&lt;string&gt;.
		/// </summary>
		public Where()
			: base()
		{
		}

		public Where(string literalWhere, OperadorLogico logicalOperator)
			: base(literalWhere, logicalOperator)
		{
		}

		/// <summary>
		/// Gera a clausula where no formato oficial.
		/// </summary>
		public Where(string columnName, DbType dbType, OperadorRelacional relationalOperator, object value)
			: base(columnName, dbType, relationalOperator, value)
		{
			;
		}

		public Where(string columnName, DbType dbType, OperadorRelacional relationalOperator, object value, OperadorLogico logicalOperator)
			: base(columnName, dbType, relationalOperator, value, logicalOperator)
		{
			;
		}

		/// <summary>
		/// Gera a cláusula where para o operador Entre(BETWEEN) onde inseri os dois valores passados como parametro
		/// </summary>
		public Where(string columnName, DbType dbType, OperadorRelacional relationalOperator, object value1, object value2, OperadorLogico logicalOperator)
			: base(columnName, dbType, relationalOperator, value1, value2, logicalOperator)
		{
			;
		}
	}
}
