/*
 * Keeps the footprint layer matching the area visible in MicroStation. updatedMapCanvas stamps a
 * time. On each timer tick, checkForUpdates runs update only when that stamp is not older than the
 * last request. update takes the origin and extents of the first view that is both open and
 * selected, transforms the four corners into the viewer CRS, and waits for the viewer's footprints
 * in that box at document scale. It then writes them into the layer. A failed write or an
 * exception stamps again, so the next tick retries.
 */
namespace plugin_3dm_microstation
{

	using Bentley.MstnPlatformNET.InteropServices;

	using renvalio.mapping3d.sdk.viewer;

	using Bounds = renvalio.mapping3d.sdk.viewer.Bounds;

	using MapObject = renvalio.mapping3d.sdk.viewer.MapObject;

	using Message = com.nordenia.tool.message.Message;

	// Layer update class
	internal class UpdateFootprint
	{

	  private MapObjectLayer layer;
	  private PluginMicrostation viewerHost;
	  /// <summary>
	  /// Both times are DateTime ticks. A request is due while lastRequestTime is not greater than
	  /// mapCanvasUpdateTime.
	  /// </summary>
	  private long mapCanvasUpdateTime;
	  private long lastRequestTime;
	  private bool isUpdating;
	  private AList<MapObject> mapObjects;

	  internal void refresh()
	  {
		 layer.refresh();
	  }

	  internal UpdateFootprint(MapObjectLayer layer, PluginMicrostation viewerHost)
	  {
		this.layer = layer;
		this.viewerHost = viewerHost;
		this.mapCanvasUpdateTime = 0;
		this.lastRequestTime = 0;
		this.isUpdating = false;
		this.mapObjects = null;
	  }

	  // Called from a different thread than update()
	  internal void updatedMapCanvas()
	  {
		mapCanvasUpdateTime = System.DateTime.Now.Ticks;
	  }

	  // Called from a timer event, so is a different thread than updatedMapCanvas()
	  internal void checkForUpdates()
	  {
		if (isUpdating)
		{
		  return;
		}

		// Example: stamped at 100 with the last request at 90, it runs and sets the request time
		// to, say, 120. Later ticks skip because 120 > 100 until a new stamp arrives. Equal values
		// still run.
		if (lastRequestTime > mapCanvasUpdateTime)
		{
		  return;
		}

		// The flag prevents a second run from starting while an earlier update is still in
		// progress.
		isUpdating = true;
		lastRequestTime = System.DateTime.Now.Ticks;
		update();
		isUpdating = false;

		Message.WriteLine("UpdateFootprint: checkForUpdates");
	  }

	  private void update()
	  {
		try
		{
			// Query the viewer bounding box
			Bentley.Interop.MicroStationDGN.Point3d viewOrigin = new Bentley.Interop.MicroStationDGN.Point3d();
			viewOrigin.X = 0.0;
			viewOrigin.Y = 0.0;
			viewOrigin.Z = 0.0;

			Bentley.Interop.MicroStationDGN.Point3d viewExtents = new Bentley.Interop.MicroStationDGN.Point3d();
			viewExtents.X = 0.0;
			viewExtents.Y = 0.0;
			viewExtents.Z = 0.0;

			foreach (Bentley.Interop.MicroStationDGN.View view in Utilities.ComApp.ActiveDesignFile.Views)
			{
				if (view.IsOpen)
				{
					if (view.IsSelected)
					{
						viewOrigin = view.Origin;
						viewExtents = view.Extents;
						break;
					}
				}
			}

			Bentley.Interop.MicroStationDGN.ModelReference dgnRef = Utilities.ComApp.ActiveDesignFile.DefaultModelReference;

			Bentley.Properties.PropertyManager.MasterUnitsToMeters(viewOrigin.Y, Bentley.DgnPlatformNET.DgnModelRef.GetModelRef((System.IntPtr)dgnRef.MdlModelRefP()));
			double minY = viewOrigin.Y;
			// Corners are origin plus extents. For example, origin X 1000 with extents X 250 gives
			// X from 1000 to 1250.
			double maxY = viewOrigin.Y + viewExtents.Y;
			double minX = viewOrigin.X;
			double maxX = viewOrigin.X + viewExtents.X;
			double scale = MapObjects.GetDocumentScale();

			// Transform viewer bbox to viewer coordinates
			renvalio.mapping3d.sdk.viewer.Coordinate v1 = MapObjects.TransformPointToViewer(new Bentley.Interop.MicroStationDGN.Point3d { X = minX, Y = minY, Z = 0.0 });
			renvalio.mapping3d.sdk.viewer.Coordinate v2 = MapObjects.TransformPointToViewer(new Bentley.Interop.MicroStationDGN.Point3d { X = maxX, Y = minY, Z = 0.0 });
			renvalio.mapping3d.sdk.viewer.Coordinate v3 = MapObjects.TransformPointToViewer(new Bentley.Interop.MicroStationDGN.Point3d { X = minX, Y = maxY, Z = 0.0 });
			renvalio.mapping3d.sdk.viewer.Coordinate v4 = MapObjects.TransformPointToViewer(new Bentley.Interop.MicroStationDGN.Point3d { X = maxX, Y = maxY, Z = 0.0 });

			Bounds bbox = new Bounds("" + MapObjects.VIEWER_CRS_CODE);
			bbox.addXY(v1.x, v1.y);
			bbox.addXY(v2.x, v2.y);
			bbox.addXY(v3.x, v3.y);
			bbox.addXY(v4.x, v4.y);

			Message.WriteLine("UpdateFootprint: Requesting streaming footprints: bbox " + bbox + " scale " + scale);
			renvalio.mapping3d.sdk.viewer.Promise<AList<MapObject>> p = viewerHost.getViewer().getFootprints2D(bbox, scale);

			// Wait for the viewer to reply...
			mapObjects = p.waitFor();

			// Update the MicroStation design file
			bool ok = layer.update(mapObjects);

			if (!ok)
			{
			  // Something wasn't updated properly...
			  updatedMapCanvas();
			}
		}
		catch (System.Exception e)
		{
		  Message.WriteLine("UpdateFootprint: Error while updating footprints: " + e);
		  updatedMapCanvas();
		}

	  }
	}
}
