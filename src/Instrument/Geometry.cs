using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using System.Collections.Generic;


namespace CalroVex.CommonComponents.PyThunk.Instrument {
	/// <summary>
	/// Conversion goes through this table, so GeomTypeId numbers need not match GeometryType's. A
	/// geometry type with no entry here reads as None.
	/// </summary>
	internal class geomCrossRef {
		static readonly Dictionary<GeometryType, GeometryProxy.GeomTypeId>
		geomDict = new Dictionary<GeometryType, GeometryProxy.GeomTypeId>() {
				{ GeometryType.None, GeometryProxy.GeomTypeId.None }
				, { GeometryType.ConePlate, GeometryProxy.GeomTypeId.ConePlate }
				, { GeometryType.ParallelPlate, GeometryProxy.GeomTypeId.ParallelPlate }
				, { GeometryType.Couette, GeometryProxy.GeomTypeId.Couette }
				, { GeometryType.DblWallCoutte, GeometryProxy.GeomTypeId.DblWallCoutte }
				, { GeometryType.TorsionRectangular, GeometryProxy.GeomTypeId.TorsionRectangular }
				, { GeometryType.TensionCylindrical, GeometryProxy.GeomTypeId.TensionCylindrical }
				, { GeometryType.TensionRectangular, GeometryProxy.GeomTypeId.TensionRectangular }
				, { GeometryType.ThreePointBending, GeometryProxy.GeomTypeId.ThreePointBending }
				, { GeometryType.ShearSandwich, GeometryProxy.GeomTypeId.ShearSandwich }
				, { GeometryType.DualCantilever, GeometryProxy.GeomTypeId.DualCantilever }
				, { GeometryType.SingleCantilever, GeometryProxy.GeomTypeId.SingleCantilever }
				, { GeometryType.CompressionCylindrical, GeometryProxy.GeomTypeId.CompressionCylindrical }
				, { GeometryType.CompressionRectangular, GeometryProxy.GeomTypeId.CompressionRectangular }
		};
		 
		internal static GeometryProxy.GeomTypeId ToGeomType(GeometryType geomType) {
			if (geomDict.ContainsKey(geomType) == false) {
				// lazy but non-pyhsical geom type.
				return GeometryProxy.GeomTypeId.None;
			}
			return geomDict[geomType];
		}
	}
	
	
	/// <summary>
	/// Geometry Proxy - a simple class with an easy-to-look-at API that provides the geometry properties
	/// or in the case of a sandwitch, the samples.
	/// </summary>
	public class GeometryProxy {
		#region Z Enumerations_Inner_Classes_Delegate_Events

		/// <summary>
		/// Values are positional: inserting a member shifts the number of every member after it.
		/// </summary>
		public enum GeomTypeId {
			None
			, ConePlate
			, ParallelPlate
			, Couette
			, DblWallCoutte
			, TorsionRectangular
			, TensionCylindrical
			, TensionRectangular
			, ThreePointBending
			, DualCantilever
			, SingleCantilever
			, CompressionCylindrical
			, CompressionRectangular
			, ShearSandwich
		}
		#endregion Z Enumerations_Inner_Classes_Delegate_Events

		#region A Singleton_Constructor_Finalizer
		private IGeometry geom;

		/// <summary>
		/// A proxy with no geometry: geom stays null and GeomType is None. Every member that reads
		/// geom checks IsValid first, directly or through getIdFromName.
		/// </summary>
		public GeometryProxy() {
			GeomType = GeomTypeId.None;
		}

		/// <summary>
		/// geometry must not be null, since its Type is read here. GeomType is fixed now and never
		/// updated later.
		/// </summary>
		public GeometryProxy(IGeometry geometry) {
			geom = geometry;
			GeomType = geomCrossRef.ToGeomType(geom.Type);
		}
		#endregion A Singleton_Constructor_Finalizer

		#region I Public_Properties
		/// <summary>
		/// The geometry name.
		/// </summary>
		public string Name {
			get {
				if (!IsValid) {
					return "";
				}
				return geom.Name;
			}
		}

		/// <summary>
		/// Is this a valid geometry entry.
		/// </summary>
		public bool IsValid {
			get {
				// Validity rests only on the mapped type; a mapped geometry counts as valid even
				// with no dimensions.
				return (GeomType == GeomTypeId.None) ? false : true;
			}
		}

		/// <summary>
		/// Simple check of whether geom type is valid and
		/// if so returns one of the GeomTypeId enumerations.
		/// </summary>
		public GeomTypeId GeomType {
			get; private set;
		}

		/// <summary>
		/// Array of dimension names; good for building dict,
		///	and knowing that names are ok. /public void SetValue;
		///	and GetValue use these names.
		/// 
		///	/// the list of geom dimensiona names.
		///	example: GeomTypeId.TensionCylindrical: 
		///		{ "Diameter", "Length", "TensionSampleCorrectionFactor" }
		///		
		///	example: GeomTypeId.CompressionCylindrical: 
		///		{ "Diameter", "Length", "CompressionSampleCorrectionFactor" }
		///
		///	example: GeomTypeId.ConePlate:
		///		{ "Diameter", "ConeAngle" }
		///		
		///	example: GeomTypeId.ParallelPlate:
		///		{ "Diameter" }
		///		
		///	example if GeomTypeId.Coutte:
		///		{ "Diameter", "Length" }
		///
		///	example if GeomTypeId.DblWallCoutte:
		///		{ "Diameter", "Length" }
		///		
		/// example GeomTypeId.None:
		///   most likely an empty array.
		/// </summary>
		public string[] DimensionNames {
			get {
				List<string> retv = new List<string>();
				if (IsValid) {

					// Unlike DimensionDictionary and GetValue, this does not require
					// IGeometryScalars, so names can be listed for a geometry whose values cannot
					// be read.
					foreach (GeometryParameterDefinition p in geom.GetDimensionDefinitions()) {
						ScalarDefinition s = ScalarManager2.Instance.GetScalarDefinition(p.ScalarId);
						retv.Add(s.Name);
					}
				}

				return retv.ToArray();
			}
		}

		/// <summary>
		/// A special purpose dict of dimension names and values;
		/// there's nothing to prevent you from modifying the values of the
		/// dims you get back, but do not modify the key names.
		/// 
		/// example geom = current TensionCylindrical:
		/// { "Diameter", 0.005604512708333333 }
		/// { "Length", 0.001 }
		/// { "TensionSampleCorrectionFactor", 1.0 }
		/// 
		/// example geom = current is ObsoleteType or Unknown:
		/// an empty dict.
		/// </summary>
		public Dictionary<string, object> DimensionDictionary {
			get {
				Dictionary<string, object> retv = new Dictionary<string, object>();
				if (IsValid && geom is IGeometryScalars) {
					IGeometryScalars s = geom as IGeometryScalars;
					foreach (GeometryParameterDefinition p in geom.GetDimensionDefinitions()) {
						ScalarDefinition n = ScalarManager2.Instance.GetScalarDefinition(p.ScalarId);
						double d = s.GetDimension(n.Id);
						// Values are boxed copies, so editing them leaves the geometry unchanged;
						// use SetValue for that. Two definitions with the same name make Add throw
						// ArgumentException.
						retv.Add(n.Name, d);
					}
				}
				return retv;
			}
		}

		#endregion I Public_Properties

		#region Z Public_Overrides
		/// <summary>
		/// You get: specific dimension values associated with dimension names.
		///   as doubles. or NaN if not valid or not using an ITA geometry.
		///	
		///	example for cone-plate:	
		///		GetValue("Diameter") --> 0.04
		/// </summary>
		public double GetValue(string dimensionName) {
			// An unknown name, a None type or a geometry without IGeometryScalars all give
			// Guid.Empty, and so NaN.
			var id = getIdFromName(dimensionName);
			if (id != System.Guid.Empty) {
				return (geom as IGeometryScalars).GetDimension(id);
			}
			return double.NaN;
		}

		/// <summary>
		/// You give a specific dimension as given by DimensionNames at dimValue.
		/// Returns false if the dimension name is not known for this geometry.
		/// 
		/// Example ConePlate:
		/// 
		/// geom.SetValue("Diameter", 1.1);  // <- probably not a good idea
		/// </summary>
		public bool SetValue(string dimensionName, double dimValue) {
			var id = getIdFromName(dimensionName);
			// Same lookup as GetValue; false means nothing was written.
			if (id != System.Guid.Empty) {
				(geom as IGeometryScalars).SetValue(id, dimValue);
				return true;
			}
			return false;
		}
		#endregion Z Public_Overrides

		#region D Private_Internal_Methods

		private System.Guid getIdFromName(string nameStr) {
			if (IsValid && geom is IGeometryScalars) {
				foreach (GeometryParameterDefinition p in geom.GetDimensionDefinitions()) {
					ScalarDefinition sidl = ScalarManager2.Instance.GetScalarDefinition(p.ScalarId);
					// string.CompareTo is case-sensitive and uses the current culture; if names
					// repeat, the first matching definition wins.
					if (sidl.Name.CompareTo(nameStr) == 0) {
						return sidl.Id;
					}
				}
			}
			return System.Guid.Empty;
		}
		#endregion D Private_Internal_Methods
	}
}
