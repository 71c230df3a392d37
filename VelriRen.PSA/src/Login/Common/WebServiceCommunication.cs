/*
 * Holds the process-wide protocol choice used to build server URLs and maps it to the matching URL
 * scheme prefix.
 */
namespace VelriRen.PSA.Login.Common
{
	public static class WebServiceCommunication
	{
		public static WebServiceCommunicationType CommunicationType;

		public static string GetProtocolName()
		{
			switch (CommunicationType)
			{
				case WebServiceCommunicationType.HTTP:
					return "http://";
				case WebServiceCommunicationType.SSL:
					return "https://";
				default:
					// Reached only for values cast from integers outside the two members.
					throw new System.ApplicationException("Unknown protocol");
			}
		}
	}

	public enum WebServiceCommunicationType
	{
		SSL,
		HTTP
	}
}
