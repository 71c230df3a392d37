/*
 * A WebView2 that fills its parent and ignores content dropped from outside.
 */
using Microsoft.Web.WebView2.WinForms;
using System.Windows.Forms;

namespace VelriRen.PSA.Common
{
	public class PsaWebBrowser : WebView2
	{
		public PsaWebBrowser()
		{
			Dock = DockStyle.Fill;
			AllowExternalDrop = false;
		}
	}
}
