/*
 * Holds a stored SQL query together with the connection settings used to run it, as a serializable
 * entity whose properties map to table columns through DbColumn attributes. Every setter follows
 * the same pattern: it reports the change to the inherited OnPropertyChanging with the property
 * name, the current field value and the incoming value, then assigns the field, then calls
 * OnPropertyChanged with the name. Because the old value is read from the field before assignment,
 * that call order must be kept in any new property.
 */
using RENLEREN.Common.Attributes;
using System.Data;
using System;
namespace RENLEREN.Common.Types
{
    /// <summary>
    /// Serializable covers the private backing fields below, so renaming or retyping them changes
    /// the serialized shape.
    /// </summary>
    [Serializable]
	public class BaseQuery:BaseTypes
	{
       private string nomeProvider;
       private string servidor;
       private string nomeBanco;
       private string usuarioBanco;
       private string senhaUsuarioBanco;
       /// <summary>
       /// Nullable so a missing port can be stored, matching the optional int4 column declared for
       /// PortaBanco.
       /// </summary>
       private int? portaBanco;
       private string nomeDSN;
       private string parametrosAdicionais;
       private string query;
       /// <summary>
       /// Starts at 1 to match DefaultValue = 1 on its column attribute, so a new instance already
       /// holds the default before any load or assignment; it is an int flag, not a bool, to fit
       /// the int4 column.
       /// </summary>
       private int utilizaConexaoPadrao = 1;
		
       [DbColumn(ColumnName = "nomeprovider", SqlDataType = "text", IsRequired = false, DbType = DbType.String)]
        public string NomeProvider { 
			get
			{
               return this.nomeProvider;
			}
			set
			{
                // The old value is passed explicitly here; moving this call after the assignment
                // would report the new value as both old and new.
                this.OnPropertyChanging("NomeProvider", this.nomeProvider, value);
                this.nomeProvider = value;
                this.OnPropertyChanged("NomeProvider");


			}
		} 

        [DbColumn(ColumnName = "servidor", SqlDataType = "text", IsRequired = false, DbType = DbType.String)]
        public string Servidor { 
			get
			{
               return this.servidor;
			}
			set
			{
                this.OnPropertyChanging("Servidor", this.servidor, value);
                this.servidor = value;
                this.OnPropertyChanged("Servidor");


			}
		} 

        [DbColumn(ColumnName = "nomebanco", SqlDataType = "text", IsRequired = false, DbType = DbType.String)]
        public string NomeBanco { 
			get
			{
               return this.nomeBanco;
			}
			set
			{
                this.OnPropertyChanging("NomeBanco", this.nomeBanco, value);
                this.nomeBanco = value;
                this.OnPropertyChanged("NomeBanco");


			}
		} 

        [DbColumn(ColumnName = "usuariobanco", SqlDataType = "text", IsRequired = false, DbType = DbType.String)]
        public string UsuarioBanco { 
			get
			{
               return this.usuarioBanco;
			}
			set
			{
                this.OnPropertyChanging("UsuarioBanco", this.usuarioBanco, value);
                this.usuarioBanco = value;
                this.OnPropertyChanged("UsuarioBanco");


			}
		} 

        [DbColumn(ColumnName = "senhausuariobanco", SqlDataType = "text", IsRequired = false, DbType = DbType.String)]
        public string SenhaUsuarioBanco { 
			get
			{
               return this.senhaUsuarioBanco;
			}
			set
			{
                this.OnPropertyChanging("SenhaUsuarioBanco", this.senhaUsuarioBanco, value);
                this.senhaUsuarioBanco = value;
                this.OnPropertyChanged("SenhaUsuarioBanco");


			}
		} 

        [DbColumn(ColumnName = "portabanco", SqlDataType = "int4", IsRequired = false, DbType = DbType.Int32)]
        public int? PortaBanco { 
			get
			{
               return this.portaBanco;
			}
			set
			{
                // The nullable value is passed as it stands, so a null port reaches
                // OnPropertyChanging as null rather than 0.
                this.OnPropertyChanging("PortaBanco", this.portaBanco, value);
                this.portaBanco = value;
                this.OnPropertyChanged("PortaBanco");


			}
		} 

        [DbColumn(ColumnName = "nomedsn", SqlDataType = "text", IsRequired = false, DbType = DbType.String)]
        public string NomeDSN { 
			get
			{
               return this.nomeDSN;
			}
			set
			{
                this.OnPropertyChanging("NomeDSN", this.nomeDSN, value);
                this.nomeDSN = value;
                this.OnPropertyChanged("NomeDSN");


			}
		} 

        [DbColumn(ColumnName = "parametrosadicionais", SqlDataType = "text", IsRequired = false, DbType = DbType.String)]
        public string ParametrosAdicionais { 
			get
			{
               return this.parametrosAdicionais;
			}
			set
			{
                this.OnPropertyChanging("ParametrosAdicionais", this.parametrosAdicionais, value);
                this.parametrosAdicionais = value;
                this.OnPropertyChanged("ParametrosAdicionais");


			}
		} 

        /// <summary>
        /// Query is the only text column in this class marked IsRequired = true; all connection
        /// fields are optional.
        /// </summary>
        [DbColumn(ColumnName = "query", SqlDataType = "text", IsRequired = true, DbType = DbType.String)]
        public string Query { 
			get
			{
               return this.query;
			}
			set
			{
                this.OnPropertyChanging("Query", this.query, value);
                this.query = value;
                this.OnPropertyChanged("Query");


			}
		} 

        /// <summary>
        /// Required and defaulted to 1; any other integer is accepted by the setter, since nothing
        /// here limits the range.
        /// </summary>
        [DbColumn(ColumnName = "utilizaconexaopadrao", SqlDataType = "int4", DefaultValue = 1, IsRequired = true, DbType = DbType.Int32)]
        public int UtilizaConexaoPadrao { 
			get
			{
               return this.utilizaConexaoPadrao;
			}
			set
			{
                this.OnPropertyChanging("UtilizaConexaoPadrao", this.utilizaConexaoPadrao, value);
                this.utilizaConexaoPadrao = value;
                this.OnPropertyChanged("UtilizaConexaoPadrao");


			}
		} 
	}
}
