/*
 * Turns raw PostgreSQL script text, from one file or from every .sql/.psql file in a directory
 * joined in name order, into one upgrade script file. Function and trigger definitions are first
 * cut out into a dictionary and replaced by marker statements. The remaining text is split on
 * semicolons, and each statement is wrapped in plpgsql guards that call public.fnc_objectoexiste,
 * so that running the script again skips work already done. Consecutive guarded statements are
 * grouped into temporary plpgsql functions that the output creates, calls and drops, with the
 * extracted definitions written verbatim between those groups. The file names listed in the
 * headers and the last SET search_path schema are kept on the instance and are never reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RENLEREN.Common.DBUpgrade {
    public class ScriptFactory {

        // * * * * * * * * * * * * * * * * * * * * * * * *
        // * CUSTOM FUNCTIONS * * * * * * * * * * * * * * *

        public FileInfo CreateFromFile(String filePath) {
            // Records the name before processing so that it appears in the header comments written
            // by CreateUpgradeScript and OpenNewFunction.
            fileNames.Add(Path.GetFileName(filePath));
            // Reads with the system default encoding. The Conteudo member of the result supplies
            // the text.
            string scriptCode = FileHelper.ReadTextFile(filePath, Encoding.Default).Conteudo;
            // The generated file is written into the same directory as the source file.
            return CreateFromUnpreparedScript(scriptCode, Path.GetDirectoryName(filePath));
        }

        public FileInfo CreateFromDirectory(String directoryPath) {

            // Listar Arquivo
            StringBuilder sb = new StringBuilder();
            // Full paths are sorted ordinally and ignoring case, so "001_tabelas.sql" runs before
            // "002_dados.sql". Order matters because a later statement can rely on objects, or on
            // a search_path, set by an earlier file.
            foreach (var spath in Directory.GetFiles(directoryPath).OrderBy(x => x, StringComparer.OrdinalIgnoreCase)) {
                // The extension test is case sensitive. Files named upgrade-script_ are skipped
                // because this class writes its own output into this same directory under that
                // prefix.
                if (Regex.IsMatch(spath, @"\.(sql|psql)$") && !Path.GetFileName(spath).StartsWith("upgrade-script_")) {
                    var scriptText = FileHelper.ReadTextFile(spath, Encoding.Default).Conteudo;
                    // CleanScript trims the text and strips one trailing ';'. The check below then
                    // adds exactly one back, so the last statement of one file cannot run into the
                    // first statement of the next file when the joined text is split on ';'.
                    var cleanScriptText = CleanScript(scriptText, false);
                    // Pega conteúdo
                    if (!cleanScriptText.EndsWith(";")) {
                        cleanScriptText += ";";
                    }
                    sb.AppendLine(cleanScriptText);
                    // Only files that were actually included are listed in the headers.
                    fileNames.Add(Path.GetFileName(spath));
                }
            }
            return CreateFromUnpreparedScript(sb.ToString(), directoryPath);
        }

        /// <summary>
        /// Without Multiline, '^' anchors at the start of the whole statement part. Parts are
        /// trimmed before they are tested, so the keyword must open the statement.
        /// </summary>
        Regex rgCreateSchema = new Regex(@"^CREATE\s+SCHEMA\s+(?<schema>[\w\d_]+?)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgSetSearchPath = new Regex(@"^SET\s+search_path\s*=\s*(?<schema>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        /// The schema group is optional. When it is absent, Groups["schema"].Value is empty, and
        /// SchemaToUse substitutes the last search_path or "public".
        /// </summary>
        Regex rgCreateSequence = new Regex(@"^CREATE\s+SEQUENCE\s+((?<schema>[\w\d_]+)\.)?(?<sequence>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgAlterSequence = new Regex(@"^ALTER\s+SEQUENCE\s+((?<schema>[\w\d_]+)\.)?(?<sequence>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgCreateTable = new Regex(@"^CREATE\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// This pattern is unanchored and allows only a single whitespace character between ALTER,
        /// TABLE and the name, unlike the anchored \s+ patterns.
        /// </summary>
        Regex rgRenameTable = new Regex(@"ALTER\sTABLE\s((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+RENAME\s+TO\s+(?<novonome>[\w\d_]+)",                   RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgCommentTable = new Regex(@"^COMMENT\s+ON\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgCommentColumn = new Regex(@"^COMMENT\s+ON\s+COLUMN\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\.(?<coluna>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgRenameColumn = new Regex(@"ALTER\sTABLE\s((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+RENAME\s+(?<nomeantigo>[\w_]+)\s+TO\s+(?<nomenovo>[\w_]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        Regex rgInsert = new Regex(@"^INSERT[\s\t\r\n]+INTO[\s\t\r\n]+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgUpdate = new Regex(@"^UPDATE[\s\t\r\n]+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)[\s\t\r\n]+SET\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgDelete = new Regex(@"^DELETE[\s\t\r\n]+FROM[\s\t\r\n]+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        
        /// <summary>
        /// COLUMN is optional here, so "ALTER TABLE t ADD CONSTRAINT c UNIQUE" would also match,
        /// with coluna = "CONSTRAINT". PrepareScriptPart therefore has to test rgAddConstraint
        /// first.
        /// </summary>
        Regex rgAddColumn = new Regex(@"^ALTER\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+ADD\s+(COLUMN\s+)?(?<coluna>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgDropColumn = new Regex(@"^ALTER\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+DROP\s+COLUMN\s+(?<coluna>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgCreateIndex = new Regex(@"CREATE\s+(UNIQUE\s+)?INDEX\s+(?<indice>[\w\d_]+)\s+ON\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgAddConstraint = new Regex(@"ALTER\sTABLE\s((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+ADD\s+CONSTRAINT\s+(?<constraint>[\w\d_]+)\s+(?<tipoConstraint>FOREIGN\s+KEY|PRIMARY\sKEY|UNIQUE|CHECK)\b", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgRenameConstraint = new Regex(@"ALTER\sTABLE\s((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+RENAME\s+CONSTRAINT\s+(?<constraint>[\w\d_]+)\s+TO\s+(?<novonome>[\w\d_]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        Regex rgDropConstraint = new Regex(@"\bALTER\s+TABLE\s+((?<schema>[\w\d_]+)\.)?(?<tabela>[\w\d_]+)\s+DROP\s+CONSTRAINT\s+(?<constraint>[\w\d_]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        /// An optional preceding "SET search_path = x;" is captured along with the function, so it
        /// stays with the definition. The lazy match runs past the body, including any inner
        /// semicolons, up to LANGUAGE and then to the next ';', newline or end of text. For
        /// example, "CREATE OR REPLACE FUNCTION fnc_x() RETURNS int AS $$ BEGIN RETURN 1; END; $$
        /// LANGUAGE plpgsql;" is taken whole, with funcao = "fnc_x".
        /// </summary>
        Regex rgCreateFunction = new Regex(@"\b(?<search_path>SET\s+search_path\s*=\s*(?<schema>[\w\d_]+);)?[\r\n\s\t]*CREATE\s+(OR\s+REPLACE\s+)?FUNCTION\s+((?<schema>[\w\d_]+)\.)?(?<funcao>[\w\d_]+)\b.*?LANGUAGE.*?(;|\n|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches a SELECT of an argument-less function whose name starts with fnc_. Inside a
        /// plpgsql body a bare SELECT has no destination for its result, so SelectFunction turns it
        /// into PERFORM.
        /// </summary>
        Regex rgSelectFunction = new Regex(@"\bSELECT\s+(?<function>fnc_[\w_]+\(\s*\));?", RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches an argument-less function returning SETOF TRIGGER and carries on to the EXECUTE
        /// PROCEDURE clause, so the function and the CREATE TRIGGER that follows it are captured as
        /// one block.
        /// </summary>
        Regex rgTrigger = new Regex(@"\b(?<search_path>SET\s+search_path\s*=\s*(?<schema>[\w\d_]+);)?[\r\n\s\t]*CREATE\s+(OR\s+REPLACE\s+)?FUNCTION\s+((?<schema>[\w\d_]+)\.)?(?<funcao>[\w\d_]+)[\s\r\t\n]*\([\s\r\t\n]*\)[\s\r\t\n]*RETURNS[\s\r\t\n]+SETOF[\s\r\t\n]+TRIGGER\b.*?EXECUTE\s+PROCEDURE\s+.*?(;|\n|$)", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        /// <summary>
        /// Lazily matches quoted literals, across lines because of Singleline. It is used to hide
        /// semicolons inside literals from the split on ';'.
        /// </summary>
        Regex rgStrings = new Regex(@"'.*?[^\\]?'", RegexOptions.Singleline);
        /// <summary>
        /// Recognises the marker statements inserted in place of extracted functions and triggers.
        /// </summary>
        Regex rgPlpsqlMark = new Regex(@"[#]SCRIPT_plpgsql_\w[\w\d_]*", RegexOptions.Multiline);

        /// <summary>
        /// Maps each marker to its function text. It is rebuilt on each CreateFromUnpreparedScript
        /// call and read by CreateUpgradeScript.
        /// </summary>
        Dictionary<String, String> dicFunctions;
        List<string> fileNames = new List<string>();
        /// <summary>
        /// Set by OpenNewFunction and read by EndAndExecuteCurrentFunction, so each open must be
        /// closed before the next group is opened.
        /// </summary>
        string currentUpgradeFunction = string.Empty;
        StringBuilder sbUpgradeScript;

        public FileInfo CreateFromUnpreparedScript(String script, String directory) {

            List<String> newScriptQueue = new List<string>();
            this.dicFunctions = new Dictionary<string, string>();

            // Comments are kept at this stage so that extracted function bodies still carry their
            // comments.
            script = CleanScript(script, false);

            // Triggers are extracted before plain functions. The general function pattern would
            // otherwise take only the function part and leave its CREATE TRIGGER behind.
            foreach (var rg in new Regex[] { rgTrigger, rgCreateFunction }) {
                string type = (rg == rgTrigger) ? "trigger" : "function";
                foreach (Match match in rg.Matches(script)) {
                    // The third argument false keeps the trailing ';', and one is appended when it
                    // is missing.
                    var func_script = CleanScript(match.Value, false, false);
                    if (!func_script.EndsWith(";")) {
                        func_script += ";";
                    }
                    // A function "FNC_Calc" gives the marker "#SCRIPT_plpgsql_function_fnc_calc".
                    var func_mark = ("#SCRIPT_plpgsql_" + type + "_" + match.Groups["funcao"].Value.ToLower()).TrimEnd(';');
                    // A second definition with the same lowercased name gets a random suffix (the
                    // dot removed from GetRandomFileName). Without it, Dictionary.Add would throw
                    // on the duplicate key.
                    if (dicFunctions.ContainsKey(func_mark)) {
                        func_mark = func_mark + "_" + Path.GetRandomFileName().Replace(".", "");
                    }
                    this.dicFunctions.Add(func_mark, func_script);
                    // The marker gets its own line and a ';', so the split below yields it as a
                    // separate part.
                    script = script.Replace(match.Value, Environment.NewLine + func_mark + ";");
                }
            }

            // Comments are only removed now, after the function bodies have been taken out, so
            // bodies keep theirs.
            script = CleanScript(script, true);

            // Example: 'a;b' becomes 'a#ASCII(59)b'. The split then no longer breaks inside the
            // literal.
            script = rgStrings.Replace(script, ConvertInputString);
            foreach (string scriptPart in script.Split(';')) {
                // A marker part such as "\r\n#SCRIPT_plpgsql_function_fnc_x" is trimmed and falls
                // to the default branch, which returns "#SCRIPT_plpgsql_function_fnc_x;".
                // CreateUpgradeScript later strips that ';' to look the marker up. Blank parts
                // also return as just ';'.
                string scriptPartReady = PrepareScriptPart(scriptPart);
                // Literals are restored only after classification. The guard regexes therefore
                // never see a semicolon inside a literal.
                var newScriptCode = rgStrings.Replace(scriptPartReady, ConvertOutputString);
                newScriptQueue.Add(newScriptCode);
            }

            // The name has minute precision. A second run in the same minute into the same
            // directory overwrites the earlier file, because this StreamWriter constructor
            // truncates an existing file.
            string newScriptFilePath = Path.Combine(directory, String.Format("upgrade-script_{0}.sql", DateTime.Now.ToString("yyyyMMddHHmm")));

            using (var sw = new StreamWriter(newScriptFilePath)) {
                sw.Write(CreateUpgradeScript(newScriptQueue));
                sw.Close();
            }
            return new FileInfo(newScriptFilePath);
        }

        private String ConvertInputString(Match match) {
            return match.Value.Replace(";", "#ASCII(59)");
        }

        private String ConvertOutputString(Match match) {
            return match.Value.Replace("#ASCII(59)", ";");
        }

        /// <summary>
        /// Consecutive non-marker parts go into one temporary function. Each marker closes the open
        /// group and writes its definition at top level. For the queue [A, B, marker, C] the output
        /// is: temp function {A, B} created, called and dropped; the extracted definition; then
        /// temp function {C} created, called and dropped.
        /// </summary>
        private string CreateUpgradeScript(List<string> newScriptQueue) {
            sbUpgradeScript = new StringBuilder();
            sbUpgradeScript.AppendLine("/*********************************************************************************");
            sbUpgradeScript.AppendLine("*                       Script de Atualização RENLEREN WecDB                      *");
            sbUpgradeScript.AppendLine("*                                                                                *");
            sbUpgradeScript.AppendLine("*                    Data/Hora de geração: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "                   *");
            sbUpgradeScript.AppendLine("*********************************************************************************/");
            sbUpgradeScript.AppendLine("");
            sbUpgradeScript.AppendLine("--  Este arquivo reune o(s) script(s):");
            foreach (var fileName in fileNames) {
                sbUpgradeScript.AppendLineFormat("   -- {0}", fileName);
            }
            sbUpgradeScript.AppendLine("");

            bool newFunctionOpened = false;
            bool newFunctionClosed = false;
            foreach (string scriptPart in newScriptQueue) {
                // Marker parts close the current group before the definition is written. A CREATE
                // FUNCTION cannot be nested inside the temporary function's body.
                if (rgPlpsqlMark.IsMatch(scriptPart)) {
                    if (newFunctionOpened) {
                        newFunctionClosed = true;
                        newFunctionOpened = false;
                        EndAndExecuteCurrentFunction();
                    }
                    sbUpgradeScript.AppendLine("");
                    // TrimEnd removes the ';' added by PrepareScriptPart so the text equals the
                    // dictionary key.
                    sbUpgradeScript.AppendLine(dicFunctions[scriptPart.TrimEnd(';')]);
                    sbUpgradeScript.AppendLine("");
                } else {
                    if (!newFunctionOpened) {
                        newFunctionOpened = true;
                        newFunctionClosed = false;
                        OpenNewFunction();
                    }
                    sbUpgradeScript.AppendLine(scriptPart);
                }
            }

            // Closes the last group when the queue ends inside one. A queue ending in a marker
            // leaves nothing open.
            if (newFunctionOpened && !newFunctionClosed) {
                newFunctionClosed = true;
                EndAndExecuteCurrentFunction();
            }

            return sbUpgradeScript.ToString();
        }

        private void OpenNewFunction() {
            // The name has one-second resolution. Two groups in the same second get the same name,
            // which still works because each function is dropped before the next one is created
            // with CREATE OR REPLACE.
            currentUpgradeFunction = "public._tmp_upgrade_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            sbUpgradeScript.AppendLine("CREATE OR REPLACE FUNCTION " + currentUpgradeFunction + "()");
            sbUpgradeScript.AppendLine("  RETURNS VOID AS");
            sbUpgradeScript.AppendLine("$BODY$");
            sbUpgradeScript.AppendLine("--  Este arquivo reune o(s) script(s):");
            foreach (var fileName in fileNames) {
                sbUpgradeScript.AppendLineFormat("   -- {0}", fileName);
            }
            sbUpgradeScript.AppendLine("");
            // The DECLARE section is left empty. The guarded statements use no local variables.
            sbUpgradeScript.AppendLine("DECLARE");
            sbUpgradeScript.AppendLine("BEGIN");
        }

        private void EndAndExecuteCurrentFunction() {
            sbUpgradeScript.AppendLine("END;");
            sbUpgradeScript.AppendLine("$BODY$");
            sbUpgradeScript.AppendLine("LANGUAGE plpgsql VOLATILE;");
            // Calls the function at once, then drops it so it does not remain in the public schema
            // after the upgrade.
            sbUpgradeScript.AppendLine("SELECT " + currentUpgradeFunction + "();");
            sbUpgradeScript.AppendLine("DROP FUNCTION " + currentUpgradeFunction + "();");
        }

        private string CleanScript(string script, bool removeSqlComments, bool removeDelimiter = true) {
            if (removeSqlComments) {
                // Removendo comentário tipo SQL (/* comentário */)
                script = Regex.Replace(script, @"/\*.*?\*/", "", RegexOptions.Singleline);
                // Removendo comentário tipo SQL (-- comentário \n)
                script = Regex.Replace(script, @"--.*", "", RegexOptions.Multiline);
            }
            // Remover linhas vazias
            script = Regex.Replace(script, @"^[\s\t\r\n]+$", "", RegexOptions.Multiline);
            // Remover espaços e quebras no inicio e no fim do script;
            script = script.Trim();
            // Remover quebra no fim do script por conta do split (;)
            if (removeDelimiter) {
                // After Trim, '$' can only match at the very end, so only one ';' goes: "DROP
                // TABLE x;;" becomes "DROP TABLE x;".
                script = Regex.Replace(script, @";$", "", RegexOptions.Singleline);
            }
            return script;
        }

        /// <summary>
        /// The first pattern that matches decides the wrapper, so order matters; for example,
        /// rgAddConstraint must come before rgAddColumn. Unmatched parts get back the ';' that the
        /// split removed.
        /// </summary>
        private string PrepareScriptPart(string scriptPart) {

            scriptPart = CleanScript(scriptPart, true);

            if (rgCreateSchema.IsMatch(scriptPart)) {
                return CreateSchema(scriptPart);
            }

            if (rgSetSearchPath.IsMatch(scriptPart)) {
                return SetSearchPath(scriptPart);
            }

            if (rgCreateSequence.IsMatch(scriptPart)) {
                return CreateSequence(scriptPart);
            }

            if (rgAlterSequence.IsMatch(scriptPart)) {
                return AlterSequence(scriptPart);
            }

            if (rgCreateTable.IsMatch(scriptPart)) {
                return CreateTable(scriptPart);
            }

            if (rgRenameTable.IsMatch(scriptPart)) {
                return RenameTable(scriptPart);
            }

            if (rgCommentTable.IsMatch(scriptPart)) {
                return CommentTable(scriptPart);
            }

            if (rgCommentColumn.IsMatch(scriptPart)) {
                return CommentColumn(scriptPart);
            }

            if (rgRenameColumn.IsMatch(scriptPart)) {
                return RenameColumn(scriptPart);
            }

            if (rgInsert.IsMatch(scriptPart)) {
                return Insert(scriptPart);
            }

            if (rgUpdate.IsMatch(scriptPart)) {
                return Update(scriptPart);
            }

            if (rgDelete.IsMatch(scriptPart)) {
                return Delete(scriptPart);
            }

            if (rgAddConstraint.IsMatch(scriptPart)) {
                return AddConstraint(scriptPart);
            }

            if (rgRenameConstraint.IsMatch(scriptPart)) {
                return RenameConstraint(scriptPart);
            }

            if (rgDropConstraint.IsMatch(scriptPart)) {
                return DropConstraint(scriptPart);
            }

            if (rgAddColumn.IsMatch(scriptPart)) {
                return AddColumn(scriptPart);
            }

            if (rgDropColumn.IsMatch(scriptPart)) {
                return DropColumn(scriptPart);
            }

            if (rgSelectFunction.IsMatch(scriptPart)) {
                return SelectFunction(scriptPart);
            }

            if (rgCreateIndex.IsMatch(scriptPart)) {
                return CreateIndex(scriptPart);
            }

            return scriptPart + ";";
        }

        /// <summary>
        /// Set by SetSearchPath, used by later unqualified statements, and kept across later calls
        /// on the same instance.
        /// </summary>
        private string lastSearchPath;
        /// <summary>
        /// An explicit schema wins. Otherwise the last search_path is used, otherwise "public".
        /// After "SET search_path = vendas", "CREATE TABLE clientes" is checked as
        /// "vendas.clientes".
        /// </summary>
        private string SchemaToUse(string scriptPartSchema) {
            if (!String.IsNullOrEmpty(scriptPartSchema)) {
                return scriptPartSchema;
            }
            return lastSearchPath ?? "public";
        }

        private string CreateSchema(string scriptPart) {
            var rResult = rgCreateSchema.Match(scriptPart);
            var bld = new StringBuilder();
            // The check for the schema passes its name in the third argument, with an empty second
            // argument.
            bld.AppendLineFormat(@"IF NOT public.fnc_objectoexiste('NAMESPACE', '', '{0}') THEN", rResult.Groups["schema"].Value);
            bld.AppendLineFormat(@"	{0};", scriptPart);
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string SetSearchPath(string scriptPart) {
            var rResult = rgSetSearchPath.Match(scriptPart);
            // The schema is remembered for later statements before the schema-creating guard is
            // written.
            lastSearchPath = rResult.Groups["schema"].Value;
            var bld = new StringBuilder();
            bld.AppendLineFormat(@"IF NOT public.fnc_objectoexiste('NAMESPACE', '', '{0}') THEN", rResult.Groups["schema"].Value);
            // Creates the schema if it is missing, so the SET search_path emitted below points at
            // an existing schema.
            bld.AppendLineFormat(@"	CREATE SCHEMA {0};", rResult.Groups["schema"].Value);
            bld.AppendLine(@"END IF;");
            bld.AppendLineFormat(@"{0};", scriptPart);
            return bld.ToString();
        }

        private string CreateSequence(string scriptPart) {
            var rResult = rgCreateSequence.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            bld.AppendLineFormat(@"IF NOT public.fnc_objectoexiste('SEQUENCE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["sequence"].Value);
            bld.AppendLineFormat(@"	{0};", scriptPart);
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string AlterSequence(string scriptPart) {
            var rResult = rgAlterSequence.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            // ALTER SEQUENCE runs only when the sequence already exists.
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('SEQUENCE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["sequence"].Value);
            bld.AppendLineFormat(@"	{0};", scriptPart);
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string CreateTable(string scriptPart) {
            var rResult = rgCreateTable.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            bld.AppendLineFormat(@"IF NOT public.fnc_objectoexiste('TABLE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["tabela"].Value);
            // IndentCode tabs every line of a multi-line CREATE TABLE body, not just the first.
            bld.AppendLineFormat(@"{0};", IndentCode(scriptPart,1));
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string RenameTable(string scriptPart) {
            var rResult = rgRenameTable.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            // Runs only while the old table name still exists, so a rerun after the rename skips
            // it.
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('TABLE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["tabela"].Value);
            bld.AppendLineFormat(@"{0};", IndentCode(scriptPart, 1));
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string CommentTable(string scriptPart) {
            var rResult = rgCommentTable.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('TABLE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["tabela"].Value);
            bld.AppendLineFormat(@"	{0};", scriptPart);
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string CommentColumn(string scriptPart) {
            var rResult = rgCommentColumn.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('COLUMN', '{0}.{1}', '{2}') THEN",
                schemaToUse,
                rResult.Groups["tabela"].Value,
                rResult.Groups["coluna"].Value);
            bld.AppendLineFormat(@"	{0};", scriptPart);
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string RenameColumn(string scriptPart) {
            var rResult = rgRenameColumn.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            // Guarded on the old column name. Once the rename has happened, the check fails and
            // the statement is skipped.
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('COLUMN', '{0}.{1}', '{2}') THEN", 
                schemaToUse,
                rResult.Groups["tabela"].Value,
                rResult.Groups["nomeantigo"].Value);
            bld.AppendLineFormat(@"	{0};", scriptPart);
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        /// <summary>
        /// The exception block lets a duplicate-key INSERT on a rerun be reported with RAISE INFO
        /// instead of aborting the whole upgrade. Any other error is not caught.
        /// </summary>
        private string Insert(string scriptPart) {
            var bld = new StringBuilder();
            bld.AppendLine(@"BEGIN");
            bld.AppendLine(IndentCode(scriptPart,1) + ";");
            bld.AppendLine(@"EXCEPTION");
            bld.AppendLine(@"	WHEN unique_violation THEN");
            bld.AppendLine(@"		RAISE INFO '%', SQLERRM;");
            bld.AppendLine(@"END;");            
            return bld.ToString();
        }

        private string Update(string scriptPart) {
            var bld = new StringBuilder();
            bld.AppendLine(@"BEGIN");
            bld.AppendLine(IndentCode(scriptPart, 1) + ";");
            bld.AppendLine(@"EXCEPTION");
            bld.AppendLine(@"	WHEN unique_violation THEN");
            bld.AppendLine(@"		RAISE INFO '%', SQLERRM;");
            bld.AppendLine(@"END;");
            return bld.ToString();
        }

        /// <summary>
        /// DELETE gets no guard. Deleting again on a rerun is harmless.
        /// </summary>
        private string Delete(string scriptPart) {
            return scriptPart + ";";
        }

        private string AddColumn(string scriptPart) {
            var rResult = rgAddColumn.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('TABLE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["tabela"].Value);
            // Nested checks: the table must exist and the column must not exist yet.
            bld.AppendLineFormat(@"	IF NOT public.fnc_objectoexiste('COLUMN', '{0}.{1}', '{2}') THEN", schemaToUse, rResult.Groups["tabela"].Value, rResult.Groups["coluna"].Value);
            bld.AppendLineFormat(@"		{0};", scriptPart);
            bld.AppendLine(@"	END IF;");
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string DropColumn(string scriptPart) {
            var rResult = rgDropColumn.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('TABLE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["tabela"].Value);
            bld.AppendLineFormat(@"	IF public.fnc_objectoexiste('COLUMN', '{0}.{1}', '{2}') THEN", schemaToUse, rResult.Groups["tabela"].Value, rResult.Groups["coluna"].Value);
            bld.AppendLineFormat(@"		{0};", scriptPart);
            bld.AppendLine(@"	END IF;");
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        /// <summary>
        /// Only the captured call is kept: "SELECT fnc_ajusta()" becomes "PERFORM fnc_ajusta();".
        /// </summary>
        private string SelectFunction(string scriptPart) {
            string funcName = rgSelectFunction.Match(scriptPart).Groups["function"].Value;
            return String.Format("PERFORM {0};", funcName);
        }
        
        private string CreateIndex(string scriptPart) {
            var rResult = rgCreateIndex.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('TABLE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["tabela"].Value);
            // The index check passes the table in the second argument and the index name in the
            // third.
            bld.AppendLineFormat(@"	IF NOT public.fnc_objectoexiste('INDEX', '{0}.{1}', '{2}') THEN", schemaToUse, rResult.Groups["tabela"].Value, rResult.Groups["indice"].Value);
            bld.AppendLineFormat(@"		{0};", scriptPart);
            bld.AppendLine(@"	END IF;");
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string AddConstraint(string scriptPart) {
            var rResult = rgAddConstraint.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            // Collapses inner whitespace and adds a suffix: "FOREIGN   KEY" becomes "FOREIGN KEY
            // CONSTRAINT", which is the object type passed to the existence check.
            string tipoConstraint = Regex.Replace(rResult.Groups["tipoConstraint"].Value, @"\s+", @" ") + @" CONSTRAINT";
            // For a primary key the name is left empty, so the check is made by table. A table has
            // at most one primary key whatever its name.
            bool isPrimaryKey = Regex.IsMatch(tipoConstraint, @"PRIMARY\s+KEY", RegexOptions.IgnoreCase);
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('TABLE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["tabela"].Value);
            bld.AppendLineFormat(@"	IF NOT public.fnc_objectoexiste('{0}', '{1}.{2}', '{3}') THEN",
                tipoConstraint,
                schemaToUse,
                rResult.Groups["tabela"].Value,
                isPrimaryKey ? "" : rResult.Groups["constraint"].Value);
            bld.AppendLineFormat(@"		{0};", scriptPart);
            bld.AppendLine(@"	END IF;");
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string RenameConstraint(string scriptPart) {
            var rResult = rgRenameConstraint.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            // SUBSTRING pulls the "major.minor" number out of the version() string, for example
            // "9.6" or "12.3", and compares it numerically. The statement runs only on servers
            // reporting 9.2 or higher.
            bld.AppendLineFormat(@"IF SUBSTRING(version() FROM 'PostgreSQL ([0-9]+[.][0-9]+)')::NUMERIC >= 9.2 AND public.fnc_objectoexiste('TABLE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["tabela"].Value);
            bld.AppendLineFormat(@"	IF public.fnc_objectoexiste('CONSTRAINT', '{0}.{1}', '{2}') THEN",
                schemaToUse,
                rResult.Groups["tabela"].Value,
                rResult.Groups["constraint"].Value);
            // EXECUTE runs the statement as a dynamic string, so the server parses its text only
            // when the guards let it run.
            bld.AppendLineFormat(@"		EXECUTE '{0}';", scriptPart);
            bld.AppendLine(@"	END IF;");
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string DropConstraint(string scriptPart) {
            var rResult = rgDropConstraint.Match(scriptPart);
            var bld = new StringBuilder();
            string schemaToUse = SchemaToUse(rResult.Groups["schema"].Value);
            bld.AppendLineFormat(@"IF public.fnc_objectoexiste('TABLE', '{0}.{1}', '') THEN", schemaToUse, rResult.Groups["tabela"].Value);
            bld.AppendLineFormat(@"	IF public.fnc_objectoexiste('CONSTRAINT', '{0}.{1}', '{2}') THEN",
                schemaToUse,
                rResult.Groups["tabela"].Value,
                rResult.Groups["constraint"].Value);
            // The drop is issued through EXECUTE as a string, like the rename, and only when both
            // the table and the named constraint exist.
            bld.AppendLineFormat(@"		EXECUTE '{0}';", scriptPart);
            bld.AppendLine(@"	END IF;");
            bld.AppendLine(@"END IF;");
            return bld.ToString();
        }

        private string IndentCode(string scriptPart, int level) {
            // Inserts the given number of tabs before the first character of each line. '.' needs
            // a character, so empty lines are left unindented.
            return Regex.Replace(scriptPart, @"^(.)", new string('\t', level) + @"$1", RegexOptions.Multiline);
        }
    }
}
