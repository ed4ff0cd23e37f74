using System;
using System.Collections.Generic;
using System.ComponentModel;
using RENLEREN.Common.Attributes;

namespace RENLEREN.Common.Types
{
    /// <summary>
    /// Contract for a table row. Values are read and written by property name. Change notifications
    /// report edits. A database function value can be kept per column apart from the ordinary
    /// value, and some fields can be ignored during an operation.
    /// </summary>
    public interface ITableType : INotifyPropertyChanged, INotifyPropertyChanging, IAcceptPendingChange
    {
        // Verifica se uma propriedade sofreu alteração
        bool PropertyHasChanged(string propertyName);

        // Preenche os valores
        void Fill(object objOrigin);

        // Obtém as colunas da tabela
        List<DynamicField> GetColumns();

        // Obtém os nomes das colunas
        IEnumerable<string> GetColumnNames();

        // Obtém os atributos das colunas
        List<DbColumn> GetAttributes();

        // Obtém o valor padrão para nova inserção
        object GetDefaultValue(string propertyName);

        // Seta um valor em uma determinada coluna
        void SetValue(string propertyName, object value);

        // Obtém o valor de uma determinada coluna
        object GetValue(string propertyName);

        // Verifica se uma propriedade existe
        bool HasProperty(string propertyName);

        // Valida as camadas
        LayerOptionsChecker OptionChecker { get; }

        //Este campo é utilizado pela camada Business para gerar a chave primária temporariamente, antes de ser inserida no banco de dados
        bool UpdatePrimaryKey { get; set; }

        //Propriedade utilizada na listagem paginada para ordenar as colunas por ordem de chegada
        int Index { get; set; }

        // Valida os parametros
        void Validate();
        /// <summary>
        /// Same check, given a single column name.
        /// </summary>
        void Validate(String nomeColuna);

        // Obtém os dados de um determinado atributo
        DbColumn GetAttribute(String columnName);

        // Retorno de valor da função banco de dados
        void SetFunctionValue(string columnName, DataBase.FunctionValues specialValue);
        /// <summary>
        /// Read side of SetFunctionValue, keyed by the same column name. ClearFunctionValues
        /// removes the values set for every column.
        /// </summary>
        DataBase.FunctionValues GetFunctionValue(string columnName);
        bool HasFunctionValue(string columnName);
        string ConvertFunctionValue(string columnName);
        void ClearFunctionValues();

        // Limpa todos os campos alterados
        void ClearChangedFields();

        // Verifica se o tableType foi encontrado na listagem para alteração
        bool Found { get; set; }

        //Verifica se o campo deve ser ignorado durante uma operação.
        bool FieldShouldBeIgnored(String fieldName);
    }
}
