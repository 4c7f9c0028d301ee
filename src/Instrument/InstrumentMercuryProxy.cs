/*
 * Connects scripts to Mercury-family instruments through services resolved from the Unity
 * container. BlocklyTest pairs a draft test with a standard procedure, so scripts can edit sample
 * fields, pan numbers and segments before the test is queued. The proxy builds those tests, loads
 * procedure files and queues tests on the test service. It starts execution by passing itself to
 * the execution service's Start command.
 */
using System.Collections.Generic;
using CommonServiceLocator;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonExecutionService;
using Unity;
using System;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.PyThunk.Instrument {
	public class BlocklyTest : IBlocklyTest {
		ITest _test;
		IMercuryProcedure _procedure;

		/// <summary>
		/// Each read re-applies the procedure to the test, so segments and setup values changed
		/// since the last read reach the test before it is returned.
		/// </summary>
		public ITest Test {
			get {
				_test.FromInstrument(_procedure, null);
				return _test;
			}
		}
		public IMercuryProcedure Procedure {
			get { return _procedure; }
		}

		public BlocklyTest(ITestService testService) {
			_test =	testService.CreateTest(MercuryTestStatus.Draft);
			_procedure = testService.InstrumentService.GetProcedureOfType(MercuryProcedureType.Standard, 0f, 100f);
			_test.FromInstrument(_procedure, null);
		}
		#region python methods
		public string SampleName {
			get { return _test.SampleName; }
			set { _test.SampleName = value; }
		}

		public string Operator {
			get { return _test.Operator; }
			set { _test.Operator = value; }
		}
		public string Comments {
			get { return _test.Comments; }
			set { _test.Comments = value; }
		}
		/// <summary>
		/// Pan numbers live in the procedure's setup section as floats: setting 3 stores 3f, and
		/// the getter casts the stored value back to int.
		/// </summary>
		public int SamplePanNumber {
			get { return (int)_procedure.SetupSection["SamplePanNumberToLoad"]; }
			set { _procedure.SetupSection["SamplePanNumberToLoad"] = (float)value; }
		}
		public float SampleMass {
			set { _procedure.SetupSection["SampleSize"] = value; }
			get { return (float)_procedure.SetupSection["SampleSize"]; }
		}
		public string Project {
			get { return _test.Project; }
			set { _test.Project = value; }
		}
		public string FileDirectory
		{
			get { return _test.FileDirectory; }
			set { _test.FileDirectory = value; }
		}

		public int ReferencePanNumber {
			get { return (int)_procedure.SetupSection["ReferencePanNumberToLoad"]; }
			set { _procedure.SetupSection["ReferencePanNumberToLoad"] = (float)value; }
		}
		public void Add(IMercurySegment segment) {
			_procedure.Add(segment);
		}
		#endregion
	}
	public class InstrumentMercuryProxy : InstrumentThermalProxy, IInstrumentMercuryProxy {
		ITestService _testService;
		IExecutionService _executionService;

		IMercuryInstrument _mercuryInstrument;
		#region object lifetimes
		/// <summary>
		/// The test, execution and instrument services are resolved from the Unity container held
		/// by the service locator, once for each proxy constructed.
		/// </summary>
		public InstrumentMercuryProxy(IInstrument instr) : base(instr) {
			var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
			_testService = container.Resolve<ITestService>();
			_executionService = container.Resolve<IExecutionService>();
			_mercuryInstrument = container.Resolve<IMercuryInstrument>();
		}
#endregion
		public IMercuryInstrument MercuryInstrumentInterface {
			get { return _mercuryInstrument; }
		}
		public override IBlocklyTest CreateTest() {
			return new BlocklyTest(_testService);
		}
		/// <summary>
		/// Returns true once the Start command has been executed, whatever the run itself does
		/// later.
		/// </summary>
		public override bool RunTest() {
			_executionService.Start.Execute(this);
			return true;
		}
		/// <summary>
		/// Any exception from the test service is swallowed and reported only as false.
		/// </summary>
		public override bool LoadProcedureFile(string procFileName) {
			try {
				_testService.LoadProcedure(procFileName);
				return true;
			} catch (Exception) {
				return false;
			}
		}
		/// <summary>
		/// A failed load returns false without running whatever procedure is current.
		/// </summary>
		public override bool RunProcedureFile(string procFileName) {
			try {
				if (!LoadProcedureFile(procFileName))
					return false;
				return RunTest();
			} catch (Exception) {
				return false;
			}
		}
		public override IMercuryProcedure CreateMethod() {
			return _testService.InstrumentService.GetProcedureOfType(MercuryProcedureType.Standard, 0f, 100f);
		}

		/// <summary>
		/// test.Test is read three times here, and each read re-syncs its procedure. Only this
		/// overload also makes the test current on the test service.
		/// </summary>
		public override void AddTestToQueue(IBlocklyTest test, MercuryTestStatus queue) {
			test.Test.Status = queue;
			_testService.Add(test.Test);
			_testService.Current = test.Test;
		}

		public override void AddTestToQueue(ITest test, MercuryTestStatus queue) {
			test.Status = queue;
			_testService.Add(test);
		}

		public override void AddMethodToTest(ITest test, IMercuryProcedure procedure) {
			test.FromInstrument(procedure, null);
		}

		/// <summary>
		/// Maps each scriptable BlocklyTest property name to its display label.
		/// </summary>
		public Dictionary<string, string> GetTestProperties() {
			return new Dictionary<string, string> {
				{ "SampleName", "Sample Name" },
				{ "Operator", "Operator" },
				{ "Comments", "Comments" },
				{ "ReferencePanNumber", "Reference Pan Number" }
			};
		}

		/// <summary>
		/// Each entry keeps the property key and takes only the "description" value from that
		/// property's map.
		/// </summary>
		public override Dictionary<string,string> GetExperimentProperties() {
			var props = _testService.TestProperties;
			var retv = new Dictionary<string, string>();
			foreach (var prop in props) {
				retv.Add(prop.Key, prop.Value["description"]);
			}
			return retv;
		}
	}
}
