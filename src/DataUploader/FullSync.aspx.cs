/*
 * Asks the remoteDocUrl endpoint for the last document number it holds, then has GestData build
 * client and document upload URLs for local documents numbered after it. With DemoMode=true in the
 * query string, the URLs are only listed in the label; otherwise each one is called with a
 * WebClient. A failed number lookup leaves the start number at 0, and a failed call is skipped.
 */
using System;
using System.Configuration;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DataUploader
{
	public partial class FullSync : System.Web.UI.Page
	{
		static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		protected void Page_Load(object sender, EventArgs e)
		{
			logger.Info("Inizio FullSync");
			DateTime _st = DateTime.Now;
			
			using (WebClient wc = new WebClient())
			{
				wc.Proxy = null;
				// This is a process-wide setting: it raises the per-host connection cap for
				// connections created later in the app domain, not just for this client.
				ServicePointManager.DefaultConnectionLimit = Int32.MaxValue;
				
				bool DemoMode = false;

				try
				{
					// A missing value converts to false; text other than true or false throws into
					// the catch, which also leaves false.
					DemoMode = Convert.ToBoolean(Request.QueryString["DemoMode"]);
				}
				catch { }

				//chiamata a remoteDocUrl per ultima chiave
				int _lastNum = 0;
				try
				{
					_lastNum = Convert.ToInt32(wc.DownloadString(ConfigurationManager.AppSettings["remoteDocUrl"]));
					logger.Info("Recuperato last num: {0}", _lastNum);
				}
				catch { }

				// The array holds a client URL then a document URL for each row; slots past the
				// last row read are null, and DownloadString throws on them into the empty catch.
				string[] _Urls = GestData.proc.getNewDocsUrls(_lastNum);

				if (DemoMode)
				{
					lblOut.Text = String.Format("DEMO MODE!<br/>ultimo NUMERO: {0}", _lastNum);
					for (int i = 0; i < _Urls.Length; i++)
					{
						// The 000 format pads the one-based index to three digits, e.g. i = 4
						// prints 005.
						lblOut.Text += string.Format("<br/>{0:000}) {1}", i + 1, HttpUtility.HtmlEncode(_Urls[i]));
					}
					logger.Info("Effettuato DEMO upload FULL SYNC: durata {0} msec", DateTime.Now.Subtract(_st).TotalMilliseconds);
				}
				else
				{
					if (ConfigurationManager.AppSettings["debugMode"] == "true")
						logger.Info("Inizio chiamate URL");

					lblOut.Text = string.Format("Normal MODE!<br/>{0}", _lastNum);

					string _f = "";
					for (int i = 0; i < _Urls.Length; i++)
					{
						try
						{
							if (ConfigurationManager.AppSettings["logFull"] == "true")
								logger.Info("Chiamata [{0}]", i);
							// Responses are only logged; _f keeps just the latest one.
							_f = wc.DownloadString(_Urls[i]);
							if (ConfigurationManager.AppSettings["logFull"] == "true")
								logger.Info("Risposta [{0}] - {1}", _f, _Urls[i]);
						}
						catch { }
					}
					
					try
					{
						logger.Info("Effettuato upload FULL SYNC: durata {0} msec", DateTime.Now.Subtract(_st).TotalMilliseconds);

					}
					catch
					{
						// Runs only if logging the millisecond figure throws; Seconds is the 0–59
						// component of the elapsed time, not the total.
						logger.Info("Effettuato upload FULL SYNC: durata {0} sec", DateTime.Now.Subtract(_st).Seconds);
					}
				}
			}
		}
    }
}
