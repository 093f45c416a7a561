/*
 * Contract for signing an XML string with an already loaded certificate, returning an outcome
 * Result and the signed XML.
 */
using System.Security.Cryptography.X509Certificates;

namespace Fenlebex.Componentes.AssinaturaDigital.Interfaces
{
    public interface IAssinadorXmlComCertificado
    {
        (Result operacao, string xmlAssinado) Assinar(string xmlNaoAssinado, X509Certificate2 certificado, string tagParaAssinar = "", string idAtributoTag = "", bool deveRemoverXmlDeclaration = true);
    }
}
