/*
 * Command-line example that signs an XML file with a .pfx and reports on the result. It builds the
 * file-based signer from a certificate validator and an in-memory signer. Missing optional tag and
 * id arguments are passed as empty strings. The signed string is then parsed again to check its
 * signature, and the .pfx is opened again to read its ICP-Brasil data.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Fenlebex.Componentes.AssinaturaDigital;

namespace Exemplo
{
    /// <summary>
    /// Signs an XML file with a .pfx certificate and prints the signed XML, its verification and the
    /// certificate's ICP-Brasil data.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("uso: documento.xml certificado.pfx senha [tag] [atributoId]");
                return 1;
            }

            AssinadorXmlComCertificadoNaoInstalado assinador = new AssinadorXmlComCertificadoNaoInstalado(new ValidadorCertificado(), new AssinadorXmlComCertificado());

            (Result operacao, string xmlAssinado) = assinador.Assinar(File.ReadAllText(args[0]), args[1], args[2], args.Length > 3 ? args[3] : "", args.Length > 4 ? args[4] : "");

            // Both checks are needed. The tests show that an expired certificate comes back as a
            // success with a reason and no XML, so testing Fail alone would miss that case.
            // Message holds the reason in both cases.
            if (operacao.Fail || xmlAssinado == null)
            {
                Console.WriteLine(operacao.Message);
                return 1;
            }

            XmlDocument documento = new XmlDocument();
            documento.LoadXml(xmlAssinado);
            // The signer returns only the XML string, so the certificate is loaded again from the
            // same path and password to read its data.
            var dados = DocumentoXml.GetDadosCertificado(new X509Certificate2(args[1], args[2]));

            Console.WriteLine(xmlAssinado);
            Console.WriteLine($"Assinatura verificada: {DocumentoXml.VerificarAssinatura(documento)}");
            Console.WriteLine($"CNPJ: {dados.Cnpj} | CPF: {dados.Cpf} | Responsável: {dados.NomeResponsavel}");
            return 0;
        }
    }
}
