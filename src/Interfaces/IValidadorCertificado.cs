/*
 * Contract for checking a certificate, returning an outcome Result plus whether the certificate is
 * usable.
 */
using System.Security.Cryptography.X509Certificates;

namespace Fenlebex.Componentes.AssinaturaDigital.Interfaces
{
    public interface IValidadorCertificado
    {
        (Result operacao, bool ehValido) Validar(X509Certificate2 certificado);
    }
}
