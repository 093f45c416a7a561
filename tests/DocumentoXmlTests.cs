/*
 * Tests for the static DocumentoXml API: signature verification after tampering, thumbprint
 * normalisation, signing with an installed certificate chosen by an environment variable, signing
 * with a .pfx found from a configured directory plus a CNPJ, and reading ICP-Brasil data. The
 * installed and trusted company certificate comes from the static constructor of
 * CertificadosDeTeste.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Fenlebex.Componentes.AssinaturaDigital.Tests
{
    public class DocumentoXmlTests
    {
        private const string Procuracao = "<?xml version=\"1.0\"?><procuracao><outorgante>12345678000199</outorgante><assinaturaProcurador id=\"p1\">MARIA</assinaturaProcurador></procuracao>";

        /// <summary>
        /// The setting points DIRETORIO_CERTIFICADO_DIGITAL at the test certificate folder. A
        /// missing CNPJ then yields an error that names Diretorio plus the CNPJ plus .pfx.
        /// </summary>
        private static IConfiguration Configuracao() => new Configuracao(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["DIRETORIO_CERTIFICADO_DIGITAL"] = CertificadosDeTeste.Diretorio })
            .Build()).Get();

        [Fact]
        public void VerificarAssinatura_ConteudoAlteradoDepoisDeAssinado_Falso()
        {
            (_, string xmlAssinado) = new AssinadorXmlComCertificado().Assinar(Procuracao, CertificadosDeTeste.Empresa());
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(xmlAssinado);

            // Changing signed text after signing must make the digest check fail.
            documento.GetElementsByTagName("outorgante")[0].InnerText = "98765432000198";

            Assert.False(DocumentoXml.VerificarAssinatura(documento));
        }

        [Fact]
        public void ValidaThumbPrint_DeixaSoOsHexadecimaisEmMaiusculas()
        {
            Assert.Equal("AB12CD34EF", DocumentoXml.ValidaThumbPrint("\u200eab 12:cd 34 ef"));
            Assert.Throws<InvalidOperationException>(() => DocumentoXml.ValidaThumbPrint(null));
        }

        [Fact]
        public void AssinarComCertificadoInstalado_UsaOThumbprintDaVariavelDeAmbiente()
        {
            // Inserting at 20 first keeps index 10 in place. The lower-case, spaced value only
            // works if the thumbprint is normalised before the store lookup.
            string thumbprint = CertificadosDeTeste.Empresa().Thumbprint.ToLower().Insert(20, " ").Insert(10, " ");
            // The variable is set for the whole process and stays set after this test.
            Environment.SetEnvironmentVariable("THUMBPRINT_CERTIFICADO_SERVIDOR", thumbprint);

            string xmlAssinado = DocumentoXml.AssinarComCertificadoInstalado(Procuracao, "assinaturaProcurador");

            Assert.True(CertificadosDeTeste.Verificar(xmlAssinado));
        }

        [Fact]
        public void DefinirCertificadoAssinatura_ThumbprintForaDoRepositorio_Lanca()
        {
            // Forty zeros has the length of a thumbprint but matches no installed certificate, so
            // the lookup throws.
            Assert.Throws<InvalidOperationException>(() => DocumentoXml.DefinirCertificadoAssinatura(new string('0', 40)));
        }

        [Fact]
        public void AssinarComCertificadoNaoInstalado_AssinaComOPfxDoCnpj()
        {
            string xmlAssinado = DocumentoXml.AssinarComCertificadoNaoInstalado(Configuracao(), Procuracao, CertificadosDeTeste.CnpjEmpresa, CertificadosDeTeste.Senha);

            Assert.DoesNotContain("<?xml", xmlAssinado);
            Assert.True(CertificadosDeTeste.Verificar(xmlAssinado));
        }

        [Fact]
        public void AssinarComCertificadoNaoInstalado_ExpiradoOuAusente()
        {
            // An expired certificate throws with the validator's reason, and a missing .pfx throws
            // an error that names its path.
            InvalidOperationException expirado = Assert.Throws<InvalidOperationException>(() => DocumentoXml.AssinarComCertificadoNaoInstalado(Configuracao(), Procuracao, CertificadosDeTeste.CnpjExpirado, CertificadosDeTeste.Senha));
            Assert.Contains("fora do período de validade", expirado.Message);

            Exception erro = Assert.ThrowsAny<Exception>(() => DocumentoXml.AssinarComCertificadoNaoInstalado(Configuracao(), Procuracao, "00000000000000", CertificadosDeTeste.Senha));
            Assert.Contains(CertificadosDeTeste.Caminho("00000000000000"), erro.Message);
        }

        [Fact]
        public void GetDadosCertificado_LeOsDadosIcpBrasilDoCertificadoDaEmpresa()
        {
            var dados = DocumentoXml.GetDadosCertificado(CertificadosDeTeste.Empresa());

            Assert.Equal("12345678000199", dados.Cnpj);
            Assert.Equal("MARIA DA SILVA", dados.NomeResponsavel);
            Assert.Equal("12345678909", dados.Cpf);
            Assert.Equal("15031980", dados.DataNascimento);
            Assert.Equal("SSPSP", dados.OrgaoExpedidor);
        }
    }
}
