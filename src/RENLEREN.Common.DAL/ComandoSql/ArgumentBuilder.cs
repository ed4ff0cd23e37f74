/*
 * Collects typed values as Argument objects in insertion order and renders them as one
 * comma-separated list, each value formatted by Helper.Format from its SQL type name and value.
 */
using System;

namespace RENLEREN.Common.DAL.ComandoSql
{
	public class Argument
	{
		private string tipoSql;
		private object valor;
		private string descricao;

		public Argument()
		{
		}
		public Argument(string pTipoSql, object pValor)
		{
			this.tipoSql = pTipoSql;
			this.valor = pValor;
		}

		public object Valor
		{
			get { return this.valor; }
			set { this.valor = value; }
		}

		public string TipoSql
		{
			get { return this.tipoSql; }
			set { this.tipoSql = value; }
		}

		public string Descricao
		{
			get { return this.descricao; }
			set { this.descricao = value; }
		}
	}

	public class ArgumentBuilder
	{
		private System.Collections.Generic.List<Argument> arguments = new System.Collections.Generic.List<Argument>();

		/// <summary>
		/// Returns the Argument just added so the caller can still set Descricao on it.
		/// </summary>
		public Argument Append(string pTipoSql, object pValor)
		{
			arguments.Add(new Argument(pTipoSql, pValor));
			return arguments[arguments.Count - 1];
		}

		public string ToString(Boolean pUsarCRLF)
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			foreach (Argument arg in arguments)
			{
				// The comma is chosen by whether any text has been written yet; with line breaks
				// on, two arguments a and b give a on one line and , b on the next.
				if (String.IsNullOrEmpty(result.ToString()))
					if (pUsarCRLF)
						result.AppendLine(Helper.Format(arg.TipoSql, arg.Valor));
					else
						result.Append(Helper.Format(arg.TipoSql, arg.Valor));
				else
				{
					if (pUsarCRLF)
						result.AppendLine(", " + Helper.Format(arg.TipoSql, arg.Valor));
					else
						result.Append(", " + Helper.Format(arg.TipoSql, arg.Valor));
				}
			}

			return result.ToString();
		}

		public override string ToString()
		{
			return ToString(false);
		}
	}
}
