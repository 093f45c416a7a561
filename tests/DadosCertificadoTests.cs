using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Fenlebex.Componentes.AssinaturaDigital.Tests
{
    public class DadosCertificadoTests
    {
        [Fact]
        public void GetDadosCertificado_LeOsDadosIcpBrasilDoCertificadoDaEmpresa()
        {
            X509Certificate2 certificado = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificados", "12345678000199.pfx"), "senha123");

            var dados = DocumentoXml.GetDadosCertificado(certificado);

            Assert.Equal("12345678000199", dados.Cnpj);
            Assert.Equal("MARIA DA SILVA", dados.NomeResponsavel);
            Assert.Equal("12345678909", dados.Cpf);
            Assert.Equal("15031980", dados.DataNascimento);
            Assert.Equal("SSPSP", dados.OrgaoExpedidor);
        }
    }
}
