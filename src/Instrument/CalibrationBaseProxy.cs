using System;
using System.Linq;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentSupport;
using Unity;
using Unity.Resolution;
using MercuryCommonPublicInterfaces;
using System.Windows.Forms;
using CalroVex.CommonComponents.PyThunk.UI;
using CalroVex.Utils.PyThunk;


/// CLASS WALLK.
/// first thing we need is an instance of something that implements interface ICalibrationProxy.
/// the Base Class here picks the correct class to instantiate based on the instrument type,
/// similar to a class factory (aka Momento) its kinda gross.
/// once you have the right class, you can go about always referencing only the interface
/// IThermalCalibratorProxy, IRheologyCalibratorProxy, IMechanicalCalibratorProxy.
/// these are the classes that knows the calibrations of thermal, rheo, etc. you call 
/// these objects to get and set cals, and bring forth the user interface with intrusive junk...
/// like messages boxes and timers.
/// 
/// this:
///	ICalibrationProxy cp = CalibrationBaseProxy.GetCalibrationProxy(iinstrument);
///	cp is a IThermalCalibrationProxy.
///
///this:
///	IThermalCalibrationProxy etcp = CalibrationBaseProxy.GetCalibrationProxy(iinstrument) as IThermalCalibratorProxy;
///	etcp is a IThermalCalibratorProxy.
/// 
/// just notifying you that most of what you will be calling will be methods that involve the
/// calibrator widget, again, calibrations and test UI are very muxed, lots of knowledge is needed between the widget,
/// and the autopilot, and there is a two way comm going on between the AP thread, and the widget UI thread; aka,
/// AP thread and the main thread expecting test Actions to start completed, and then accepting user response pass/fail 
///	of the test"
///
namespace CalroVex.CommonComponents.PyThunk.Instrument {
    /// <summary>
    /// Calibration Proxy Abstract Class: 
    /// this abstract class knows how to return a ICalibrationProxy, that is an instantiated class with instance
    /// derived from ThermalCalibratorProxy or RheologyCalubraionProxy.
    /// </summary>
    public abstract class CalibrationBaseProxy : ICalibrationProxy {
        /// <summary>
        /// Set only through the constructor for subclasses; the factory below builds a proxy that
        /// is not a CalibrationBaseProxy.
        /// </summary>
        protected IInstrument _iinstrument;
        public CalibrationBaseProxy(IInstrument iinstrument) {
            _iinstrument = iinstrument;
        }
        
        /// <summary>
        /// Picks the concrete proxy from the instrument type. Any type without a case throws
        /// NotImplementedException, so supporting a new instrument means adding a case here. A null
        /// instrument fails on the InstrumentType read.
        /// </summary>
        internal static ICalibrationProxy GetCalibrationProxy(IInstrument iinstrument) {
            switch (iinstrument.InstrumentType) {

                // All four rheometer types share the Mercury thermal proxy. Rheology calibrations
                // go through CalibrationRheologyProxy, which this factory never returns.
                case InstrumentType.ARESG2:
                case InstrumentType.ARES:
                case InstrumentType.DiscoveryHybridRheometer:
                case InstrumentType.DiscoveryHybridRheometerControllerBoard:
                    {
                    return new CalibrationMercuryThermalProxy(iinstrument);
                }
                default: {
                    throw new NotImplementedException("CalibrationBaseProxy: unsupported instrument type");
                }
                }
        }
    }

}
