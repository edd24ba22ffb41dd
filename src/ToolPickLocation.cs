/*
 * Lets the user click a point in MicroStation and sends it to the viewer. A primitive command's
 * DataPoint event passes the point to the single, lazily created instance. That instance ends the
 * command, converts the point to viewer coordinates and sets it as either the pick position or the
 * focus position, depending on pickPositionMode.
 */
namespace plugin_3dm_microstation
{
	using Bentley.MstnPlatformNET.InteropServices;

	using Viewer3DM = renvalio.mapping3d.sdk.viewer.Viewer3DM;

	public class ToolPickLocation
	{
	  /// <summary>
	  /// Event sink for the MicroStation primitive command. Only DataPoint does work, and the other
	  /// callbacks are empty.
	  /// </summary>
	  private class GetPoint : Bentley.Interop.MicroStationDGN.IPrimitiveCommandEvents
	  {
		public delegate void PointGotEvent(Bentley.Interop.MicroStationDGN.Point3d Point);

		public event PointGotEvent OnPointGot;

		public void DataPoint(ref Bentley.Interop.MicroStationDGN.Point3d Point, Bentley.Interop.MicroStationDGN.View View)
		{
		  if (this.OnPointGot != null)
		  {
			this.OnPointGot(Point);
		  }
		}

		public void Keyin(string Keyin)
		{
		}

		public void Reset()
		{
		}

		public void Cleanup()
		{

		}

		public void Dynamics(ref Bentley.Interop.MicroStationDGN.Point3d Point, Bentley.Interop.MicroStationDGN.View View, Bentley.Interop.MicroStationDGN.MsdDrawingMode DrawMode)
		{
		}

		public void Start()
		{
		}
	  }

	  internal bool pickPositionMode = false;

	  /// <summary>
	  /// Created once and reused, so OnPointGot is attached to it only once however often the
	  /// command starts.
	  /// </summary>
	  private static GetPoint gp = null;

	  internal static ToolPickLocation pINSTANCE;
	  internal static ToolPickLocation INSTANCE
	  {
		  get
		  {
			if (pINSTANCE == null)
			{
				// The private constructor stores itself in pINSTANCE, so this expression alone
				// fills the field.
				new ToolPickLocation();
			}
			return pINSTANCE;
		  }
	  }

	  private ToolPickLocation()
	  {
		pINSTANCE = this;
	  }


	  public static void RenvaLioPickLocationCommand(string unparsed)
	  {
		// WARNING: Static methods can't access the non-static members!!!
		if (PluginMicrostation.INSTANCE != null)
		{
		  // Initialize event reactor
		  if (gp == null)
		  {
			gp = new GetPoint();
			gp.OnPointGot += new GetPoint.PointGotEvent(OnPointGot);
		  }
		  // Runs only while the plugin instance is set.
		  Utilities.ComApp.CommandState.StartPrimitive(gp, false);
		}
	  }

	  internal void RenvaLioPickLocationCommand(bool pickMode)
	  {
		pickPositionMode = pickMode;
		RenvaLioPickLocationCommand("");
	  }

	  private static void OnPointGot(Bentley.Interop.MicroStationDGN.Point3d Point)
	  {
		// WARNING: Static methods can't access the non-static members!!!
		INSTANCE.sendPointToViewer(Point);
	  }

	  private void sendPointToViewer(Bentley.Interop.MicroStationDGN.Point3d Point)
	  {
		  // Returns MicroStation to its default command, so each started primitive delivers one
		  // point.
		  Utilities.ComApp.CommandState.StartDefaultCommand();

		  // Transform point to viewer coordinates
		  renvalio.mapping3d.sdk.viewer.Coordinate C = MapObjects.TransformPointToViewer(Point);

		  Viewer3DM viewer = PluginMicrostation.INSTANCE.getViewer();
		  if (pickPositionMode)
		  {
			viewer.setPickPosition(C);
		  }
		  else
		  {
			viewer.setFocusPosition(C);

		  }
		  // Resetting the mode makes later clicks from the string-based command go to the focus
		  // position.
		  pickPositionMode = false;
	  }

	}

}
