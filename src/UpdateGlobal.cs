/*
 * Keeps the globals layer in step with the viewer using the same stamp-and-poll scheme as the
 * other updaters. updatedGlobals records a time, and the timer's checkForUpdates fetches the
 * globals and writes them into the layer whenever that stamp is not older than the last request. A
 * failed write or an exception stamps again, so the next tick retries.
 */
namespace plugin_3dm_microstation
{

	using renvalio.mapping3d.sdk.viewer;

	using MapObject = renvalio.mapping3d.sdk.viewer.MapObject;

	using Message = com.nordenia.tool.message.Message;

	// Layer update class
	internal class UpdateGlobal
	{

	  private MapObjectLayer layer;
	  private PluginMicrostation viewerHost;
	  private long updateTime;
	  private long lastRequestTime;
	  private bool isUpdating;
	  private AList<MapObject> mapObjects;

	  internal void refresh()
	  {
		 layer.refresh();
	  }

	  internal UpdateGlobal(MapObjectLayer layer, PluginMicrostation viewerHost)
	  {
		this.layer = layer;
		this.viewerHost = viewerHost;
		this.updateTime = 0;
		this.lastRequestTime = 0;
		this.isUpdating = false;
		this.mapObjects = null;
	  }

	  // Called from a different thread than update()
	  internal void updatedGlobals()
	  {
		updateTime = System.DateTime.Now.Ticks;
	  }

	  // Called from a timer event, so is a different thread than updatedGlobals()
	  internal void checkForUpdates()
	  {
		if (isUpdating)
		{
		  return;
		}

		// Strict comparison: a stamp equal to the last request still triggers a fetch.
		if (lastRequestTime > updateTime)
		{
		  return;
		}

		isUpdating = true;
		lastRequestTime = System.DateTime.Now.Ticks;
		update();
		isUpdating = false;

		Message.WriteLine("UpdateGlobal: checkForUpdates");
	  }

	  private void update()
	  {
		try
		{
		  Message.WriteLine("UpdateGlobal: Requesting Update globals");
		  // Unlike footprints, the globals are returned directly, with no bounding box or promise.
		  mapObjects = viewerHost.getViewer().getGlobals();

		  bool ok = layer.update(mapObjects);

		  if (!ok)
		  {
			// Something wasn't updated properly...
			updatedGlobals();
		  }
		}
		catch (System.Exception e)
		{
		  Message.WriteLine("UpdateGlobal: Error while updating globals: " + e);
		  updatedGlobals();
		}

	  }
	}
}
