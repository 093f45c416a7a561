/*
 * Accepts a certificate only if it has a private key and the current local time lies between its
 * NotBefore and NotAfter.
 */
using Fenlebex.Componentes.AssinaturaDigital.Interfaces;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Fenlebex.Componentes.AssinaturaDigital
{
    public class ValidadorCertificado : IValidadorCertificado
    {
        public (Result operacao, bool ehValido) Validar(X509Certificate2 certificado)
        {
            try
            {
                // A rejected certificate yields Success true with a reason message and ehValido
                // false. Success false is returned only when an exception occurs during the
                // checks.
                if (!certificado.HasPrivateKey)
                    return (new Result(true, "Certificado não possui chave privada."), false);

                // Both ends of the validity window count as valid: at exactly NotAfter the check
                // still passes.
                if (DateTime.Now > certificado.NotAfter || DateTime.Now < certificado.NotBefore)
                    return (new Result(true, "Certificado fora do período de validade."), false);
            }
            catch (Exception ex)
            {
                return (new Result(false, ex.Message), false);
            }

            return (new Result(true), true);
        }
    }
}
