/*
 * Declares the contract for persistable entity types: per-field change tracking, column metadata
 * and attribute lookup, get and set by column name, validation, custom fields and database special
 * values. BancoDados groups the enums used by that contract.
 */
using RENLEREN.Common.Attributes;
using System;
using System.Collections.Generic;

namespace RENLEREN.Common.Types
{
    public interface IBaseTypes
    {
        bool CampoFoiAlterado(string pNomeCampo);
        bool GravarTodosCampos { get; set; }
        bool UpdatePrimaryKey { get; set; }
        int Index { get; set; }
        void Fill(object objOrigin);
        List<DynamicField> GetColumns();
        IEnumerable<string> GetColumnNames();
        List<DbColumn> GetAttributes();
        object GetDefaultValue(string nomeColuna);
        void SetValue(string nomeColuna, object valorColuna);
        object GetValue(string nomeColuna);
        bool HasProperty(string nomeProperty);
        bool ForcarAutoIncrement { get; set; }
        void Validar();
        void Validar(string nomeColuna);
        DbColumn GetAttribute(string columnName);
        void SetCustomField(string nomeCampo, object ValorCampo);
        /// <summary>
        /// The class constraint means value types cannot be requested directly as T.
        /// </summary>
        T GetCustomFieldValue<T>(string nomeCampo) where T : class;
        bool HasCustomField(string nomeCampo);
        void AddSpecialValues(string columnName, BancoDados.SpecialValues specialValue);
        bool HasSpecialValue(string columnName);
        string ConvertSpecialValue(string columnName);
        void ClearCustomFields();
        void ClearSpecialValues();
        void ClearCampoAlterado();
        bool Found { get; set; }
    }

    public class BancoDados
    {
        /// <summary>
        /// Each member's Valor holds an SQL keyword (CURRENT_DATE, CURRENT_TIMESTAMP) that the
        /// database evaluates itself; None carries a null Valor.
        /// </summary>
        public enum SpecialValues
        {
            [Enum(Descricao = "Nenhum Valoe", Valor = null)]
            None = 0,
            [Enum(Descricao = "Data Atual do Banco de Dados", Valor = "CURRENT_DATE")]
            CurrentDate,
            [Enum(Descricao = "Data e Hora Atual do Banco de Dados", Valor = "CURRENT_TIMESTAMP")]
            CurrentTimestamp
        }

        #region Enums

        /// <summary>
        /// Members take implicit values in order, Int = 0 through Boolean = 6, so inserting one
        /// renumbers those after it.
        /// </summary>
        public enum TipoDado
        {
            Int,
            BigInt,
            SmallInt,
            TimeStamp,
            Text,
            Varchar,
            Boolean
        }

        #endregion
    }
}
