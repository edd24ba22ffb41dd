namespace plugin_3dm_microstation
{
	public class ButtonOverlays
	{
	  /// <summary>
	  /// Sends the selected elements to the viewer as overlays. Nothing happens until the plugin
	  /// instance exists.
	  /// </summary>
	  public static void RenvaLioOverlaysCommand(string unparsed)
	  {
		if (PluginMicrostation.INSTANCE != null)
		{
		  PluginMicrostation.INSTANCE.doAddOverlays();
		}
	  }
	}
}
