/*
 * Zooms the host's selected view to a box given in the viewer's CRS. Both corners are turned into
 * host points; the lower-left corner becomes the view's origin and the difference between the
 * corners becomes its extents. Only the first view that is both open and selected is changed and
 * redrawn.
 */
namespace plugin_3dm_microstation
{

	using Bentley.Interop.MicroStationDGN;
	using Bentley.MstnPlatformNET.InteropServices;

	using Bounds = renvalio.mapping3d.sdk.viewer.Bounds;
	using Coordinate = renvalio.mapping3d.sdk.viewer.Coordinate;

	public partial class PluginMicrostation
	{
	  private void zoomToExtent(Bounds bounds)
	  {
		// MicroStation specific
		if (Utilities.ComApp.HasActiveModelReference == false)
		{
		  return;
		}

		string crs = MapObjects.VIEWER_CRS_CODE.ToString();
		Point3d lowerLeft = MapObjects.TransformPointToHost(new Coordinate(crs, bounds.getMinX(), bounds.getMinY(), 0.0, false));
		Point3d upperRight = MapObjects.TransformPointToHost(new Coordinate(crs, bounds.getMaxX(), bounds.getMaxY(), 0.0, false));

		foreach (View view in Utilities.ComApp.ActiveDesignFile.Views)
		{
		  if (view.IsOpen && view.IsSelected)
		  {
			view.Origin = lowerLeft;
			// Corners (9.99, 49.996) and (10.03, 50.012) give extents of 0.04 by 0.016.
			view.Extents = Utilities.ComApp.Point3dFromXYZ(upperRight.X - lowerLeft.X, upperRight.Y - lowerLeft.Y, upperRight.Z - lowerLeft.Z);
			view.Redraw();
			break;
		  }
		}
	  }
	}
}
