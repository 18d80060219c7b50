/*
 * Fetches a server list over TCP on a background thread and feeds it to a Form4 window. Run
 * connects, reads a greeting and, if it matches, sends a request and reads until the peer closes.
 * It then splits the reply on backslashes, keeps fields that look like a dotted address with a
 * four-character port, and queues each one as a new list row. All UI updates go through
 * BeginInvoke, with status text sent to Message and rows to AddRenge.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UTSW
{
	public class FindServerThread : AbstractExecutor
	{
		private Thread mThread;
		private int mPort;
		private string mHost;
		private int mFindservernum;

		public FindServerThread(string host,int port,int findservernum,Control form4):base(form4)
		{
			mFindservernum=findservernum;
			mPort=port;
			mHost=host;
			mThread = new Thread(new ThreadStart(this.Run));
            mThread.Name = "FindServerThread for " + host;
			// As a background thread it does not keep the process running once the forms close.
			mThread.IsBackground=true;
			mThread.Priority=System.Threading.ThreadPriority.BelowNormal;
			mThread.Start();
		}

		public void Stop()
		{
			mThread.Abort();
		}

		public delegate void MyDelegate(ListViewItem myLst,int myLstNo,int max,int now);
		public delegate void MyDelegateClear();
		public delegate void MyDelegatePanel(int panel , string msg);

		public override void Run()
		{
			Socket socket = null;
			int Time1 = 0;
			int Time2 = 0;
			string revstr="";
			string revstr2="";
			string s;
			IPAddress host;
			IPEndPoint iep;

			try
			{
				// Only the first resolved address is used, and a failed lookup or connect goes to
				// the catch below.
				host=Dns.Resolve(mHost).AddressList[0];
				iep=new IPEndPoint(host,mPort);
				socket=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
				socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.SendTimeout,1000);
				socket.Connect(iep);
				Time1 = System.Environment.TickCount;
			}
			catch
			{
				System.Windows.Forms.MessageBox.Show( "接続に失敗しました。", "エラー" );
				s="Error: "+mHost+":"+mPort+" に接続失敗しました。";
				MyDelegatePanel d2=new MyDelegatePanel(((Form4)control).Message);
				object[] arr2;
				arr2=new object[]{0 , s};
				control.BeginInvoke(d2,arr2);
				if(socket != null)
				{
					socket.Close();
				}
				return;
			}
			try
			{
				int received;
				received = -1;
				// With a 10-second receive timeout, a stalled peer throws into the catch that
				// shows the timeout box.
				socket.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveTimeout,10000);
				byte[] buf = new byte[4096];
				received = socket.Receive(buf);
				revstr2 = System.Text.Encoding.Default.GetString(buf);
				if(revstr2.CompareTo("\\basic\\\\secure\\" + "wookie") == 0)
				{
					byte[] k = System.Text.Encoding.Default.GetBytes("\\gamename\\ut\\location\\8\\validate\\0\\final\\\\list\\\\gamename\\ut\\final\\");
					socket.Send(k);
					// Reads until Receive returns 0, which means the peer closed the connection,
					// and appends only the bytes actually read each time.
					while(true)
					{
						received = socket.Receive(buf);
						if(received == 0)
						{
							break;
						}
						revstr2 = System.Text.Encoding.Default.GetString(buf, 0, received);
						revstr += revstr2;
					}
					Time2 = System.Environment.TickCount;
				}
			}
			catch
			{
				System.Windows.Forms.MessageBox.Show( "接続がタイムアウトしました。", "エラー" );
				socket.Close();
				return;
			}
			int millsec = Time2-Time1;
			s = "Receive time: "+millsec.ToString()+"  StrLength = "+ revstr.Length +"μm";
			MyDelegatePanel d6=new MyDelegatePanel(((Form4)control).Message);
			object[] arr6;
			arr6=new object[]{0 , s};
			control.BeginInvoke(d6,arr6);
			if(socket != null)
			{
				socket.Close();
			}
			string[] revstredit = revstr.Split('\\');
			// Only the first findservernum percent of fields are examined, e.g. 1000 fields with
			// 30 gives 1000 * 30 / 100 = 300.
			int revlen = revstredit.Length * mFindservernum / 100;

			int count = 0;
			
			s = revlen.ToString() + " Servers Found";
			MyDelegatePanel d5=new MyDelegatePanel(((Form4)control).Message);
			object[] arr5;
			arr5=new object[]{0 , s};
			control.BeginInvoke(d5,arr5);
						
			for(int i = 0;i<revlen;i++)
			{
				// Fields of eight characters or fewer and the literal "ip" key are skipped.
				if( revstredit[i].Length > 8 && revstredit[i].CompareTo("ip") != 0 )
				{
					try
					{
						string onestr;
						string twostr;
						string[] revip = revstredit[i].Split(':');
						onestr = revip[0];
						twostr = revip[1];
						// A field with no colon throws on revip[1], and the empty catch below
						// drops it. The port part must be exactly four characters.
						if( twostr.Length == 4 && (revip[0].IndexOf("ip") == -1 ))
						{
							string ipstr;
							int myip = 0;
							int nowip = 0;
							while(nowip != -1)
							{
								//次の位置を検索する
								if((nowip = revip[0].IndexOf(".", nowip+1))>0)
								{
									myip++;
								}
							}
							if(myip != 3)
							{
								continue;
							}
							int queryport=System.Convert.ToInt32(revip[1]);
							queryport--;
							ipstr = onestr+":"+queryport;
						
							// New rows start as "Non-scan", with 0/0 and 9999 as placeholder
							// columns.
							ListViewItem myLst = new ListViewItem("Non-scan",0);
								myLst.SubItems.Add("0/0");
								myLst.SubItems.Add(ipstr);
								myLst.SubItems.Add("Non-scan");
								myLst.SubItems.Add("Non-scan");
								myLst.SubItems.Add("9999");
							
								MyDelegate d=new MyDelegate(((Form4)control).AddRenge);
								object[] arr;
								// count is passed as both the row index and the progress, and
								// revlen is passed as the maximum.
								arr=new object[]{myLst,count,revlen,count};
								control.BeginInvoke(d,arr);
							count++;

							s = count.ToString() + " Servers Found";
							MyDelegatePanel d2=new MyDelegatePanel(((Form4)control).Message);
							object[] arr2;
							arr2=new object[]{0 , s};
							control.BeginInvoke(d2,arr2);
						}
					}
					catch
					{
					}
				}
			}
			MyDelegate d3=new MyDelegate(((Form4)control).AddRenge);
			object[] arr3;
			// A last call passes a null item with progress equal to revlen after every row has
			// been queued.
			arr3=new object[]{null,0,revlen,revlen};
			control.BeginInvoke(d3,arr3);
		}
	}
}
