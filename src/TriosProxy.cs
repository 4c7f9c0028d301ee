using System.Runtime.InteropServices;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.CommonComponents.PyThunk.Instrument;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// COM visible adapter for thunking between IronPython and the application object
    /// Properties:
    ///   application_proxy: A class that exposes common interfaces in a script relative form to the application object
    /// dataProxy: A class that exposes data access to script  and doc accesss through data_proxy.ActiveDoc
    /// instrument_proxy: A class that exposes instrument control with access to interfaces similiar to a derived form of Instrumentbase
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("315DC345-4272-4338-95C3-BD77ECAB7E33")]
    public class TriosProxy
    {
        /// <summary>
        /// This is static, so every TriosProxy shares one instrument proxy, created lazily on first
        /// access.
        /// </summary>
        static private CalroVex.CommonComponents.PyThunk.Instrument.IInstrumentProxy _instrProxyInstance = null;

        /// <summary>
        /// Each TriosProxy builds its own set of sub-proxies, unlike the shared instrument proxy.
        /// </summary>
        public TriosProxy()
        {
            application_proxy = new AppProxy();
            dataProxy = new DataProxy();
            runProxy = new RunProxy();
            analysisProxy = new AnalysisProxy();
            graphProxy = new GraphProxy();
        }

        public AppProxy application_proxy
        {
            get;
            private set;
        }
        public DataProxy dataProxy
        {
            get;
            private set;
        }
        public RunProxy runProxy
        {
            get;
            private set;
        }

        public AnalysisProxy analysisProxy
        {
            get;
            private set;
        }

        public GraphProxy graphProxy
        {
            get; 
            private set;
        }

        /// <summary>
        /// Get the script instrumentProxy class
        /// </summary>
        public IInstrumentProxy instrument_proxy
        {
            get
            {
                if (_instrProxyInstance == null)
                {
                    _instrProxyInstance = getInstrument();
                }
                return _instrProxyInstance;
            }
        }

        IInstrumentProxy getInstrument()
        {
            // This throws when the application does not implement IHasInstrument, because the 'as'
            // cast yields null.
            IInstrument instrument = (CalroVex.Utils.MainApp.App as IHasInstrument).Instrument;
            return (InstrumentBaseProxy.GetInstrumentProxy(instrument));
        }
    }
}
