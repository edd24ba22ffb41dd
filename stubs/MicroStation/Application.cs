// Stand-in for MicroStation (a CAD host): the application of its interop API with one design file, its
// default model, levels, colour table and one open, selected view, written from the add-in's calls.
// Nothing is rendered, and no DGN file is read or written.
namespace Bentley.Interop.MicroStationDGN
{
	using System;
	using System.Collections.Generic;

	public class Application
	{
		private readonly List<IViewUpdateEvents> viewUpdateHandlers = new List<IViewUpdateEvents>();
		private readonly List<IModelActivateEvents> modelActivateHandlers = new List<IModelActivateEvents>();

		internal Application()
		{
			ActiveDesignFile = new DesignFile(this);
			CommandState = new CommandState();
			CadInputQueue = new CadInputQueue(this);
		}

		public DesignFile ActiveDesignFile { get; private set; }
		public CommandState CommandState { get; private set; }
		public CadInputQueue CadInputQueue { get; private set; }

		public ModelReference ActiveModelReference
		{
			get { return ActiveDesignFile.DefaultModelReference; }
		}

		public bool HasActiveModelReference
		{
			get { return ActiveModelReference != null; }
		}

		// Only the geographic system EPSG:4326 is had here: its master units are degrees
		public GeographicCoordinateSystem CreateGCSFromKeyName(string keyName)
		{
			if (keyName != "EPSG:4326")
			{
				throw new NotSupportedException("The MicroStation stand-in knows no GCS '" + keyName + "'");
			}
			return new GeographicCoordinateSystem();
		}

		public Point3d Point3dFromXYZ(double x, double y, double z)
		{
			return new Point3d { X = x, Y = y, Z = z };
		}

		// The add-in passes no template element. Two vertices make a line, more a line string
		public LineElement CreateLineElement1(Element template, ref Point3d[] vertices)
		{
			LineElement line = new LineElement(vertices.Length == 2 ? MsdElementType.msdElementTypeLine : MsdElementType.msdElementTypeLineString);
			line.vertices = (Point3d[])vertices.Clone();
			return line;
		}

		// The shape is closed with its first vertex where it isn't closed yet
		public ShapeElement CreateShapeElement1(Element template, ref Point3d[] vertices, MsdFillMode fillMode)
		{
			List<Point3d> points = new List<Point3d>(vertices);
			if (!points[0].Equals(points[points.Count - 1]))
			{
				points.Add(points[0]);
			}
			ShapeElement shape = new ShapeElement { FillMode = fillMode };
			shape.vertices = points.ToArray();
			return shape;
		}

		// A full sweep makes an ellipse, a shorter one an arc
		public Element CreateEllipticalElement1(Element template, ref Ellipse3d ellipse, MsdFillMode fillMode)
		{
			bool full = Math.Abs(ellipse.Sweep) >= 2.0 * Math.PI - 1e-9;
			Element element = new Element(full ? MsdElementType.msdElementTypeEllipse : MsdElementType.msdElementTypeArc) { FillMode = fillMode };
			element.ellipse = ellipse;
			return element;
		}

		public CellElement CreateCellElement1(string name, ref Element[] elements, ref Point3d origin, bool isPointCell)
		{
			CellElement cell = new CellElement();
			cell.members = (Element[])elements.Clone();
			return cell;
		}

		public SharedCellElement CreateSharedCellElement1(string name, ref Element[] elements, ref Point3d origin)
		{
			SharedCellElement cell = new SharedCellElement();
			cell.members = (Element[])elements.Clone();
			return cell;
		}

		public ComplexShapeElement CreateComplexShapeElement1(ref Element[] elements, MsdFillMode fillMode)
		{
			ComplexShapeElement shape = new ComplexShapeElement { FillMode = fillMode };
			shape.members = (Element[])elements.Clone();
			return shape;
		}

		public void AddViewUpdateEventsHandler(IViewUpdateEvents handler)
		{
			lock (viewUpdateHandlers)
			{
				viewUpdateHandlers.Add(handler);
			}
		}

		public void RemoveViewUpdateEventsHandler(IViewUpdateEvents handler)
		{
			lock (viewUpdateHandlers)
			{
				viewUpdateHandlers.Remove(handler);
			}
		}

		internal IViewUpdateEvents[] getViewUpdateHandlers()
		{
			lock (viewUpdateHandlers)
			{
				return viewUpdateHandlers.ToArray();
			}
		}

		// The stand-in's one model never changes, so these handlers are kept but never called
		public void AddModelActivateEventsHandler(IModelActivateEvents handler)
		{
			modelActivateHandlers.Add(handler);
		}

		public void RemoveModelActivateEventsHandler(IModelActivateEvents handler)
		{
			modelActivateHandlers.Remove(handler);
		}
	}

	public class DesignFile
	{
		private readonly List<Level> levels = new List<Level>();

		internal DesignFile(Application application)
		{
			Name = "Design.dgn";
			DefaultModelReference = new ModelReference(this, "Default");
			// Master units are degrees (EPSG:4326): the view starts on the stand-in viewer's data
			View view = new View(application) { IsOpen = true, IsSelected = true };
			view.Origin = new Point3d { X = 9.99, Y = 49.995 };
			view.Extents = new Point3d { X = 0.02, Y = 0.01 };
			Views = new View[] { view };
		}

		public string Name { get; private set; }
		public ModelReference DefaultModelReference { get; private set; }
		public View[] Views { get; private set; }

		public Level[] Levels
		{
			get
			{
				lock (levels)
				{
					return levels.ToArray();
				}
			}
		}

		public Level AddNewLevel(string name)
		{
			Level level = new Level { Name = name };
			lock (levels)
			{
				levels.Add(level);
			}
			return level;
		}
	}

	public class Level
	{
		public string Name { get; internal set; }
		public int ElementColor { get; set; }
		public bool IsDisplayed { get; set; } = true;
	}

	public class ModelReference
	{
		// 216 colours of a cube whose red, green and blue go in steps of 51, then 40 greys
		private static readonly int[] colorTable = new int[256];
		private readonly List<Element> elements = new List<Element>();
		private readonly List<Element> selection = new List<Element>();

		static ModelReference()
		{
			for (int i = 0; i < 216; i++)
			{
				colorTable[i] = (i / 36 * 51 << 16) | (i / 6 % 6 * 51 << 8) | (i % 6 * 51);
			}
			for (int i = 216; i < 256; i++)
			{
				int grey = (i - 216) * 255 / 39;
				colorTable[i] = (grey << 16) | (grey << 8) | grey;
			}
		}

		internal ModelReference(DesignFile designFile, string name)
		{
			DesignFile = designFile;
			Name = name;
		}

		public string Name { get; private set; }
		public DesignFile DesignFile { get; private set; }

		// Guarded: the add-in writes the model from its timer thread while the host's thread reads it
		public void AddElement(Element element)
		{
			lock (elements)
			{
				elements.Add(element);
			}
		}

		public void RemoveElement(Element element)
		{
			lock (elements)
			{
				elements.Remove(element);
				selection.Remove(element);
			}
		}

		public Element[] GetElements()
		{
			lock (elements)
			{
				return elements.ToArray();
			}
		}

		// The user's selection
		public void SelectElement(Element element)
		{
			lock (elements)
			{
				selection.Add(element);
			}
		}

		public bool AnyElementsSelected
		{
			get { lock (elements) { return selection.Count > 0; } }
		}

		public ElementEnumerator GetSelectedElements()
		{
			lock (elements)
			{
				return new ElementEnumerator(selection.ToArray());
			}
		}

		public void UnselectAllElements()
		{
			lock (elements)
			{
				selection.Clear();
			}
		}

		// 0xRRGGBB, as System.Drawing.Color.FromArgb reads red, green and blue
		public int InternalColorToRGBColor(int colorIndex)
		{
			return colorTable[colorIndex];
		}

		// The index of the nearest colour in the table
		public int RGBColorToInternalColor(int rgb)
		{
			int best = 0;
			long bestDistance = long.MaxValue;
			for (int i = 0; i < colorTable.Length; i++)
			{
				long distance = 0;
				for (int shift = 0; shift < 24; shift += 8)
				{
					long d = ((rgb >> shift) & 255) - ((colorTable[i] >> shift) & 255);
					distance += d * d;
				}
				if (distance < bestDistance)
				{
					best = i;
					bestDistance = distance;
				}
			}
			return best;
		}

		// The stand-in's design file has no GCS
		public GeographicCoordinateSystem GetGCS(bool readFromFile)
		{
			return null;
		}

		public long MdlModelRefP()
		{
			return 1;
		}
	}

	public class View
	{
		private readonly Application application;
		// The size of the view's window in pixels; the host sets it from its window
		internal int width = 800;
		internal int height = 400;

		internal View(Application application)
		{
			this.application = application;
		}

		public bool IsOpen { get; set; }
		public bool IsSelected { get; set; }
		// In master units: Origin is the lower-left corner, Extents reach to the upper-right one
		public Point3d Origin { get; set; }
		public Point3d Extents { get; set; }

		// In pixels from the view's top-left corner, y growing downward
		public Point2d GetPixelPosition(ref Point3d point, bool inView)
		{
			return new Point2d
			{
				X = (point.X - Origin.X) / Extents.X * width,
				Y = (Origin.Y + Extents.Y - point.Y) / Extents.Y * height
			};
		}

		internal Point3d pointAtPixel(int x, int y)
		{
			return new Point3d { X = Origin.X + Extents.X * x / width, Y = Origin.Y + Extents.Y * (height - y) / height };
		}

		public void Redraw()
		{
			View[] views = { this };
			ModelReference[] models = { application.ActiveModelReference };
			IViewUpdateEvents[] handlers = application.getViewUpdateHandlers();
			foreach (IViewUpdateEvents handler in handlers)
			{
				handler.BeforeRedraw(ref views, ref models, MsdDrawingMode.msdDrawingModeNormal);
			}
			foreach (IViewUpdateEvents handler in handlers)
			{
				handler.AfterRedraw(ref views, ref models, MsdDrawingMode.msdDrawingModeNormal);
			}
		}
	}

	public class CommandState
	{
		private IPrimitiveCommandEvents current = null;

		public void StartPrimitive(IPrimitiveCommandEvents command, bool restart)
		{
			StartDefaultCommand();
			current = command;
			command.Start();
		}

		public void StartDefaultCommand()
		{
			IPrimitiveCommandEvents command = current;
			current = null;
			if (command != null)
			{
				command.Cleanup();
			}
		}

		internal void dataPoint(Point3d point, View view)
		{
			if (current != null)
			{
				current.DataPoint(ref point, view);
			}
		}
	}

	// A data point from code, as if the user clicked it in the selected view
	public class CadInputQueue
	{
		private readonly Application application;

		internal CadInputQueue(Application application)
		{
			this.application = application;
		}

		public void SendDataPoint(Point3d point)
		{
			foreach (View view in application.ActiveDesignFile.Views)
			{
				if (view.IsOpen && view.IsSelected)
				{
					application.CommandState.dataPoint(point, view);
					return;
				}
			}
		}
	}

	public class GeographicCoordinateSystem
	{
		internal GeographicCoordinateSystem()
		{
		}

		public GeoPoint3D LatLongFromMasterUnits(ref Point3d point)
		{
			return new GeoPoint3D { Longitude = point.X, Latitude = point.Y, Elevation = point.Z };
		}

		public Point3d MasterUnitsFromLatLong(ref GeoPoint3D point)
		{
			return new Point3d { X = point.Longitude, Y = point.Latitude, Z = point.Elevation };
		}
	}
}
