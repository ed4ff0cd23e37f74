using RENLEREN.Common.Attributes;
using RENLEREN.Common.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;

namespace RENLEREN.Common.Types
{
    /// <summary>
    /// Base for entity types mapped to database columns. It tracks which properties changed (names
    /// stored lowercase), lets handlers veto or replace pending values, and reads column metadata
    /// from DbColumn attributes.
    /// </summary>
    [Serializable]
    public abstract class BaseTypes : BaseObject, ITableType, INotifyPropertyChanged, INotifyPropertyChanging, IAcceptPendingChange, IOptionLayer, IExtensible
    {
        // Evento para alerta de valor alterado
        public event PropertyChangedEventHandler PropertyChanged;

        // Evento para alerta de valor a ser alterado
        public event PropertyChangingEventHandler PropertyChanging;

        // Evento para verificar se o valor alterado atende determinada regra de negócio
        public event AcceptPendingChangeHandler PendingChange;
        public BaseTypes()
        {
            // Every instance starts with no layer options set; the bool overload chains here
            // first.
            Options = LayerOptions.None;
        }
        public BaseTypes(bool pUpdatePrimaryKey)
            : this()
        {

            this.UpdatePrimaryKey = pUpdatePrimaryKey;

        }

        // Verifica se uma determinada propriedade sofreu alteração
        public bool PropertyHasChanged(string propertyName)
        {
            // Case-insensitive, so "Nome" matches the stored "nome".
            return PropertyChangedNames.Where(x => String.Equals(x, propertyName, StringComparison.InvariantCultureIgnoreCase)).Any();
        }

        // Remove alerta de campo alterado
        public void RemoverCampoAlterado(string pNomeCampo)
        {
            // Only the first match is removed; NotifyPropertySet never adds duplicates, but the
            // list has a public setter.
            for (int i = 0; i < this.PropertyChangedNames.Count; i++)
                if (String.Equals(pNomeCampo, PropertyChangedNames[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    this.PropertyChangedNames.RemoveAt(i);
                    break;
                }
        }

        // Realiza comparação entre dois objetos
        public bool DeepEquals(object obj)
        {
            // Uses ComparerHelperOptions.None, the same as the static two-argument overload.
            return this.DeepEquals(obj, ComparerHelperOptions.None);
        }

        /// <summary>
        /// Realiza comparação entre dois objetos
        /// </summary>
        /// <param name="obj">Objeto a ser comparado</param>
        /// <param name="options">Comparação a nível de propriedade dos objetos</param>
        public bool DeepEquals(object obj, ComparerHelperOptions options)
        {
            return ComparerHelper.Equals(this, obj, options);
        }

        /// <summary>
        /// Realiza comparação entre dois objetos
        /// </summary>
        /// <param name="objA">Objeto a</param>
        /// <param name="objB">Objeto b</param>
        /// <returns>Retorna se ambos os objetos e suas propriedades são iguais, porém sem considerar valores nulos/vazios</returns>
        public static bool DeepEquals(object objA, object objB)
        {
            return ComparerHelper.Equals(objA, objB, ComparerHelperOptions.None);
        }

        /// <summary>
        /// Realiza comparação entre dois objetos
        /// </summary>
        /// <param name="objA">Objeto a</param>
        /// <param name="objB">Objeto b</param>
        /// <param name="options">Comparação a nível de propriedade dos objetos</param>
        public static bool DeepEquals(object objA, object objB, ComparerHelperOptions options)
        {
            return ComparerHelper.Equals(objA, objB, options);
        }

        public void Fill(object objOrigin)
        {
            Fill(objOrigin, this);
        }
        public static void Fill(object objOrigin, object objToFill)
        {
            // Types must be exactly equal, not just assignable, and both arguments must be
            // non-null, since GetType is called on each.
            if (objToFill.GetType() != objOrigin.GetType())
                throw new NotSupportedException(String.Format("Tipos incompatíveis: {0} x {1}", objOrigin.GetType().FullName, objToFill.GetType().FullName));

            // Values are read from Clone(objOrigin), not from objOrigin itself.
            object copy = Clone(objOrigin);
            // Only public, writable, non-indexed instance properties are copied. Read-only ones
            // keep the target's current values.
            foreach (PropertyInfo prop in copy.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
                prop.SetValue(objToFill, prop.GetValue(copy, null), null);
        }

        protected virtual void OnPropertyChanging(string name, object oldValue, object newValue)
        {
            // Only the name reaches subscribers; oldValue and newValue are not passed on.
            if (PropertyChanging != null)
                PropertyChanging(this, new PropertyChangingEventArgs(name));
        }

        protected virtual void OnPropertyChanged(string name)
        {
            // The name is recorded before the event is raised, so handlers already see
            // PropertyHasChanged(name) as true.
            this.NotifyPropertySet(name);
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        protected void NotifyPropertySet(string name)
        {
            // Names are stored lowercase and only once, whatever the caller's casing.
            if (!this.PropertyHasChanged(name))
                this.PropertyChangedNames.Add(name.ToLower());
        }

        protected virtual bool OnAcceptPendingChange(string propertyName, object oldValue, ref object newValue)
        {
            // With no subscribers the change is accepted and newValue is left untouched.
            if (PendingChange == null)
                return true;

            AcceptPendingChangeEventArgs e = new AcceptPendingChangeEventArgs(propertyName, oldValue, newValue);
            // All subscribers share one args object. A later handler sees, and may overwrite, an
            // earlier handler's NewValue or CancelPendingChange.
            PendingChange(this, e);

            // On cancel, the ref newValue keeps the caller's original value.
            if (e.CancelPendingChange)
                return false;

            // A handler may substitute the value; the caller must apply this one, not its
            // original.
            newValue = e.NewValue;
            return true;
        }

        ///<summary>
        ///Retorna uma lista de todas as colunas referentes a este Type
        ///</summary>
        public List<DynamicField> GetColumns()
        {
            List<DynamicField> columns = new List<DynamicField>();
            // Only the first DbColumn on each property is used. Value and FunctionValue are read
            // at call time, so the list is a snapshot.
            foreach (PropertyInfo prop in ColumnsPropertyInfo)
            {
                object[] attrs = prop.GetCustomAttributes(typeof(DbColumn), false);
                if (attrs.Length > 0)
                {
                    columns.Add(new DynamicField()
                    {
                        Name = prop.Name,
                        Type = prop.PropertyType,
                        Value = this.GetValue(prop.Name),
                        FunctionValue = GetFunctionValue(prop.Name),
                        DbInfo = attrs[0] as DbColumn
                    });
                }
            }

            return columns;
        }

        // Retorna os nomes das colunas do banco de dados
        public IEnumerable<string> GetColumnNames()
        {
            // Lazy: yields the DbColumn.ColumnName, which may differ from the property name.
            foreach (PropertyInfo prop in ColumnsPropertyInfo)
            {
                object[] attrs = prop.GetCustomAttributes(typeof(DbColumn), false);
                if (attrs.Length > 0)
                    yield return ((DbColumn)attrs[0]).ColumnName;
            }
        }

        // Retorna todos os atributos das colunas deste Type
        public List<DbColumn> GetAttributes()
        {
            List<DbColumn> attributes = new List<DbColumn>();
            foreach (PropertyInfo prop in this.ColumnsPropertyInfo)
            {
                object[] attrs = prop.GetCustomAttributes(typeof(DbColumn), false);
                if (attrs.Length > 0)
                    attributes.Add(attrs[0] as DbColumn);
            }

            return attributes;
        }

        // Retorna um determinado atributo
        public DbColumn GetAttribute(string columnName)
        {
            // The property must exist, otherwise prop is null and the next line throws. Returns
            // null for a property without DbColumn.
            PropertyInfo prop = this.GetColumnPropertyInfo(columnName);
            object[] attrs = prop.GetCustomAttributes(typeof(DbColumn), false);
            if (attrs.Length == 0)
                return null;

            return attrs[0] as DbColumn;
        }

        ///<summary>
        ///Retorna o valor padrão de um determinado campo
        ///</summary>
        public object GetDefaultValue(string propertyName)
        {
            PropertyInfo prop = this.GetColumnPropertyInfo(propertyName);
            object[] attrs = prop.GetCustomAttributes(typeof(DbColumn), false);
            // Properties without DbColumn fall back to the property type's GetDefault().
            if (attrs.Length == 0)
                return prop.PropertyType.GetDefault();

            return ((DbColumn)attrs[0]).DefaultValue;
        }

        public T GetDefaultValue<T>(string propertyName)
        {
            // Convert.ChangeType throws InvalidCastException for a null default with a value-type
            // T, and for Nullable<T> targets.
            return (T)Convert.ChangeType(GetDefaultValue(propertyName), typeof(T));
        }

        /// <summary>
        /// Define um valor a uma propriedade
        /// </summary>
        /// <param name="propertyName">Nome da propriedade</param>
        /// <param name="value">Valor da propriedade</param>
        public void SetValue(string propertyName, object value)
        {
            PropertyInfo prop = this.GetColumnPropertyInfo(propertyName);
            // An unknown property name is ignored without error.
            if (prop != null)
            {
                object cnvValue;
                try
                {
                    // Nullable properties get the value as is, with only DBNull mapped to null.
                    // Other types are converted with Convert.ChangeType; FormatException and
                    // OverflowException, for example "abc" into int, are not caught.
                    if (prop.PropertyType.IsNullable())
                        cnvValue = Convert.IsDBNull(value) ? null : value;
                    else
                        cnvValue = Convert.IsDBNull(value) || value == null ? null : Convert.ChangeType(value, prop.PropertyType);
                }
                catch (InvalidCastException)
                {
                    // When no conversion exists, the raw value is tried and the setter may still
                    // reject it.
                    cnvValue = value;
                }

                prop.SetValue(this, cnvValue, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, null, null);
            }
        }

        /// <summary>
        /// Obtém o valor de uma propriedade
        /// </summary>
        /// <param name="propertyName">Nome da propriedade</param>
        public object GetValue(string propertyName)
        {
            PropertyInfo prop = this.GetColumnPropertyInfo(propertyName);
            // Throws when the name matches no property, because prop is null.
            return prop.GetValue(this, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, null, null);
        }

        // Verifica se uma propriedade existe
        public bool HasProperty(string propertyName)
        {
            // Case-insensitive, and it also finds properties without DbColumn.
            return this.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) != null;
        }

        // Verifica se o objeto sofreu alguma alteração
        public bool Changed()
        {
            // "Changed" means different from a freshly constructed instance, so every derived type
            // needs a public parameterless constructor.
            object defaultValues = Activator.CreateInstance(this.GetType());
            return !this.DeepEquals(defaultValues);
        }

        // Realiza validação em todas as colunas
        public void Validate()
        {

            foreach (DynamicField column in GetColumns())
                Validar(column.DbInfo, column.Value);
        }
        public void Validate(string columnName)
        {
            DbColumn att = this.GetAttribute(columnName);
            if (att == null)
                return;

            object value = this.GetValue(columnName);
            Validar(att, value);
        }
        private void Validar(DbColumn att, object value)
        {
            // The "table" in the message is the lowercase type name (see Tabela).
            String errorMsg = string.Format("Valor Inválido na coluna \"{0}\" da tabela \"{1}\":\r\n", att.ColumnName, Tabela);

            // Only string columns are checked; every other DbType passes.
            if (att.DbType == DbType.String)
            {
                // Verifica se foi cancelada a inserção de um registro e atende as regras de coluna String
                string valor = value != null ? value.ToString() : null;
                // Required means non-null and non-empty; whitespace still passes.
                if (att.IsRequired && String.IsNullOrEmpty(valor))
                    throw new Exception(String.Format("{0}O preenchimento  é obrigatório", errorMsg));

                // A MaxLength of 0 or less means no limit. For example, MaxLength 10 rejects an
                // 11-character value.
                if (valor != null && att.MaxLength > 0 && valor.Length > att.MaxLength)
                    throw new Exception(String.Format("{0}O limite máximo de caracteres para este campo foi excedido ({1} caracteres).", errorMsg, att.MaxLength));
            }
        }

        // Dicionário de retorno de valores de função
        private Dictionary<string, DataBase.FunctionValues> functionValues = new Dictionary<string, DataBase.FunctionValues>();
        // Adiciona retorno de valor de função
        public void SetFunctionValue(string columnName, DataBase.FunctionValues functionValue)
        {
            // Keys are lowercase, so lookups must lowercase too, as HasFunctionValue does.
            string columnNameLower = columnName.ToLower();
            if (functionValues.ContainsKey(columnNameLower))
                functionValues[columnNameLower] = functionValue;
            else
                functionValues.Add(columnNameLower, functionValue);

            // Setting a function value also marks the column as changed, with no PropertyChanged
            // event raised.
            if (!this.PropertyHasChanged(columnNameLower))
                this.PropertyChangedNames.Add(columnNameLower);

        }

        // Verifica se possui retorno de valor de função
        public bool HasFunctionValue(string columnName)
        {
            return functionValues.ContainsKey(columnName.ToLower());
        }

        // Converte valor de função
        public string ConvertFunctionValue(string columnName)
        {
            // Returns null when no function value is stored for the column.
            string columnNameLower = columnName.ToLower();
            if (HasFunctionValue(columnNameLower))
                return EnumHelper.StringValueOf(functionValues[columnNameLower], false);

            return null;
        }

        /// <summary>
        /// Obtém o valor de função de retorno
        /// </summary>
        /// <param name="columnName">Nome da coluna</param>
        public DataBase.FunctionValues GetFunctionValue(string columnName)
        {
            // Columns without a stored function value report FunctionValues.None, which GetColumns
            // copies into each DynamicField.
            string columnNameLower = columnName.ToLower();
            if (HasFunctionValue(columnNameLower))
                return functionValues[columnNameLower];
            else
                return DataBase.FunctionValues.None;
        }

        // Limpa os retornos de funções
        public void ClearFunctionValues()
        {
            functionValues.Clear();
        }

        // Limpa todos os campos alterados
        public void ClearChangedFields()
        {
            // The getter never returns null, so this clears the existing list in place; any other
            // holder of the same list sees it emptied.
            if (PropertyChangedNames == null)
                PropertyChangedNames = new List<string>();
            else
                PropertyChangedNames.Clear();
        }

        /// <summary>
        /// Used only in validation messages.
        /// </summary>
        private String Tabela
        {
            get
            {
                return this.GetType().Name.ToLower();
            }
        }

        /// <summary>
        /// Not serialized, so after deserialization the getter starts with an empty list.
        /// </summary>
        [NonSerialized]
        private List<String> _propertyChangedNames = null;
        [XmlIgnore, CompareIgnore]
        public List<String> PropertyChangedNames
        {
            get
            {
                if (_propertyChangedNames == null)
                    _propertyChangedNames = new List<string>();

                return _propertyChangedNames;
            }
            set { _propertyChangedNames = value; }
        }

        // Verifica se está marcado
        private bool _checked = false;
        [XmlIgnore, CompareIgnore]
        public virtual bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    OnPropertyChanged("Checked");
                }
            }
        }

        [XmlIgnore, CompareIgnore]
        //Este campo é utilizado pela camada Business para gerar a chave primária temporariamente, antes de ser inserida no banco de dados
        public bool UpdatePrimaryKey { get; set; }

        [XmlIgnore, CompareIgnore]
        public bool Found { get; set; }

        [XmlIgnore, CompareIgnore]
        public int Index { get; set; }

        // Obtem as propriedades do objeto que contém o atributo DbColumn
        PropertyInfo[] _columnsPropertyInfo;
        /// <summary>
        /// Filled once per instance on first use. The instance's type never changes, so the cache
        /// never goes stale.
        /// </summary>
        private PropertyInfo[] ColumnsPropertyInfo
        {
            get
            {
                if (_columnsPropertyInfo == null)
                {
                    Type type = this.GetType();
                    _columnsPropertyInfo = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(propInfo =>
                        propInfo.GetCustomAttributes(typeof(DbColumn), false).Length > 0
                    ).ToArray();
                }
                return _columnsPropertyInfo;
            }
        }

        // Obtem as informações de uma Propriedade
        public PropertyInfo GetColumnPropertyInfo(string columnName)
        {
            // Among DbColumn properties the match is case-insensitive.
            foreach (PropertyInfo prop in ColumnsPropertyInfo)
            {
                if (prop.Name.ToLower() == columnName.ToLower())
                    return prop;
            }

            // The fallback is case-sensitive, includes non-column properties, and returns null
            // when nothing matches.
            return this.GetType().GetProperty(columnName);
        }

        /// <summary>
        /// Retorna a string concatenados com os valores das colunas a partir de um separador
        /// </summary>
        /// <param name="delimiter">String que separa os valores</param>
        public string ToString(string delimiter)
        {
            StringBuilder concat = new StringBuilder();
            // Null values print as "<null>". For example, columns 1, null and "x" with delimiter
            // ";" give "1;<null>;x" once the trailing delimiter is cut.
            foreach (DynamicField column in this.GetColumns())
                concat.AppendFormat("{0}{1}", column.Value == null ? "<null>" : column.Value, delimiter);

            string concatStr = concat.ToString();
            return concatStr.Substring(0, concatStr.Length - delimiter.Length);
        }

        /// <summary>
        /// Reseta as propriedades para os valores padrões em seu DbColumn
        /// </summary>
        public void Reset()
        {
            // The filter accepts every property.
            this.Reset(prop => true);
        }

        /// <summary>
        /// Reseta as propriedades para os valores padrões em seu DbColumn a partir de um filtro
        /// </summary>
        /// <param name="filter">Função que filtra as propriedades a serem resetadas</param>
        public void Reset(Func<PropertyInfo, bool> filter)
        {
            //Percorre todas as propriedades válidas e passa o valor padrão
            foreach (PropertyInfo prop in this.GetType().GetProperties().Where(filter).Where(prop => prop.CanWrite))
                prop.SetValue(this, this.GetDefaultValue(prop.Name));
        }

        /// <summary>
        /// Excluded from XML serialization and deep comparison.
        /// </summary>
        [CloneSettingsAttribute(false), CompareIgnore, XmlIgnore]
        public LayerOptions Options { get; set; }

        [CloneSettingsAttribute(false), CompareIgnore]
        public LayerOptionsChecker OptionChecker
        {
            get
            {
                // Created once on first read and bound to this instance.
                return _optionChecker ?? (_optionChecker = new LayerOptionsChecker(this));
            }
        }
        private LayerOptionsChecker _optionChecker = null;

        /// <summary>
        /// <para>Lista para armazenar os nomes dos campos que devem ser "IGNORADOS" durante a clonagem.</para>
        /// <para>Utilizado para contornar o erro de proibição do CloneSettingsAttribute em ReadOnlyPropertyInfo.</para>
        /// </summary>
        private List<String> ignoreFields {get;set;}

        /// <summary>
        /// <para>Método utilizado para adicionar um campo na lista de ignorados durante a clonagem.</para>
        /// <para>Evita o lançamento da exceção: 
        /// "Clone filtering by CloneSettingsAttribute is not allowed for ReadOnlyPropertyInfo".</para>
        /// </summary>
        /// <param name="fieldName">Nome do campo a ser ignorado durante a clonagem.</param>
        public void AddToIgnoreList(String fieldName)
        {
            // Insere no campo e se necessário já cria a lista de campos para ignorar durante a clonagem
            if (ignoreFields == null)
                ignoreFields = new List<string>();
            else if (ignoreFields.Contains(fieldName))
                return;

            // The duplicate check above is case-sensitive, so names differing only in case are
            // both stored; FieldShouldBeIgnored matches either casing.
            ignoreFields.Add(fieldName);
        }

        /// <summary>
        /// Verifica se o campo passado como parametro está na lista de campos a serem ignorados(durante a clonagem).
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns>"True" caso o campo esteja na lista de ignorados.</returns>
        public bool FieldShouldBeIgnored(string fieldName)
        {
            // False when nothing was ever added; otherwise the comparison ignores case.
            return ignoreFields != null && ignoreFields.Exists(f => f.ToLower() == fieldName.ToLower());
        }


        /// <summary>
        /// Created per instance and get-only; callers add entries but cannot replace the
        /// dictionary.
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, Object> ExtendedData { get; } = new Dictionary<string, object>();
    }
}
