using System.Windows.Forms;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.Utils.PyThunk;
using static CalroVex.Utils.PyThunk.ProcessDataTypes;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// The Transform overloads always return true without applying anything; only the CanTransform
    /// checks consult the helper.
    /// </summary>
    public class TransformationProxy
    {
        public TransformationProxy()
        {
        }

        /// <summary>
        /// Checks for transformation viable state
        /// </summary>
        /// <param name="transformName">Transformation name</param>
        /// <param name="dm">Datamatrix to check</param>
        /// <returns>True is this transformation may be applied to the specified datamatrix</returns>
        public bool CanTransform(string transformName, DataMatrix dm)
        {
            // The cast is redundant. A null dm throws when Zone is read.
            return TransformationHelper.CanTransform(transformName, (dm as DataMatrix).Zone);
        }

        /// <summary>
        /// Checks for transformation viable state
        /// </summary>
        /// <param name="transformName">Transformation name</param>
        /// <param name="ds">Dataset to check</param>
        /// <returns>True is this transformation may be applied to the specified dataset</returns>
        public bool CanTransform(string transformName, DataSet ds)
        {
            return TransformationHelper.CanTransform(transformName, (ds as DataSet).Results);
        }

        public bool Transform(string transformName, DataMatrix dm)
        {
            return true;
        }

        public bool Transform(string transformName, DataSet ds)
        {
            return true;
        }

        /// <summary>
        /// The result of the 'as' cast is null if the factory's helper does not implement
        /// IScriptTransformation, and then the CanTransform calls throw.
        /// </summary>
        IScriptTransformation TransformationHelper
        {
            get
            { return ((IHasPyThunkInterfaceFactory)CalroVex.Utils.MainApp.App).PyThunkInterfaceFactory.TransformationHelper as IScriptTransformation; }
        }
    }
}
