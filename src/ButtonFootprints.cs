namespace plugin_3dm_microstation
{
	using plugin_3dm_microstation.CUI;

	public class ButtonFootprints
	{
	  // The layers are shown when the viewer opens
	  private static bool footprintsVisible = true;

	  /// <summary>
	  /// Shows or hides the layers. Nothing happens until the plugin instance exists.
	  /// </summary>
	  public static void RenvaLioFootprintsCommand(string unparsed)
	  {
		if (PluginMicrostation.INSTANCE != null)
		{
		  footprintsVisible = !footprintsVisible;
		  PluginMicrostation.INSTANCE.doShowFootprints(footprintsVisible);
		  ToolbarManager.SetToolbarActive(footprintsVisible);
		}
	  }
	}
}
