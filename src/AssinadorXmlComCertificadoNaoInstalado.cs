/*
 * Signs XML with a certificate read from a file and its password. The certificate is loaded here,
 * checked by the injected validator, and only then passed to the injected signer. Every failure
 * returns null XML together with a Result describing it.
 */
using Fenlebex.Componentes.AssinaturaDigital.Interfaces;
using System;
using System.Security.Cryptography.X509Certificates;

namespace Fenlebex.Componentes.AssinaturaDigital
{
    public class AssinadorXmlComCertificadoNaoInstalado : IAssinadorXmlComCertificadoNaoInstalado
    {
        private readonly IValidadorCertificado validadorCertificado;
        private readonly IAssinadorXmlComCertificado assinadorXmlComCertificado;

        public AssinadorXmlComCertificadoNaoInstalado(IValidadorCertificado validadorCertificado, IAssinadorXmlComCertificado assinadorXmlComCertificado)
        {
            this.validadorCertificado = validadorCertificado;
            this.assinadorXmlComCertificado = assinadorXmlComCertificado;
        }

        public (Result operacao, string xmlAssinado) Assinar(string xmlNaoAssinado, string caminhoCertificado, string senhaCertificado, string tagParaAssinar = "", string idAtributoTag = "", bool deveRemoverXmlDeclaration = true)
        {
            string xmlAssinado;

            try
            {
                // A wrong path or password throws here, and the catch below turns that into a
                // failed Result.
                X509Certificate2 certificado = new X509Certificate2(caminhoCertificado, senhaCertificado);

                (Result operacao, bool ehValido) = validadorCertificado.Validar(certificado);

                // A rejected certificate comes back with Success true, the validator's reason
                // message and null XML, so callers must check the XML as well as Fail.
                if (operacao.Fail || !ehValido) return (operacao, null);

                (operacao, xmlAssinado) = assinadorXmlComCertificado.Assinar(xmlNaoAssinado, certificado, tagParaAssinar, idAtributoTag, deveRemoverXmlDeclaration);

                if (operacao.Fail) return (operacao, null);
            }
            catch (Exception ex)
            {
                return (new Result(false, ex.Message), null);
            }

            return (new Result(true), xmlAssinado);
        }
    }
}
