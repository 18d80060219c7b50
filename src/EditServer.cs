/*
 * Starts a thread that asks the main form to put a new address in place of an old one. Run queues
 * Form1.Replacelist through BeginInvoke, so the form changes on its own thread.
 */
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;

namespace UTSW
{
	public class EditServer : AbstractExecutor
	{
		private Thread mThread;
		private string newip, oldip;
		public EditServer(string nip,string oip,Control form):base(form)
		{
			newip=nip;
			oldip=oip;
			mThread = new Thread(new ThreadStart(this.Run));
            mThread.Name = "EditServerThread";
			mThread.Start();
		}

		public delegate void MyDelegateReplace(string n,string o);

		public override void Run()
		{
			MyDelegateReplace d1=new MyDelegateReplace(((Form1)control).Replacelist);
			object[] arr;
			// The new address goes first and the old second, to match the delegate's parameter
			// order.
			arr=new object[]{newip,oldip};
			control.BeginInvoke(d1,arr);
		}
	}
}
