/*
 * A SOAP client with one call, GetModuleFilesXml, which posts a company name as a
 * document-literal, wrapped message in the hal login namespace and returns the string the service
 * answers.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace com.velriren.hal
{
    /// <summary>
    /// SOAP client of the server's login/login_io.asmx web service.
    /// </summary>
    [WebServiceBinding(Name = "Login_IOSoap", Namespace = Login_IO.Namespace)]
    public class Login_IO : SoapHttpClientProtocol
    {
        public const string Namespace = "http://hal.velriren.com/login/";

        [SoapDocumentMethod(Namespace + "GetModuleFilesXml",
            RequestNamespace = Namespace,
            ResponseNamespace = Namespace,
            Use = SoapBindingUse.Literal,
            ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetModuleFilesXml(string companyName)
        {
            // Invoke returns the response's values as an array, and the first of them is the
            // method's string result.
            return (string)Invoke("GetModuleFilesXml", new object[] { companyName })[0];
        }
    }
}
