using System.Data;

namespace RENLEREN.Common.DAL.ComandoSql
{
	/// <summary>
	/// Define INTERFACE para coleções de clausulas WHERE.
	/// </summary>
	public interface IWhereCollection<TColumn>
	{
		/// <summary>
		/// Adiciona uma clausula where.
		/// </summary>
		/// <param name="relationalOperator">Operador Relacional.</param>
		IWhereCollection<TColumn> Add(TColumn column, DbType dbType, OperadorRelacional relationalOperator, object value);

		/// <summary>
		/// Adiciona uma clausula where.
		/// </summary>
		/// <param name="relationalOperator">Operador Relacional.</param>
		/// <param name="logicalOperator">Operador Lógico.</param>
		IWhereCollection<TColumn> Add(TColumn column, DbType dbType, OperadorRelacional relationalOperator, object value, OperadorLogico logicalOperator);

		/// <summary>
		/// Monta a clausula WHERE BETWEEN usada no SQL.
		/// </summary>
		IWhereCollection<TColumn> AddBetween(TColumn pCampo, DbType pTipoCampo, object value1, object value2);

		/// <summary>
		/// Monta a clausula WHERE BETWEEN usada no SQL.
		/// </summary>
		IWhereCollection<TColumn> AddBetween(TColumn pCampo, DbType pTipoCampo, object value1, object value2, OperadorLogico logicalOperator);

		/// <summary>
		/// Adds a literal WHERE fragment in place of a column, type and value.
		/// </summary>
		IWhereCollection<TColumn> AddLiteral(string literalWhere);
		/// <summary>
		/// The logical operator links this fragment to the previous entry. FormatWhere resets the
		/// first entry's operator to Nunhum, so it has no effect on that entry.
		/// </summary>
		IWhereCollection<TColumn> AddLiteral(string literalWhere, OperadorLogico logicalOperator);
	}
}
