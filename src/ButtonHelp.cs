namespace plugin_3dm_microstation
{
	using Message = com.nordenia.tool.message.Message;

	public class ButtonHelp
	{
	  internal const string HELP_HOME = "https://help.mapping3d.example/microstation/";

	  /// <summary>
	  /// Opens the help home page in the system's web browser. A browser that can't be started is
	  /// logged.
	  /// </summary>
	  public static void RenvaLioHelpCommand(string unparsed)
	  {
		try
		{
		  // Where there is no Windows shell, the desktop's opener hands the page to the browser
		  if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
		  {
			System.Diagnostics.Process.Start("xdg-open", HELP_HOME);
		  }
		  else
		  {
			System.Diagnostics.Process.Start(HELP_HOME);
		  }
		}
		catch (System.Exception e)
		{
		  Message.WriteLine("ButtonHelp: Could not open the help pages '" + HELP_HOME + "': " + e.Message);
		}
	  }
	}
}
