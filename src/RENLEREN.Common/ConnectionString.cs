/*
 * Converts between a database connection string and its separate parts: server, port, user,
 * password, database, DSN, schema and leftover parameters, for each DotNetDataProvider. Parsing
 * happens in the (provider name, string) constructor, which picks one Desmonta method per
 * provider. Each Desmonta method pulls known keys out of the string with ExtractAndRemove, fills
 * in default values, and usually keeps the remaining text in ParametrosAdicionais. Building
 * happens in ToString, which picks the matching Conn method and then appends ParametrosAdicionais
 * after a semicolon. GetSGBD maps a dotted provider name to an SGBD value, and
 * GerarTextoIdentificacaoConexao formats a short label from the parts.
 */
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using RENLEREN.Common.Enums;
using System.Text;

namespace RENLEREN.Common
{
    /// <summary>
    /// Representa uma connection string para conectar a um sistema gerenciador de banco de dados (database), e prove a habilidade de desmontar o connection string em suas
    /// partes ou montar um compilado uma string de conexao.
    /// </summary>
    public class ConnectionString
    {
        /// <summary>
        /// Obtém ou define o provider do database.
        /// </summary>
        public DotNetDataProvider Provider { get; set; }
        /// <summary>
        /// Obtém ou define o endereco do servidor do database.
        /// </summary>
        public string Servidor { get; set; }
        /// <summary>
        /// Obtém ou define o número da porta para se conectar ao database
        /// </summary>
        public int Porta { get; set; }
        /// <summary>
        /// Obtém ou define o usuario para se conectar ao database
        /// </summary>
        public string Usuario { get; set; }
        /// <summary>
        /// Obtém ou define a senha para se conectar ao database
        /// </summary>
        public string Senha { get; set; }
        /// <summary>
        /// Obtém ou define o nome do database
        /// </summary>
        public string NomeBanco { get; set; }
        /// <summary>
        /// Obtém ou define o nome do DSN (usado para data link utilizando databases nativos externos, ou ODBC).
        /// </summary>
        public string NomeDSN { get; set; }

        /// <summary>
        /// Obtem ou define o nome do Schema que será acessado
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// Obtém ou define os parametros adicionais, que serão acrescentados no fim da connection string.
        /// </summary>
        public string ParametrosAdicionais { get; set; }
        /// <summary>
        /// Obtém ou define o nome do provider a gerenciar esta connectionstring.
        ///</summary>
        public string ProviderName
        {
            // Turns the enum member back into a dotted name by replacing each underscore with a
            // dot, so System_Data_SqlClient gives System.Data.SqlClient.
            get { return this.Provider.GetName(); }
            // Dots become underscores so that the dotted name matches an enum member name, so
            // MySql.Data.MySqlClient becomes MySql_Data_MySqlClient. A null value fails on Replace
            // with a NullReferenceException.
            set { this.Provider = value.Replace(".", "_").EnumValueOf<DotNetDataProvider>(); }
        }

        /// <summary>
        /// Cria um construtor em branco. Usado para gerar objetos ConnectionString vazios a fim de serem montado posteriormente.
        /// </summary>
        public ConnectionString()
        {

        }

        /// <summary>
        /// Sets only the server fields. NomeDSN, Schema and ParametrosAdicionais stay null, so
        /// ToString writes just the provider's own keys.
        /// </summary>
        public ConnectionString(DotNetDataProvider providerName, string host, int port, string dbName, string dbUser, string userPassword)
        {
            this.Provider = providerName;
            this.Servidor = host;
            this.Porta = port;
            this.NomeBanco = dbName;
            this.Usuario = dbUser;
            this.Senha = userPassword;
        }

        public ConnectionString(string providerName)
        {
            if (providerName == null)
                throw new ArgumentNullException(nameof(providerName));

            // Sets only Provider, passing DotNetDataProvider.Unknown to EnumValueOf as its default
            // argument. The string itself is not parsed.
            this.Provider = providerName.Replace(".", "_").EnumValueOf<DotNetDataProvider>(DotNetDataProvider.Unknown);
        }

        /// <summary>
        /// Inicializa uma nova instancia da classe ConnectionString a partir de um determinado IConnection.
        /// </summary>
        public ConnectionString(IConnection connection)
        {
            // Copies the fields one by one. A null PortaBanco becomes 0, which the builders that
            // test Porta > 0 treat as no port. Schema is not copied.
            Provider = connection.DbProvider;
            NomeDSN = connection.NomeDSN;
            Servidor = connection.Servidor;
            Porta = connection.PortaBanco.GetValueOrDefault();
            NomeBanco = connection.NomeBanco;
            Usuario = connection.UsuarioBanco;
            Senha = connection.SenhaUsuarioBanco;
            ParametrosAdicionais = connection.ParametrosAdicionais;
        }

        /// <summary>
        /// Cria uma nova instância da classe ConnectionString.
        /// Desmonta um Connection String para preencher as propriedades da classe.
        /// </summary>
        public ConnectionString(string pProviderName, string pConnectionString)
        {
            // Unlike the single-argument constructor, no default member is passed to EnumValueOf
            // here.
            this.Provider = pProviderName.Replace(".", "_").EnumValueOf<DotNetDataProvider>();

            // Each case hands the raw string to one parser. A provider without a case, such as
            // Unknown, leaves every part unset.
            switch (this.Provider)
            {
                case DotNetDataProvider.System_Data_SqlClient:
                    DesmontaConnSqlServer(pConnectionString);
                    break;

                case DotNetDataProvider.Npgsql:
                    DesmontaConnNpgsql(pConnectionString);
                    break;

                // Both PostgreSQL provider members share one parser.
                case DotNetDataProvider.CoreLab_PostgreSql:
                case DotNetDataProvider.Devart_Data_PostgreSql:
                    DesmontaConnDevartPgSql(pConnectionString);
                    break;

                case DotNetDataProvider.MySql_Data_MySqlClient:
                    DesmontaConnMySqlClient(pConnectionString);
                    break;

                case DotNetDataProvider.System_Data_OracleClient:
                    DesmontaConnOracleClient(pConnectionString);
                    break;

                case DotNetDataProvider.System_Data_Odbc:
                    DesmontaConnODBC(pConnectionString);
                    break;

                case DotNetDataProvider.System_Data_OleDb:
                    DesmontaConnOleDb(pConnectionString);
                    break;

                case DotNetDataProvider.IBM_Data_DB2:
                    DesmontaConnIBMDataDB2(pConnectionString);
                    break;

                case DotNetDataProvider.FirebirdSql_Data_FirebirdClient:
                    DesmontaConnFireBirdClient(pConnectionString);
                    break;

                case DotNetDataProvider.Dbisam:
                    DesmontaDbisamClient(pConnectionString);
                    break;

                // Both Oracle data access members share one parser.
                case DotNetDataProvider.Oracle_DataAccess_Client:
                case DotNetDataProvider.Oracle_ManagedDataAccess_Client:
                    DesmontaConnOracleDataAccessClient(pConnectionString);
                    break;
            }

        }

        /// <summary>
        /// The enum's ToString gives the underscore name, which the chained constructor's Replace
        /// leaves unchanged, so it resolves back to the same member.
        /// </summary>
        public ConnectionString(DotNetDataProvider pProvider, string pConnectionString) : this(pProvider.ToString(), pConnectionString)
        {
        }

        /// <summary>
        /// Adiciona os parametros adicionais na connection string. São parametros usados depois da da definição do banco
        /// de dados na propria connection string.
        /// </summary>
        /// <param name="pParametro">Parametro a ser adicionado, por exemplo: "timeout"</param>
        /// <param name="pValor">Valor do parametro a ser adicionado, por exemplo: "30"</param>
        public void AddParametroAdicional(string pParametro, string pValor)
        {
            // Pairs are written as name=value with no spaces, so AddParametroAdicional("Timeout",
            // "30") adds Timeout=30.
            string param = pParametro + "=" + pValor;

            if (this.ParametrosAdicionais != null && this.ParametrosAdicionais.Length > 0)
            {
                // The duplicate check is a case-insensitive substring test on the whole list.
                // Adding Timeout=30 to timeout=30;Pooling=true therefore changes nothing.
                if (!this.ParametrosAdicionais.ToUpper().Contains(param.ToUpper()))
                {
                    this.ParametrosAdicionais += ";" + param;
                }
            }
            else
            {
                this.ParametrosAdicionais = param;
            }

        }

        /// <summary>
        /// Limpa os parametros da Connection String.
        /// </summary>
        public void Clear()
        {
            // Most fields reset to empty strings. Servidor becomes null, Provider becomes Npgsql
            // rather than Unknown, and Schema keeps its value.
            this.NomeBanco = "";
            this.Servidor = null;
            this.Senha = "";
            this.Usuario = "";
            this.Porta = 0;
            this.NomeDSN = "";
            this.ParametrosAdicionais = "";
            this.Provider = DotNetDataProvider.Npgsql;
        }

        /// <summary>
        /// Monta e retorna a connection string com base nas propriedades da classe ConnectionString
        /// </summary>
        /// <returns>Uma nova string que representa a connection string montada.</returns>
        public override string ToString()
        {
            String str = "";

            // Servidor, NomeBanco and Usuario are trimmed in place, so the object keeps the
            // trimmed values after this call.
            if (Servidor != null)
            {
                Servidor = Servidor.Trim();
            }

            if (NomeBanco != null)
            {
                NomeBanco = NomeBanco.Trim();
            }

            if (Usuario != null)
            {
                Usuario = Usuario.Trim();
            }

            // Picks the builder for the provider. A provider without a case gives an empty base
            // string.
            switch (this.Provider)
            {
                case DotNetDataProvider.System_Data_SqlClient:
                    str = ConnSqlServer();
                    break;
                case DotNetDataProvider.CoreLab_PostgreSql:
                case DotNetDataProvider.Devart_Data_PostgreSql:
                    str = ConnDevartPgSql();
                    break;

                case DotNetDataProvider.Npgsql:
                    str = ConnNpgsql();
                    break;

                case DotNetDataProvider.MySql_Data_MySqlClient:
                    str = ConnMySqlClient();
                    break;

                case DotNetDataProvider.System_Data_OracleClient:
                    str = ConnOracleClient();
                    break;

                case DotNetDataProvider.System_Data_Odbc:
                    str = ConnODBC();
                    break;

                case DotNetDataProvider.System_Data_OleDb:
                    str = ConnOleDb();
                    break;

                case DotNetDataProvider.IBM_Data_DB2:
                    str = ConnIBMDataDB2();
                    break;

                case DotNetDataProvider.FirebirdSql_Data_FirebirdClient:
                    str = ConnFireBirdClient();
                    break;

                case DotNetDataProvider.Dbisam:
                    str = ConnDbisamClient();
                    break;

                case DotNetDataProvider.Oracle_DataAccess_Client:
                case DotNetDataProvider.Oracle_ManagedDataAccess_Client:
                    str = ConnOracleDataAccessClient();
                    break;

                default:
                    str = "";
                    break;
            }

            // A base of Data Source=srv;Initial Catalog=db does not end with a semicolon, so
            // extras of Connect Timeout=30 give Data Source=srv;Initial Catalog=db;Connect
            // Timeout=30. An empty base gives a result that starts with a semicolon.
            if (!string.IsNullOrEmpty(this.ParametrosAdicionais))
            {
                if (str.Trim().EndsWith(";"))
                {
                    str += this.ParametrosAdicionais;
                }
                else
                {
                    str += ";" + this.ParametrosAdicionais;
                }
            }

            return str;
        }


        #region Método de montagem da Connection String para cada tipo de provider suportado.
        /// <summary>
        /// Always writes user, password, host, database and port, so a Porta of 0 is written as
        /// Port=0. Schema is added only when set. DbConnectionStringBuilder quotes values that need
        /// quoting.
        /// </summary>
        private string ConnDevartPgSql()
        {
            DbConnectionStringBuilder stringBuilder = new DbConnectionStringBuilder();
            stringBuilder.Add("User Id", Usuario);
            stringBuilder.Add("Password", Senha);
            stringBuilder.Add("host", Servidor);
            stringBuilder.Add("Database", NomeBanco);
            stringBuilder.Add("Port", Porta);
            if (!string.IsNullOrEmpty(this.Schema))
            {
                stringBuilder.Add("Schema", this.Schema);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same as the Devart builder except for three things: Server is the host key, SearchPath
        /// carries the schema, and a null password is written as empty.
        /// </summary>
        private string ConnNpgsql()
        {
            DbConnectionStringBuilder stringBuilder = new DbConnectionStringBuilder();
            stringBuilder.Add("User Id", Usuario);
            stringBuilder.Add("Password", Senha ?? string.Empty);
            stringBuilder.Add("Server", Servidor);
            stringBuilder.Add("Database", NomeBanco);
            stringBuilder.Add("Port", Porta);
            if (!string.IsNullOrEmpty(this.Schema))
            {
                stringBuilder.Add("SearchPath", this.Schema);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The port is written only when positive.
        /// </summary>
        private string ConnMySqlClient()
        {
            DbConnectionStringBuilder stringBuilder = new DbConnectionStringBuilder();
            stringBuilder.Add("Uid", Usuario);
            stringBuilder.Add("Pwd", Senha);
            stringBuilder.Add("Server", Servidor);
            stringBuilder.Add("Database", NomeBanco);
            if (this.Porta > 0)
            {
                stringBuilder.Add("Port", this.Porta);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Uses SqlConnectionStringBuilder, so keys come out in its own spelling, such as User ID
        /// and Initial Catalog. Porta is never written, and the user and password are left out when
        /// empty.
        /// </summary>
        private string ConnSqlServer()
        {
            SqlConnectionStringBuilder sqlConStrBuild = new SqlConnectionStringBuilder();
            if (!string.IsNullOrEmpty(Usuario))
            {
                sqlConStrBuild.UserID = Usuario;
            }
            if (!string.IsNullOrEmpty(Senha))
            {
                sqlConStrBuild.Password = Senha;
            }
            sqlConStrBuild.DataSource = Servidor;
            sqlConStrBuild.InitialCatalog = NomeBanco;

            return sqlConStrBuild.ToString();
        }

        /// <summary>
        /// Writes only the user, password and Data Source. NomeBanco and Porta are not written.
        /// </summary>
        private string ConnOracleClient()
        {
            DbConnectionStringBuilder stringBuilder = new DbConnectionStringBuilder();
            stringBuilder.Add("User Id", Usuario);
            stringBuilder.Add("Password", Senha);
            stringBuilder.Add("Data Source", Servidor);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Each of the DSN, uid and pwd keys is written only when non-empty, so an object with all
        /// three empty gives an empty string.
        /// </summary>
        private string ConnODBC()
        {
            OdbcConnectionStringBuilder connBuilder = new OdbcConnectionStringBuilder();
            if (!string.IsNullOrEmpty(NomeDSN))
            {
                connBuilder.Dsn = NomeDSN;
            }

            if (!string.IsNullOrEmpty(Usuario))
            {
                connBuilder.Add("uid", Usuario);
            }

            if (!string.IsNullOrEmpty(Senha))
            {
                connBuilder.Add("pwd", Senha);
            }

            return connBuilder.ToString();
        }

        /// <summary>
        /// Writes only NomeBanco, as Data Source. The server, port, user and password are not
        /// written.
        /// </summary>
        private string ConnOleDb()
        {
            StringBuilder connString = new StringBuilder();
            connString.AppendFormat("Data Source={0}", NomeBanco);

            return connString.ToString();
        }

        /// <summary>
        /// Host and port are joined into one Server value, so Servidor db2srv with Porta 50001
        /// gives Server=db2srv:50001. DesmontaConnIBMDataDB2 splits that value back on the colon.
        /// </summary>
        private string ConnIBMDataDB2()
        {
            DbConnectionStringBuilder stringBuilder = new DbConnectionStringBuilder();
            if (Porta > 0)
                stringBuilder.Add("Server", Servidor + ":" + Porta);
            else
                stringBuilder.Add("Server", Servidor);
            stringBuilder.Add("UID", Usuario);
            stringBuilder.Add("PWD", Senha);
            stringBuilder.Add("Database", NomeBanco);
            if (!string.IsNullOrEmpty(this.Schema))
            {
                stringBuilder.Add("CurrentSchema", this.Schema);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Only Database is always written, and each other key is added only when set. The key
        /// names are the ones DesmontaConnFireBirdClient looks for.
        /// </summary>
        private string ConnFireBirdClient()
        {
            DbConnectionStringBuilder stringBuilder = new DbConnectionStringBuilder();
            if (!string.IsNullOrEmpty(Servidor))
            {
                stringBuilder.Add("DataSource", Servidor);
            }

            if (Porta > 0)
            {
                stringBuilder.Add("Port", Porta);
            }

            stringBuilder.Add("Database", NomeBanco);

            if (!string.IsNullOrEmpty(Usuario))
            {
                stringBuilder.Add("User", Usuario);
            }

            if (!string.IsNullOrEmpty(Senha))
            {
                stringBuilder.Add("Password", Senha);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Follows the Firebird pattern with Host and UserID as keys. DesmontaDbisamClient looks
        /// for UserId, and ExtractAndRemove ignores case, so the two still match.
        /// </summary>
        private string ConnDbisamClient()
        {
            DbConnectionStringBuilder stringBuilder = new DbConnectionStringBuilder();

            if (!string.IsNullOrEmpty(Servidor))
            {
                stringBuilder.Add("Host", Servidor);
            }

            if (Porta > 0)
            {
                stringBuilder.Add("Port", Porta);
            }

            stringBuilder.Add("Database", NomeBanco);

            if (!string.IsNullOrEmpty(Usuario))
            {
                stringBuilder.Add("UserID", Usuario);
            }

            if (!string.IsNullOrEmpty(Senha))
            {
                stringBuilder.Add("Password", Senha);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Builds a descriptor-style Data Source by hand, so no value is quoted. Servidor srv,
        /// Porta 1521, NomeBanco ORCL, user u and password p give Data Source = (DESCRIPTION =
        /// (ADDRESS = (PROTOCOL = TCP)(HOST = srv)(PORT = 1521))(CONNECT_DATA = (SERVICE_NAME =
        /// ORCL)));User Id = u;Password = p; and the trailing semicolon makes ToString append
        /// extras with no extra separator.
        /// </summary>
        private string ConnOracleDataAccessClient()
        {
            StringBuilder connString = new StringBuilder();

            connString.Append("Data Source = ");
            connString.Append("(DESCRIPTION = ");
            connString.AppendFormat("(ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1}))", Servidor, Porta);
            connString.AppendFormat("(CONNECT_DATA = (SERVICE_NAME = {0})));", NomeBanco);
            connString.AppendFormat("User Id = {0};Password = {1};", Usuario, Senha);

            return connString.ToString();
        }

        #endregion

        #region Método de montagem e desmontagem da Connection String para cada tipo de provider suportado.

        /// <summary>
        /// Each ExtractAndRemove call strips its match from pConnString, so the later calls see a
        /// shorter string. In this parser the leftover text is not stored in ParametrosAdicionais.
        /// </summary>
        private void DesmontaConnDevartPgSql(string pConnString)
        {
            this.Usuario = this.ExtractAndRemove(ref pConnString, "user", "user id");
            this.Senha = this.ExtractAndRemove(ref pConnString, "password", "pwd");
            this.Servidor = this.ExtractAndRemove(ref pConnString, "host");
            this.NomeBanco = this.ExtractAndRemove(ref pConnString, "database");
            // Convert.ToInt32 turns a missing key (null) into 0, and the check below then replaces
            // 0 with 5432. A non-numeric value throws a FormatException.
            this.Porta = Convert.ToInt32(this.ExtractAndRemove(ref pConnString, "port"));
            this.Schema = this.ExtractAndRemove(ref pConnString, "schema");
            if (this.Porta == 0)
            {
                this.Porta = 5432;
            }
            // An empty or missing user falls back to postgres.
            if (String.IsNullOrEmpty(this.Usuario))
            {
                this.Usuario = "postgres";
            }
        }

        private void DesmontaConnNpgsql(string pConnString)
        {
            // The alternation tries user first and backtracks when the text after it is not
            // followed by =, so username=x still fills Usuario with x.
            this.Usuario = this.ExtractAndRemove(ref pConnString, "user", "user id", "username");
            this.Senha = this.ExtractAndRemove(ref pConnString, "password", "pwd");
            this.Servidor = this.ExtractAndRemove(ref pConnString, "server", "host");
            this.NomeBanco = this.ExtractAndRemove(ref pConnString, "database");
            this.Porta = Convert.ToInt32(this.ExtractAndRemove(ref pConnString, "port"));
            this.Schema = this.ExtractAndRemove(ref pConnString, "searchpath");
            // This is whatever is left after the known keys are removed, so
            // Server=h;Port=5433;Pooling=true leaves Pooling=true.
            this.ParametrosAdicionais = pConnString;
            if (this.Porta == 0)
            {
                this.Porta = 5432;
            }
            if (String.IsNullOrEmpty(this.Usuario))
            {
                this.Usuario = "postgres";
            }
        }

        /// <summary>
        /// Porta is not read from the string. On a new instance it is 0, so it becomes 1433.
        /// </summary>
        private void DesmontaConnSqlServer(string pConnString)
        {
            this.Usuario = this.ExtractAndRemove(ref pConnString, "User Id", "UId", "username");
            this.Senha = this.ExtractAndRemove(ref pConnString, "Password", "pwd");
            // Any of the three host keys fills Servidor. Replace removes every matching pair, so
            // repeated keys all disappear, while the value kept is the first match's.
            this.Servidor = this.ExtractAndRemove(ref pConnString, "Data Source", "Host", "Server");
            this.NomeBanco = this.ExtractAndRemove(ref pConnString, "Initial Catalog");
            this.ParametrosAdicionais = pConnString;

            if (this.Porta == 0)
            {
                this.Porta = 1433;
            }
        }

        /// <summary>
        /// No port is parsed here, so on a new instance Porta becomes 1521.
        /// </summary>
        private void DesmontaConnOracleClient(string pConnString)
        {
            this.Usuario = this.ExtractAndRemove(ref pConnString, "User Id", "UId");
            this.Senha = this.ExtractAndRemove(ref pConnString, "Password", "pwd");
            this.Servidor = this.ExtractAndRemove(ref pConnString, "Data Source");
            this.ParametrosAdicionais = pConnString;

            if (this.Porta == 0)
            {
                this.Porta = 1521;
            }
        }

        /// <summary>
        /// A Port key is not extracted, so it stays in ParametrosAdicionais. On a new instance
        /// Porta becomes 3306.
        /// </summary>
        private void DesmontaConnMySqlClient(string pConnString)
        {
            this.Usuario = this.ExtractAndRemove(ref pConnString, "User Id", "Uid");
            this.Senha = this.ExtractAndRemove(ref pConnString, "Password", "pwd");
            this.Servidor = this.ExtractAndRemove(ref pConnString, "Server");
            this.NomeBanco = this.ExtractAndRemove(ref pConnString, "Database");
            this.ParametrosAdicionais = pConnString;

            if (this.Porta == 0)
            {
                this.Porta = 3306;
            }
        }

        /// <summary>
        /// Only the DSN, uid and pwd keys are pulled out. Every other key stays in
        /// ParametrosAdicionais.
        /// </summary>
        private void DesmontaConnODBC(string pConnString)
        {
            this.NomeDSN = this.ExtractAndRemove(ref pConnString, "DSN");
            this.Usuario = this.ExtractAndRemove(ref pConnString, "uid");
            this.Senha = this.ExtractAndRemove(ref pConnString, "pwd");
            this.ParametrosAdicionais = pConnString;
        }

        private void DesmontaConnOleDb(string pConnString)
        {
            // The Data Source value is stored as NomeBanco, which mirrors how ConnOleDb writes it
            // back.
            this.NomeBanco = this.ExtractAndRemove(ref pConnString, "Data Source");
            this.ParametrosAdicionais = pConnString;
        }

        private void DesmontaConnIBMDataDB2(string pConnString)
        {
            // A value of host:port is split on the colon. A missing or non-numeric port leaves
            // Porta at 0, and the check below turns that into 50000.
            string servidor = this.ExtractAndRemove(ref pConnString, "Server");
            this.Servidor = servidor.Split(':')[0];
            int porta;
            if (servidor.Split(':').Length > 1 && int.TryParse(servidor.Split(':')[1], out porta))
            {
                this.Porta = porta;
            }
            this.Usuario = this.ExtractAndRemove(ref pConnString, "UID");
            this.Senha = this.ExtractAndRemove(ref pConnString, "PWD");
            this.NomeBanco = this.ExtractAndRemove(ref pConnString, "Database");
            this.Schema = this.ExtractAndRemove(ref pConnString, "CurrentSchema");
            this.ParametrosAdicionais = pConnString;

            if (this.Porta == 0)
            {
                this.Porta = 50000;
            }
        }

        private void DesmontaConnFireBirdClient(string pConnString)
        {
            this.Servidor = this.ExtractAndRemove(ref pConnString, "DataSource");

            int porta;
            // int.TryParse leaves porta at 0 when the key is missing or not a number, so the
            // default 3050 below applies.
            int.TryParse(this.ExtractAndRemove(ref pConnString, "Port"), out porta);
            this.Porta = porta;

            this.NomeBanco = this.ExtractAndRemove(ref pConnString, "Database");
            this.Usuario = this.ExtractAndRemove(ref pConnString, "User");
            this.Senha = this.ExtractAndRemove(ref pConnString, "Password");
            this.ParametrosAdicionais = pConnString;

            if (this.Porta == 0)
            {
                this.Porta = 3050;
            }
        }

        private void DesmontaDbisamClient(string pConnString)
        {
            this.Servidor = this.ExtractAndRemove(ref pConnString, "Host");

            int porta;
            // This parser has no default port. A missing or unparsable Port leaves Porta at 0, and
            // ConnDbisamClient then leaves the port out.
            int.TryParse(this.ExtractAndRemove(ref pConnString, "Port"), out porta);
            this.Porta = porta;

            this.NomeBanco = this.ExtractAndRemove(ref pConnString, "Database");
            this.Usuario = this.ExtractAndRemove(ref pConnString, "UserId");
            this.Senha = this.ExtractAndRemove(ref pConnString, "Password");
            this.ParametrosAdicionais = pConnString;
        }

        private void DesmontaConnOracleDataAccessClient(string pConnString)
        {
            this.Usuario = this.ExtractAndRemove(ref pConnString, "User Id", "uid");
            this.Senha = this.ExtractAndRemove(ref pConnString, "Password", "pwd");
            // The host, port and service name are read from inside this Data Source descriptor
            // with the three patterns below.
            string dataSource = this.ExtractAndRemove(ref pConnString, "Data Source");

            // The lazy (.*?) stops at the first closing parenthesis, so (HOST = srv) yields srv.
            // The port pattern accepts digits only.
            Regex hostRx = new Regex(@"\(HOST\s*=\s*(.*?)\)", RegexOptions.IgnoreCase);
            Regex portRx = new Regex(@"\(PORT\s*=\s*(\d+)\)", RegexOptions.IgnoreCase);
            Regex serviceNameRx = new Regex(@"\(SERVICE_NAME\s*=\s*(.*?)\)", RegexOptions.IgnoreCase);

            if (hostRx.IsMatch(dataSource))
                this.Servidor = hostRx.Match(dataSource).Groups[1].Value;
            if (portRx.IsMatch(dataSource))
                this.Porta = int.Parse(portRx.Match(dataSource).Groups[1].Value);
            if (serviceNameRx.IsMatch(dataSource))
                this.NomeBanco = serviceNameRx.Match(dataSource).Groups[1].Value;

            // Porta is still 0 only when the descriptor had no PORT entry, and then 1521 is used.
            if (this.Porta == 0)
            {
                this.Porta = 1521;
            }

            this.ParametrosAdicionais = pConnString;
        }

        private string ExtractAndRemove(ref string pConnString, params string[] pNomeParam)
        {
            // Builds one case-insensitive pattern of name = value with an optional trailing
            // semicolon, where the value runs up to the next semicolon and is not trimmed. The
            // names are joined as alternatives, so searching for server in Server=h;Port=5 returns
            // h and leaves Port=5.
            Regex rk = new Regex(string.Format(@"({0})\s*=\s*(?<valor>[^;]*);?", string.Join("|", pNomeParam)), RegexOptions.IgnoreCase);
            if (rk.Match(pConnString).Success)
            {
                string val = rk.Match(pConnString).Groups["valor"].Value;
                // Every match is removed, not just the first, and then a leftover trailing
                // semicolon is dropped.
                pConnString = rk.Replace(pConnString, "").Trim();
                if (pConnString.EndsWith(";"))
                {
                    pConnString = pConnString.Remove(pConnString.Length - 1);
                }
                return val;
            }
            // Returns null when no name matches, and pConnString is left unchanged.
            return null;
        }

        #endregion

        #region Metodos utilitarios

        /// <summary>
        /// Gera o texto de identificação da conexão que será exibido na busca de dados.
        /// </summary>
        public string GerarTextoIdentificacaoConexao()
        {
            // Returns null when a needed field is empty. An ODBC connection shows only its DSN,
            // such as DSN: Vendas. Other providers show the database, user, server and port, such
            // as db on sa@srv:5432, dropping the user when it is empty and the port when it is 0.
            string strTextoIdentificada = null;

            if (this.Provider == DotNetDataProvider.System_Data_Odbc)
            {
                if (string.IsNullOrEmpty(this.NomeDSN))
                {
                    return strTextoIdentificada;
                }

                strTextoIdentificada = "DSN: " + this.NomeDSN;
            }
            else
            {
                if (string.IsNullOrEmpty(this.NomeBanco) || string.IsNullOrEmpty(this.Servidor))
                {
                    return strTextoIdentificada;
                }

                if (!string.IsNullOrEmpty(this.Usuario))
                {
                    strTextoIdentificada = string.Format("{0} on {1}@{2}", this.NomeBanco, this.Usuario, this.Servidor);
                }
                else
                {
                    strTextoIdentificada = string.Format("{0} on {1}", this.NomeBanco, this.Servidor);
                }

                if (this.Porta > 0)
                {
                    strTextoIdentificada = strTextoIdentificada + ":" + this.Porta;
                }

            }

            return strTextoIdentificada;
        }

        /// <summary>
        /// Matches exact, case-sensitive dotted names. Null and any other name, including the
        /// Oracle data access and OleDb names, give SGBD.Outro.
        /// </summary>
        public static SGBD GetSGBD(string providerName)
        {
            switch (providerName)
            {
                case "System.Data.SqlClient":
                    return SGBD.MicrosoftSQLServer;

                case "System.Data.OracleClient":
                    return SGBD.Oracle;

                case "System.Data.Odbc":
                    return SGBD.Outro;

                case "Npgsql":
                case "Devart.Data.PostgreSql":
                case "CoreLab.PostgreSql":
                    return SGBD.PostgreSQL;

                case "IBM.Data.DB2":
                    return SGBD.IBMDB2;

                case "MySql.Data.MySqlClient":
                    return SGBD.MySQL;

                case "FirebirdSql.Data.FirebirdClient":
                    return SGBD.Firebird;

                case "Dbisam":
                    return SGBD.Dbisam;

                default:
                    return SGBD.Outro;
            }
        }

        #endregion
    }
}
