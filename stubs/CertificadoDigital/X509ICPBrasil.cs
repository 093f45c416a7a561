// Replacement for the CertificadoDigital library, which no registry here serves.
using System;
using System.Formats.Asn1;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CertificadoDigital.Helper
{
    /// <summary>
    /// Reads the ICP-Brasil otherName entries of a certificate's Subject Alternative Name.
    /// </summary>
    public class X509ICPBrasil
    {
        private static readonly Asn1Tag TagContexto0 = new Asn1Tag(TagClass.ContextSpecific, 0, true);

        private readonly X509Certificate2 certificado;

        public X509ICPBrasil(X509Certificate2 certificado) => this.certificado = certificado;

        public DadosCertificado ObterDadosICPBrasil()
        {
            DadosCertificado dados = new DadosCertificado();
            X509Extension nomesAlternativos = certificado.Extensions["2.5.29.17"];

            if (nomesAlternativos == null) return dados;

            AsnReader nomes = new AsnReader(nomesAlternativos.RawData, AsnEncodingRules.DER).ReadSequence();

            while (nomes.HasData)
            {
                // Only otherName ([0]) entries carry ICP-Brasil data; e-mail, DNS and the rest are skipped.
                if (!nomes.PeekTag().HasSameClassAndValue(TagContexto0))
                {
                    nomes.ReadEncodedValue();
                    continue;
                }

                AsnReader outroNome = nomes.ReadSequence(TagContexto0);
                string oid = outroNome.ReadObjectIdentifier();
                string valor = LerValor(outroNome.ReadSequence(TagContexto0));

                switch (oid)
                {
                    // Holder of an e-CPF, or person responsible for an e-CNPJ: fixed-width fields.
                    case "2.16.76.1.3.1":
                    case "2.16.76.1.3.4":
                        dados.DataNascimento = Campo(valor, 0, 8);
                        dados.Cpf = Campo(valor, 8, 11);
                        dados.Nis = Campo(valor, 19, 11);
                        dados.Rg = Campo(valor, 30, 15);
                        dados.OrgaoExpedidor = Campo(valor, 45, 6);
                        break;
                    case "2.16.76.1.3.2":
                        dados.NomeResponsavel = Campo(valor, 0, valor.Length);
                        break;
                    case "2.16.76.1.3.3":
                        dados.Cnpj = Campo(valor, 0, 14);
                        break;
                }
            }

            return dados;
        }

        // The standard asks for an OCTET STRING; some authorities write a character string instead.
        private static string LerValor(AsnReader valor)
        {
            Asn1Tag tag = valor.PeekTag();

            if (tag.HasSameClassAndValue(Asn1Tag.PrimitiveOctetString))
                return Encoding.UTF8.GetString(valor.ReadOctetString());

            return valor.ReadCharacterString((UniversalTagNumber)tag.TagValue);
        }

        private static string Campo(string valor, int inicio, int tamanho)
        {
            if (valor.Length <= inicio) return null;

            string campo = valor.Substring(inicio, Math.Min(tamanho, valor.Length - inicio)).Trim();

            return campo.Length == 0 ? null : campo;
        }
    }
}
