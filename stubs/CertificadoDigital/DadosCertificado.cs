// Replacement for the CertificadoDigital library, which no registry here serves.
namespace CertificadoDigital.Helper
{
    /// <summary>
    /// ICP-Brasil data of a certificate, each as the certificate holds it, trimmed, null where it
    /// lacks it.
    /// </summary>
    public class DadosCertificado
    {
        public string DataNascimento { get; set; }
        public string Cpf { get; set; }
        public string Nis { get; set; }
        public string Rg { get; set; }
        public string OrgaoExpedidor { get; set; }
        public string NomeResponsavel { get; set; }
        public string Cnpj { get; set; }
    }
}
