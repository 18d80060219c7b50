/*
 * Queries one game server over UDP on a background thread and writes what it learns into a
 * ListViewItem owned by Form4. The constructor parses the host and port, adds one to the port and
 * starts Run. Run resolves the host, sends an info request, gathers reply packets until one ends
 * with the final marker, then reads the backslash-separated key/value pairs into name, players,
 * game type, map and reply time. The success path and each failure path fill columns 0, 1, 3, 4
 * and 5 of the item and then post Form4.ChangeRenge through BeginInvoke with the item and its list
 * number.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace UTSW
{
    //quering
    //UTSW query thread that query the game server then update it`s informations into form4
    public class QueryThreadAll : AbstractExecutor
    {
        // delegate define
        public delegate void MyDelegateClear();
        /// <summary>
        /// Both delegates share one signature and are bound to Form4.ChangeRenge, so success and
        /// error refreshes reach the same form method.
        /// </summary>
        public delegate void MyDelegate(ListViewItem myLst, int myLstNo);
        public delegate void MyDelegateResError(ListViewItem myLst, int myLstNo);

        private int mPort;
        private Thread mThread;
        private int mListNo;
        private string mHost;
        private ListViewItem mItem;

        public QueryThreadAll(string hostport, ListViewItem Item, int ListNo, Control form4):base(form4)
        {
            // A colon at index 0 is not treated as a separator, so the whole string becomes the
            // host.
            if (hostport.IndexOf(":") > 0)
            {
                string[] strInfo = hostport.Split(':');
                if (strInfo[1] == "")
                    mPort = 7777;
                else
                    mPort = Convert.ToInt32(strInfo[1]);
                mHost = strInfo[0];
            }
            else
            {
                mHost = hostport;
                mPort = 7777;
            }
            // The query goes to the port after the game port, which applies to both the parsed and
            // the default value.
            mPort = mPort + 1;
            mListNo = ListNo;
            mItem = Item;
            // unknow server inquire
            mThread = new Thread(new ThreadStart(Run));
            mThread.Name = "QueryThread" + ListNo;
            mThread.Priority = ThreadPriority.BelowNormal;
            // As a background thread it does not keep the process alive after the forms close.
            mThread.IsBackground = true;
            mThread.Start();
            // The caller blocks for at most 20 ms here and then continues while the query runs on.
            mThread.Join(20);
        }

        //
        //query the specify server 
        //
        public override void Run()
        {
            int nStart = 0;
            int k ;
            int playnumber = 0;
            int playmax = 0;
            string servername = "Non-scan";
            // Game type starts from the same "Non-scan" default as the server name and keeps it if
            // the reply has no gametype value.
            string gametyperesult = servername;
            string mapname = "Non-scan";
            // 9999 is the reply time shown whenever no valid reply is measured.
            int replytime = 9999;

            int exetime = 0;
            //parameter init
            Socket soket = null;//Define Socket
            EndPoint ep=null ;

            try
            {
                IPHostEntry hp = Dns.Resolve(mHost);
                // Only the first resolved address is queried.
                IPAddress ipdefault = hp.AddressList[0];
                IPEndPoint iep = new IPEndPoint(ipdefault, mPort);
                ep = iep;//receive from aim host
                //define a socket
                soket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                byte[] sendbuf = Encoding.Default.GetBytes("\\info\\");
                // Timing starts before the send and stops once the whole reply is in, so the reply
                // time covers the round trip plus the receive loop.
                exetime = System.Environment.TickCount;
                //set socket options        
                soket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000);
                soket.SendTo(sendbuf, sendbuf.Length, 0, iep);
            }
            catch
            {
                mItem.SubItems[0].Text = "Address Miss!!";
                mItem.SubItems[1].Text  = "0/0";
                mItem.SubItems[3].Text  = "none";
                mItem.SubItems[4].Text  = "none";
                mItem.SubItems[5].Text  = "9999";

                // The item is filled on this worker thread and the form method is run on the UI
                // thread through BeginInvoke.
                MyDelegateResError delfresh = new MyDelegateResError(((Form4)control).ChangeRenge);
                object[] objs = { mItem, mListNo };
                control.BeginInvoke(delfresh, objs);
                if (soket != null)
                {
                    soket.Close();
                }
                return;
            }
            try
            {
                bool flg=false;
                int count = soket.Available;
                string sbuffer = "";
                string abstract_info = "";
                //wait 
                int FlgGetMax = 0;
                // The poll allows 300 checks 10 ms apart, about 3 seconds, and because the counter
                // resets after each packet the limit applies to each packet on its own.
                int iFlg = 300;
                while (true)
                {
                    while (FlgGetMax < iFlg)
                    {
                        if (soket.Available > 0)
                        {
                            break;
                        }
                        else
                        {
                            FlgGetMax++;
                            Thread.Sleep(10);
                        }
                    }
                    if (FlgGetMax >= iFlg)
                    {
                        flg = false;
                    }
                    else
                    {
                        FlgGetMax = 0;
                        count = soket.Available;
                        byte[] buf = new byte[count];
                        // Ep is passed by reference and is overwritten with the sender of the
                        // datagram.
                        soket.ReceiveFrom(buf, count, 0, ref ep);
                        abstract_info = Encoding.Default.GetString(buf);
                        // The reply counts as complete only when nothing more is queued and the
                        // text ends with the 7-character "\final\" marker; for a 30-character
                        // packet the marker index is 23, and 23 + 7 - 30 = 0.
                        if (soket.Available == 0 && (abstract_info.LastIndexOf("\\final\\") + 7 - abstract_info.Length == 0))
                        {
                            flg = true;
                        }
                        else
                        {
                            // A packet without the marker is kept and waiting starts again for the
                            // next one.
                            sbuffer = sbuffer + abstract_info;
                            continue;
                        }
                    }
                    break;
                }
                //judge time out     
                if (flg == true)
                {
                    // The final packet is not added inside the loop, so it is appended here.
                    sbuffer = sbuffer + abstract_info;
                }
                else
                {
                    mItem.SubItems[0].Text = "Time out";
                    mItem.SubItems[1].Text = "0/0";
                    mItem.SubItems[3].Text = "none";
                    mItem.SubItems[4].Text = "none";
                    mItem.SubItems[5].Text = "9999";
                    //flush Listview
                    MyDelegateResError delfresh = new MyDelegateResError(((Form4)control).ChangeRenge);
                    object[] objs = { mItem, mListNo };
                    control.BeginInvoke(delfresh, objs);
                    soket.Close();
                    return;
                }
                nStart = System.Environment.TickCount;
                //judge whether it is from the port except game query;
                if (sbuffer.IndexOf("gametype",0) == -1)
                {
                    // A reply with no gametype key is reported as coming from a port that is not a
                    // query port.
                    mItem.SubItems[0].Text = "Not query port";
                    mItem.SubItems[1].Text = "0/0";
                    mItem.SubItems[3].Text = "none";
                    mItem.SubItems[4].Text = "none";
                    mItem.SubItems[5].Text = "9999";
                    MyDelegateResError delfresh = new MyDelegateResError(((Form4)control).ChangeRenge);
                    object[] objs = { mItem, mListNo };
                    control.BeginInvoke(delfresh, objs);
                    soket.Close();
                    return;
                }
                else
                {
                    abstract_info = sbuffer;
                }
                //split the result.
                string[] strInfo = abstract_info.Split('\\');
                // Split alternates keys and values, so
                // "\hostname\Arena\numplayers\3\maxplayers\16\" yields "Arena" and later "3/16".
                for (k = 0; k < strInfo.Length; k++)
                {
                    if (strInfo[k].CompareTo("numplayers") == 0)
                    {
                        playnumber = Convert.ToInt32(strInfo[k + 1]);
                    }
                    if (strInfo[k].CompareTo("maxplayers") == 0)
                    {
                        playmax = Convert.ToInt32(strInfo[k + 1]);
                    }
                    if (strInfo[k].CompareTo("hostname") == 0)
                    {
                        servername = strInfo[k + 1];
                    }
                    if (strInfo[k].CompareTo("gametype") == 0)
                    {
                        gametyperesult = strInfo[k + 1];
                    }
                    if (strInfo[k].CompareTo("mapname") == 0)
                    {
                        mapname = strInfo[k + 1];
                    }
                }
                //record
                mItem.SubItems[0].Text = servername;
                mItem.SubItems[1].Text = playnumber.ToString() + "/" + playmax.ToString();
                mItem.SubItems[3].Text = gametyperesult;
                mItem.SubItems[4].Text = mapname;
                // For example, if the send started at tick 1000 and the reply was complete at tick
                // 1085, the column shows 85.
                replytime = nStart - exetime;
                mItem.SubItems[5].Text = replytime.ToString();
                //flush listview
                MyDelegate delfresh1 = new MyDelegate(((Form4)control).ChangeRenge);
                object[] objs1 = { mItem, mListNo };
                control.BeginInvoke(delfresh1, objs1);
                soket.Close();
            }
            catch (Exception ex)
            {
                // Any failure in receiving or parsing ends here, and the item is marked as not
                // scannable.
                soket.Close();
                try
                {
                    mItem.SubItems[0].Text = "Can not scan";
                    mItem.SubItems[1].Text = "0/0";
                    mItem.SubItems[3].Text = "none";
                    mItem.SubItems[4].Text = "none";
                    mItem.SubItems[5].Text = "9999";

                    MyDelegateResError delfresh1 = new MyDelegateResError(((Form4)control).ChangeRenge);
                    object[] objs1 = { mItem, mListNo };
                    control.BeginInvoke(delfresh1, objs1);

                    Console.WriteLine(ex.ToString());
                }
                catch
                {
                    // If updating the item or posting the refresh fails as well, the thread ends
                    // without notifying the form.
                    return;
                }
            }
        }

    }

}
