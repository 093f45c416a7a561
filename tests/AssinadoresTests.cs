/*
 * Tests for the two signers: the in-memory signer, which takes a certificate object, and the
 * file-based signer, which takes a .pfx path and password. Each test signs a small lote document
 * with one evento whose id is ev1. The checks follow the outcome rules: an error gives Fail with a
 * message and null XML, while a rejected certificate gives Success with a reason and null XML.
 * Signed output is always checked with DocumentoXml.VerificarAssinatura.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Xunit;

namespace Fenlebex.Componentes.AssinaturaDigital.Tests
{
    public class AssinadoresTests
    {
        /// <summary>
        /// The cabecalho sibling sits outside evento, so signing by tag evento with attribute id
        /// covers only the evento element and should give the reference URI #ev1.
        /// </summary>
        private const string Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><lote><cabecalho>1</cabecalho><evento id=\"ev1\"><valor>10</valor></evento></lote>";

        private readonly AssinadorXmlComCertificadoNaoInstalado assinador = new AssinadorXmlComCertificadoNaoInstalado(new ValidadorCertificado(), new AssinadorXmlComCertificado());

        [Fact]
        public void Assinar_ComTagEId_AssinaOElementoComReferenciaAoIdERemoveADeclaracao()
        {
            (Result operacao, string xmlAssinado) = new AssinadorXmlComCertificado().Assinar(Xml, CertificadosDeTeste.Empresa(), "evento", "id");

            Assert.True(operacao.Success);
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(xmlAssinado);
            // This call does not pass deveRemoverXmlDeclaration, and the declaration is gone from
            // the output.
            Assert.Null(documento.FirstChild as XmlDeclaration);
            // The Signature element goes right after the signed element as its next sibling, not
            // inside it.
            XmlNode assinatura = documento.GetElementsByTagName("evento")[0].NextSibling;
            Assert.Equal("Signature", assinatura.LocalName);
            Assert.Equal("#ev1", ((XmlElement)documento.GetElementsByTagName("Reference")[0]).GetAttribute("URI"));
            Assert.True(DocumentoXml.VerificarAssinatura(documento));
        }

        [Fact]
        public void Assinar_SemTag_AssinaARaizEMantemADeclaracaoQuandoPedido()
        {
            (Result operacao, string xmlAssinado) = new AssinadorXmlComCertificado().Assinar(Xml, CertificadosDeTeste.Empresa(), deveRemoverXmlDeclaration: false);

            Assert.True(operacao.Success);
            XmlDocument documento = new XmlDocument();
            documento.LoadXml(xmlAssinado);
            Assert.IsType<XmlDeclaration>(documento.FirstChild);
            // With no tag, the root element is signed and the Signature is appended as its last
            // child.
            Assert.Equal("Signature", documento.DocumentElement.LastChild.LocalName);
            Assert.True(DocumentoXml.VerificarAssinatura(documento));
        }

        [Fact]
        public void Assinar_TagInexistente_Falha()
        {
            (Result operacao, string xmlAssinado) = new AssinadorXmlComCertificado().Assinar(Xml, CertificadosDeTeste.Empresa(), "inexistente");

            // An unknown tag is reported through Result rather than thrown.
            Assert.True(operacao.Fail);
            Assert.NotNull(operacao.Message);
            Assert.Null(xmlAssinado);
        }

        [Fact]
        public void AssinarComArquivo_CertificadoDaEmpresa_AssinaEVerifica()
        {
            (Result operacao, string xmlAssinado) = assinador.Assinar(Xml, CertificadosDeTeste.Caminho(CertificadosDeTeste.CnpjEmpresa), CertificadosDeTeste.Senha, "evento", "id");

            Assert.True(operacao.Success);
            Assert.True(CertificadosDeTeste.Verificar(xmlAssinado));
        }

        [Fact]
        public void AssinarComArquivo_SenhaErrada_Falha()
        {
            (Result operacao, string xmlAssinado) = assinador.Assinar(Xml, CertificadosDeTeste.Caminho(CertificadosDeTeste.CnpjEmpresa), "errada");

            Assert.True(operacao.Fail);
            Assert.NotNull(operacao.Message);
            Assert.Null(xmlAssinado);
        }

        [Fact]
        public void AssinarComArquivo_CertificadoExpirado_DevolveOMotivoSemXml()
        {
            (Result operacao, string xmlAssinado) = assinador.Assinar(Xml, CertificadosDeTeste.Caminho(CertificadosDeTeste.CnpjExpirado), CertificadosDeTeste.Senha);

            // Expiry counts as a validation outcome, not an error. Success stays true, the reason
            // is in Message and no XML is produced.
            Assert.True(operacao.Success);
            Assert.Equal("Certificado fora do período de validade.", operacao.Message);
            Assert.Null(xmlAssinado);
        }

        [Fact]
        public void Validar_CertificadoSemChavePrivada_NaoEhValido()
        {
            (Result operacao, bool ehValido) = new ValidadorCertificado().Validar(new X509Certificate2(CertificadosDeTeste.Empresa().RawData));

            // Rebuilding the certificate from RawData keeps only its public part. Validar
            // therefore reports success with false and the missing-key message.
            Assert.True(operacao.Success);
            Assert.False(ehValido);
            Assert.Equal("Certificado não possui chave privada.", operacao.Message);
        }
    }
}
