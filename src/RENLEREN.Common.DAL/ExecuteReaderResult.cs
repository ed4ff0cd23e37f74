/*
 * Pairs a command with its reader so both are released together in one using block.
 */
using System;
using System.Data.Common;

namespace RENLEREN.Common.DAL
{
	public class ExecuteReaderResult : IDisposable
	{
		public ExecuteReaderResult(DbCommand command, DbDataReader reader)
		{
			Command = command ?? throw new ArgumentNullException(nameof(command));
			Reader = reader ?? throw new ArgumentNullException(nameof(reader));
		}

		public DbCommand Command { get; }
        public DbDataReader Reader { get; }
		
		/// <summary>
		/// Explicit implementation, so Dispose is reachable only through IDisposable; the reader
		/// goes first, and each failure is swallowed so the command is still disposed.
		/// </summary>
		void IDisposable.Dispose()
		{
			try
			{
				Reader?.Dispose();
			}
			catch (Exception)
			{
			}

			try
			{
				Command?.Dispose();
			}
			catch (Exception)
			{
			}
		}
	}
}
