/*
 * Join contract whose Select overloads yield an ISelect, optionally aliased.
 */
namespace RENLEREN.Common.DAL.ComandoSql
{
	public interface ISelectJoin
	{
		ISelect Select();

		ISelect Select(string alias);

		ISelect Select(string alias, bool selectAllColumns);
	}
}
