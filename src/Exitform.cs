/*
 * Queues Form1.CloseForm on the form's thread as soon as the object is built, and Run does
 * nothing.
 */
using System.Windows.Forms;
using System.Net.Sockets;

namespace UTSW
{
	public class Exitform : AbstractExecutor
	{

		public Exitform(Control form):base(form)
		{
			MyDelegateClose d1=new MyDelegateClose(((Form1)control).CloseForm);
			control.BeginInvoke(d1);
		}

		public delegate void MyDelegateClose();
 
		public override void Run()
		{
		}

	}
}
