using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Microsoft.Extensions.Configuration;
using System.Linq;
using System.Security.Cryptography.Xml;
using CertificadoDigital.Helper;

namespace Fenlebex.Componentes.AssinaturaDigital
{
    /// <summary>
    /// ASSINATURA DIGITAL
    /// Classe pública utilizada para realização das operações de assinatura digital de arquivo
    /// </summary>
    public static class DocumentoXml
    {
        /// <summary>
        /// ASSINATURA DIGITAL
        /// Define o certificado que será utilizado na assinatura de um documento baseado tanto no seu thumbprint como no tipo (A1 ou A3) configurado.
        /// </summary>
        /// <param name="thumbPrintCertificado">
        /// Thumbprint do certificado que será utilizado na assinatura.
        /// </param>
        /// <returns>
        /// Retorna o certificado que será utilizado na assinatura.
        /// </returns>
        /// <example>
        /// 
        /// DocumentoXml.DefinirCertificadoAssinatura(thumbprint);
        /// 
        /// </example>
        public static X509Certificate2 DefinirCertificadoAssinatura(string thumbPrintCertificado)
        {
            X509Certificate2 certificado;

            try
            {
                thumbPrintCertificado = ValidaThumbPrint(thumbPrintCertificado);

                certificado = RecuperarCertificado(thumbPrintCertificado);
            }
            catch (Exception ex)
            {
                // Any failure here, including a null thumbprint, reaches the caller as
                // InvalidOperationException with the cause as InnerException.
                throw new InvalidOperationException("Houve um erro ao tentar recuperar um certificado com o thumbprint configurado nas variáveis de ambiente", ex);
            }

            if (certificado == null)
            {
                throw new InvalidOperationException("Não foi possível encontrar um certificado com o thumbprint configurado nas variáveis de ambiente");
            }

            return certificado;
        }

        /// <summary>
        /// ASSINATURA DIGITAL
        /// Verifica se o documento XML tem alguma adulteração após a calculada a assinatura digital.
        /// </summary>
        /// <param name="documentoXMLAssinado">
        /// XmlDocument a ser verificado.
        /// </param>
        /// <returns>
        /// Retorna a verificação.
        /// </returns>
        /// <example>
        /// 
        /// DocumentoXml.VerificarAssinatura(xml);
        /// 
        /// </example>
        public static bool VerificarAssinatura(XmlDocument documentoXMLAssinado)
        {
            SignedXml signedXml = new SignedXml(documentoXMLAssinado);
            // Only the first element whose qualified name is exactly "Signature" is checked. A
            // prefixed "ds:Signature" does not match.
            XmlElement nodeSig = (XmlElement)documentoXMLAssinado.GetElementsByTagName("Signature")[0];
            signedXml.LoadXml(nodeSig);

            // The whole KeyInfo text is decoded as one base64 certificate, so KeyInfo must hold a
            // single X509 certificate clause, as the signing methods here write.
            string b64Cert = signedXml.KeyInfo.GetXml().InnerText;

            byte[] binCert = Convert.FromBase64String(b64Cert);
            X509Certificate2 cert2 = new X509Certificate2(binCert);

            // With verifySignatureOnly false the certificate is also chain-validated, so an
            // expired or untrusted certificate returns false even when the digest matches.
            return signedXml.CheckSignature(cert2, false);
        }

        /// <summary>
        /// ASSINATURA DIGITAL
        /// Tratamento para realizar a validação do código thumbprint do certificado.
        /// </summary>
        /// <returns>
        /// Retorna o código em Upper e sem info extras, caso a verificação dê certo.
        /// </returns>
        public static string ValidaThumbPrint(string thumbPrintCertificado)
        {
            if(thumbPrintCertificado == null)
            {
                throw new InvalidOperationException("Não foi encontrada variável de ambiente com o thumbprint do certificado do servidor.");
            }

            // Spaces are dropped and letters upper-cased first. Other separators are stripped
            // next, e.g. "ab:cd 12" becomes "ABCD12".
            thumbPrintCertificado = thumbPrintCertificado.Replace(" ", string.Empty).ToUpper();

            // This check only avoids rebuilding an already clean string. An empty string passes
            // through unchanged.
            if (HasSpecialChars(thumbPrintCertificado))
            {
                thumbPrintCertificado = RemoverCaracteresEspeciais(thumbPrintCertificado);
            }

            return thumbPrintCertificado;
        }

        /// <summary>
        /// ASSINATURA DIGITAL
        /// Remover caractere especial do código thumbprint do certificado.
        /// </summary>
        /// <returns>
        /// Retorna o código sem caracteres extras, caso exista algum.
        /// </returns>
        public static string RemoverCaracteresEspeciais(string stString)
        {
            StringBuilder sbRetorno = new StringBuilder();

            foreach (char ch in stString.ToCharArray())
            {
                // IsLetterOrDigit keeps any Unicode letter, not just hex digits, so "Z" or an
                // accented letter survives.
                if (char.IsLetterOrDigit(ch))
                {
                    sbRetorno.Append(ch);
                }
            }

            return sbRetorno.ToString();
        }

        /// <summary>
        /// ASSINATURA DIGITAL
        /// Verificar se há algum caractere especial do código thumbprint do certificado.
        /// </summary>
        /// <returns>
        /// Retorna um bool que especifica se o thumbprint tem algum caractere extra.
        /// </returns>
        public static bool HasSpecialChars(string stString)
        {
            if (stString.Any(ch => !char.IsLetterOrDigit(ch)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// ASSINATURA DIGITAL
        /// Tratamento para realizar a recuperação do certificado.
        /// </summary>
        /// <returns>
        /// Retorna o certificado X509Certificate2.
        /// </returns>
        public static X509Certificate2 RecuperarCertificado(string thumbPrintCertificado)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // The search covers only LocalMachine\My. With validOnly false, an expired or
            // untrusted certificate is still returned if its thumbprint matches.
            X509Certificate2Collection certificadosDoStore = store.Certificates.Find(X509FindType.FindByThumbprint, thumbPrintCertificado, false);
            store.Close();

            // No match gives null rather than an exception; DefinirCertificadoAssinatura turns
            // that null into its own error.
            if (certificadosDoStore.Count == 0)
            {
                return null;
            }
            else
            {
                return certificadosDoStore[0];
            }
        }

        /// <summary>
        /// ASSINATURA DIGITAL
        /// Recupera as informações de um certificado
        /// </summary>
        /// <param name="certificadoServidorDctfWeb">
        /// Certificado.
        /// </param>
        /// <returns>
        /// Retorna as informações do certificado.
        /// </returns>
        /// <example>
        /// 
        /// DocumentoXml.GetDadosCertificado(certificado);
        /// 
        /// </example>
        public static DadosCertificado GetDadosCertificado(X509Certificate2 certificadoServidorDctfWeb)
        {
            X509ICPBrasil certificadoDigitalICPBrasil = new X509ICPBrasil(certificadoServidorDctfWeb);

            return certificadoDigitalICPBrasil.ObterDadosICPBrasil();
        }

        /// <summary>
        /// ASSINATURA DIGITAL
        /// Assinar um arquivo XML com o certificado instalado no servidor
        /// </summary>
        /// <param name="xml">
        /// XML a ser assinado.
        /// </param>
        /// <returns>
        /// Retorna arquivo XML assinado.
        /// </returns>
        /// <example>
        /// DocumentoXml.AssinarComCertificadoInstalado(xml);
        /// </example>
        /// <param name="tagAAssinar">
        /// Nome da tag a ser assinado
        /// </param>
        /// <returns>
        /// Retorna a tag assinada caso passe na avaliação abaixo
        /// </returns>
        public static string AssinarComCertificadoInstalado(string xml, string tagAAssinar, string idAtributoTag = "id")
        {
            XmlDocument documentoXml = new XmlDocument();
            documentoXml.LoadXml(xml);

            // The thumbprint comes from the process environment, not IConfiguration. An unset
            // variable yields null, which ValidaThumbPrint rejects.
            var thumbprint = Environment.GetEnvironmentVariable("THUMBPRINT_CERTIFICADO_SERVIDOR");
            X509Certificate2 certificado = DocumentoXml.DefinirCertificadoAssinatura(thumbprint);

            XmlNodeList rootElement = null;
            SignedXml signedXml = null;
            Reference reference = null;
            KeyInfo keyInfo = null;
            XmlElement signatureElement = null;
            XmlDocument documentoXmlAssinado = null;
            bool temChavePrivada = false;
            bool flowSecondGenerationA3 = true;

            // The input was parsed first without PreserveWhitespace, dropping insignificant
            // whitespace. This copy keeps the remaining whitespace so the returned text matches
            // what the digest covered.
            var ConfigXML = new XmlDocument
            {
                PreserveWhitespace = true
            };

            ConfigXML.LoadXml(documentoXml.OuterXml);

            if (flowSecondGenerationA3)
            {
                try
                {
                    temChavePrivada = certificado.HasPrivateKey;
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Houve erro ao recuperar a chave privada do certificado recuperado no servidor.", ex);
                }

                if (!temChavePrivada)
                {
                    throw new InvalidOperationException("Certificado recuperado no servidor não possui chave privada.");
                }

                try
                {
                    rootElement = ConfigXML.GetElementsByTagName(tagAAssinar);

                    // Only the first element named tagAAssinar is signed. If none exists, indexing
                    // fails and the error is wrapped below.
                    signedXml = new SignedXml((XmlElement)rootElement[0]);

                    signedXml.SigningKey = certificado.PrivateKey;

                    // An empty idAtributoTag references the whole document. Otherwise the element
                    // must carry that attribute under exactly that name, e.g. id="A1" gives "#A1";
                    // a missing attribute throws.
                    if (!idAtributoTag.Equals(string.Empty))
                    {
                        reference = new Reference("#" + rootElement[0].Attributes[idAtributoTag].Value);
                    }
                    else
                    {
                        reference = new Reference("");
                    }
                    
                    // The enveloped transform removes the Signature from the referenced content.
                    // That matters when the whole document is referenced, since the signature is
                    // then appended inside it.
                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform(false));

                    reference.AddTransform(new XmlDsigC14NTransform(false));

                    signedXml.AddReference(reference);

                    keyInfo = new KeyInfo();

                    keyInfo.AddClause(new KeyInfoX509Data(certificado));

                    signedXml.KeyInfo = keyInfo;

                    // Signature and digest algorithms are left to SignedXml defaults here, unlike
                    // AssinarComCertificadoNaoInstalado, which sets SHA-256 explicitly.
                    signedXml.ComputeSignature();

                    signatureElement = signedXml.GetXml();

                    // The signature becomes the last child of the signed element's parent, a
                    // sibling after it, not a child of it.
                    ConfigXML.GetElementsByTagName(tagAAssinar)[0].ParentNode.AppendChild(signatureElement);

                    documentoXmlAssinado = new XmlDocument
                    {
                        PreserveWhitespace = true
                    };

                    documentoXmlAssinado.LoadXml(ConfigXML.OuterXml);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Houve erro ao assinar o documento", ex);
                }
            }

            return documentoXmlAssinado.OuterXml;
        }

        /// <summary>
        /// ASSINATURA DIGITAL
        /// Assinar um arquivo XML com o certificado em arquivo
        /// </summary>
        /// <param name="xmlNaoAssinado">
        /// XML a ser assinado.
        /// </param>
        /// <returns>
        /// Retorna arquivo XML assinado.
        /// </returns>
        /// <example>
        /// DocumentoXml.AssinarComCertificadoNaoInstalado("Xml");
        /// </example>
        public static string AssinarComCertificadoNaoInstalado(IConfiguration configuracao, string xmlNaoAssinado, string cnpjCompleto, string senhaCertificado)
        {
            string diretorioCert = null;

            try
            {
                // The path is plain concatenation, so the configured directory must end with a
                // separator, e.g. "certs/" + "123" gives "certs/123.pfx".
                diretorioCert = configuracao["DIRETORIO_CERTIFICADO_DIGITAL"] + cnpjCompleto + ".pfx";
                X509Certificate2 certificado = new X509Certificate2(diretorioCert, senhaCertificado);

                // Validity is checked against the local clock with both bounds exclusive. A
                // failing certificate falls through to the exception at the end.
                if (certificado.HasPrivateKey == true && certificado.NotAfter > DateTime.Now && certificado.NotBefore < DateTime.Now)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(xmlNaoAssinado);
                    XmlElement xmlDigitalSignature = (XmlElement)xmlDoc.GetElementsByTagName("assinaturaProcurador")[0];
                    // With an empty Uri the reference is the whole document, so the signature
                    // covers every node, not only assinaturaProcurador.
                    SignedXml signedXml = new SignedXml(xmlDigitalSignature);

                    signedXml.SigningKey = certificado.GetRSAPrivateKey();
                    signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
                    Reference reference = new Reference
                    {
                        DigestMethod = SignedXml.XmlDsigSHA256Url,
                        Uri = string.Empty
                    };

                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());

                    reference.AddTransform(new XmlDsigC14NTransform());

                    signedXml.AddReference(reference);

                    KeyInfo keyInfo = new KeyInfo();

                    keyInfo.AddClause(new KeyInfoX509Data(certificado));

                    signedXml.KeyInfo = keyInfo;

                    signedXml.ComputeSignature();

                    XmlElement xmlDigitalSignature_assinado = signedXml.GetXml();

                    // GetXml builds the element in a separate document. ImportNode makes it belong
                    // to xmlDoc, which AppendChild requires.
                    xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature_assinado, true));

                    // Canonicalization leaves out the XML declaration, so removing it after
                    // signing keeps the signature valid.
                    if (xmlDoc.FirstChild is XmlDeclaration)
                        xmlDoc.RemoveChild(xmlDoc.FirstChild);

                    return xmlDoc.InnerXml;
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as plain Exception with the configured directory and
                // full .pfx path appended. diretorioCert is still null if building the path
                // failed.
                throw new Exception(ex.Message + " | " + configuracao["DIRETORIO_CERTIFICADO_DIGITAL"] + " | " + diretorioCert, ex);
            }

            throw new InvalidOperationException("Certificado não possui chave privada ou está fora do período de validade. | " + diretorioCert);
        }
    }
}
