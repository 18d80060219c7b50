using System;
using System.Drawing;
using System.Windows.Forms;

namespace UTSW
{
	/// <summary>
	/// The server list window: finds the master server's servers, queries each one, searches the
	/// list and adds a row to the main list of the Form1 that opened it.
	/// </summary>
	public class Form4 : Form
	{
		internal ListView mList;
		internal StatusBar mStatus = new StatusBar();
		internal ProgressBar mProgress = new ProgressBar();
		internal TextBox mSearchText = new TextBox();
		internal Button mFind, mStop, mAdd, mSearch, mNext, mPrev;
		internal FindServerThread mFindThread;
		private Form1 mForm1;

		public Form4(Form1 form1)
		{
			mForm1 = form1;
			Text = "Servers";
			ClientSize = new Size(720, 440);
			mFind = Form1.NewButton(this, "Find", 8, FindClick);
			mStop = Form1.NewButton(this, "Stop", 92, StopClick);
			mAdd = Form1.NewButton(this, "Add", 176, AddClick);
			mSearchText.SetBounds(272, 8, 184, 20);
			Controls.Add(mSearchText);
			mSearch = Form1.NewButton(this, "Search", 464, delegate { new SearchServer(mSearchText.Text, true, true, this); });
			mNext = Form1.NewButton(this, "Next", 548, delegate { new SearchServer(mSearchText.Text, true, false, this); });
			mPrev = Form1.NewButton(this, "Prev", 632, delegate { new SearchServer(mSearchText.Text, false, false, this); });
			mList = Form1.NewServerList(this, 350);
			mProgress.SetBounds(8, 394, 704, 16);
			mProgress.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(mProgress);
			mStatus.ShowPanels = true;
			mStatus.Panels.Add(new StatusBarPanel());
			mStatus.Panels[0].AutoSize = StatusBarPanelAutoSize.Spring;
			Controls.Add(mStatus);
		}

		private void FindClick(object sender, EventArgs e)
		{
			mList.Items.Clear();
			mFindThread = new FindServerThread(mForm1.mHost, mForm1.mPort, mForm1.mFindservernum, this);
		}

		private void StopClick(object sender, EventArgs e)
		{
			if (mFindThread != null)
			{
				mFindThread.Stop();
			}
		}

		private void AddClick(object sender, EventArgs e)
		{
			if (mList.SelectedItems.Count > 0)
			{
				// A copy made from the cells: under Mono a Clone keeps its cells' old places and
				// draws them on the wrong line of Form1's list.
				ListViewItem row = mList.SelectedItems[0];
				string[] cells = new string[row.SubItems.Count];
				for (int i = 0; i < cells.Length; i++)
				{
					cells[i] = row.SubItems[i].Text;
				}
				new AddServerThread(new ListViewItem(cells), mForm1);
			}
		}

		public void Message(int panel, string msg)
		{
			mStatus.Panels[panel].Text = msg;
		}

		/// <summary>
		/// Appends a found row; the finish signal (no row, now equal to max) queries every row.
		/// </summary>
		public void AddRenge(ListViewItem item, int no, int max, int now)
		{
			if (item != null)
			{
				mList.Items.Add(item);
			}
			mProgress.Maximum = max;
			mProgress.Value = now;
			if (item == null && now == max)
			{
				// Each query writes into a copy of its row, off the list, as its thread is not the
				// list's; ChangeRenge then shows the copy's cells on the list's own thread.
				foreach (ListViewItem row in mList.Items)
				{
					new QueryThreadAll(row.SubItems[2].Text, (ListViewItem)row.Clone(), row.Index, this);
				}
			}
		}

		/// <summary>
		/// Shows on row no the cells that QueryThreadAll wrote into item.
		/// </summary>
		public void ChangeRenge(ListViewItem item, int no)
		{
			for (int i = 0; i < item.SubItems.Count; i++)
			{
				mList.Items[no].SubItems[i].Text = item.SubItems[i].Text;
			}
		}

		/// <summary>
		/// Selects the next row down (next) or up with a cell that holds text, from the top or the
		/// bottom when first, else from the row beside the selected one.
		/// </summary>
		public void Search(string text, bool next, bool first)
		{
			int step = next ? 1 : -1;
			int i = next ? 0 : mList.Items.Count - 1;
			if (!first && mList.SelectedIndices.Count > 0)
			{
				i = mList.SelectedIndices[0] + step;
			}
			for (; i >= 0 && i < mList.Items.Count; i += step)
			{
				foreach (ListViewItem.ListViewSubItem cell in mList.Items[i].SubItems)
				{
					if (cell.Text.IndexOf(text) >= 0)
					{
						mList.SelectedItems.Clear();
						mList.Items[i].Selected = true;
						mList.Items[i].EnsureVisible();
						return;
					}
				}
			}
			Message(0, "\"" + text + "\" not found");
		}
	}
}
