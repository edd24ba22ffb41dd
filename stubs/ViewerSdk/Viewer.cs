// Stand-in for the viewer SDK's host and 3D mapping viewer, written from the add-in's calls. The real
// viewer is a separate 3D program fed by a server; neither is rebuilt. This one keeps a camera position,
// reads its recording positions (footprints) from a text file, and offers the viewer's user's own
// actions as plain public calls. Every call is logged through Message.
namespace RenvaLio.Mapping3D.SDK
{
	using com.nordenia.tool.message;
	using renvalio.mapping3d.sdk.viewer;

	public interface SDKViewerApplication3DM
	{
		string GetApplicationName();
	}

	public class SDKViewerHost
	{
		private Viewer3DM viewer = null;

		public void InitializeViewer(SDKViewerApplication3DM application, AMap<object> startup)
		{
			Message.WriteLine("SDKViewerHost: Initializing the viewer for '" + application.GetApplicationName() + "'");
			viewer = new Viewer3DM((string)startup.get(Constants.STARTUP_CRS), (string)startup.get(Constants.LOGIN_HOST), (string)startup.get(Constants.STARTUP_APP_STATE));
		}

		public void StartViewer()
		{
			Message.WriteLine("SDKViewerHost: Starting the viewer, login host '" + viewer.loginHost + "'");
			viewer.connected = true;
		}

		public bool isViewerReady()
		{
			return viewer != null && viewer.connected;
		}

		public bool hasViewerConnection()
		{
			return viewer != null && viewer.connected;
		}

		public Viewer3DM GetViewer()
		{
			return viewer;
		}
	}
}

namespace renvalio.mapping3d.sdk.viewer
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using com.nordenia.tool.message;

	public class Viewer3DM
	{
		// Metres along a degree of latitude, and of longitude at the equator
		private const double METRES_PER_DEGREE = 111319.49;

		public readonly Signal<string> onAppStateChanged = new Signal<string>();
		public readonly Signal<string> onFootprintsChanged = new Signal<string>();
		public readonly Signal<string> onFieldOfViewsChanged = new Signal<string>();
		public readonly Signal<string> onMeasureStateChanged = new Signal<string>();
		public readonly Signal<string> onGlobalsChanged = new Signal<string>();
		public readonly Signal<Bounds> onZoomToExtent = new Signal<Bounds>();
		public readonly Signal<string> onPickPositionRequested = new Signal<string>();
		public readonly Signal<string> onPickPositionCancelled = new Signal<string>();

		internal readonly string loginHost;
		internal bool connected = false;
		private readonly string crs;
		private Coordinate camera = null;
		private Coordinate pickPosition = null;
		private MeasureState measureState = null;
		private readonly List<MapObject> overlays = new List<MapObject>();

		internal Viewer3DM(string crs, string loginHost, string appState)
		{
			this.crs = crs;
			this.loginHost = loginHost;
			Message.WriteLine("Viewer3DM: Created with CRS " + crs + " and app state '" + appState + "'");
			// The app state of this stand-in is "camera=x,y,z"
			if (appState != null && appState.StartsWith("camera="))
			{
				string[] xyz = appState.Substring(7).Split(',');
				camera = new Coordinate(crs, parse(xyz[0]), parse(xyz[1]), parse(xyz[2]), true);
			}
		}

		private static double parse(string text)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		public void setFocusPosition(Coordinate position)
		{
			Message.WriteLine("Viewer3DM: setFocusPosition " + position.x + " " + position.y);
			camera = new Coordinate(crs, position.x, position.y, position.z, true);
			onAppStateChanged.fire(string.Format(CultureInfo.InvariantCulture, "camera={0},{1},{2}", camera.x, camera.y, camera.z));
			onFieldOfViewsChanged.fire("");
			onGlobalsChanged.fire("");
		}

		public void setPickPosition(Coordinate position)
		{
			Message.WriteLine("Viewer3DM: setPickPosition " + position.x + " " + position.y);
			pickPosition = position;
		}

		public Coordinate getPickPosition()
		{
			return pickPosition;
		}

		// The recording positions of the viewer's data: "x y" a line, in the file that VIEWER_FOOTPRINTS
		// names, else in footprints.txt beside this assembly
		private static List<Coordinate> readFootprints()
		{
			string file = Environment.GetEnvironmentVariable("VIEWER_FOOTPRINTS");
			if (string.IsNullOrEmpty(file))
			{
				file = Path.Combine(Path.GetDirectoryName(typeof(Viewer3DM).Assembly.Location), "footprints.txt");
			}
			List<Coordinate> positions = new List<Coordinate>();
			foreach (string line in File.ReadAllLines(file))
			{
				string[] xy = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (xy.Length >= 2)
				{
					positions.Add(new Coordinate(Constants.CRS_WGS84, parse(xy[0]), parse(xy[1]), 0.0, false));
				}
			}
			return positions;
		}

		public Promise<AList<MapObject>> getFootprints2D(Bounds bounds, double scale)
		{
			AList<MapObject> footprints = new AList<MapObject>(MapObject.TYPE);
			foreach (Coordinate position in readFootprints())
			{
				if (bounds.containsXY(position.x, position.y))
				{
					footprints.add(new MapObject { spatialPoint = position, color = Color.fromRGBA(255, 0, 0, 255) });
				}
			}
			Message.WriteLine("Viewer3DM: getFootprints2D " + bounds + " scale " + scale + ": " + footprints.size() + " footprints");
			return new Promise<AList<MapObject>>(footprints);
		}

		// The camera's field of view: a triangle of about 55 by 65 metres ahead of it, to the north
		public AList<MapObject> getFieldOfViews2D()
		{
			AList<MapObject> views = new AList<MapObject>(MapObject.TYPE);
			if (camera != null)
			{
				double dx = 25.0 / (METRES_PER_DEGREE * Math.Cos(camera.y * Math.PI / 180.0));
				double dy = 60.0 / METRES_PER_DEGREE;
				CoordinatePart part = new CoordinatePart { crs = crs };
				part.points.add(new Coordinate(crs, camera.x, camera.y, 0.0, false));
				part.points.add(new Coordinate(crs, camera.x - dx, camera.y + dy, 0.0, false));
				part.points.add(new Coordinate(crs, camera.x + dx, camera.y + dy, 0.0, false));
				CoordinatePath area = new CoordinatePath { crs = crs };
				area.parts.add(part);
				views.add(new MapObject { spatialArea = area, color = Color.fromRGBA(0, 0, 255, 255), fillColor = Color.fromRGBA(0, 0, 255, 64) });
			}
			Message.WriteLine("Viewer3DM: getFieldOfViews2D: " + views.size() + " views");
			return views;
		}

		public AList<MapObject> getGlobals()
		{
			AList<MapObject> globals = new AList<MapObject>(MapObject.TYPE);
			if (camera != null)
			{
				globals.add(new MapObject { spatialPoint = camera, color = Color.fromRGBA(255, 255, 0, 255) });
			}
			Message.WriteLine("Viewer3DM: getGlobals: " + globals.size() + " globals");
			return globals;
		}

		public MeasureState getMeasureState()
		{
			Message.WriteLine("Viewer3DM: getMeasureState");
			return measureState;
		}

		public void addOverlayObjects(AList<MapObject> objects)
		{
			Message.WriteLine("Viewer3DM: addOverlayObjects " + objects.size());
			lock (overlays)
			{
				overlays.AddRange(objects.toArray());
			}
		}

		public void clearOverlayObjects()
		{
			Message.WriteLine("Viewer3DM: clearOverlayObjects");
			lock (overlays)
			{
				overlays.Clear();
			}
		}

		public MapObject[] getOverlayObjects()
		{
			lock (overlays)
			{
				return overlays.ToArray();
			}
		}

		//
		// The viewer's user's own actions
		//

		// One point measures a point, several a line, several closed an area
		public void measure(bool closed, params Coordinate[] points)
		{
			Message.WriteLine("Viewer3DM: measure " + points.Length + " points" + (closed ? ", closed" : ""));
			MeasureState state = new MeasureState();
			MapObject mapObject = new MapObject { color = Color.fromRGBA(0, 255, 0, 255) };
			if (points.Length == 1)
			{
				state.spatialPoint = mapObject.spatialPoint = points[0];
			}
			else
			{
				CoordinatePart part = new CoordinatePart { crs = crs };
				double length = 0.0;
				double area = 0.0;
				// Local metres, east and north of the first point
				double scaleX = METRES_PER_DEGREE * Math.Cos(points[0].y * Math.PI / 180.0);
				for (int i = 0; i < points.Length; i++)
				{
					part.points.add(points[i]);
					Coordinate p = points[i];
					Coordinate q = points[(i + 1) % points.Length];
					double px = (p.x - points[0].x) * scaleX, py = (p.y - points[0].y) * METRES_PER_DEGREE;
					double qx = (q.x - points[0].x) * scaleX, qy = (q.y - points[0].y) * METRES_PER_DEGREE;
					if (closed || i < points.Length - 1)
					{
						length += Math.Sqrt((qx - px) * (qx - px) + (qy - py) * (qy - py));
					}
					area += (px * qy - qx * py) / 2.0;
				}
				CoordinatePath path = new CoordinatePath { crs = crs };
				path.parts.add(part);
				state.properties.add(new MeasureProperty { name = "length", label = "Length", value = length.ToString("0.000", CultureInfo.InvariantCulture), unit = "m" });
				if (closed)
				{
					state.spatialArea = mapObject.spatialArea = path;
					mapObject.fillColor = Color.fromRGBA(0, 255, 0, 128);
					state.properties.add(new MeasureProperty { name = "area", label = "Area", value = Math.Abs(area).ToString("0.000", CultureInfo.InvariantCulture), unit = "m2" });
				}
				else
				{
					state.spatialLine = mapObject.spatialLine = path;
				}
			}
			state.mapObjects.add(mapObject);
			measureState = state;
			onMeasureStateChanged.fire("");
		}

		public void clearMeasurement()
		{
			Message.WriteLine("Viewer3DM: clearMeasurement");
			measureState = null;
			onMeasureStateChanged.fire("");
		}

		public void requestPickPosition()
		{
			Message.WriteLine("Viewer3DM: requestPickPosition");
			onPickPositionRequested.fire("");
		}

		public void cancelPickPosition()
		{
			Message.WriteLine("Viewer3DM: cancelPickPosition");
			onPickPositionCancelled.fire("");
		}

		// Zooms the host to the extent of the viewer's data
		public void zoomToData()
		{
			Bounds bounds = new Bounds(crs);
			foreach (Coordinate position in readFootprints())
			{
				bounds.addXY(position.x, position.y);
			}
			Message.WriteLine("Viewer3DM: zoomToData " + bounds);
			onZoomToExtent.fire(bounds);
		}

		// The connection is gone until the host starts the viewer again
		public void close()
		{
			Message.WriteLine("Viewer3DM: close");
			connected = false;
		}
	}
}
