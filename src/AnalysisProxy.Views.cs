using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.PyThunk
{
    public partial class AnalysisProxy
    {
        /// <summary>
        /// The view of the active results document that is its active view, or null.
        /// </summary>
        private IAppView getAnalysisView()
        {
            IResultsDoc doc = AppProxy.ActiveDoc as IResultsDoc;
            if (doc != null)
            {
                foreach (IAppView view in doc.PhysicalViews)
                {
                    if (view.Settings == doc.ActiveView)
                        return view;
                }
            }
            return null;
        }
    }
}
