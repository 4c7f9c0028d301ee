using System.Diagnostics;
using System.Windows.Forms;
using CalroVex.Utils.PyThunk;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// Debug out facility that shows standard output messages in a list box form.
    /// </summary>
    public class DebugOutForm : ITextOutSinkHelper
    {
        private DebugOutForm _dof;
        private ListBox _lb;
        private Form _form;


        private Form form()
        {
            if (_form == null)
            {
                _form = new Form();
                _lb = new ListBox();
                _lb.Dock = DockStyle.Fill;
                // Closing clears the form so that the next form() call builds a new form and list
                // box.
                _form.FormClosed += (sender, args) => { _form = null; _dof = null; };
                _form.Controls.Add(_lb);
            }
            return _form;
        }

        public DebugOutForm()
        {
            // The form is made and shown on the application's UI thread, whose message loop runs
            // the list box adds that StdOutText queues.
            CalroVex.Utils.MainApp.App.InvokeForUI(new MethodInvoker(() => form().Show()));
        }

        /// underlying instance interface
        public ITextOutSinkHelper Instance
        {
            get
            {
                // Each new DebugOutForm creates its own form in the constructor, so this yields a
                // separate window-backed instance.
                if (_dof == null)
                    _dof = new DebugOutForm();
                return _dof;
            }
        }

        /// Standard error output news (not yet implemned)
        public void StdErrText(string s)
        {
        }

        /// Standard output output news
        public void StdOutText(string s)
        {
            // BeginInvoke needs the list box's window handle, which it gets when the form is shown;
            // after the form has closed, messages are dropped.
            if (!_lb.IsHandleCreated)
                return;
            // BeginInvoke queues the add on the list box's UI thread, so callers on other threads
            // do not block.
            _lb.BeginInvoke(new MethodInvoker(() => { _lb.Items.Add(s); }));
        }


        /// Clears the stream
        public void FlushStream()
        {
        }
    }


    /// <summary>
    /// Redefines stdout e and stdin .
    /// 
    /// Forwards messges to the ITextOutSinkHelper.
    /// </summary>
    /// <remarks> Used in Python to redirect stdout and strerr channels.</remarks>
    public class DebugOut : ITextOutSinkHelper
    {
        private ITextOutSinkHelper _helper;

        public DebugOut()
        {
            // The sink is captured once at construction; later changes to the factory's
            // TextOutHelper are not seen.
            _helper = ((IHasPyThunkInterfaceFactory) CalroVex.Utils.MainApp.App).PyThunkInterfaceFactory.TextOutHelper;
        }

        /// Standard error output news (not yet implemned)
        public void StdErrText(string s)
        {
            _helper.StdErrText(s);
        }

        /// Standard output output news
        public void StdOutText(string s)
        {
            _helper.StdOutText(s);
        }

        /// Clears the stream
        public void FlushStream()
        {
            _helper.FlushStream();
        }
    }

    /// <summary>
    /// Python provides stdout in a class that attached to the instrument.
    ///
    /// This class IronPython script to hand text forwarding to the this DLL
    /// </summary>
    public class StdOutRedir
    {
        public StdOutRedir(ITextOutSinkHelper textOutSinkHelper = null )
        {
            textOutHelper = textOutSinkHelper;
            // With no sink supplied, output goes to the application's text-out helper through
            // DebugOut.
            if (textOutHelper == null)
            {
                textOutHelper = new DebugOut();
            }
        }

        public void write(object obj)
        {
            // A null obj throws here. writelines sends the whole object as one string without
            // iterating over it.
            textOutHelper.StdOutText(obj.ToString());
        }

        public void writelines(object obj)
        {
            textOutHelper.StdOutText(obj.ToString());
        }

        public void flush()
        {
        }

       private ITextOutSinkHelper textOutHelper { get; set; }
    }





    /// <summary>
    /// Python provides stderr in a class that attached to the instrument.
    ///
    /// This class be used by embedded IronPython script to hand text forwarding to the this DLL
    /// </summary>
    public class StdErrRedir
    {
        public StdErrRedir(ITextOutSinkHelper textOutSinkHelper = null)
        {
            textOutHelper = textOutSinkHelper;
            if (textOutHelper == null)
            {
                textOutHelper = new DebugOut();
            }

        }

        public void write(object obj)
        {
            textOutHelper.StdErrText(obj.ToString());
        }

        public void writelines(object obj)
        {
            textOutHelper.StdErrText(obj.ToString());
        }

        /// <summary>
        /// Unlike StdOutRedir.flush, this one forwards the flush to the sink.
        /// </summary>
        public void flush()
        {
            textOutHelper.FlushStream();
        }

        private  ITextOutSinkHelper textOutHelper { get; set; }
    }
}
