// Stand-in for the viewer SDK's geometry, map object and signal types, written from the add-in's calls.
namespace renvalio.mapping3d.sdk.viewer
{
	using System;
	using System.Globalization;

	public class Coordinate
	{
		public string crs;
		public double x;
		public double y;
		public double z;
		public bool is3D;

		public Coordinate(string crs, double x, double y, double z, bool is3D)
		{
			this.crs = crs;
			this.x = x;
			this.y = y;
			this.z = z;
			this.is3D = is3D;
		}
	}

	public class CoordinatePart
	{
		public string crs;
		public AList<Coordinate> points = new AList<Coordinate>(typeof(Coordinate));
	}

	public class CoordinatePath
	{
		public string crs;
		public AList<CoordinatePart> parts = new AList<CoordinatePart>(typeof(CoordinatePart));
	}

	public class Bounds
	{
		public string crs;
		private double minX = double.MaxValue;
		private double minY = double.MaxValue;
		private double maxX = double.MinValue;
		private double maxY = double.MinValue;

		public Bounds(string crs)
		{
			this.crs = crs;
		}

		public void addXY(double x, double y)
		{
			minX = Math.Min(minX, x);
			minY = Math.Min(minY, y);
			maxX = Math.Max(maxX, x);
			maxY = Math.Max(maxY, y);
		}

		public bool containsXY(double x, double y)
		{
			return x >= minX && x <= maxX && y >= minY && y <= maxY;
		}

		public double getMinX() { return minX; }
		public double getMinY() { return minY; }
		public double getMaxX() { return maxX; }
		public double getMaxY() { return maxY; }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "[{0} {1}, {2} {3}] crs {4}", minX, minY, maxX, maxY, crs);
		}
	}

	public class Color
	{
		public int r;
		public int g;
		public int b;
		public int a;

		public static Color fromRGBA(int r, int g, int b, int a)
		{
			return new Color { r = r, g = g, b = b, a = a };
		}
	}

	public class MapObject
	{
		public static readonly Type TYPE = typeof(MapObject);

		public Color color;
		public Color fillColor;
		public Coordinate spatialPoint;
		public CoordinatePath spatialLine;
		public CoordinatePath spatialArea;
		public CoordinatePath symbolPath;
	}

	public class MeasureProperty
	{
		public string name;
		public string label;
		public string value;
		public string unit;
	}

	public class MeasureState
	{
		public AList<MapObject> mapObjects = new AList<MapObject>(MapObject.TYPE);
		public AList<MeasureProperty> properties = new AList<MeasureProperty>(typeof(MeasureProperty));
		public Coordinate spatialPoint;
		public CoordinatePath spatialLine;
		public CoordinatePath spatialArea;
	}

	// The stand-in answers at once, so the promise holds its value when it is made
	public class Promise<T>
	{
		private readonly T value;

		public Promise(T value)
		{
			this.value = value;
		}

		public T waitFor()
		{
			return value;
		}
	}

	public class Signal<T>
	{
		public delegate void SignalHandler(T value);

		public event SignalHandler SignalEvent;

		internal void fire(T value)
		{
			SignalHandler handler = SignalEvent;
			if (handler != null)
			{
				handler(value);
			}
		}
	}
}
