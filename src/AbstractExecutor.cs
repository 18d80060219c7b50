/*
 * Base for workers that keep a UI control and do their work in Run, which each subclass supplies.
 */
using System.Windows.Forms;

namespace UTSW
{
    public abstract class AbstractExecutor
    {
        protected Control control;

        public AbstractExecutor(Control control)
        {
            this.control = control;
        }
        public abstract void Run();
    }
}
