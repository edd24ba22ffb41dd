/*
 * Mirrors the viewer's current measurement into the measurement layer and can store it in the
 * design file. The timer's checkForUpdates fetches the measure state when updatedMeasurement has
 * stamped a time not older than the last request, keeps it, and writes its map objects into the
 * layer. doSaveMeasurement later uses that kept state, logging its properties and inserting an
 * area, line or point geometry.
 */
namespace plugin_3dm_microstation
{

	using Message = com.nordenia.tool.message.Message;

	using renvalio.mapping3d.sdk.viewer;

	using MapObject = renvalio.mapping3d.sdk.viewer.MapObject;
	using MeasureProperty = renvalio.mapping3d.sdk.viewer.MeasureProperty;

	using MeasureState = renvalio.mapping3d.sdk.viewer.MeasureState;

	// Layer update class
	internal class UpdateMeasurement
	{

	  private MapObjectLayer layer;
	  private PluginMicrostation viewerHost;
	  private long updateTime;
	  private long lastRequestTime;
	  private bool isUpdating;
	  /// <summary>
	  /// Last state fetched by update. doSaveMeasurement reads it, so it only sees what the most
	  /// recent tick fetched.
	  /// </summary>
	  private MeasureState measureState;
	  private AList<MapObject> mapObjects;

	  internal void refresh()
	  {
		 layer.refresh();
	  }

	  internal UpdateMeasurement(MapObjectLayer layer, PluginMicrostation viewerHost)
	  {
		this.layer = layer;
		this.viewerHost = viewerHost;
		this.updateTime = 0;
		this.lastRequestTime = 0;
		this.isUpdating = false;
		this.measureState = null;
		this.mapObjects = null;
	  }

	  // Called from a different thread than update()
	  internal void updatedMeasurement()
	  {
		updateTime = System.DateTime.Now.Ticks;
	  }

	  // Called from a timer event, so is a different thread than updatedMeasurement()
	  internal void checkForUpdates()
	  {
		if (isUpdating)
		{
		  return;
		}

		if (lastRequestTime > updateTime)
		{
		  return;
		}

		isUpdating = true;
		lastRequestTime = System.DateTime.Now.Ticks;
		update();
		isUpdating = false;

		Message.WriteLine("UpdateMeasurement: checkForUpdates");
	  }

	  private void update()
	  {
		try
		{
		  Message.WriteLine("UpdateMeasurement: Requesting Update measurement");
		  measureState = viewerHost.getViewer().getMeasureState();

		  // Without a state the layer is updated with a null list.
		  if (measureState != null)
		  {
			mapObjects = measureState.mapObjects;
		  }
		  else
		  {
			mapObjects = null;
		  }

		  bool ok = layer.update(mapObjects);

		  if (!ok)
		  {
			// Something wasn't updated properly...
			updatedMeasurement();
		  }
		}
		catch (System.Exception e)
		{
		  Message.WriteLine("UpdateMeasurement: Error while updating measurement: " + e);
		  updatedMeasurement();
		}

	  }

	  /// <summary>
	  /// Does nothing if no state has been fetched yet. Otherwise it logs every non-null property
	  /// field and inserts geometry from the first map object.
	  /// </summary>
	  internal void doSaveMeasurement()
	  {
		Message.WriteLine("UpdateMeasurement: Adding the measurement to the current layer");

		if (measureState == null)
		{
		  Message.WriteLine("UpdateMeasurement: There is no current measurement");
		  return;
		}

		// Unwrap measurement attributes
		if (measureState.properties != null)
		{
		  Message.WriteLine("UpdateMeasurement: The properties of the measurement are:");

		  for (int i = 0; i < measureState.properties.size(); i++)
		  {
			MeasureProperty measurement = measureState.properties.get(i);

			if (measurement.name != null)
			{
			  Message.WriteLine(">name: '" + measurement.name + "'");
			}
			if (measurement.label != null)
			{
			  Message.WriteLine(">label: '" + measurement.label + "'");
			}
			if (measurement.value != null)
			{
			  Message.WriteLine(">value: '" + measurement.value + "'");
			}
			if (measurement.unit != null)
			{
			  Message.WriteLine(">unit: '" + measurement.unit + "'");
			}
		  }
		}

		// Create a polygon, polyline or point based on the measurement type
		if (measureState.spatialArea != null)
		{
		  // The checks run in the order area, line, point, so only the first non-null kind is
		  // inserted.
		  Message.WriteLine("UpdateMeasurement: Creating an area geometry");
		  MapObjects.InsertArea(measureState.mapObjects.get(0).spatialArea);

		}
		else if (measureState.spatialLine != null)
		{
		  Message.WriteLine("UpdateMeasurement: Creating a line geometry");
		  // The line is always inserted as an open polyline.
		  bool isClosed = false;
		  MapObjects.InsertLine(measureState.mapObjects.get(0).spatialLine, isClosed);

		}
		else if (measureState.spatialPoint != null)
		{
		  Message.WriteLine("UpdateMeasurement: Creating a point geometry");
		  MapObjects.InsertPoint(measureState.mapObjects.get(0).spatialPoint);
		}
		else
		{
		  Message.WriteLine("UpdateMeasurement: The current layer geometry is neither point, line or polygon");
		}
	  }
	}
}
