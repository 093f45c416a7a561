/*
 * Signs an XML string with a certificate's RSA private key and returns the signed XML. It loads
 * the text into an XmlDocument and picks the root element, or the first element with the given tag
 * name. It builds an enveloped signature using RSA-SHA256 and a SHA-256 digest, computes it, and
 * inserts the Signature element into the document. Any exception becomes a failed Result carrying
 * the exception message, with null XML.
 */
using Fenlebex.Componentes.AssinaturaDigital.Interfaces;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Fenlebex.Componentes.AssinaturaDigital
{
    public class AssinadorXmlComCertificado : IAssinadorXmlComCertificado
    {
        public (Result operacao, string xmlAssinado) Assinar(string xmlNaoAssinado, X509Certificate2 certificado, string tagParaAssinar = "", string idAtributoTag = "", bool deveRemoverXmlDeclaration = true)
        {
            string xmlAssinado;
            try
            {
                XmlDocument docXml = new XmlDocument();
                docXml.LoadXml(xmlNaoAssinado);

                // When a tag name is given, only the first matching element in document order is
                // signed.
                XmlElement elementoParaSerAssinado = string.IsNullOrWhiteSpace(tagParaAssinar) ? docXml.DocumentElement : (XmlElement)docXml.GetElementsByTagName(tagParaAssinar)?[0];

                SignedXml assinado = new SignedXml(elementoParaSerAssinado)
                {
                    SigningKey = certificado.GetRSAPrivateKey()
                };

                assinado.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;

                Reference referencia = new Reference()
                {
                    DigestMethod = SignedXml.XmlDsigSHA256Url,
                    Uri = string.IsNullOrWhiteSpace(idAtributoTag) ? string.Empty : "#" + elementoParaSerAssinado.Attributes[idAtributoTag].Value
                };

                // The enveloped transform leaves the Signature element out of the digest, which is
                // required because the signature is inserted inside the signed content. C14N then
                // normalizes the XML before hashing.
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());

                assinado.AddReference(referencia);

                KeyInfo infoChave = new KeyInfo();

                infoChave.AddClause(new KeyInfoX509Data(certificado));

                assinado.KeyInfo = infoChave;

                assinado.ComputeSignature();

                XmlElement signatureNode = assinado.GetXml();

                // With no tag, the signature becomes the last child of the root. With a tag, it is
                // appended to that element's parent, after the signed element.
                if (string.IsNullOrEmpty(tagParaAssinar))
                {
                    elementoParaSerAssinado.AppendChild(docXml.ImportNode(signatureNode, true));
                }
                else
                {
                    elementoParaSerAssinado.ParentNode.AppendChild(docXml.ImportNode(signatureNode, true));
                }

                if (deveRemoverXmlDeclaration)
                {
                    // The declaration is removed only when it is the document's first child.
                    if (docXml.FirstChild is XmlDeclaration) docXml.RemoveChild(docXml.FirstChild);
                }

                xmlAssinado = docXml.InnerXml;
            }
            catch (Exception ex)
            {
                return (new Result(false, ex.Message), null);
            }

            return (new Result(true), xmlAssinado);
        }
    }
}
