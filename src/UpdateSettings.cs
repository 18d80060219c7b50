/*
 * Starts a thread that posts Form1.LoadSettings to the form through BeginInvoke, so the settings
 * load on the UI thread.
 */
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;

namespace UTSW
{
    public class UpdateSettings : AbstractExecutor
    {
        private Thread mThread;
        public delegate void MyDelegate();
        public UpdateSettings(Control form):base(form)
        {
            mThread = new Thread(new ThreadStart(Run));
            mThread.Name = "SettingsThread";
            mThread.Start();
        }
        //initialize all setting
        public override void Run()
        {
            // The cast assumes the control passed in is a Form1.
            MyDelegate loadSettings = new MyDelegate(((Form1)control).LoadSettings);
            control.BeginInvoke(loadSettings);
        }
    }
}
