/*
 * Starts a thread that hands one list item to the main form. Run queues Form1.Addlist with that
 * item through BeginInvoke, so the list changes on the control's own thread.
 */
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;

namespace UTSW
{
	public class AddServerThread : AbstractExecutor
	{
		private Thread mThread;
		private ListViewItem mItem;
		public AddServerThread(ListViewItem Item, Control form):base(form)
		{
			mItem = Item;
			mThread = new Thread(new ThreadStart(this.Run));
            mThread.Name = "AddServerThread";
			mThread.Start();
		}
		public delegate void MyDelegateAdd(ListViewItem myLst);
		public override void Run()
		{
			// The cast needs the control to be a Form1, or Run throws on the worker thread.
			MyDelegateAdd d1=new MyDelegateAdd(((Form1)control).Addlist);
			object[] arr;
			arr=new object[]{mItem};
			control.BeginInvoke(d1,arr);
		}
	}
}
