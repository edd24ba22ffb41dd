namespace plugin_3dm_microstation
{
	using plugin_3dm_microstation.CUI;

	using Message = com.nordenia.tool.message.Message;

	public class ButtonPlugin
	{
	  /// <summary>
	  /// The power button: opens the viewer, or restarts it once the plugin exists. The string
	  /// argument is not used.
	  /// </summary>
	  public static void RenvaLioPluginCommand(string unparsed)
	  {
		if (PluginMicrostation.INSTANCE != null)
		{
		  PluginMicrostation.INSTANCE.restart();
		  return;
		}

		PluginMicrostation plugin = new PluginMicrostation();
		if (!plugin.isPluginInitialised())
		{
		  Message.WriteLine("ButtonPlugin: The plugin could not be initialised");
		  return;
		}

		PluginMicrostation.INSTANCE = plugin;
		ToolbarManager.SetToolbarActive(true);
		if (!ViewChangeHandler.HandlersInstalled)
		{
		  ViewChangeHandler.InstallHandlers();
		}
	  }
	}
}
