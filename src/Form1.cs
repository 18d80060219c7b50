using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace UTSW
{
	/// <summary>
	/// The main window: the main list of chosen servers, the settings that point Form4 at the
	/// master server, and the buttons that open Form4, edit an address and exit.
	/// </summary>
	public class Form1 : Form
	{
		internal ListView mList;
		internal TextBox mAddress = new TextBox();
		internal Button mFindServers, mEdit, mExit;
		internal string mHost;
		internal int mPort;
		internal int mFindservernum;

		public Form1()
		{
			Text = "UTSW";
			ClientSize = new Size(720, 400);
			mAddress.SetBounds(8, 8, 200, 20);
			Controls.Add(mAddress);
			mFindServers = NewButton(this, "Find servers", 216, delegate { new Form4(this).Show(); });
			mEdit = NewButton(this, "Edit", 300, EditClick);
			mExit = NewButton(this, "Exit", 384, delegate { new Exitform(this); });
			mList = NewServerList(this, 356);
			Load += delegate { new UpdateSettings(this); };
		}

		/// <summary>
		/// A button in the top row of a window, at x.
		/// </summary>
		internal static Button NewButton(Control parent, string text, int x, EventHandler click)
		{
			Button b = new Button();
			b.Text = text;
			b.SetBounds(x, 6, 80, 24);
			b.Click += click;
			parent.Controls.Add(b);
			return b;
		}

		/// <summary>
		/// A server list with the six cells that FindServerThread gives a row, below the top row.
		/// </summary>
		internal static ListView NewServerList(Control parent, int height)
		{
			ListView l = new ListView();
			l.View = View.Details;
			l.FullRowSelect = true;
			l.MultiSelect = false;
			l.HideSelection = false;
			foreach (string column in new string[] { "Server", "Players", "Address", "Gametype", "Map", "Ping" })
			{
				l.Columns.Add(column, column == "Server" ? 200 : 100);
			}
			l.SetBounds(8, 36, 704, height);
			l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			parent.Controls.Add(l);
			return l;
		}

		private void EditClick(object sender, EventArgs e)
		{
			if (mList.SelectedItems.Count > 0)
			{
				new EditServer(mAddress.Text, mList.SelectedItems[0].SubItems[2].Text, this);
			}
		}

		public void LoadSettings()
		{
			mHost = ConfigurationManager.AppSettings["MasterHost"];
			mPort = Convert.ToInt32(ConfigurationManager.AppSettings["MasterPort"]);
			mFindservernum = Convert.ToInt32(ConfigurationManager.AppSettings["FindServerNum"]);
		}

		public void Addlist(ListViewItem item)
		{
			mList.Items.Add(item);
		}

		public void Replacelist(string newip, string oldip)
		{
			foreach (ListViewItem row in mList.Items)
			{
				if (row.SubItems[2].Text == oldip)
				{
					row.SubItems[2].Text = newip;
				}
			}
		}

		public void CloseForm()
		{
			Close();
		}
	}
}
