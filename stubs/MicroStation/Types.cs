// Stand-in for MicroStation (a CAD host): the value types, enums and event interfaces of its interop
// API, written from the add-in's calls.
namespace Bentley.Interop.MicroStationDGN
{
	public struct Point3d
	{
		public double X;
		public double Y;
		public double Z;
	}

	public struct Point2d
	{
		public double X;
		public double Y;
	}

	public struct GeoPoint3D
	{
		public double Longitude;
		public double Latitude;
		public double Elevation;
	}

	// Center + cos(angle) * Vector0 + sin(angle) * Vector90, for angles from Start over Sweep (radians)
	public struct Ellipse3d
	{
		public Point3d Center;
		public Point3d Vector0;
		public Point3d Vector90;
		public double Start;
		public double Sweep;
	}

	public enum MsdElementType
	{
		msdElementTypeCellHeader = 2,
		msdElementTypeLine = 3,
		msdElementTypeLineString = 4,
		msdElementTypeShape = 6,
		msdElementTypeComplexShape = 14,
		msdElementTypeEllipse = 15,
		msdElementTypeArc = 16,
		msdElementTypeSharedCell = 35
	}

	public enum MsdFillMode
	{
		msdFillModeNotFilled = 0,
		msdFillModeFilled = 1
	}

	public enum MsdDrawingMode
	{
		msdDrawingModeNormal = 0
	}

	public interface IPrimitiveCommandEvents
	{
		void DataPoint(ref Point3d Point, View View);
		void Keyin(string Keyin);
		void Reset();
		void Cleanup();
		void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode);
		void Start();
	}

	public interface IViewUpdateEvents
	{
		void BeforeRedraw(ref View[] TheViews, ref ModelReference[] TheModels, MsdDrawingMode DrawMode);
		void AfterRedraw(ref View[] TheViews, ref ModelReference[] TheModels, MsdDrawingMode DrawMode);
	}

	public interface IModelActivateEvents
	{
		void BeforeActivate(ModelReference TheModel);
		void AfterActivate(ModelReference TheModel);
	}

	public interface VertexList
	{
		Point3d[] GetVertices();
	}
}
