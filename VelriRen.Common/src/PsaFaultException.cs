using System;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace VelriRen.Common
{
  public class PsaFaultException : SoapException
  {
    /// <summary>
    /// Build the soap fault exception to throw
    /// NOTE: in the web service the last parameter below, the Actor, is supposed to be the URI
    /// of the web service that generated the fault.  But, we changed what 
    /// is passed to accomodate VelriRen and to access spelled out API behaviors
    /// in our own web implementation.
    ///
    /// ALSO NOTE: having to use a Detail node is to acomodate old HTTP reponses.  The HTTP body
    /// will contain with exception in xml body, but it also needs to be a valid soap now
    /// </summary>
    /// <param name="message"></param>
    /// <param name="type"></param>
    /// <param name="actor"></param>
    public PsaFaultException(string message,
                             PsaFaultExceptionType type,
                             string actor)
      : base(message,
             SoapException.ClientFaultCode,
             actor,
             getDetail(message,
                       type))
    {
      PsaFaultExceptionType = type;
    }

    public PsaFaultException(string message,
                             PsaFaultExceptionType type,
                             Exception innerException)
      : base(message,
             SoapException.ClientFaultCode,
             innerException)
    {
      PsaFaultExceptionType = type;
    }
    public PsaFaultException(string message,
                             PsaFaultExceptionType type)
      : this(message,
             type,
             "PSA")
    {

    }

    /// <summary>
    /// If no type is specified, it defaults to general save error
    /// This will now work in a non-http context and will not crash
    /// </summary>
    /// <param name="message"></param>
    /// <param name="actor"></param>
    public PsaFaultException(string message,
                             string actor)
      : this(message,
             PsaFaultExceptionType.GeneralSaveError,
             actor)
    {

    }

    /// <summary>
    /// If no type is specified, it defaults to general save error and the actor defaults to "PSA"
    /// This will now work in a non-http context and will not crash
    /// </summary>
    /// <param name="message"></param>
    public PsaFaultException(string message)
      : this(message,
             PsaFaultExceptionType.GeneralSaveError)
    {

    }

    /// <summary>
    /// PsaFaultExceptionType is not set here, so it keeps the enum's default value.
    /// </summary>
    public PsaFaultException(string message,
                             String type,
                             Int32 cwExceptionCode,
                             string actor)
      : base(message,
             SoapException.ClientFaultCode,
             actor,
             getDetailWithCwCode(message,
                                 type,
                                 cwExceptionCode))
    {

    }

    /// <summary>
    /// Inside an HTTP request the actor becomes the request URL; elsewhere it falls back to
    /// "VelriRen".
    /// </summary>
    public PsaFaultException(string message,
                             String type,
                             Int32 cwExceptionCode)
      : this(message,
             type,
             cwExceptionCode,
             HttpContext.Current == null ? "VelriRen" : HttpContext.Current.Request.Url.AbsoluteUri)
    {

    }

    public PsaFaultException(string message,
                             Int32 cwExceptionCode)
      : this(message,
             PsaFaultExceptionType.Other.ToString(),
             cwExceptionCode)
    {

    }

    public PsaFaultException(string message,
                             XmlNode detail)
      : base(message,
           SoapException.ClientFaultCode,
             HttpContext.Current == null ? "VelriRen" : HttpContext.Current.Request.Url.AbsoluteUri,
             detail)
    {
    }

    /// <summary>
    /// Only the message is returned, leaving out the stack trace and the detail XML.
    /// </summary>
    public override string ToString()
    {
      return Message;
    }

    public string DetailToString()
    {
      // Returns null when no detail was attached.
      return Detail?.OuterXml;
    }

    public static ExceptionDetails GetExceptionDetails(SoapException e)
    {
      // ExceptionDetails is a value type, so both fields must be assigned on every path before
      // returning.
      ExceptionDetails details;

      // Faults built without a detail, such as the inner-exception constructor's, are reported as
      // "Unhandled" with the plain message.
      if (e.Detail == null)
      {
        details.type = "Unhandled";
        details.text = e.Message;
        return details;
      }

      // The lowercase and capitalised names cover both detail shapes built below. The detail must
      // contain a text and a type element in one of these casings, found anywhere in its document.
      details.text = e.Detail.SelectSingleNode("//text | //Text").InnerText;
      details.type = e.Detail.SelectSingleNode("//type | //Type").InnerText;
      return details;
    }

    static XmlNode getDetail(string message,
                             PsaFaultExceptionType type)
    {
      // The root must carry SoapException's DetailElementName so the node is accepted as the fault
      // detail; the type element holds the enum member's name.
      XDocument doc = new XDocument(
       new XElement(XName.Get(DetailElementName.Name,
                              DetailElementName.Namespace),
                    new XElement("text", message),
                    new XElement("type", type)));

      XmlDocument xmlDoc = new XmlDocument();
      // SoapException takes an XmlNode, so the LINQ document is reparsed into an XmlDocument.
      xmlDoc.LoadXml(doc.ToString());
      return xmlDoc.DocumentElement;

    }
    static XmlNode getDetailWithCwCode(string message,
                                       string type,
                                       int cwExceptionCode)
    {
      // This detail nests Text, Type and ErrorCode inside an errorDetail element, unlike the flat
      // lowercase shape of getDetail.
      XDocument doc = new XDocument(
        new XElement(XName.Get(DetailElementName.Name,
                               DetailElementName.Namespace),
                     new XElement(XName.Get("errorDetail"),
                                  new XElement("Text", message),
                                  new XElement("Type", type),
                                  new XElement("ErrorCode", cwExceptionCode))));

      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.LoadXml(doc.ToString());
      return xmlDoc.DocumentElement;
    }
    [XmlIgnore]
    public PsaFaultExceptionType PsaFaultExceptionType { get; private set; }

  }
}
