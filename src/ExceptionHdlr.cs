/*
 * Holds no state, and its constructor ignores the object it is given.
 */
using System.Windows.Forms;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.PyThunk
{
    public class ExceptionHdlr  
    {
        public ExceptionHdlr(object obj) { }
    }
}
