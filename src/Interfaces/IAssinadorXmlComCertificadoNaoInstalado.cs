/*
 * Contract for signing XML with a certificate loaded from a file path and password instead of an
 * object.
 */
namespace Fenlebex.Componentes.AssinaturaDigital.Interfaces
{
    public interface IAssinadorXmlComCertificadoNaoInstalado
    {
        (Result operacao, string xmlAssinado) Assinar(string xmlNaoAssinado, string caminhoCertificado, string senhaCertificado, string tagParaAssinar = "", string idAtributoTag = "", bool deveRemoverXmlDeclaration = true);
    }
}
