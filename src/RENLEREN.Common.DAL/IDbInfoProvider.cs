/*
 * Internal contract for reading database metadata: schema, table and column names, column details,
 * database size and a DBMS description.
 */
using RENLEREN.Common.Data;
using System;
using System.Collections.Generic;

namespace RENLEREN.Common.DAL
{
	interface IDbInfoProvider
	{
		string[] GetSchemaNames();
		string[] GetTableNames(string schema);
		string[] GetColumnNames(string schema, string tableName);
		List<DbColumnInfo> GetColumns(string schema, string tableName);
		UInt64 GetDbSize(string dbName);
		string GetDbmsDescription();
	}
}
