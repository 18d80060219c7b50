using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UTSW.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UTSW.Tests
{
	public class FormTests
	{
		/// <summary>
		/// Runs the posted calls of this thread's windows until done holds, for 10 s at most.
		/// </summary>
		static void Pump(Func<bool> done)
		{
			for (int i = 0; i < 1000 && !done(); i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(done());
		}

		static Form1 ShowForm1()
		{
			Form1 form1 = new Form1();
			form1.Show();
			Pump(() => form1.mHost != null);
			return form1;
		}

		static Form4 ShowForm4(int masterPort)
		{
			Form1 form1 = ShowForm1();
			form1.mPort = masterPort;
			form1.mFindServers.PerformClick();
			return Application.OpenForms.OfType<Form4>().Last();
		}

		/// <summary>
		/// True once no UDP socket of this machine is bound to the port that last asked server, that
		/// is, once the asker has closed its socket.
		/// </summary>
		static bool Released(GameServer server)
		{
			return !File.ReadAllText("/proc/net/udp").Contains(":" + server.LastAsker.Port.ToString("X4") + " 00000000:0000");
		}

		static ListViewItem Row(string name, string address)
		{
			return new ListViewItem(new string[] { name, "0/0", address, "CTFGame", "CTF-Face", "10" });
		}

		/// <summary>
		/// Clicks Find against a master stand-in on masterPort that lists addresses, and waits for
		/// the finish signal.
		/// </summary>
		static Form4 Find(int masterPort, params string[] addresses)
		{
			new MasterServer(masterPort, addresses);
			Form4 form4 = ShowForm4(masterPort);
			form4.mFind.PerformClick();
			Pump(() => form4.mProgress.Maximum > 0 && form4.mProgress.Value == form4.mProgress.Maximum);
			return form4;
		}

		[Fact]
		public void LoadsTheSettingsThatPointAtTheMasterServer()
		{
			Form1 form1 = ShowForm1();
			Assert.Equal("127.0.0.1", form1.mHost);
			Assert.Equal(28900, form1.mPort);
			Assert.Equal(100, form1.mFindservernum);
		}

		[Fact]
		public void AddPutsACopyOfTheSelectedRowOnTheMainList()
		{
			Form4 form4 = ShowForm4(28900);
			Form1 form1 = Application.OpenForms.OfType<Form1>().Last();
			form4.mList.Items.Add(Row("Arena", "127.0.0.1:7777"));
			form4.mList.Items[0].Selected = true;
			form4.mAdd.PerformClick();
			Pump(() => form1.mList.Items.Count == 1);
			Assert.Equal("Arena", form1.mList.Items[0].Text);
			Assert.Equal("127.0.0.1:7777", form1.mList.Items[0].SubItems[2].Text);
		}

		[Fact]
		public void EditReplacesTheSelectedRowsAddressOnly()
		{
			Form1 form1 = ShowForm1();
			form1.Addlist(Row("Arena", "127.0.0.1:7777"));
			form1.Addlist(Row("Face", "127.0.0.1:7787"));
			form1.mAddress.Text = "127.0.0.1:7797";
			form1.mEdit.PerformClick();
			form1.mList.Items[0].Selected = true;
			form1.mEdit.PerformClick();
			Pump(() => form1.mList.Items[0].SubItems[2].Text == "127.0.0.1:7797");
			Assert.Equal("127.0.0.1:7787", form1.mList.Items[1].SubItems[2].Text);
		}

		[Fact]
		public void ExitClosesTheMainWindow()
		{
			Form1 form1 = ShowForm1();
			form1.mExit.PerformClick();
			Pump(() => form1.IsDisposed);
		}

		[Fact]
		public void FindListsTheGamePortsOfTheDottedAddressesWithFourDigitPorts()
		{
			Form4 form4 = Find(7711, "127.0.0.1:7702", "127.0.0.1:27015", "localhost:7704", "127.0.0.1", "127.0.0.1:7706");
			Assert.Equal(new string[] { "127.0.0.1:7701", "127.0.0.1:7705" },
				form4.mList.Items.Cast<ListViewItem>().Select(row => row.SubItems[2].Text));
			Assert.Equal("2 Servers Found", form4.mStatus.Panels[0].Text);
		}

		[Fact]
		public void QueryFillsEachRowFromItsServersReply()
		{
			GameServer arena = new GameServer("127.0.0.1", 7722, "\\hostname\\Stand-in Arena\\gametype\\CTFGame\\mapname\\CTF-Face\\numplayers\\3\\maxplayers\\16\\final\\");
			GameServer notQuery = new GameServer("127.0.0.1", 7726, "\\hostname\\Not a query port\\final\\");
			GameServer badCount = new GameServer("127.0.0.1", 7730, "\\hostname\\Bad count\\gametype\\CTFGame\\numplayers\\many\\final\\");
			Form4 form4 = Find(7721, "127.0.0.1:7722", "127.0.0.1:7724", "127.0.0.1:7726", "no.such.host.invalid:7728", "127.0.0.1:7730");
			ListViewItem[] rows = form4.mList.Items.Cast<ListViewItem>().ToArray();
			Pump(() => rows.All(row => row.Text != "Non-scan"));
			Assert.Equal(new string[] { "Stand-in Arena", "3/16", "127.0.0.1:7721", "CTFGame", "CTF-Face" },
				rows[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Take(5).Select(cell => cell.Text));
			Assert.InRange(Convert.ToInt32(rows[0].SubItems[5].Text), 0, 9998);
			Assert.Equal("Time out", rows[1].Text);
			Assert.Equal("Not query port", rows[2].Text);
			Assert.Equal("Address Miss!!", rows[3].Text);
			Assert.Equal("Can not scan", rows[4].Text);
			// The answered queries ended seconds before the silent server's row timed out, and each
			// closed its socket whatever the reply.
			Assert.True(new GameServer[] { arena, notQuery, badCount }.All(Released));
		}

		[Fact]
		public void SearchSelectsMatchingRowsDownAndUpAndSaysWhenNoneMatch()
		{
			Form4 form4 = ShowForm4(28900);
			form4.mList.Items.Add(Row("Arena", "127.0.0.1:7777"));
			form4.mList.Items.Add(Row("Face", "127.0.0.1:7787"));
			form4.mList.Items.Add(Row("Arena 2", "127.0.0.1:7797"));
			form4.mSearchText.Text = "Arena";
			form4.mPrev.PerformClick();
			Pump(() => form4.mList.Items[2].Selected);
			form4.mSearch.PerformClick();
			Pump(() => form4.mList.Items[0].Selected && !form4.mList.Items[2].Selected);
			form4.mNext.PerformClick();
			Pump(() => form4.mList.Items[2].Selected && !form4.mList.Items[0].Selected);
			form4.mPrev.PerformClick();
			Pump(() => form4.mList.Items[0].Selected);
			form4.mSearchText.Text = "Deck16";
			form4.mSearch.PerformClick();
			Pump(() => form4.mStatus.Panels[0].Text == "\"Deck16\" not found");
			Assert.True(form4.mList.Items[0].Selected);
		}

		[Fact]
		public void StopEndsAFindThatHangs()
		{
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			Form4 form4 = ShowForm4(((IPEndPoint)silent.LocalEndpoint).Port);
			form4.mFind.PerformClick();
			Socket peer = silent.AcceptSocket();
			Thread find = (Thread)typeof(FindServerThread).GetField("mThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form4.mFindThread);
			Thread.Sleep(500);
			Assert.True(find.IsAlive);
			form4.mStop.PerformClick();
			// The find's catch shows its error box at once, well before its 10 s receive timeout,
			// and the thread ends when the box is closed. The box runs on the find's thread, so this
			// thread waits without drawing its own windows: under Mono two threads that draw text at
			// once can crash the process.
			Func<Form> box = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "エラー");
			Assert.True(SpinWait.SpinUntil(() => box() != null, 3000));
			box().BeginInvoke(new MethodInvoker(box().Close));
			Assert.True(SpinWait.SpinUntil(() => !find.IsAlive, 10000));
			// The find closes its connection as it ends.
			peer.ReceiveTimeout = 3000;
			Assert.Equal(0, peer.Receive(new byte[1]));
			silent.Stop();
		}
	}
}
