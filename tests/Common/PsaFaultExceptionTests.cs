/*
 * Tests PsaFaultException: the SOAP fault fields and detail XML that each constructor sets, and
 * GetExceptionDetails reading text and type back from any of those detail shapes, or from the
 * message when there is no detail.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml;
using VelriRen.Common;
using Xunit;

namespace VelriRen.Tests.Common
{
    public class PsaFaultExceptionTests
    {
        [Fact]
        public void DetailCarriesTheTextAndTypeAndIsReadBack()
        {
            // Built from a message and a fault type, the fault has actor PSA, the client fault
            // code, lower-case text and type detail elements, and a ToString that is just the
            // message.
            var fault = new PsaFaultException("Ticket 7 was not found", PsaFaultExceptionType.RecordNotFoundError);

            var details = PsaFaultException.GetExceptionDetails(fault);
            Assert.Equal("Ticket 7 was not found", details.text);
            Assert.Equal("RecordNotFoundError", details.type);
            Assert.Equal(PsaFaultExceptionType.RecordNotFoundError, fault.PsaFaultExceptionType);
            Assert.Equal("PSA", fault.Actor);
            Assert.Equal(SoapException.ClientFaultCode, fault.Code);
            Assert.Equal("Ticket 7 was not found", fault.ToString());
            Assert.Contains("<text>Ticket 7 was not found</text><type>RecordNotFoundError</type>", fault.DetailToString());
        }

        [Fact]
        public void OtherConstructorsAndAFaultWithoutDetail()
        {
            // A message alone gives the type GeneralSaveError, and a second string sets the actor.
            Assert.Equal("GeneralSaveError", PsaFaultException.GetExceptionDetails(new PsaFaultException("not saved")).type);
            Assert.Equal("MyApi", new PsaFaultException("not saved", "MyApi").Actor);

            // The constructor that takes an int code writes a different shape, errorDetail with
            // capitalised Text, Type Other and ErrorCode, and sets actor VelriRen;
            // GetExceptionDetails still reads text and type from it.
            var coded = new PsaFaultException("field too long", 1042);
            Assert.Equal("VelriRen", coded.Actor);
            Assert.Contains("<errorDetail><Text>field too long</Text><Type>Other</Type><ErrorCode>1042</ErrorCode></errorDetail>", coded.DetailToString());
            Assert.Equal("field too long", PsaFaultException.GetExceptionDetails(coded).text);
            Assert.Equal("Other", PsaFaultException.GetExceptionDetails(coded).type);

            var detail = new XmlDocument();
            detail.LoadXml("<detail><text>custom</text><type>MissingField</type></detail>");
            // A detail element handed in is read as given.
            Assert.Equal("MissingField", PsaFaultException.GetExceptionDetails(new PsaFaultException("custom", detail.DocumentElement)).type);

            // With an inner exception and no detail, the type read back is Unhandled and the text
            // comes from the message.
            var withoutDetail = PsaFaultException.GetExceptionDetails(new PsaFaultException("timed out", PsaFaultExceptionType.TimeOut, new TimeoutException()));
            Assert.Equal("Unhandled", withoutDetail.type);
            Assert.Equal("timed out", withoutDetail.text);
        }
    }
}
