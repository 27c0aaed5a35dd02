using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace RepliCliWS
{
    /// <summary>
    /// SOAP 1.1 client of the web service that receives the commands (operation EnviaComandos).
    /// The address is read from Config/UrlWebService in RepliCliWS.xml.
    /// </summary>
    class RepliCliWSCmdAux
    {
        public string Url;
        public string XmlIn;    //XML enviado
        public string XmlOut;   //XML recebido

        private const string NAMESPACE = "http://tempuri.org/";

        public RepliCliWSCmdAux()
        {
            Url = new CTrataXML(".\\RepliCliWS.xml").LePropriedadeTipoString("/RepliCliWS/Config/UrlWebService");
        }

        //Envia os dados ao web service e devolve a resposta dele
        public string EnviaComandos(string Usuario, string Senha, string Dados)
        {
            XmlIn = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<EnviaComandos xmlns=\"" + NAMESPACE + "\">"
                + "<Usuario>" + SecurityElement.Escape(Usuario) + "</Usuario>"
                + "<Senha>" + SecurityElement.Escape(Senha) + "</Senha>"
                + "<Dados>" + SecurityElement.Escape(Dados).Replace("\r", "&#xD;") + "</Dados>"
                + "</EnviaComandos></soap:Body></soap:Envelope>";

            WebClient wc = new WebClient();
            wc.Encoding = Encoding.UTF8;
            wc.Headers["Content-Type"] = "text/xml; charset=utf-8";
            wc.Headers["SOAPAction"] = "\"" + NAMESPACE + "EnviaComandos\"";
            XmlOut = wc.UploadString(Url, XmlIn);

            XmlDocument resposta = new XmlDocument();
            resposta.LoadXml(XmlOut);
            XmlNode resultado = resposta.GetElementsByTagName("EnviaComandosResult", NAMESPACE)[0];
            return resultado == null ? "" : resultado.InnerText;
        }
    }
}
