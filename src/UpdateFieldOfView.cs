namespace plugin_3dm_microstation
{

	using renvalio.mapping3d.sdk.viewer;

	using MapObject = renvalio.mapping3d.sdk.viewer.MapObject;

	using Message = com.nordenia.tool.message.Message;

	// Layer update class
	internal class UpdateFieldOfView
	{

	  private MapObjectLayer layer;
	  private PluginMicrostation viewerHost;
	  private long viewsUpdateTime;
	  private long lastRequestTime;
	  private bool isUpdating;
	  private AList<MapObject> mapObjects;

	  internal void refresh()
	  {
		 layer.refresh();
	  }

	  internal UpdateFieldOfView(MapObjectLayer layer, PluginMicrostation viewerHost)
	  {
		this.layer = layer;
		this.viewerHost = viewerHost;
		this.viewsUpdateTime = 0;
		this.lastRequestTime = 0;
		this.isUpdating = false;
		this.mapObjects = null;
	  }

	  // Called from a different thread than update()
	  internal void updatedViews()
	  {
		// Stamps the time only. Comparing it with lastRequestTime in checkForUpdates triggers the
		// rebuild.
		viewsUpdateTime = System.DateTime.Now.Ticks;
	  }

	  // Called from a timer event, so is a different thread than updatedViews()
	  internal void checkForUpdates()
	  {
		// The flag check and the flag set are separate steps, so they do not form an atomic guard.
		if (isUpdating)
		{
		  return;
		}

		// Rebuilds when a change is stamped at or after the last request. Both start at 0, so the
		// first tick always rebuilds.
		if (lastRequestTime > viewsUpdateTime)
		{
		  return;
		}

		isUpdating = true;
		lastRequestTime = System.DateTime.Now.Ticks;
		update();
		isUpdating = false;

		Message.WriteLine("UpdateFieldOfView : checkForUpdates");
	  }

	  private void update()
	  {
		try
		{
		  // Query the field-of-views from the viewer
		  mapObjects = viewerHost.getViewer().getFieldOfViews2D();

		  bool ok = layer.update(mapObjects);

		  if (!ok)
		  {
			// Something wasn't updated properly...
			updatedViews();
		  }
		}
		catch (System.Exception e)
		{
		  Message.WriteLine("Error while updating field-of-views: " + e);
		  updatedViews();
		}

	  }
	}
}
