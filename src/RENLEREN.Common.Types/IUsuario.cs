/*
 * Read-only view of a user account: login, password, identity document, contact, active and
 * administrator flags, and five free-text fields.
 */
namespace RENLEREN.Common.Types
{
    public interface IUsuario
    {
        string CodigoAuxiliar { get; }
        string LoginUsuario { get; }
        string Senha { get; }
        short TipoDocumento { get; }
        string NumeroDocumento { get; }
        string NomeCompleto { get; }
        string Email { get; }
        bool Ativo { get; }
        string CampoLivre1{ get; }
        string CampoLivre2 { get; }
        string CampoLivre3 { get; }
        string CampoLivre4 { get; }
        string CampoLivre5 { get; }
        bool Administrador { get; }
    }
}
