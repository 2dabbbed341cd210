using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace DataUploader.Tests
{
	// Prove sul sito avviato da ./start: pagine via HTTP, righe ERP via ODBC con la connString del sito.
	public class PagineTests
	{
		/// <summary>
		/// Found once by climbing from the test binary's directory to the first folder holding
		/// src/DataUploader/Web.config.
		/// </summary>
		static readonly string Root = TrovaRoot(AppContext.BaseDirectory);
		static readonly XDocument WebConfig = XDocument.Load(Path.Combine(Root, "src", "DataUploader", "Web.config"));
		/// <summary>
		/// Redirects are not followed, so the 302 from Default.aspx reaches the Location assertion.
		/// </summary>
		static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080/") };

		/// <summary>
		/// The trailing '/' is trimmed because GetDirectoryName of "a/b/" returns "a/b" itself, and
		/// without the trim the recursion would not climb.
		/// </summary>
		static string TrovaRoot(string dir) => File.Exists(Path.Combine(dir, "src", "DataUploader", "Web.config")) ? dir : TrovaRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

		/// <summary>
		/// First throws if no add element has this key.
		/// </summary>
		static string Setting(string key) => WebConfig.Descendants("add").First(a => (string)a.Attribute("key") == key).Attribute("value").Value;

		/// <summary>
		/// Entities are decoded so assertions can match "&amp;" rather than "&amp;amp;".
		/// </summary>
		static string Pagina(string url) => WebUtility.HtmlDecode(http.GetStringAsync(url).Result);

		/// <summary>
		/// A GET on remoteDocUrl with no query returns the highest NUMERO the remote site has
		/// received.
		/// </summary>
		static int UltimoRemoto() => int.Parse(http.GetStringAsync(Setting("remoteDocUrl")).Result);

		// righe ricevute dal sito remoto durante la chiamata a url
		static string Arrivi(string url)
		{
			// The log length is taken before the call, and only the text appended afterwards is
			// returned. For example, a 120-character log that grows to 180 yields the last 60
			// characters.
			string log = Path.Combine(Root, "logs", "RemoteSite.log");
			int prima = File.Exists(log) ? File.ReadAllText(log).Length : 0;
			Pagina(url);
			return File.ReadAllText(log).Substring(prima);
		}

		/// <summary>
		/// All commands run in order on one connection that is opened for this batch and disposed
		/// at the end.
		/// </summary>
		static void Sql(params string[] comandi)
		{
			using (OdbcConnection conn = new OdbcConnection(Setting("connString")))
			{
				conn.Open();
				foreach (string c in comandi)
					new OdbcCommand(c, conn).ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Both tables are cleared first so a rerun does not duplicate rows. The cell number is
		/// stored in USRCLIFO.CELNM.
		/// </summary>
		static void Cliente(string codice, string ragSoc, string cell) => Sql(
			$"DELETE FROM CLIFO WHERE CODICE = '{codice}'", $"DELETE FROM USRCLIFO WHERE CODSIGLA = '{codice}'",
			$"INSERT INTO CLIFO (CODICE, RAGIONESOC, TIPO) VALUES ('{codice}', '{ragSoc}', 'C')",
			$"INSERT INTO USRCLIFO (CODSIGLA, CELNM) VALUES ('{codice}', '{cell}')");

		/// <summary>
		/// NUMERO is stored as a quoted string and is the only key used by the delete.
		/// </summary>
		static void Documento(string tipo, int numero, string numeProtoc, string anno, string cliente) => Sql(
			$"DELETE FROM TESDOCUM WHERE NUMERO = '{numero}'",
			$"INSERT INTO TESDOCUM (TIPOPROTOC, NUMERO, ESERPROTOC, NUMEPROTOC, CLI_FOR) VALUES ('{tipo}', '{numero}', '{anno}', '{numeProtoc}', '{cliente}')");

		/// <summary>
		/// Returns the value attribute of the named input, or an empty string when the input or its
		/// value is missing.
		/// </summary>
		static string Valore(string html, string name) => Regex.Match(Regex.Match(html, $"<input[^>]*name=\"{name}\"[^>]*>").Value, "value=\"([^\"]*)\"").Groups[1].Value;

		[Fact]
		public void Default_ApreSyncDocDelDocumento()
		{
			// The raw form is kept, because __VIEWSTATE and __EVENTVALIDATION are posted back
			// exactly as received.
			string form = http.GetStringAsync("Default.aspx").Result;
			Assert.Equal(DateTime.Now.Year.ToString(), Valore(form, "txtAnno"));
			Assert.Equal("OC000000", Valore(form, "txtDoc"));

			Dictionary<string, string> campi = new Dictionary<string, string>
			{
				["__VIEWSTATE"] = Valore(form, "__VIEWSTATE"), ["__EVENTVALIDATION"] = Valore(form, "__EVENTVALIDATION"),
				["txtAnno"] = "2025", ["txtDoc"] = "OC000777", ["btnUpload"] = Valore(form, "btnUpload")
			};
			// Posting btnUpload's value acts as the button click, which must answer 302 to SyncDoc
			// with DOC and Anno.
			HttpResponseMessage r = http.PostAsync("Default.aspx", new FormUrlEncodedContent(campi)).Result;
			Assert.Equal(HttpStatusCode.Found, r.StatusCode);
			Assert.EndsWith("SyncDoc.aspx?DOC=OC000777&Anno=2025", r.Headers.Location.OriginalString);

			// With an empty document code there is no redirect, and the form is shown again.
			campi["txtDoc"] = "";
			r = http.PostAsync("Default.aspx", new FormUrlEncodedContent(campi)).Result;
			Assert.Equal(HttpStatusCode.OK, r.StatusCode);
			Assert.Contains("txtDoc", r.Content.ReadAsStringAsync().Result);
		}

		[Fact]
		public void SyncDoc_CaricaDocumentoECliente()
		{
			Cliente("T0001", "Bianchi", "");
			Documento("OC", 1000001, "000901", "2026", "T0001");

			// DOC=OC000901 is split into TIPOPROTOC OC and NUMEPROTOC 000901, and it matches the
			// row with NUMERO 1000001.
			string demo = Pagina("SyncDoc.aspx?DOC=OC000901&Anno=2026&DemoMode=true");
			Assert.Contains(Setting("remoteCliUrl") + "?CodCliente=T0001&RagSoc=Bianchi&", demo);
			Assert.Contains(Setting("remoteDocUrl") + "?TIPOPROTOC=OC&NUMERO=1000001&ESERPROTOC=2026&NUMEPROTOC=000901&", demo);

			string arrivi = Arrivi("SyncDoc.aspx?DOC=OC000901&Anno=2026");
			Assert.Contains("/cli?CodCliente=T0001&", arrivi);
			Assert.Contains("/doc?TIPOPROTOC=OC&NUMERO=1000001&", arrivi);

			//richieste contemporanee, ognuna con la sua connessione
			string[] pagine = Task.WhenAll(Enumerable.Range(0, 8).Select(i => new HttpClient().GetStringAsync(http.BaseAddress + "SyncDoc.aspx?DOC=OC000901&Anno=2026&DemoMode=true"))).Result;
			Assert.All(pagine, p => Assert.Contains("NUMERO=1000001&amp;", p));
		}

		[Fact]
		public void FullSync_CaricaIDocumentiOltreLUltimoRemoto()
		{
			Cliente("T0003", "Verdi", "");
			Documento("OC", 9000001, "000903", "2026", "T0003");
			// Syncing 9000001 first makes n at least 9000001, so that document falls outside the
			// FullSync window.
			Pagina("SyncDoc.aspx?DOC=OC000903&Anno=2026");
			int n = UltimoRemoto();
			// NUMERO is text, so it is cast to compare numerically.
			Sql($"DELETE FROM TESDOCUM WHERE INT(NUMERO) > {n}");
			Documento("DC", n + 1, "000904", "2026", "T0003");
			Documento("XX", n + 2, "000905", "2026", "T0003");
			Documento("PR", n + 3, "000906", "2026", "T0003");

			// With n = 9000001, rows 9000002 (DC) and 9000004 (PR) are listed, and 9000003 is left
			// out because its type is XX.
			string demo = Pagina("FullSync.aspx?DemoMode=true");
			Assert.Contains($"ultimo NUMERO: {n}<br/>", demo);
			Assert.DoesNotContain("NUMERO=9000001&", demo);
			Assert.Contains($"NUMERO={n + 1}&", demo);
			Assert.DoesNotContain($"NUMERO={n + 2}&", demo);
			Assert.Contains($"NUMERO={n + 3}&", demo);

			Pagina("FullSync.aspx");
			// The remote highest becomes n + 3 even though n + 2 was skipped.
			Assert.Equal(n + 3, UltimoRemoto());
		}

		[Fact]
		public void ResyncLastDocs_RicaricaLaFinestraDiDocumenti()
		{
			Cliente("T0004", "Neri", "");
			for (int i = 1; i <= 6; i++)
				Documento("OC", 2000000 + i, "00091" + i, "2026", i == 5 ? "T0404" : "T0004"); //T0404 non in CLIFO

			//oltre lastNum - Num2Reload, al massimo Num2Reload + 1
			string demo = Pagina("ResyncLastDocs.aspx?DemoMode=true&lastNum=2000004&Num2Reload=2");
			Assert.DoesNotContain("NUMERO=2000002&", demo);
			Assert.Contains("NUMERO=2000003&", demo);
			Assert.Contains("NUMERO=2000005&", demo);
			Assert.DoesNotContain("NUMERO=2000006&", demo);
			Assert.Contains("CodCliente=T0404&RagSoc=&", demo);

			string arrivi = Arrivi("ResyncLastDocs.aspx?lastNum=2000004&Num2Reload=2");
			Assert.Contains("NUMERO=2000003&", arrivi);
			Assert.Contains("NUMERO=2000005&", arrivi);

			// Without lastNum, the page takes the remote site's highest NUMERO as its baseline.
			Assert.Contains($"ultimo NUMERO: {UltimoRemoto()}<br/>", Pagina("ResyncLastDocs.aspx?DemoMode=true"));

			//ordine numerico anche tra numeri di lunghezza diversa
			Documento("OC", 9999999, "000917", "2026", "T0004");
			Documento("OC", 10000000, "000918", "2026", "T0004");
			Documento("OC", 10000001, "000919", "2026", "T0004");
			// The window is above 9999998 with at most 2 documents, 9999999 and 10000000. As text,
			// "10000000" would sort before "9999999".
			demo = Pagina("ResyncLastDocs.aspx?DemoMode=true&lastNum=9999999&Num2Reload=1");
			Assert.Contains("NUMERO=9999999&", demo);
			Assert.DoesNotContain("NUMERO=10000001&", demo);
		}

		[Fact]
		public void DemoPage_ApreLePagineDemo()
		{
			string pagina = Pagina("DemoPage.aspx");
			Assert.Contains("href=\"FullSync.aspx?DemoMode=true\"", pagina);
			Assert.Contains("href=\"ResyncLastDocs.aspx?DemoMode=true\"", pagina);
		}

		[Fact]
		public void SoloDocumentiOcDcPrSonoSincronizzati()
		{
			Cliente("T0008", "Rosa", "");
			Documento("OC", 4000001, "000941", "2026", "T0008");
			Documento("DC", 4000002, "000942", "2026", "T0008");
			Documento("PR", 4000003, "000943", "2026", "T0008");
			Documento("BF", 4000004, "000944", "2026", "T0008");

			// The window above 4000000 covers all four documents, but the BF one must be dropped.
			string demo = Pagina("ResyncLastDocs.aspx?DemoMode=true&lastNum=4000004&Num2Reload=4");
			Assert.Contains("TIPOPROTOC=OC&NUMERO=4000001&", demo);
			Assert.Contains("TIPOPROTOC=DC&NUMERO=4000002&", demo);
			Assert.Contains("TIPOPROTOC=PR&NUMERO=4000003&", demo);
			Assert.DoesNotContain("NUMERO=4000004&", demo);
		}

		[Fact]
		public void Campi_CodificatiNellUrlEdEnableSMSSeHaCellulare()
		{
			// The & in the name and the # and + in the note must arrive URL-encoded. A non-empty
			// cell sets EnableSMS=1.
			Cliente("T0005", "Mario Rossi & C. srl", "333 1234567");
			Cliente("T0006", "Luigi", "");
			Documento("OC", 3000001, "000921", "2026", "T0005");
			Documento("OC", 3000002, "000922", "2026", "T0006");
			Sql("UPDATE TESDOCUM SET ANNOTAZION = 'nota #1 + 2' WHERE NUMERO = '3000001'");

			string conCell = Pagina("SyncDoc.aspx?DOC=OC000921&Anno=2026&DemoMode=true");
			Assert.Contains("RagSoc=Mario+Rossi+%26+C.+srl&", conCell);
			Assert.Contains("ANNOTAZION=nota+%231+%2b+2", conCell);
			Assert.Contains("Cell=333+1234567&EnableSMS=1&", conCell);
			Assert.Contains("Cell=&EnableSMS=0&", Pagina("SyncDoc.aspx?DOC=OC000922&Anno=2026&DemoMode=true"));
		}

		[Fact]
		public void SyncDoc_CercaPerTipoNumeroEAnno()
		{
			// All four rows share NUMEPROTOC 000931 or differ only in type or year, so only DC
			// with 2025 (3000013) may match.
			Cliente("T0007", "Gialli", "");
			Documento("OC", 3000011, "000931", "2025", "T0007");
			Documento("DC", 3000012, "000931", "2026", "T0007");
			Documento("DC", 3000013, "000931", "2025", "T0007");
			Documento("DC", 3000014, "000932", "2025", "T0007");

			string pagina = Pagina("SyncDoc.aspx?DOC=DC000931&Anno=2025&DemoMode=true");
			Assert.Contains("NUMERO=3000013&", pagina);
			Assert.DoesNotContain("NUMERO=3000011&", pagina);
			Assert.DoesNotContain("NUMERO=3000012&", pagina);
			Assert.DoesNotContain("NUMERO=3000014&", pagina);
		}
	}
}
