/*
 * Maps five CLR types to fixed SQL type names and hands each value to Helper.Format, either alone
 * for a literal value or with a column name and relational operator for a where condition.
 */
using System;

namespace RENLEREN.Common.DAL.ComandoSql
{
	/// <summary>
	/// Métodos para estender a funcionalidade de alguns tipos e facilitar algumas formatações que serão usadas no comando SQL.
	/// </summary>
	public static class ExtensionMethods
	{
		#region ToSqlValue (Formata o valor)
		/// <summary>
		/// Type names are fixed per overload: DateTime gives timestamp, string varchar, int int,
		/// long bigint and decimal numeric.
		/// </summary>
		public static string ToSqlValue(this DateTime dt)
		{
			return Helper.Format("timestamp", dt);
		}
		public static string ToSqlValue(this string str)
		{
			return Helper.Format("varchar", str);
		}
		public static string ToSqlValue(this int number)
		{
			return Helper.Format("int", number);
		}
		public static string ToSqlValue(this long number)
		{
			return Helper.Format("bigint", number);
		}
		public static string ToSqlValue(this decimal number)
		{
			return Helper.Format("numeric", number);
		}
		#endregion

		#region SqlFormat (Formata o valor para ser usado em um where.)
		/// <summary>
		/// Same mapping as ToSqlValue, but the four-argument Helper.Format also receives the column
		/// name and operator, e.g. 5.SqlFormat("id", OperadorRelacional.Igual) passes id, int,
		/// Igual and 5.
		/// </summary>
		public static string SqlFormat(this DateTime dt, string pNomeCampo, OperadorRelacional pOperador)
		{
			return Helper.Format(pNomeCampo, "timestamp", pOperador, dt);
		}
		public static string SqlFormat(this string str, string pNomeCampo, OperadorRelacional pOperador)
		{
			return Helper.Format(pNomeCampo, "varchar", pOperador, str);
		}
		public static string SqlFormat(this int number, string pNomeCampo, OperadorRelacional pOperador)
		{
			return Helper.Format(pNomeCampo, "int", pOperador, number);
		}
		public static string SqlFormat(this long number, string pNomeCampo, OperadorRelacional pOperador)
		{
			return Helper.Format(pNomeCampo, "bigint", pOperador, number);
		}
		public static string SqlFormat(this decimal number, string pNomeCampo, OperadorRelacional pOperador)
		{
			return Helper.Format(pNomeCampo, "numeric", pOperador, number);
		}
		#endregion
	}
}
