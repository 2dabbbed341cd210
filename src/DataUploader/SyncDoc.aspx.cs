/*
 * Uploads one document named by the DOC and Anno query values. GestData builds that document's
 * client URL and document URL. The page then either lists them (DemoMode) or calls each with a
 * WebClient, logging the responses only in debug mode.
 */
using System;
using System.Configuration;
using System.Data.Odbc;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DataUploader
{
	public partial class SyncDoc : System.Web.UI.Page
	{
		static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
		protected void Page_Load(object sender, EventArgs e)
		{
			DateTime _st = DateTime.Now;

			using (WebClient wc = new WebClient())
			{
				wc.Proxy = null;
				ServicePointManager.DefaultConnectionLimit = Int32.MaxValue;

				bool DemoMode = false;
				string CodDoc = "";
				string Anno = "";

				try
				{
					// The three reads share one try: if DemoMode is text other than true or false,
					// ToBoolean throws before CodDoc and Anno are read, both stay "", and nothing
					// is uploaded.
					DemoMode = Convert.ToBoolean(Request.QueryString["DemoMode"]);
					CodDoc = Request.QueryString["DOC"];
					Anno = Request.QueryString["Anno"];
				}
				catch { }

				// A missing parameter is null rather than "", so it passes this test; getDocsUrls
				// then catches the failure and returns two null URLs.
				if (CodDoc != "" && Anno != "")
				{
					string[] _Urls = GestData.proc.getDocsUrls(CodDoc, Anno);

					if (DemoMode)
					{
						lblOut.Text = String.Format("DEMO MODE!<br/>DOC: {0}/{1}", HttpUtility.HtmlEncode(CodDoc), HttpUtility.HtmlEncode(Anno));
						for (int i = 0; i < _Urls.Length; i++)
						{
							lblOut.Text += string.Format("<br/>{0:000}) {1}", i + 1, HttpUtility.HtmlEncode(_Urls[i]));
						}
						logger.Info("Effettuato DEMO upload singolo documento: durata {0} msec", DateTime.Now.Subtract(_st).TotalMilliseconds);
					}
					else
					{
						// The label is set before the calls run and does not reflect whether they
						// succeeded.
						lblOut.Text = string.Format("Dati caricati!<br/>DOC: {0}/{1}", HttpUtility.HtmlEncode(CodDoc), HttpUtility.HtmlEncode(Anno));

						for (int i = 0; i < _Urls.Length; i++)
						{
							try
							{
								// A failing call, including one on a null URL, is skipped by the
								// empty catch.
								string _f = wc.DownloadString(_Urls[i]);
								if (ConfigurationManager.AppSettings["debugMode"] == "true")
									logger.Info("Chiamata,  esito {0}{1}{2}{1}", _f, Environment.NewLine, _Urls[i]);
							}
							catch { }
						}
						logger.Info("Effettuato upload singolo documento: durata {0} msec", DateTime.Now.Subtract(_st).TotalMilliseconds);
					}
				}
			}
		}
	}
}
