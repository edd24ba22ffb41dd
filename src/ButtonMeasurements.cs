namespace plugin_3dm_microstation
{
	public class ButtonMeasurements
	{
	  /// <summary>
	  /// Adds the viewer's current measurement to the design file. Nothing happens until the plugin
	  /// instance exists.
	  /// </summary>
	  public static void RenvaLioMeasurementsCommand(string unparsed)
	  {
		if (PluginMicrostation.INSTANCE != null)
		{
		  PluginMicrostation.INSTANCE.doSaveMeasurement();
		}
	  }
	}
}
