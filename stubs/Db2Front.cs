// Stand-in del server DB2 dell'ERP: inoltra ogni connessione ODBC da 127.0.0.1:5433 al PostgreSQL
// su 5432, byte per byte nei due sensi; nei messaggi Query ('Q') e Parse ('P') del client
// riscrive il cast DB2 INT( nel suo equivalente PostgreSQL INT4(, aggiornando la lunghezza.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

class Db2Front
{
	static Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");

	static void Main()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 5433);
		listener.Start();
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => Relay(client)).Start();
		}
	}

	static void Relay(TcpClient client)
	{
		using (client)
		using (TcpClient server = new TcpClient("127.0.0.1", 5432))
		{
			NetworkStream c = client.GetStream();
			NetworkStream s = server.GetStream();
			new Thread(() => { try { s.CopyTo(c); } catch { } client.Close(); }).Start();
			try
			{
				//messaggio di avvio: senza byte di tipo
				byte[] len = ReadExact(c, 4);
				Write(s, len, ReadExact(c, ReadLength(len) - 4));
				while (true)
				{
					byte[] head = ReadExact(c, 5);
					byte[] body = ReadExact(c, ReadLength(head, 1) - 4);
					if (head[0] == 'Q' || head[0] == 'P')
					{
						body = latin1.GetBytes(Regex.Replace(latin1.GetString(body), @"\bINT\(", "INT4(", RegexOptions.IgnoreCase));
						int n = body.Length + 4;
						head = new byte[] { head[0], (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n };
					}
					Write(s, head, body);
				}
			}
			catch { }
		}
	}

	static int ReadLength(byte[] b, int i = 0)
	{
		return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
	}

	static byte[] ReadExact(Stream st, int n)
	{
		byte[] b = new byte[n];
		for (int r = 0, k; r < n; r += k)
			if ((k = st.Read(b, r, n - r)) == 0)
				throw new EndOfStreamException();
		return b;
	}

	static void Write(Stream st, byte[] head, byte[] body)
	{
		st.Write(head, 0, head.Length);
		st.Write(body, 0, body.Length);
	}
}
