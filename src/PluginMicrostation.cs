/*
 * Hosts the 3D mapping viewer inside MicroStation and mirrors its data into four map layers. The
 * constructor opens a log file, resolves the host coordinate system, starts the viewer with any
 * saved application state, subscribes to viewer signals, then builds one layer and one updater per
 * data kind and starts a 250 ms timer. Viewer signals only timestamp an updater. The static timer
 * handler doRefresh then calls every updater's checkForUpdates, which pulls fresh data and writes
 * it into its layer. Application state is saved to a UTF-8 file on every change and read back at
 * the next start.
 */
namespace plugin_3dm_microstation
{

	using Bentley.MstnPlatformNET.InteropServices;


	using Viewer3DM = renvalio.mapping3d.sdk.viewer.Viewer3DM;

	using Message = com.nordenia.tool.message.Message;

	/// <summary>
	/// Plugin for Microstation
	/// </summary>
	public partial class PluginMicrostation : RenvaLio.Mapping3D.SDK.SDKViewerApplication3DM
	{
	  /// <summary>
	  /// Static handlers such as doRefresh and the pick-location command reach the plugin through
	  /// this field, and they do nothing while it is null.
	  /// </summary>
	  internal static PluginMicrostation INSTANCE = null;

	  /// <summary>
	  /// Set only by the last statement of the constructor, so any exception during setup leaves it
	  /// false.
	  /// </summary>
	  private bool PluginInitialised = false;
	  private RenvaLio.Mapping3D.SDK.SDKViewerHost viewerHost = null;

	  /// <summary>
	  /// Each layer is handed to exactly one updater below, and that updater writes the layer's
	  /// content.
	  /// </summary>
	  private MapObjectLayer footprintLayer = null;
	  private MapObjectLayer fieldOfViewLayer = null;
	  private MapObjectLayer measureLayer = null;
	  private MapObjectLayer globalLayer = null;

	  private UpdateFootprint footprintUpdater = null;
	  private UpdateFieldOfView fieldOfViewUpdater = null;
	  private UpdateMeasurement measurementUpdater = null;
	  private UpdateGlobal globalUpdater = null;

	  /// <summary>
	  /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so doRefresh and the
	  /// updaters run off the thread that receives viewer signals.
	  /// </summary>
	  private System.Timers.Timer refreshTimer = null;

	  /// <summary>
	  /// Static so that doRefresh can read it; it makes the first ready tick switch all four layers
	  /// visible only once.
	  /// </summary>
	  internal static bool layersInitiated = false;

	  public PluginMicrostation()
	  {
		  try
		  {
			  // Create the folder for storing things in the RenvaLio AppData folder
			  string folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "RenvaLio");
			  if (!System.IO.Directory.Exists(folder))
			  {
				System.IO.Directory.CreateDirectory(folder);
			  }

			  // If RenvaLio logging is not already set on by the SDK, then log to the RenvaLio AppData folder
			  string logFileName = System.IO.Path.Combine(folder, "microstation_3dmc_log.txt");
			  // An existing log writer is kept. Otherwise a new StreamWriter on this path
			  // overwrites the previous run's log.
			  if (Message.getLogFile() == null)
			  {
				Message.setLogFile(new System.IO.StreamWriter(logFileName));
			  }

			  Message.WriteLine("PluginMicroStation: Creating Microstation plugin");
			  Message.WriteLine("PluginMicroStation: Logging to file '" + logFileName + "'");
			  Message.WriteLine("PluginMicroStation: Start time " + System.DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"));
			  Message.WriteLine("PluginMicroStation: Machine name is '" + System.Environment.MachineName + "'");

			  // Get the host GCS
			  setHostGCS();

			  // Create the EPSG code string
			  MapObjects.VIEWER_CRS = Utilities.ComApp.CreateGCSFromKeyName("EPSG:" + MapObjects.VIEWER_CRS_CODE);

			  // The host must exist before InitializeViewer, and getViewer() below only works
			  // through it.
			  viewerHost = new RenvaLio.Mapping3D.SDK.SDKViewerHost();

			  // Startup options for the viewer: the saved state only when the file had content,
			  // plus the CRS and login host.
			  renvalio.mapping3d.sdk.viewer.AMap<object> withState = new renvalio.mapping3d.sdk.viewer.AMap<object>(renvalio.mapping3d.sdk.viewer.Collections.TYPE_OBJECT);
			  //
			  // Read the application start state
			  //
			  string startStateString = readApplicationStateFile();
			  if (startStateString != null)
			  {
				withState.set(renvalio.mapping3d.sdk.viewer.Constants.STARTUP_APP_STATE, startStateString);
			  }
			  withState.set(renvalio.mapping3d.sdk.viewer.Constants.STARTUP_CRS, MapObjects.CRS);

			  withState.set(renvalio.mapping3d.sdk.viewer.Constants.LOGIN_HOST, "demo.mapping3d.example");

			  Message.WriteLine("PluginMicroStation: Initializing viewer");
			  // Initialization comes before the handlers are attached, and the viewer is started
			  // only after all of them are attached.
			  viewerHost.InitializeViewer(this, withState);
			  Message.WriteLine("PluginMicroStation: Initialized viewer");

			  //
			  // Setup the notifications
			  //

			  // Application state
			  getViewer().onAppStateChanged.SignalEvent += OnAppStateChanged;

			  // 3D Mapping Footprint layer
			  getViewer().onFootprintsChanged.SignalEvent += OnFootprintsChanged;

			  // 3D Mapping Field-of-views layer
			  getViewer().onFieldOfViewsChanged.SignalEvent += OnFieldOfViewsChanged;

			  // 3D Mapping Measurements layer
			  getViewer().onMeasureStateChanged.SignalEvent += OnMeasureStateChanged;

			  // 3D Mapping globals layer
			  getViewer().onGlobalsChanged.SignalEvent += OnGlobalsChanged;

			  // Location navigation
			  getViewer().onZoomToExtent.SignalEvent += OnZoomToExtent;
			  // A pick request starts the MicroStation point tool, while a cancellation is only
			  // logged.
			  getViewer().onPickPositionRequested.SignalEvent += OnPickPositionRequested;
			  getViewer().onPickPositionCancelled.SignalEvent += OnPickPositionCancelled;

			  Message.WriteLine("PluginMicroStation: Starting viewer");
			  viewerHost.StartViewer();

			  Message.WriteLine("PluginMicroStation: Started viewer");

			  // Create layers
			  Message.WriteLine("PluginMicroStation: Creating map layers");
			  // These exact names are also compared in refreshMapCanvas, so renaming a layer here
			  // changes which layers get refreshed.
			  footprintLayer = new MapObjectLayer("3D Mapping Footprints", this);
			  fieldOfViewLayer = new MapObjectLayer("3D Mapping Field of Views", this);
			  measureLayer = new MapObjectLayer("3D Mapping Measurements", this);
			  globalLayer = new MapObjectLayer("3D Mapping Globals", this);

			  // Create updaters
			  Message.WriteLine("PluginMicroStation: Creating map updaters");
			  // Each updater gets its own layer plus this plugin, through which it reaches the
			  // viewer.
			  footprintUpdater = new UpdateFootprint(footprintLayer, this);
			  fieldOfViewUpdater = new UpdateFieldOfView(fieldOfViewLayer, this);
			  measurementUpdater = new UpdateMeasurement(measureLayer, this);
			  globalUpdater = new UpdateGlobal(globalLayer, this);

			  Message.WriteLine("PluginMicroStation: Creating timer");
			  // Fires every 250 ms. AutoReset keeps it repeating until Close stops it.
			  refreshTimer = new System.Timers.Timer(250);
			  refreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(doRefresh);
			  refreshTimer.AutoReset = true;
			  refreshTimer.Enabled = true;

			  Message.WriteLine("PluginMicroStation: Created Microstation plugin");
			  PluginInitialised = true;

		  }
		  catch (System.Exception e)
		  {
		    // The exception is logged and swallowed, so fields after the failing step stay null
		    // and isPluginInitialised reports false.
		    Message.WriteLine("PluginMicroStation: Exception while creating Microstation plugin: " + e);
		  }

	  }

	  public bool isPluginInitialised()
	  {
		return PluginInitialised;
	  }

	  /// <summary>
	  /// Returns the active model reference. setHostGCS reads its coordinate system.
	  /// </summary>
	  internal Bentley.Interop.MicroStationDGN.ModelReference getDocument()
	  {
		return Utilities.ComApp.ActiveModelReference;
	  }

	  // Get the host GCS
	  internal void setHostGCS()
	  {
		Bentley.Interop.MicroStationDGN.ModelReference document = getDocument();

		Bentley.Interop.MicroStationDGN.GeographicCoordinateSystem gcs = document.GetGCS(true);

		// Uses the model's own coordinate system when it has one. Otherwise the host falls back to
		// the viewer's EPSG code, so no transformation between the two is needed.
		if (gcs != null)
		{
		  MapObjects.HOST_CRS = gcs;
		}
		else
		{
		  MapObjects.HOST_CRS = Utilities.ComApp.CreateGCSFromKeyName("EPSG:" + MapObjects.VIEWER_CRS_CODE);
		  Message.WriteLine("PluginMicroStation: DGN without a GCS, using 4326, same as the viewer");
		}
	  }

	  /// <summary>
	  /// Only the timer is stopped, so no further refresh ticks run. The viewer and layers are left
	  /// as they are.
	  /// </summary>
	  public void Close()
	  {
		refreshTimer.Stop();

	  }

	  /// <summary>
	  /// Explicit interface implementation, so it can only be called through the SDK interface
	  /// type.
	  /// </summary>
	  string RenvaLio.Mapping3D.SDK.SDKViewerApplication3DM.GetApplicationName()
	  {
		return "Microstation Plugin by RenvaLio";
	  }

	  public bool isReady()
	  {
		return viewerHost.isViewerReady();
	  }

	  public Viewer3DM getViewer()
	  {
		return viewerHost.GetViewer();
	  }

	  /// <summary>
	  /// Returns null when the file is missing or zero bytes long. Otherwise it decodes the whole
	  /// file as UTF-8, matching writeApplicationStateFile.
	  /// </summary>
	  private string readApplicationStateFile()
	  {
		// Read the whole thing into a string
		string folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "RenvaLio");
		string appStateFile = System.IO.Path.Combine(folder, "microstation_3dmc_app_state.ini");

		if (!System.IO.File.Exists(appStateFile))
		{
		  return null;
		}
		// An empty file gives no state. The bytes are UTF-8, as written below.
		long fileSize = (new System.IO.FileInfo(appStateFile)).Length;
		if (fileSize == 0)
		{
		  return null;
		}

		string appStateString = System.Text.Encoding.UTF8.GetString(System.IO.File.ReadAllBytes(appStateFile));

		if (appStateString != null)
		{
		  Message.WriteLine("PluginMicroStation: Read app state (size " + appStateString.Length + ") from '" + appStateFile + "'");
		}

		return appStateString;
	  }

	  /// <summary>
	  /// A null state is ignored. The folder is created again here in case it was removed after the
	  /// constructor ran.
	  /// </summary>
	  private void writeApplicationStateFile(string appState)
	  {
		// Write the whole thing to file
		if (appState == null)
		{
		  return;
		}

		string folder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "RenvaLio");
		if (!System.IO.Directory.Exists(folder))
		{
		  System.IO.Directory.CreateDirectory(folder);
		}
		string appStateFile = System.IO.Path.Combine(folder, "microstation_3dmc_app_state.ini");

		Message.WriteLine("PluginMicroStation: Writing app state (size " + appState.Length + ") to '" + appStateFile + "'");
		// Any existing file is replaced. The state is written as UTF-8, which the read above decodes.
		System.IO.File.WriteAllBytes(appStateFile, System.Text.Encoding.UTF8.GetBytes(appState));
	  }

	  //
	  // Signals and slots as in Qt; signals sent from onto the viewer's side and handled here (slot)
	  //

	  private void OnAppStateChanged(string appState)
	  {
		// Every state change is written at once, replacing the previous file.
		Message.WriteLine("PluginMicroStation: Got 'onAppStateChanged' signal (" + appState + ")");

		writeApplicationStateFile(appState);
	  }

	  /// <summary>
	  /// This and the handlers below only mark an updater as stale. The fetch itself happens on the
	  /// next timer tick.
	  /// </summary>
	  private void OnFootprintsChanged(string message)
	  {
		Message.WriteLine("PluginMicroStation: Got 'onFootprintsChanged' signal");

		footprintUpdater.updatedMapCanvas();
	  }

	  internal void OnFieldOfViewsChanged(string message)
	  {
		Message.WriteLine("PluginMicroStation: Got 'onFieldOfViewsChanged' signal");

		fieldOfViewUpdater.updatedViews();
	  }

	  private void OnMeasureStateChanged(string message)
	  {
		Message.WriteLine("PluginMicroStation: Got 'onMeasureStateChanged' signal");

		measurementUpdater.updatedMeasurement();
	  }

	  private void OnGlobalsChanged(string message)
	  {
		Message.WriteLine("PluginMicroStation: Got 'onGlobalsChanged' signal");

		globalUpdater.updatedGlobals();
	  }

	  private void OnZoomToExtent(renvalio.mapping3d.sdk.viewer.Bounds bounds)
	  {
		Message.WriteLine("PluginMicroStation: Got 'onZoomToExtent' signal (" + bounds + ")");

		// Passes the viewer's bounds straight on to zoomToExtent.
		zoomToExtent(bounds);
	  }

	  private void OnPickPositionRequested(string message)
	  {
		Message.WriteLine("PluginMicroStation: Got 'onPickPositionRequested' signal");

		startPickPosition();
	  }

	  private void startPickPosition()
	  {
		// Passing true makes the next clicked point go to the viewer as the pick position rather
		// than the focus position.
		ToolPickLocation.INSTANCE.RenvaLioPickLocationCommand(true);
	  }

	  private void OnPickPositionCancelled(string value)
	  {
		Message.WriteLine("PluginMicroStation: Got 'onPickPositionCancelled' signal");

	  }

	  /// <summary>
	  /// Marks all four updaters stale so the next timer tick reloads every layer. It does nothing
	  /// without an active model. Call order does not matter, because each call only stores a
	  /// timestamp.
	  /// </summary>
	  internal void updatedMSView()
	  {
		// MicroStation specific
		if (Utilities.ComApp.HasActiveModelReference == false)
		{
		  return;
		}

		Message.WriteLine("PluginMicroStation: updatedMapCanvas");

		footprintUpdater.updatedMapCanvas();
		fieldOfViewUpdater.updatedViews();
		globalUpdater.updatedGlobals();
		measurementUpdater.updatedMeasurement();
	  }

	  // However ON_APPLICATION_IDLE doesn't call the refresh method regularly enough for the map canvas to be updated
	  // Send a timer event every 0.25 second instead
	  internal void refreshMapCanvas(string requesterName)
	  {
		// MicroStation specific
		if (Utilities.ComApp.HasActiveModelReference == false)
		{
		  return;
		}
		Message.WriteLine("PluginMicroStation: refreshMapCanvas");

		// Refreshes the layers that come after the requester in the order globals, footprints,
		// field of views, measurements. For example, "3D Mapping Footprints" refreshes field of
		// views and measurements. The measurements layer, or any other name, refreshes nothing.
		if (requesterName == "3D Mapping Globals")
		{
		  footprintUpdater.refresh();
		  fieldOfViewUpdater.refresh();
		  measurementUpdater.refresh();
		}
		else if (requesterName == "3D Mapping Footprints")
		{
		  fieldOfViewUpdater.refresh();
		  measurementUpdater.refresh();
		}
        else if (requesterName == "3D Mapping Field of Views")
		{
		  measurementUpdater.refresh();
		}
	  }

	  /// <summary>
	  /// Static timer callback. It waits until INSTANCE is set and the viewer reports ready, and
	  /// only then makes the layers visible.
	  /// </summary>
	  private static void doRefresh(object source, System.Timers.ElapsedEventArgs e)
	  {
		// WARNING: Static methods can't access the non-static members!!!
		if (PluginMicrostation.INSTANCE != null && PluginMicrostation.INSTANCE.viewerHost.isViewerReady())
		{
		  if (!layersInitiated)
		  {
			layersInitiated = true;

			PluginMicrostation.INSTANCE.footprintLayer.setVisible(true);
			PluginMicrostation.INSTANCE.fieldOfViewLayer.setVisible(true);
			PluginMicrostation.INSTANCE.measureLayer.setVisible(true);
			PluginMicrostation.INSTANCE.globalLayer.setVisible(true);
		  }

		  // Each call returns at once unless its data was marked changed since its last request,
		  // so most ticks do no work.
		  PluginMicrostation.INSTANCE.footprintUpdater.checkForUpdates();
		  PluginMicrostation.INSTANCE.fieldOfViewUpdater.checkForUpdates();
		  PluginMicrostation.INSTANCE.measurementUpdater.checkForUpdates();
		  PluginMicrostation.INSTANCE.globalUpdater.checkForUpdates();
		}
	  }

	  /// <summary>
	  /// Reconnects the viewer if the connection is gone and re-reads the host coordinate system,
	  /// since the active model may have changed. It then marks every layer stale.
	  /// </summary>
	  internal void restart()
	  {
		if (!viewerHost.hasViewerConnection())
		{
		  viewerHost.StartViewer();
		}

		setHostGCS();

		footprintUpdater.updatedMapCanvas();
		fieldOfViewUpdater.updatedViews();
		measurementUpdater.updatedMeasurement();
		globalUpdater.updatedGlobals();

	  }

	  /// <summary>
	  /// Toggles all four layers, not only footprints. It is ignored while the viewer is not ready.
	  /// </summary>
	  internal void doShowFootprints(bool visible)
	  {
		if (viewerHost.isViewerReady())
		{
		  footprintLayer.setVisible(visible);
		  fieldOfViewLayer.setVisible(visible);
		  measureLayer.setVisible(visible);
		  globalLayer.setVisible(visible);
		}
	  }

	  internal void doSaveMeasurement()
	  {
		try
		{
		   Message.WriteLine("PluginMicroStation: doSaveMeasurement");

		   // MicroStation specific
		   if (Utilities.ComApp.HasActiveModelReference == false)
		   {
			  return;
		   }

		   // measurementUpdater saves the measurement state it fetched last, not a fresh one.
		   if (viewerHost.isViewerReady())
		   {
			  measurementUpdater.doSaveMeasurement();
		   }
		}
		catch (System.Exception e)
		{
		  Message.WriteLine("PluginMicroStation: Exception while saving measurement: " + e);
		}
	  }

	  internal void doAddOverlays()
	  {
		try
		{
			Message.WriteLine("PluginMicroStation: doAddOverlays");

			// MicroStation specific
			if (Utilities.ComApp.HasActiveModelReference == false)
			{
			  return;
			}

			if (viewerHost.isViewerReady())
			{
			  Overlays.doAddOverlays(getViewer());
			}
		}
		catch (System.Exception e)
		{
		  Message.WriteLine("PluginMicroStation: Exception while adding overlays: " + e);
		}
	  }

	}

}
