/*
 * Enumerations of logical connectors, comparison operators and join kinds shared by the WHERE and
 * SELECT builders.
 */
namespace RENLEREN.Common.DAL.ComandoSql
{
	public enum OperadorLogico
	{
		AND,
		OR,
		Nunhum
	}

	public enum OperadorRelacional
	{
		Maior,
		Menor,
		MaiorOuIgual,
		MenorOuIgual,
		Igual,
		Diferente,
		In,
		NotIn,
		Entre // BETWEEN
	}

	public enum SelectJoinTypes
	{
		INNER,
		LEFT
	}
}
