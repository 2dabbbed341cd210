// Stand-in del sito remoto che riceve clienti e documenti: HttpListener su 127.0.0.1:8081.
// GET /doc senza query risponde il NUMERO piu' alto ricevuto (0 prima di ogni documento);
// GET /doc?... e GET /cli?... tengono il documento o il cliente, lo scrivono in una riga del log e rispondono OK.
using System;
using System.IO;
using System.Net;
using System.Text;

class RemoteSite
{
	static void Main(string[] args)
	{
		string logFile = args[0];
		int lastNum = 0;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:8081/");
		listener.Start();
		while (true)
		{
			HttpListenerContext ctx = listener.GetContext();
			string path = ctx.Request.Url.AbsolutePath;
			string query = ctx.Request.Url.Query;
			string answer = "OK";
			if (path == "/doc" && query == "")
			{
				answer = lastNum.ToString();
			}
			else if ((path == "/doc" || path == "/cli") && query != "")
			{
				int numero;
				if (path == "/doc" && int.TryParse(ctx.Request.QueryString["NUMERO"], out numero) && numero > lastNum)
					lastNum = numero;
				File.AppendAllText(logFile, path + query + Environment.NewLine);
			}
			else
			{
				ctx.Response.StatusCode = 404;
				answer = "";
			}
			byte[] b = Encoding.UTF8.GetBytes(answer);
			ctx.Response.OutputStream.Write(b, 0, b.Length);
			ctx.Response.Close();
		}
	}
}
