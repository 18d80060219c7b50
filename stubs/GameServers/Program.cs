// Stand-in for a real master server and real game servers, so that UTSW can be tried and tested
// on this machine. It speaks only what FindServerThread and QueryThreadAll send and expect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UTSW.Stubs
{
	/// <summary>
	/// Master server stand-in: a TCP listener on 127.0.0.1 that lists its addresses to every
	/// client that asks for a list, then closes the connection.
	/// </summary>
	public class MasterServer
	{
		private TcpListener mListener;
		private string[] mAddresses;

		public MasterServer(int port, string[] addresses)
		{
			mAddresses = addresses;
			mListener = new TcpListener(IPAddress.Loopback, port);
			mListener.Start();
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Serve()
		{
			while (true)
			{
				using (Socket client = mListener.AcceptSocket())
				{
					try
					{
						client.Send(Encoding.Default.GetBytes("\\basic\\\\secure\\wookie"));
						byte[] buf = new byte[4096];
						string request = Encoding.Default.GetString(buf, 0, client.Receive(buf));
						if (request.Contains("\\list\\"))
						{
							StringBuilder list = new StringBuilder();
							foreach (string address in mAddresses)
							{
								list.Append("\\ip\\").Append(address);
							}
							client.Send(Encoding.Default.GetBytes(list.Append("\\final\\").ToString()));
						}
					}
					catch (SocketException)
					{
					}
				}
			}
		}
	}

	/// <summary>
	/// Game server stand-in: a UDP socket on host and query port that answers each \info\
	/// datagram with reply, and keeps the address that asked last.
	/// </summary>
	public class GameServer
	{
		public IPEndPoint LastAsker;
		private UdpClient mSocket;
		private byte[] mReply;

		public GameServer(string host, int port, string reply)
		{
			mReply = Encoding.Default.GetBytes(reply);
			mSocket = new UdpClient(new IPEndPoint(Dns.GetHostAddresses(host)[0], port));
			Thread thread = new Thread(Serve);
			thread.IsBackground = true;
			thread.Start();
		}

		private void Serve()
		{
			while (true)
			{
				IPEndPoint from = null;
				if (Encoding.Default.GetString(mSocket.Receive(ref from)) == "\\info\\")
				{
					LastAsker = from;
					mSocket.Send(mReply, mReply.Length, from);
				}
			}
		}
	}

	/// <summary>
	/// Starts the master on the port given (else that of UTSW's settings) and a game server for
	/// every answering line of servers.txt: host:queryport|hostname|gametype|mapname|players|max.
	/// A line with only an address is listed but does not answer.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? Convert.ToInt32(args[0]) : 28900;
			List<string> addresses = new List<string>();
			foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "servers.txt")))
			{
				string[] f = line.Split('|');
				addresses.Add(f[0]);
				if (f.Length == 6)
				{
					string[] hostport = f[0].Split(':');
					new GameServer(hostport[0], Convert.ToInt32(hostport[1]), "\\hostname\\" + f[1] + "\\gametype\\" + f[2]
						+ "\\mapname\\" + f[3] + "\\numplayers\\" + f[4] + "\\maxplayers\\" + f[5] + "\\final\\");
				}
			}
			new MasterServer(port, addresses.ToArray());
			Console.WriteLine("Master server stand-in on 127.0.0.1:" + port + " lists " + addresses.Count + " servers");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
