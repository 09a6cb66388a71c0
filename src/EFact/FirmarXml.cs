/*
 * Signs an XML file in place with an enveloped XML-DSig signature and overwrites the file. The
 * certificate file comes from the "Certificado." + propietario setting, and its password from
 * ClaveCertificado. archivo is loaded as given, so it must include the ".xml" extension.
 */
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace EFact.FirmaXml
{
    // Firma XML envuelta con el certificado del propietario que indica la configuración.
    public class FirmarXml
    {
        public void InsertarFirma(string archivo, string propietario)
        {
            var certificado = new X509Certificate2(ConfigurationManager.AppSettings["Certificado." + propietario], ConfigurationManager.AppSettings["ClaveCertificado"]);
            // Keeps whitespace as loaded, so the digest covers the same text that is saved.
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.Load(archivo);
            var firma = new SignedXml(documento) { SigningKey = certificado.PrivateKey };
            // An empty URI signs the whole document. The enveloped transform leaves the Signature
            // element out of the digest, which lets it sit inside the root it signs.
            var referencia = new Reference("");
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            firma.AddReference(referencia);
            firma.KeyInfo = new KeyInfo();
            // Embeds the certificate in KeyInfo, so the signature can be checked from the file
            // alone.
            firma.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
            firma.ComputeSignature();
            documento.DocumentElement.AppendChild(documento.ImportNode(firma.GetXml(), true));
            documento.Save(archivo);
        }
    }
}
