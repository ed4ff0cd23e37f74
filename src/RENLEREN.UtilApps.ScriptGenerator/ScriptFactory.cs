/*
 * Turns a batch of PostgreSQL statements, read from one file, from every .sql/.psql file in a
 * folder, or from raw text, into one generated upgrade script written to the temp folder.
 * CreateFromUnpreparedScript first lifts each CREATE FUNCTION and trigger block out into
 * dicFunctions and leaves a placeholder mark in its place. It then masks string literals, splits
 * the text on ';' and sends each part through PrepareScriptPart, which wraps recognised statements
 * in IF guards that call the helper function named by FNC_OBJECT_EXISTS. CreateUpgradeScript then
 * groups runs of ordinary statements into temporary plpgsql functions that are created, called and
 * dropped, and writes the lifted functions between them unchanged. fileNames and lastSearchPath
 * live on the instance and carry over from one call to the next.
 */
using RENLEREN.Common;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using RENLEREN.UtilApps.ScriptGenerator.Properties;

namespace RENLEREN.UtilApps.ScriptGenerator
{
	/// <summary>
	/// Instance state is shared by every method. fileNames is never cleared, so a second call on
	/// the same object also lists the earlier files in the header. lastSearchPath also keeps the
	/// schema from a previous call.
	/// </summary>
	public class ScriptFactory
	{
		/// <summary>
		/// Read only by CreateFromDirectory, which passes it to IOHelper.EnumerateFiles.
		/// </summary>
		public bool IncludeSubDirectories { get; set; }

		#region | Private Fields |

		/// <summary>
		/// Patterns that begin with ^ match only when the keyword opens the part, because parts are
		/// trimmed by CleanScript before testing and Singleline without Multiline anchors ^ to the
		/// start of the whole text. The optional schema group is empty when the name is
		/// unqualified, and SchemaToUse then fills it in.
		/// </summary>
		private Regex rgCreateSchema = new Regex(@"^CREATE\s+SCHEMA\s+(?<schema>[\w\d_]+?)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgSetSearchPath = new Regex(@"^SET\s+search_path\s*=\s*(?<schema>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgCreateSequence = new Regex(@"^CREATE\s+SEQUENCE\s+((?<schema>[\w\d_]+)\.)?(?<sequence>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgAlterSequence = new Regex(@"^ALTER\s+SEQUENCE\s+((?<schema>[\w\d_]+)\.)?(?<sequence>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgCreateTable = new Regex(@"^CREATE\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// RENAME must be followed directly by TO. A column rename such as "RENAME a TO b"
		/// therefore fails this pattern and reaches rgRenameColumn.
		/// </summary>
		private Regex rgRenameTable = new Regex(@"ALTER\sTABLE\s((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+RENAME\s+TO\s+(?<novonome>[\w\d_]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgDropTable = new Regex(@"DROP\s+TABLE(\s+IF\s+EXISTS)?\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgCommentTable = new Regex(@"^COMMENT\s+ON\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// For "t.c" the engine first tries t as the schema, finds no second dot, and backtracks,
		/// so the table becomes t, the column c, and the schema is empty.
		/// </summary>
		private Regex rgCommentColumn = new Regex(@"^COMMENT\s+ON\s+COLUMN\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\.(?<coluna>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// Captures the old name as the word right after RENAME. RenameColumn checks that old name
		/// against the table's columns.
		/// </summary>
		private Regex rgRenameColumn = new Regex(@"ALTER\sTABLE\s((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+RENAME\s+(?<nomeantigo>[\w_]+)\s+TO\s+(?<nomenovo>[\w_]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgInsert = new Regex(@"^INSERT[\s\t\r\n]+INTO[\s\t\r\n]+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgUpdate = new Regex(@"^UPDATE[\s\t\r\n]+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)[\s\t\r\n]+SET\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgDelete = new Regex(@"^DELETE[\s\t\r\n]+FROM[\s\t\r\n]+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// COLUMN is optional, so "ADD CONSTRAINT x ..." would also match here with coluna =
		/// CONSTRAINT. PrepareScriptPart therefore tests rgAddConstraint before this pattern.
		/// </summary>
		private Regex rgAddColumn = new Regex(@"^ALTER\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+ADD\s+(COLUMN\s+)?(?<coluna>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// Because COLUMN is optional, "DROP CONSTRAINT c" matches here with coluna = CONSTRAINT.
		/// rgDropConstraint must stay ahead of this test in PrepareScriptPart.
		/// </summary>
		private Regex rgDropColumn = new Regex(@"^ALTER\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+DROP(\s+COLUMN)?(\s+IF\s+EXISTS)?\s+(?<coluna>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// An index name is required. "CREATE INDEX ON t" has none, so it falls through to the
		/// plain pass-through.
		/// </summary>
		private Regex rgCreateIndex = new Regex(@"CREATE\s+(UNIQUE\s+)?INDEX\s+(?<indice>[\w\d_]+)\s+ON\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// tipoConstraint captures the constraint kind. AddConstraint turns it into the type
		/// argument of the existence check.
		/// </summary>
		private Regex rgAddConstraint = new Regex(@"ALTER\sTABLE\s((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+ADD\s+CONSTRAINT\s+(?<constraint>[\w\d_]+)\s+(?<tipoConstraint>FOREIGN\s+KEY|PRIMARY\sKEY|UNIQUE|CHECK)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgRenameConstraint = new Regex(@"ALTER\sTABLE\s((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+RENAME\s+CONSTRAINT\s+(?<constraint>[\w\d_]+)\s+TO\s+(?<novonome>[\w\d_]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private Regex rgDropConstraint = new Regex(@"\bALTER\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+DROP\s+CONSTRAINT\s+(?<constraint>[\w\d_]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// Optionally takes a SET search_path statement that sits just before the function, so both
		/// move into dicFunctions together. The lazy match ends at the first ';', newline or end of
		/// text after LANGUAGE.
		/// </summary>
		private Regex rgCreateFunction = new Regex(@"\b(?<search_path>SET\s+search_path\s*=\s*(?<schema>[\w\d_]+);)?[\r\n\s\t]*CREATE\s+(OR\s+REPLACE\s+)?FUNCTION\s+((?<schema>[\w\d_]+)\.)?(?<funcao>[\w\d_]+)\b.*?LANGUAGE.*?(;|\n|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// Only calls to functions whose names start with fnc_ match. Any other SELECT passes
		/// through unchanged.
		/// </summary>
		private Regex rgSelectFunction = new Regex(@"^SELECT\s+((?<schema>[\w\d_]+)\.)?(?<function>fnc_[\w_]+\(.*?);?$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// Matches a zero-argument function returning SETOF TRIGGER and carries on through the
		/// following EXECUTE PROCEDURE clause, so the trigger function and the statement that binds
		/// it are lifted as one block.
		/// </summary>
		private Regex rgTrigger = new Regex(@"\b(?<search_path>SET\s+search_path\s*=\s*(?<schema>[\w\d_]+);)?[\r\n\s\t]*CREATE\s+(OR\s+REPLACE\s+)?FUNCTION\s+((?<schema>[\w\d_]+)\.)?(?<funcao>[\w\d_]+)[\s\r\t\n]*\([\s\r\t\n]*\)[\s\r\t\n]*RETURNS[\s\r\t\n]+SETOF[\s\r\t\n]+TRIGGER\b.*?EXECUTE\s+PROCEDURE\s+.*?(;|\n|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		/// <summary>
		/// Matches a single-quoted literal lazily. It is used both to mask literals before
		/// splitting and to unmask them per part afterwards.
		/// </summary>
		private Regex rgStrings = new Regex(@"'.*?[^\\]?'", RegexOptions.Singleline);
		/// <summary>
		/// Recognises the placeholders that CreateFromUnpreparedScript puts in place of lifted
		/// functions.
		/// </summary>
		private Regex rgPlpsqlMark = new Regex(@"[#]SCRIPT_plpgsql_\w[\w\d_]*", RegexOptions.Multiline);

		/// <summary>
		/// Maps a placeholder, stored without a trailing ';', to the function text, which always
		/// ends in ';'. It is rebuilt on each CreateFromUnpreparedScript call.
		/// </summary>
		private Dictionary<string, string> dicFunctions;
		/// <summary>
		/// Shared by CreateUpgradeScript, OpenNewFunction and EndAndExecuteCurrentFunction, which
		/// append to it in turn.
		/// </summary>
		private StringBuilder sbUpgradeScript;
		/// <summary>
		/// Appended by both file entry points and listed in the generated header.
		/// </summary>
		private List<string> fileNames = new List<string>();
		/// <summary>
		/// Set by OpenNewFunction and read by EndAndExecuteCurrentFunction, so the call and the
		/// drop target the function that was just opened.
		/// </summary>
		private string currentUpgradeFunction = String.Empty;
		/// <summary>
		/// Stays null until a SET search_path statement is seen, and SchemaToUse falls back to
		/// public while it is null.
		/// </summary>
		private string lastSearchPath;
		/// <summary>
		/// The helper is created from Resources.fnc_objectexists at the top of the output and
		/// dropped at the end. Its arguments are a type, a schema-qualified table and an object
		/// name.
		/// </summary>
		private const string FNC_OBJECT_EXISTS = "_tmp_fnc_objectexists";
		#endregion

		/// <summary>
		/// Records the file name for the header and reads the file with Encoding.Default. Unlike
		/// CreateFromDirectory, it does not add a closing ';'.
		/// </summary>
		public FileInfo CreateFromFile(string filePath)
		{
			fileNames.Add(Path.GetFileName(filePath));

			string fileContent = FileHelper.ReadTextFile(filePath, Encoding.Default).Conteudo;
			return CreateFromUnpreparedScript(fileContent, Path.GetDirectoryName(filePath));
		}

		/// <summary>
		/// Joins the matching files into one script, one file per line.
		/// </summary>
		public FileInfo CreateFromDirectory(string directoryPath, Encoding sourceEncoding)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string fileName in IOHelper.EnumerateFiles(directoryPath, IncludeSubDirectories))
			{
				// The test is case-sensitive and anchored at the end, so only lowercase .sql and
				// .psql names are taken.
				if (Regex.IsMatch(fileName, @"\.(sql|psql)$"))
				{
					// Keeps the file's comments in the joined text and only trims it.
					string conteudo = CleanScript(FileHelper.ReadTextFile(fileName, sourceEncoding).Conteudo, false, false);
					// The file is read a second time with comments removed to decide whether its
					// last real statement already ends in ';'. A file ending "...; -- note"
					// therefore gets no second ';'.
					if (!CleanScript(FileHelper.ReadTextFile(fileName, sourceEncoding).Conteudo, true, false).EndsWith(";"))
						conteudo += ";";

					sb.AppendLine(conteudo);
					fileNames.Add(Path.GetFileName(fileName));
				}
			}
			return CreateFromUnpreparedScript(sb.ToString(), directoryPath);
		}

		/// <summary>
		/// Lifts functions out first, masks literals, strips comments, splits on ';', prepares and
		/// unmasks each part, then writes the helper, the body and the helper's DROP to a new file.
		/// </summary>
		public FileInfo CreateFromUnpreparedScript(string script, string directory)
		{
			List<string> newScriptQueue = new List<string>();
			dicFunctions = new Dictionary<string, string>();

			// Drops one trailing ';' so the split does not leave an empty last part.
			script = CleanScript(script, false, true);

			//Tratando funções
			foreach (Regex rgRegexFuncProc in new Regex[] { rgTrigger, rgCreateFunction })
			{
				string funcType = (rgRegexFuncProc == rgTrigger ? "trigger" : "function");
				// The matches come from the script as it was before this loop's replacements.
				// Replace swaps every identical copy of a match at once.
				MatchCollection functions = rgRegexFuncProc.Matches(script);
				foreach (Match function in functions)
				{
					string functionBody = CleanScript(function.Value, false, false);
					if (!functionBody.EndsWith(";"))
						functionBody += ";";

					// A function named Fnc_Calc becomes "#SCRIPT_plpgsql_function_fnc_calc".
					string nomeFuncao = "#SCRIPT_plpgsql_" + funcType + "_" + function.Groups["funcao"].Value.ToLower();

					// The key is stored without ';' because CreateUpgradeScript looks it up with
					// TrimEnd(';').
					nomeFuncao = nomeFuncao.TrimEnd(';');
					// A second function with the same lowercased name gets a random alphanumeric
					// suffix, so both keep their own entries and still match rgPlpsqlMark.
					if (dicFunctions.ContainsKey(nomeFuncao))
					{
						//Sim. Eu preciso tornar o nome dessa função aleatório para evitar satisfazer a segunda malfadada exigência
						//do PostgreSQL que tem como se fosse um pecado escrever suas próprias funções
						nomeFuncao += "_" + Path.GetRandomFileName().Replace(".", "");
					}
					// Add throws if the key already exists. The suffix above keeps the key
					// distinct.
					dicFunctions.Add(nomeFuncao, functionBody);
					// The newline and ';' around the placeholder make it a part of its own after
					// the split.
					script = script.Replace(function.Value, Environment.NewLine + nomeFuncao + ";");
				}
			}

			//Convertendo caracteres especiais em strings para evitar conflitos com comentários e expressões complexas para o conversor
			script = rgStrings.Replace(script, new MatchEvaluator(ConvertInputString));

			//Limpando novamente o INPUT de modo que não fiquem comentários "embutidos" nas linhas
			script = CleanScript(script, true, true);

			//Separando um-a-um
			string[] scriptSplit = script.Split(';');

			// Because ';', '-', '/' and '*' inside literals were masked earlier, the split and
			// comment stripping do not touch them. For example, 'a;b' stays one part as
			// 'a#ASCII(59)b' and is restored after PrepareScriptPart. A placeholder matches no
			// rule and comes back with ';' appended. An empty part comes back as a lone ';'.
			foreach (string scriptPart in scriptSplit)
			{
				newScriptQueue.Add(rgStrings.Replace(PrepareScriptPart(scriptPart), new MatchEvaluator(ConvertOutputString)));
			}

			// The name is stamped to the minute, so two runs in the same minute write to the same
			// path and the second one overwrites the first.
			string newScriptFilePath = Path.Combine(Path.GetTempPath(), String.Format("upgrade-script_{0}.sql", DateTime.Now.ToString("yyyyMMddHHmm")));

			using (StreamWriter writeTmp = new StreamWriter(newScriptFilePath))
			{
				// The helper must come first because every guard in the body calls it.
				writeTmp.Write(Resources.fnc_objectexists);
				writeTmp.Write(CreateUpgradeScript(newScriptQueue));
				// This signature must match the one in the helper resource, or the DROP fails.
				writeTmp.Write("DROP FUNCTION public." + FNC_OBJECT_EXISTS + "(pctipo text, pcnometabela text, pcnomeobjeto text);");
				writeTmp.Close();
			}


			return new FileInfo(newScriptFilePath);
		}

		/// <summary>
		/// For example, '--x' becomes '#ASCII(45)#ASCII(45)x', so the later "--" comment removal
		/// cannot cut the literal.
		/// </summary>
		private string ConvertInputString(Match match)
		{
			return match.Value.Replace(";", "#ASCII(59)").Replace("-", "#ASCII(45)").Replace("/", "#ASCII(47)").Replace("*", "#ASCII(42)");
		}

		/// <summary>
		/// Exactly reverses ConvertInputString. It is applied to each part after PrepareScriptPart.
		/// </summary>
		private string ConvertOutputString(Match match)
		{
			return match.Value.Replace("#ASCII(59)", ";").Replace("#ASCII(45)", "-").Replace("#ASCII(47)", "/").Replace("#ASCII(42)", "*");
		}

		/// <summary>
		/// Walks the queue in order. A run of ordinary parts shares one temporary function. A
		/// placeholder closes any open run and is written at top level. For example, [A, B, #fn, C]
		/// gives open, A, B, close+call, fn, open, C, close+call.
		/// </summary>
		private string CreateUpgradeScript(List<string> newScriptQueue)
		{
			sbUpgradeScript = new StringBuilder();
			sbUpgradeScript.AppendLine("/*********************************************************************************");
			sbUpgradeScript.AppendLine("*                       Script de Atualização RENLEREN WecDB                      *");
			sbUpgradeScript.AppendLine("*                                                                                *");
			sbUpgradeScript.AppendLine("*                    Data/Hora de geração: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "                   *");
			sbUpgradeScript.AppendLine("*********************************************************************************/");
			sbUpgradeScript.AppendLine("");
			sbUpgradeScript.AppendLine("--  Este arquivo reune o(s) script(s):");
			foreach (string fileName in fileNames)
			{
				sbUpgradeScript.AppendLineFormat("   -- {0}", fileName);
			}
			sbUpgradeScript.AppendLine("");

			// True while a temporary function has been opened but not yet closed.
			bool blockStarted = false;
			bool lastCommandIsFunction = false;

			foreach (string scriptPart in newScriptQueue)
			{
				if (rgPlpsqlMark.IsMatch(scriptPart))
				{
					if (blockStarted)
					{
						lastCommandIsFunction = true;
						blockStarted = false;
						EndAndExecuteCurrentFunction();
					}

					sbUpgradeScript.AppendLine("");
					// The part was trimmed by PrepareScriptPart, so trimming ';' gives the exact
					// key stored in dicFunctions.
					sbUpgradeScript.AppendLine(dicFunctions[scriptPart.TrimEnd(';')]);
					sbUpgradeScript.AppendLine("");
				}
				else
				{
					if (!blockStarted)
					{
						blockStarted = true;
						lastCommandIsFunction = false;
						OpenNewFunction();
					}

					sbUpgradeScript.AppendLine(scriptPart);
				}
			}

			// Closes a run left open by trailing ordinary statements.
			if (blockStarted && !lastCommandIsFunction)
			{
				lastCommandIsFunction = true;
				EndAndExecuteCurrentFunction();
			}

			return sbUpgradeScript.ToString();
		}

		/// <summary>
		/// The name is stamped to the second, so later blocks may reuse it. That works only because
		/// each block is dropped before the next one opens, and CREATE OR REPLACE tolerates any
		/// leftover.
		/// </summary>
		private void OpenNewFunction()
		{
			currentUpgradeFunction = "public._tmp_upgrade_" + DateTime.Now.ToString("yyyyMMddHHmmss");
			sbUpgradeScript.AppendLine("CREATE OR REPLACE FUNCTION " + currentUpgradeFunction + "()");
			sbUpgradeScript.AppendLine("  RETURNS VOID AS");
			sbUpgradeScript.AppendLine("$BODY$");
			sbUpgradeScript.AppendLine("");
			sbUpgradeScript.AppendLine("DECLARE");
			sbUpgradeScript.AppendLine("BEGIN");
		}

		/// <summary>
		/// Closes the body, runs it once with SELECT and drops it, so no temporary function remains
		/// after each block.
		/// </summary>
		private void EndAndExecuteCurrentFunction()
		{
			sbUpgradeScript.AppendLine("END;");
			sbUpgradeScript.AppendLine("$BODY$");
			sbUpgradeScript.AppendLine("LANGUAGE plpgsql VOLATILE;");
			sbUpgradeScript.AppendLine("SELECT " + currentUpgradeFunction + "();");
			sbUpgradeScript.AppendLine("DROP FUNCTION " + currentUpgradeFunction + "();");
		}

		private string CleanScript(string script, bool removeSqlComments, bool removeDelimiter = true)
		{
			if (removeSqlComments)
			{
				script = Regex.Replace(script, @"/\*.*?\*/", "", RegexOptions.Singleline);
				script = Regex.Replace(script, @"--.*", "", RegexOptions.Multiline);
			}
			script = Regex.Replace(script, @"^[\s\t\r\n]+$", "", RegexOptions.Multiline);
			script = script.Trim();
			if (removeDelimiter)
				script = Regex.Replace(script, @";$", "", RegexOptions.Singleline);

			return script;
		}

		/// <summary>
		/// Tests the rules in a fixed order and uses the first one that matches, so ADD and DROP
		/// CONSTRAINT are caught before the column rules. A part that matches no rule is returned
		/// with ';' added.
		/// </summary>
		private string PrepareScriptPart(string scriptPart)
		{
			scriptPart = CleanScript(scriptPart, true);//Garantindo que este script não tem comentários.

			if (rgCreateSchema.IsMatch(scriptPart))
				return CreateSchema(scriptPart);

			if (rgSetSearchPath.IsMatch(scriptPart))
				return SetSearchPath(scriptPart);

			if (rgCreateSequence.IsMatch(scriptPart))
				return CreateSequence(scriptPart);

			if (rgAlterSequence.IsMatch(scriptPart))
				return AlterSequence(scriptPart);

			if (rgCreateTable.IsMatch(scriptPart))
				return CreateTable(scriptPart);

			if (rgRenameTable.IsMatch(scriptPart))
				return RenameTable(scriptPart);

			if (rgDropTable.IsMatch(scriptPart))
				return DropTable(scriptPart);

			if (rgCommentTable.IsMatch(scriptPart))
				return CommentTable(scriptPart);

			if (rgCommentColumn.IsMatch(scriptPart))
				return CommentColumn(scriptPart);

			if (rgRenameColumn.IsMatch(scriptPart))
				return RenameColumn(scriptPart);

			if (rgInsert.IsMatch(scriptPart))
				return Insert(scriptPart);

			if (rgUpdate.IsMatch(scriptPart))
				return Update(scriptPart);

			if (rgDelete.IsMatch(scriptPart))
				return Delete(scriptPart);

			if (rgAddConstraint.IsMatch(scriptPart))
				return AddConstraint(scriptPart);

			if (rgRenameConstraint.IsMatch(scriptPart))
				return RenameConstraint(scriptPart);

			if (rgDropConstraint.IsMatch(scriptPart))
				return DropConstraint(scriptPart);

			if (rgAddColumn.IsMatch(scriptPart))
				return AddColumn(scriptPart);

			if (rgDropColumn.IsMatch(scriptPart))
				return DropColumn(scriptPart);

			if (rgSelectFunction.IsMatch(scriptPart))
				return SelectFunction(scriptPart);

			if (rgCreateIndex.IsMatch(scriptPart))
				return CreateIndex(scriptPart);

			return scriptPart + ";";
		}

		/// <summary>
		/// An explicit schema wins. Otherwise the last SET search_path is used, otherwise public.
		/// For example, "CREATE TABLE t" after "SET search_path = app" is checked as app.t.
		/// </summary>
		private string SchemaToUse(string scriptPartSchema)
		{
			if (!String.IsNullOrEmpty(scriptPartSchema))
				return scriptPartSchema;

			return lastSearchPath ?? "public";
		}

		/// <summary>
		/// A schema is checked as a NAMESPACE, with the table argument empty and the name as the
		/// third argument.
		/// </summary>
		private string CreateSchema(string scriptPart)
		{
			Match match = rgCreateSchema.Match(scriptPart);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF NOT public." + FNC_OBJECT_EXISTS + "('NAMESPACE', '', '{0}') THEN", match.Groups["schema"].Value);
			sb.AppendLineFormat("\t{0};", scriptPart);
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Records the schema for later unqualified statements. It emits a CREATE SCHEMA guarded by
		/// a missing check, followed by the SET statement itself.
		/// </summary>
		private string SetSearchPath(string scriptPart)
		{
			Match match = rgSetSearchPath.Match(scriptPart);
			lastSearchPath = match.Groups["schema"].Value;
			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF NOT public." + FNC_OBJECT_EXISTS + "('NAMESPACE', '', '{0}') THEN", match.Groups["schema"].Value);
			sb.AppendLineFormat("\tCREATE SCHEMA {0};", match.Groups["schema"].Value);
			sb.AppendLine("END IF;");
			sb.AppendLineFormat("{0};", scriptPart);
			return sb.ToString();
		}

		/// <summary>
		/// Runs the CREATE only when the sequence is not found.
		/// </summary>
		private string CreateSequence(string scriptPart)
		{
			Match match = rgCreateSequence.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF NOT public." + FNC_OBJECT_EXISTS + "('SEQUENCE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["sequence"].Value);
			sb.AppendLineFormat("\t{0};", scriptPart);
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Runs the ALTER only when the sequence is found.
		/// </summary>
		private string AlterSequence(string scriptPart)
		{
			Match match = rgAlterSequence.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('SEQUENCE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["sequence"].Value);
			sb.AppendLineFormat("\t{0};", scriptPart);
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Uses IndentCode because a table definition usually spans several lines.
		/// </summary>
		private string CreateTable(string scriptPart)
		{
			Match match = rgCreateTable.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF NOT public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("{0};", IndentCode(scriptPart, 1));
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Checks the old name, so once the rename has run, a later run finds no table and skips
		/// it.
		/// </summary>
		private string RenameTable(string scriptPart)
		{
			Match match = rgRenameTable.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("{0};", IndentCode(scriptPart, 1));
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Runs only when the table is found.
		/// </summary>
		private string DropTable(string scriptPart)
		{
			Match match = rgDropTable.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("{0};", IndentCode(scriptPart, 1));
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Runs only when the table is found.
		/// </summary>
		private string CommentTable(string scriptPart)
		{
			Match match = rgCommentTable.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("\t{0};", scriptPart);
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// The column check takes "schema.table" and the column name as separate arguments.
		/// </summary>
		private string CommentColumn(string scriptPart)
		{
			Match match = rgCommentColumn.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('COLUMN', '{0}.{1}', '{2}') THEN", schemaToUse, match.Groups["tabela"].Value, match.Groups["coluna"].Value);
			sb.AppendLineFormat("\t{0};", scriptPart);
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Runs only while the old column name still exists.
		/// </summary>
		private string RenameColumn(string scriptPart)
		{
			Match match = rgRenameColumn.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('COLUMN', '{0}.{1}', '{2}') THEN", schemaToUse, match.Groups["tabela"].Value, match.Groups["nomeantigo"].Value);
			sb.AppendLineFormat("\t{0};", scriptPart);
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Insert has no existence checks. A unique_violation or undefined_column is reported with
		/// RAISE INFO and the block goes on. Any other error propagates.
		/// </summary>
		private string Insert(string scriptPart)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("BEGIN");
			sb.AppendLine(IndentCode(scriptPart, 1) + ";");
			sb.AppendLine("EXCEPTION");
			sb.AppendLine("	WHEN unique_violation OR undefined_column THEN");
			sb.AppendLine("		RAISE INFO '%', SQLERRM;");
			sb.AppendLine("END;");
			return sb.ToString();
		}

		private string Update(string scriptPart)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("BEGIN");
			sb.AppendLine(IndentCode(scriptPart, 1) + ";");
			sb.AppendLine("EXCEPTION");
			sb.AppendLine("	WHEN unique_violation OR undefined_column THEN");
			sb.AppendLine("		RAISE INFO '%', SQLERRM;");
			sb.AppendLine("END;");
			return sb.ToString();
		}

		/// <summary>
		/// Unlike Insert and Update, this catches foreign_key_violation instead of
		/// unique_violation.
		/// </summary>
		private string Delete(string scriptPart)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("BEGIN");
			sb.AppendLine(IndentCode(scriptPart, 1) + ";");
			sb.AppendLine("EXCEPTION");
			sb.AppendLine("	WHEN undefined_column OR foreign_key_violation THEN");
			sb.AppendLine("		RAISE INFO '%', SQLERRM;");
			sb.AppendLine("END;");
			return sb.ToString();
		}

		/// <summary>
		/// Checks that the table exists and that the column is missing before adding it.
		/// </summary>
		private string AddColumn(string scriptPart)
		{
			Match match = rgAddColumn.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("	IF NOT public." + FNC_OBJECT_EXISTS + "('COLUMN', '{0}.{1}', '{2}') THEN", schemaToUse, match.Groups["tabela"].Value, match.Groups["coluna"].Value);
			sb.AppendLineFormat("		{0};", scriptPart);
			sb.AppendLine("	END IF;");
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Checks that both the table and the column exist before dropping.
		/// </summary>
		private string DropColumn(string scriptPart)
		{
			Match match = rgDropColumn.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("	IF public." + FNC_OBJECT_EXISTS + "('COLUMN', '{0}.{1}', '{2}') THEN", schemaToUse, match.Groups["tabela"].Value, match.Groups["coluna"].Value);
			sb.AppendLineFormat("		{0};", scriptPart);
			sb.AppendLine("	END IF;");
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Inside plpgsql, a SELECT with no INTO target raises an error, so the call is rewritten
		/// as PERFORM. For example, "SELECT app.fnc_x(1)" becomes "PERFORM app.fnc_x(1);".
		/// </summary>
		private string SelectFunction(string scriptPart)
		{
			Match match = rgSelectFunction.Match(scriptPart);
			string funcao = match.Groups["function"].Value;
			string schema = match.Groups["schema"].Value;

			if (!String.IsNullOrEmpty(schema))
			{
				return string.Format("PERFORM {0}.{1};", schema, funcao);
			}
			else
			{
				return string.Format("PERFORM {0};", funcao);
			}
		}

		/// <summary>
		/// Requires that the table exists and that no index with this name is found on it.
		/// </summary>
		private string CreateIndex(string scriptPart)
		{
			Match match = rgCreateIndex.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("	IF NOT public." + FNC_OBJECT_EXISTS + "('INDEX', '{0}.{1}', '{2}') THEN", schemaToUse, match.Groups["tabela"].Value, match.Groups["indice"].Value);
			sb.AppendLineFormat("		{0};", scriptPart);
			sb.AppendLine("	END IF;");
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// The kind is normalised, so "FOREIGN   KEY" becomes "FOREIGN KEY CONSTRAINT" as the check
		/// type. For a primary key, an empty name is passed in place of the constraint name.
		/// </summary>
		private string AddConstraint(string scriptPart)
		{
			Match match = rgAddConstraint.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			string tipoConstraint = Regex.Replace(match.Groups["tipoConstraint"].Value, @"\s+", " ").ToUpper() + " CONSTRAINT";
			bool isPkCheck = Regex.IsMatch(tipoConstraint, @"PRIMARY\s+KEY", RegexOptions.IgnoreCase);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("	IF NOT public." + FNC_OBJECT_EXISTS + "('{0}', '{1}.{2}', '{3}') THEN", tipoConstraint, schemaToUse, match.Groups["tabela"].Value, (isPkCheck ? "" : match.Groups["constraint"].Value));
			sb.AppendLineFormat("		{0};", scriptPart);
			sb.AppendLine("	END IF;");
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Adds a server version test. version() text such as "PostgreSQL 9.6.3 ..." yields 9.6,
		/// which must be at least 9.2. The statement then runs through EXECUTE as a quoted string.
		/// </summary>
		private string RenameConstraint(string scriptPart)
		{
			Match match = rgRenameConstraint.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF SUBSTRING(version() FROM 'PostgreSQL ([0-9]+[.][0-9]+)')::NUMERIC >= 9.2 AND public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("	IF public." + FNC_OBJECT_EXISTS + "('CONSTRAINT', '{0}.{1}', '{2}') THEN", schemaToUse, match.Groups["tabela"].Value, match.Groups["constraint"].Value);
			sb.AppendLineFormat("		EXECUTE '{0}';", scriptPart);
			sb.AppendLine("	END IF;");
			sb.AppendLine("END IF;");
			return sb.ToString();
		}

		/// <summary>
		/// Runs through EXECUTE only when both the table and the named constraint are found.
		/// </summary>
		private string DropConstraint(string scriptPart)
		{
			Match match = rgDropConstraint.Match(scriptPart);
			string schemaToUse = SchemaToUse(match.Groups["schema"].Value);

			StringBuilder sb = new StringBuilder();
			sb.AppendLineFormat("IF public." + FNC_OBJECT_EXISTS + "('TABLE', '{0}.{1}', '') THEN", schemaToUse, match.Groups["tabela"].Value);
			sb.AppendLineFormat("	IF public." + FNC_OBJECT_EXISTS + "('CONSTRAINT', '{0}.{1}', '{2}') THEN", schemaToUse, match.Groups["tabela"].Value, match.Groups["constraint"].Value);
			sb.AppendLineFormat("		EXECUTE '{0}';", scriptPart);
			sb.AppendLine("	END IF;");
			sb.AppendLine("END IF;");
			return sb.ToString();

		}
		/// <summary>
		/// Adds level tabs to the start of each line, but only where the lookahead sees an even
		/// number of quotes up to the end of the text. A line that starts inside an open literal is
		/// left as it is, and so are empty lines, because (.) needs a character.
		/// </summary>
		private string IndentCode(string scriptPart, int level)
		{
			return Regex.Replace(scriptPart, @"^(?=(?:[^']*'[^']*')*[^']*\z)(.)", new string('\t', level) + "$1", RegexOptions.Multiline);
		}
	}
}
