/*
 * Builds upload URLs from records read over ODBC. Each document row from TESDOCUM is paired with
 * its client row from CLIFO joined to USRCLIFO, and both are turned into query-string URLs on the
 * remoteCliUrl and remoteDocUrl settings. getNewDocsUrls and reloadLastDocs return batches of
 * client-then-document pairs, and getDocsUrls returns one pair. Each public method opens the
 * connection and closes it in finally. Errors are logged rather than thrown, so callers can get
 * arrays with null slots where no URL was written.
 */
using System;
using System.Configuration;
using System.Data.Odbc;
using System.Text;
using System.Web;

namespace DataUploader
{
	public class GestData
	{
		static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Each read creates a new instance, so every GestData.proc.method() call works on its own
		/// connection object.
		/// </summary>
		public static GestData proc { get { return new GestData(); } }

		/// <summary>
		/// Created and given the connString setting in the constructor; the public methods open it
		/// and close it again in their finally blocks.
		/// </summary>
		protected OdbcConnection conn;


		//METODI
		protected GestData()
		{
			setupConnString();
		}

		/// <summary>
		/// Only assigns the connection string; nothing connects until a public method calls Open.
		/// </summary>
		private void setupConnString()
		{
			conn = new OdbcConnection();
			conn.ConnectionString = ConfigurationManager.AppSettings["connString"];
		}

		/// <summary>
		/// Returns URLs for up to maxDocsToUpload documents of type OC, DC or PR whose numeric
		/// NUMERO is above numeroFrom, in ascending order. Slot 2k holds row k's client URL and
		/// slot 2k+1 its document URL; e.g. a limit of 50 gives 100 slots, and 3 rows fill slots
		/// 0–5 and leave the rest null.
		/// </summary>
		public string[] getNewDocsUrls(int numeroFrom)
		{
			if (ConfigurationManager.AppSettings["debugMode"] == "true")
				logger.Info("Inizio getNewDocsUrls");

			// A missing setting converts to 0, which gives an empty result array.
			int _maxDocs = Convert.ToInt32(ConfigurationManager.AppSettings["maxDocsToUpload"]);
			string[] _res = new string[_maxDocs * 2];

			// Reused for every row and overwritten column by column, so each row's values replace
			// the previous ones before its URL is built.
			string[] _rDoc = new string[20];

			// INT() casts NUMERO so both the > filter and the ordering are numeric; both formatted
			// values are ints.
			string _commando = String.Format(@"SELECT 
                                            TESDOCUM.TIPOPROTOC, TESDOCUM.NUMERO, TESDOCUM.ESERPROTOC, 
                                            TESDOCUM.NUMEPROTOC, TESDOCUM.DATAPROTOC, TESDOCUM.ESERRIFERI, 
                                            TESDOCUM.NUMERIFERI, TESDOCUM.TIPORIFERI, TESDOCUM.DATARIFERI, 
                                            TESDOCUM.NUMEDOCRIF, TESDOCUM.DATADOCRIF, TESDOCUM.ESERCOLLEG, 
                                            TESDOCUM.CLI_FOR, TESDOCUM.DESTINATAR, TESDOCUM.RGSOC_DEST, 
                                            TESDOCUM.INDIR_DEST, TESDOCUM.LOCAL_DEST, TESDOCUM.CAP_DEST, 
                                            TESDOCUM.ULT_AGG, TESDOCUM.ANNOTAZION 
                                        FROM TESDOCUM
                                        WHERE (INT(TESDOCUM.NUMERO) > ({1}))
                                            AND (TESDOCUM.TIPOPROTOC IN ('OC', 'DC', 'PR'))
                                        ORDER BY INT(TESDOCUM.NUMERO)
                                        FETCH FIRST {0} ROWS ONLY
                                        ", _maxDocs, numeroFrom);

			try
			{
				// A failed Open is caught by the outer catch, which logs the query text and
				// returns the array with no slots written.
				conn.Open();

				if (ConfigurationManager.AppSettings["debugMode"] == "true")
					logger.Info("Aperta connessione ODBC");

				int _i = 0;
				using (OdbcCommand comando = new OdbcCommand(_commando, conn))
				{
					using (OdbcDataReader reader = comando.ExecuteReader())
					{
						while (reader.Read())
						{
							//recupero fields Docs
							for (int i = 0; i < 20; i++)
							{
								try
								{
									// A column that GetString can't read, such as a NULL, becomes
									// "", so every slot of a read row holds text.
									_rDoc[i] = reader.GetString(i).Trim();
								}
								catch
								{
									_rDoc[i] = "";
								}
							}

							//recupero fields Cli
							string[] _rCli = new string[12];
							// The client code comes from CLI_FOR, document column 12; if no client
							// row matches, slots 1–11 stay null, and the client URL carries only
							// the code.
							_rCli[0] = _rDoc[12];

							// ODBC binds ? by position, so the name given to AddWithValue below is
							// not used to match it; ENABLE_SMS is 1 when CELNM differs from a
							// single blank, else 0.
							string _commandoCli = @"SELECT CLIFO.CODICE, CLIFO.RAGIONESOC, CLIFO.COFI, 
                                                                    CLIFO.TEL, USRCLIFO.CELNM AS CELL, 
                                                                    CASE WHEN USRCLIFO.CELNM <> ' ' THEN 1 ELSE 0 END AS ENABLE_SMS, 
                                                                    USRCLIFO.E_MAILL AS EMAIL,  
                                                                    CLIFO.INDIR1, CLIFO.CAP, CLIFO.LOCALITA, 
                                                                    CLIFO.PROVINCIA, '' AS NoteCli 
                                                                FROM CLIFO INNER JOIN USRCLIFO
                                                                ON CLIFO.CODICE = USRCLIFO.CODSIGLA
                                                                WHERE CLIFO.TIPO='C' 
                                                                    AND CLIFO.CODICE = ?";
							try
							{
								using (OdbcCommand comandoCli = new OdbcCommand(_commandoCli, conn))
								{
									comandoCli.Parameters.AddWithValue("CODICE", _rCli[0] ?? "");
									using (OdbcDataReader readerCli = comandoCli.ExecuteReader())
									{
										// If several client rows match the code, the last one read
										// overwrites the earlier ones.
										while (readerCli.Read())
										{
											for (int i = 0; i < 12; i++)
											{
												try
												{
													_rCli[i] = readerCli.GetString(i).Trim();
												}
												catch
												{
													_rCli[i] = "";
												}
											}
										}
									}
								}

								// Both URLs are written only after the client query succeeds, so a
								// failing row writes neither and pairs stay on even/odd slots.
								_res[_i++] = createUrlCli(_rCli); //updateCliente
								_res[_i++] = createUrlDoc(_rDoc); //newDoc

							}
							catch (Exception _ex)
							{
								// Only this row is dropped; the outer reader moves on to the next
								// document.
								logger.Error("Eccezione in comandoCli{0}Comando: {1}{0}{2}", Environment.NewLine, _commandoCli, _ex);
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				logger.Error("Eccezione{0}Comando: {1}{0}{2}", Environment.NewLine, _commando, ex);
			}
			finally
			{
				// Runs on every path, including when Open itself threw.
				conn.Close();
			}

			if (ConfigurationManager.AppSettings["debugMode"] == "true")
				logger.Info("Chiusura connessione ODBC");

			return _res;
		}

		/// <summary>
		/// Same query and pairing as getNewDocsUrls, but it starts num2reload numbers below
		/// numeroFrom and fetches num2reload + 1 rows. Example: numeroFrom 500 and num2reload 10
		/// select NUMERO above 490; with contiguous numbers that is 491–501, 11 rows in 22 slots.
		/// </summary>
		public string[] reloadLastDocs(int numeroFrom, int num2reload)
		{
			if (ConfigurationManager.AppSettings["debugMode"] == "true")
				logger.Info("Inizio getNewDocsUrls");

			int _maxDocs = num2reload + 1; //1 di overlap
			string[] _res = new string[_maxDocs * 2];

			string[] _rDoc = new string[20];

			// The lower bound numeroFrom - num2reload goes negative when num2reload is larger, and
			// the query then starts from the lowest numbers.
			string _commando = String.Format(@"SELECT 
                                            TESDOCUM.TIPOPROTOC, TESDOCUM.NUMERO, TESDOCUM.ESERPROTOC, 
                                            TESDOCUM.NUMEPROTOC, TESDOCUM.DATAPROTOC, TESDOCUM.ESERRIFERI, 
                                            TESDOCUM.NUMERIFERI, TESDOCUM.TIPORIFERI, TESDOCUM.DATARIFERI, 
                                            TESDOCUM.NUMEDOCRIF, TESDOCUM.DATADOCRIF, TESDOCUM.ESERCOLLEG, 
                                            TESDOCUM.CLI_FOR, TESDOCUM.DESTINATAR, TESDOCUM.RGSOC_DEST, 
                                            TESDOCUM.INDIR_DEST, TESDOCUM.LOCAL_DEST, TESDOCUM.CAP_DEST, 
                                            TESDOCUM.ULT_AGG, TESDOCUM.ANNOTAZION 
                                        FROM TESDOCUM
                                        WHERE (INT(TESDOCUM.NUMERO) > ({1}))
                                            AND (TESDOCUM.TIPOPROTOC IN ('OC', 'DC', 'PR'))
                                        ORDER BY INT(TESDOCUM.NUMERO)
                                        FETCH FIRST {0} ROWS ONLY
                                        ", _maxDocs, (numeroFrom - num2reload));

			try
			{
				conn.Open();

				if (ConfigurationManager.AppSettings["debugMode"] == "true")
					logger.Info("Aperta connessione ODBC");

				int _i = 0;
				using (OdbcCommand comando = new OdbcCommand(_commando, conn))
				{
					using (OdbcDataReader reader = comando.ExecuteReader())
					{
						while (reader.Read())
						{
							//recupero fields Docs
							for (int i = 0; i < 20; i++)
							{
								try
								{
									_rDoc[i] = reader.GetString(i).Trim();
								}
								catch
								{
									_rDoc[i] = "";
								}
							}

							//recupero fields Cli
							string[] _rCli = new string[12];
							// The client lookup, error handling and even/odd slot layout below
							// match getNewDocsUrls.
							_rCli[0] = _rDoc[12];

							string _commandoCli = @"SELECT CLIFO.CODICE, CLIFO.RAGIONESOC, CLIFO.COFI, 
                                                                    CLIFO.TEL, USRCLIFO.CELNM AS CELL, 
                                                                    CASE WHEN USRCLIFO.CELNM <> ' ' THEN 1 ELSE 0 END AS ENABLE_SMS, 
                                                                    USRCLIFO.E_MAILL AS EMAIL,  
                                                                    CLIFO.INDIR1, CLIFO.CAP, CLIFO.LOCALITA, 
                                                                    CLIFO.PROVINCIA, '' AS NoteCli 
                                                                FROM CLIFO INNER JOIN USRCLIFO
                                                                ON CLIFO.CODICE = USRCLIFO.CODSIGLA
                                                                WHERE CLIFO.TIPO='C' 
                                                                    AND CLIFO.CODICE = ?";
							try
							{
								using (OdbcCommand comandoCli = new OdbcCommand(_commandoCli, conn))
								{
									comandoCli.Parameters.AddWithValue("CODICE", _rCli[0] ?? "");
									using (OdbcDataReader readerCli = comandoCli.ExecuteReader())
									{
										while (readerCli.Read())
										{
											for (int i = 0; i < 12; i++)
											{
												try
												{
													_rCli[i] = readerCli.GetString(i).Trim();
												}
												catch
												{
													_rCli[i] = "";
												}
											}
										}
									}
								}

								_res[_i++] = createUrlCli(_rCli); //updateCliente
								_res[_i++] = createUrlDoc(_rDoc); //newDoc

							}
							catch (Exception _ex)
							{
								logger.Error("Eccezione in comandoCli{0}Comando: {1}{0}{2}", Environment.NewLine, _commandoCli, _ex);
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				logger.Error("Eccezione{0}Comando: {1}{0}{2}", Environment.NewLine, _commando, ex);
			}
			finally
			{
				conn.Close();
			}

			if (ConfigurationManager.AppSettings["debugMode"] == "true")
				logger.Info("Chiusura connessione ODBC");

			return _res;
		}

		/// <summary>
		/// Looks up one document by protocol type, protocol number and year, then its client, and
		/// returns the client URL in slot 0 and the document URL in slot 1. Any exception,
		/// including a CodDoc shorter than two characters, leaves both slots null.
		/// </summary>
		public string[] getDocsUrls(string CodDoc, string Anno)
		{
			string[] _res = new string[2];
			string[] _rDoc = new string[20];
			string[] _rCli = new string[12];

			try
			{
				conn.Open();

				// The first two characters are the type and the rest the number, e.g. "OC000123"
				// gives "OC" and "000123".
				string _TIPOPROTOC = CodDoc.Substring(0, 2);
				// Replace removes every occurrence of the two-character prefix, not only the
				// leading one.
				string _NUMERO = CodDoc.Replace(_TIPOPROTOC, "");

				string _commando = @"SELECT TESDOCUM.TIPOPROTOC, TESDOCUM.NUMERO, TESDOCUM.ESERPROTOC, 
                                                        TESDOCUM.NUMEPROTOC, TESDOCUM.DATAPROTOC, TESDOCUM.ESERRIFERI, 
                                                        TESDOCUM.NUMERIFERI, TESDOCUM.TIPORIFERI, TESDOCUM.DATARIFERI, 
                                                        TESDOCUM.NUMEDOCRIF, TESDOCUM.DATADOCRIF, TESDOCUM.ESERCOLLEG, 
                                                        TESDOCUM.CLI_FOR, TESDOCUM.DESTINATAR, TESDOCUM.RGSOC_DEST, 
                                                        TESDOCUM.INDIR_DEST, TESDOCUM.LOCAL_DEST, TESDOCUM.CAP_DEST, 
                                                        TESDOCUM.ULT_AGG, TESDOCUM.ANNOTAZION 
                                                    FROM TESDOCUM 
                                                    WHERE TESDOCUM.TIPOPROTOC=?
                                                        AND TESDOCUM.NUMEPROTOC =? 
                                                        AND TESDOCUM.ESERPROTOC =?;";

				using (OdbcCommand comando = new OdbcCommand(_commando, conn))
				{
					comando.Parameters.AddWithValue("TIPOPROTOC", _TIPOPROTOC);
					comando.Parameters.AddWithValue("NUMEPROTOC", _NUMERO);
					comando.Parameters.AddWithValue("ESERPROTOC", Anno ?? "");

					//recupero fields Docs
					using (OdbcDataReader reader = comando.ExecuteReader())
					{
						// If several rows match, the last one read fills _rDoc and sets the client
						// code.
						while (reader.Read())
						{
							for (int i = 0; i < 20; i++)
							{
								try
								{
									_rDoc[i] = reader.GetString(i).Trim();
								}
								catch
								{
									_rDoc[i] = "";
								}
							}

							_rCli[0] = _rDoc[12];

						}
					}
				}

				string _commandoCli = @"SELECT CLIFO.CODICE, CLIFO.RAGIONESOC, CLIFO.COFI, 
                                                        CLIFO.TEL, USRCLIFO.CELNM AS CELL,  
                                                        CASE WHEN USRCLIFO.CELNM <> ' ' THEN 1 ELSE 0 END AS ENABLE_SMS, 
                                                        USRCLIFO.E_MAILL AS EMAIL,  
                                                        CLIFO.INDIR1, CLIFO.CAP, CLIFO.LOCALITA, 
                                                        CLIFO.PROVINCIA, '' AS NoteCli 
                                                    FROM CLIFO INNER JOIN USRCLIFO
                                                    ON CLIFO.CODICE = USRCLIFO.CODSIGLA
                                                    WHERE CLIFO.TIPO='C' 
                                                        AND CLIFO.CODICE = ?;";

				using (OdbcCommand comandoCli = new OdbcCommand(_commandoCli, conn))
				{
					// With no document row, _rCli[0] is still null, so the client lookup runs with
					// an empty code.
					comandoCli.Parameters.AddWithValue("CODICE", _rCli[0] ?? "");

					using (OdbcDataReader readerCli = comandoCli.ExecuteReader())
					{
						while (readerCli.Read())
						{
							//recupero fields anagrafica cliente
							for (int i = 0; i < 12; i++)
							{
								try
								{
									_rCli[i] = readerCli.GetString(i).Trim();
								}
								catch
								{
									_rCli[i] = "";
								}
							}
						}
					}
				}

				// Built even when no rows matched; null fields become empty values, so both URLs
				// still carry every parameter name.
				_res[0] = createUrlCli(_rCli);
				_res[1] = createUrlDoc(_rDoc);

			}
			catch (Exception ex)
			{
				logger.Error("Eccezione{0}{1}", Environment.NewLine, ex);
			}
			finally
			{
				conn.Close();
			}

			return _res;
		}

		//METODI PROTETTI
		protected string createUrlDoc(string[] rDoc)
		{
			string _res = "";

			try
			{
				// ConvertAll builds a new encoded array, so the caller's array keeps its raw
				// values.
				rDoc = Array.ConvertAll(rDoc, HttpUtility.UrlEncode);
				_res = String.Format("{0}?TIPOPROTOC={1}&NUMERO={2}&ESERPROTOC={3}&NUMEPROTOC={4}&DATAPROTOC={5}&ESERRIFERI={6}&NUMERIFERI={7}&TIPORIFERI={8}&DATARIFERI={9}&NUMEDOCRIF={10}&DATADOCRIF={11}&ESERCOLLEG={12}&CLI_FOR={13}&DESTINATAR={14}&RGSOC_DEST={15}&INDIR_DEST={16}&LOCAL_DEST={17}&CAP_DEST={18}&ULT_AGG={19}&ANNOTAZION={20}",
					ConfigurationManager.AppSettings["remoteDocUrl"], rDoc[0], rDoc[1], rDoc[2], rDoc[3], rDoc[4], rDoc[5], rDoc[6], rDoc[7], rDoc[8], rDoc[9], rDoc[10], rDoc[11], rDoc[12], rDoc[13], rDoc[14], rDoc[15], rDoc[16], rDoc[17], rDoc[18], rDoc[19]);
			}
			catch (Exception _ex)
			{
				logger.Error("Eccezione in createUrlDoc{0}{1}", Environment.NewLine, _ex);
			}

			return _res;
		}

		/// <summary>
		/// Applies the same scheme to the 12 client fields on remoteCliUrl, in client SELECT order:
		/// CodCliente is rCli[0] and Note is rCli[11]. A change to either SELECT column list has to
		/// be mirrored in the matching builder.
		/// </summary>
		protected string createUrlCli(string[] rCli)
		{
			string _res = "";

			try
			{
				rCli = Array.ConvertAll(rCli, HttpUtility.UrlEncode);
				_res = String.Format("{0}?CodCliente={1}&RagSoc={2}&CodFis={3}&Tel={4}&Cell={5}&EnableSMS={6}&Email={7}&Indir={8}&Cap={9}&Localita={10}&Prov={11}&Note={12}",
					ConfigurationManager.AppSettings["remoteCliUrl"], rCli[0], rCli[1], rCli[2], rCli[3], rCli[4], rCli[5], rCli[6], rCli[7], rCli[8], rCli[9], rCli[10], rCli[11]);
			}
			catch (Exception _ex)
			{
				logger.Error("Eccezione in createUrlCli{0}{1}", Environment.NewLine, _ex);
			}

			return _res;
		}
	}
}
