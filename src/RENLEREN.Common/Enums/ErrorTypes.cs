using RENLEREN.Common.Attributes;

namespace RENLEREN.Common.Enums
{
    /// <summary>
    /// Numeric values are implicit, from 0 to 12, while the codes are explicit. Each value is its
    /// code number minus one: GenericError is 0 with ER0001 and CreatingFile is 12 with ER0013. Add
    /// new members at the end to keep both sequences aligned.
    /// </summary>
    public enum ErrorTypes
    {

        /// <summary>
        /// Erro Genérico durante a elaboração do relatório
        /// </summary>
        [EnumData("ER0001")]
        GenericError,

        /// <summary>
        /// Erro genérico na avaliação de parâmetros
        /// </summary>
        [EnumData("ER0002")]
        AssessingParametersGenericError,

        /// <summary>
        /// Erro genérico no carregamento de dados para o relatório
        /// </summary>
        [EnumData("ER0003")]
        LoadingDataGenericError,

        /// <summary>
        /// Erro genérico ao acessar o banco de dados para geração do relatório
        /// </summary>
        [EnumData("ER0004")]
        AcessingDataBaseGenericError,

        /// <summary>
        /// Erro genérico ao acessar o banco de dados interno
        /// </summary>
        [EnumData("ER0005")]
        AcessingInternalDataBaseError,

        /// <summary>
        /// Erro genérico ao acessar o banco de dados externo
        /// </summary>
        [EnumData("ER0006")]
        AcessingExternalDataBaseError,

        /// <summary>
        /// Erro genérico ao executar um trecho de SQL interno
        /// </summary>
        [EnumData("ER0007")]
        ExecutingInternalSqlError,

        /// <summary>
        /// Erro genérico ao executar um trecho de SQL externo
        /// </summary>
        [EnumData("ER0008")]
        ExecutingExternalSqlError,

        /// <summary>
        /// Erro genérico ao criar um componente do relatório
        /// </summary>
        [EnumData("ER0009")]
        CreatingComponentError,

        /// <summary>
        /// Erro genérico ao criar um parâmetro
        /// </summary>
        [EnumData("ER0010")]
        CreatingParametersError,

        /// <summary>
        /// Erro genérico ao criar o arquivo PDF
        /// </summary>
        [EnumData("ER0011")]
        CreatingPDFError,

        /// <summary>
        /// Erro genérico ao criar o mapeamento entre tabelas
        /// </summary>
        [EnumData("ER0012")]
        CreatingCrossMapError,

        /// <summary>
        /// Erro genérico ao criar o arquivo
        /// </summary>
        [EnumData("ER0013")]
        CreatingFile,
    }
}
