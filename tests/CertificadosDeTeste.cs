using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Fenlebex.Componentes.AssinaturaDigital.Tests
{
    /// <summary>
    /// The committed test certificates (password senha123). On first use the company certificate is
    /// installed with its key into Mono's machine store, as an administrator installs one on a
    /// server, and trusted as a root so that VerificarAssinatura can build its chain.
    /// </summary>
    internal static class CertificadosDeTeste
    {
        public static readonly string Senha = "senha123";
        public static readonly string CnpjEmpresa = "12345678000199";
        public static readonly string CnpjExpirado = "98765432000198";
        public static readonly string Diretorio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificados") + Path.DirectorySeparatorChar;

        static CertificadosDeTeste()
        {
            using (Process certmgr = Process.Start(new ProcessStartInfo("certmgr", $"-add -c -m -p {Senha} My {Caminho(CnpjEmpresa)}") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                certmgr.StandardOutput.ReadToEnd();
                certmgr.WaitForExit();
            }

            X509Store raizes = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            raizes.Open(OpenFlags.ReadWrite);
            raizes.Add(new X509Certificate2(Empresa().RawData));
            raizes.Close();
        }

        public static string Caminho(string cnpj) => Diretorio + cnpj + ".pfx";

        public static X509Certificate2 Empresa() => new X509Certificate2(Caminho(CnpjEmpresa), Senha);

        public static bool Verificar(string xmlAssinado)
        {
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(xmlAssinado);
            return DocumentoXml.VerificarAssinatura(documento);
        }
    }
}
