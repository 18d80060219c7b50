/*
 * Starts a thread whose only work is to post Form4.Search with the search text and the next and
 * first flags through BeginInvoke, so the search itself runs on the form's UI thread.
 */
using System.Windows.Forms;
using System.Net.Sockets;
using System.Threading;

namespace UTSW
{
    ////search server
    public class SearchServer : AbstractExecutor
    {
        private Thread mThread;
        private string searchstring;
        private bool bfirst;
        private bool bnext = true;
        public delegate void MyDelegateSearch(string text, bool next, bool first);
        public SearchServer(string srhstr, bool next,bool first,Control form):base(form)
        {
            searchstring = srhstr;
            bnext = next;
            bfirst = first;
            mThread = new Thread(new ThreadStart(Run));
            mThread.Name = "SearchServerThread";
            mThread.Start();
        }
        /// <summary>
        /// The thread ends as soon as the call is queued and does not wait for the search to
        /// finish.
        /// </summary>
        public override void Run()
        {
            MyDelegateSearch delSearch = new MyDelegateSearch(((Form4)control).Search);
            object[] objs = { searchstring, bnext, bfirst };
            control.BeginInvoke(delSearch,objs);
        }
    }
}
