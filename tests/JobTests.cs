/*
 * Runs the add-in end to end. Each job clicks toolbar buttons, sends CAD input or acts as the
 * viewer's user through Viewer3DM's public actions, then checks the elements on the plugin's
 * levels, the view, the viewer's state or the shared log. All jobs share one HostFixture and the
 * static PluginMicrostation.INSTANCE, so each starts from what earlier jobs left: Job02_1 needs no
 * plugin yet, and Job02_2 opens the plugin that every later job uses. The class names the orderer
 * tests.ByName, and the job numbers in the method names give that dependent order. Results drawn
 * after viewer signals are polled with WaitFor rather than asserted at once.
 */
namespace tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using Bentley.Interop.MicroStationDGN;
	using Bentley.MstnPlatformNET;
	using Bentley.MstnPlatformNET.InteropServices;
	using plugin_3dm_microstation;
	using plugin_3dm_microstation.CUI;
	using renvalio.mapping3d.sdk.viewer;
	using View = Bentley.Interop.MicroStationDGN.View;
	using Application = Bentley.Interop.MicroStationDGN.Application;
	using Xunit;
	using static HostFixture;

	[TestCaseOrderer("tests.ByName", "tests")]
	public class JobTests : IClassFixture<HostFixture>
	{
		private const string FOOTPRINTS = "3D Mapping Footprints";
		/// <summary>
		/// These are the level names the plugin makes. Job02_2 waits for all four to exist, and
		/// Job06 checks that the footprints button hides and shows every one.
		/// </summary>
		private static readonly string[] LAYERS = { FOOTPRINTS, "3D Mapping Field of Views", "3D Mapping Measurements", "3D Mapping Globals" };
		private readonly HostFixture host;

		public JobTests(HostFixture host)
		{
			this.host = host;
		}

		/// <summary>
		/// This is always the viewer of the shared plugin, so it fails with a null reference until
		/// Job02_2 has made that plugin.
		/// </summary>
		private static Viewer3DM Viewer
		{
			get { return PluginMicrostation.INSTANCE.getViewer(); }
		}

		/// <summary>
		/// Makes 2D points in the same CRS code the viewer logs at creation in Job02_2, with z 0
		/// and is3D false.
		/// </summary>
		private static Coordinate At(double x, double y)
		{
			return new Coordinate("4326", x, y, 0.0, false);
		}

		/// <summary>
		/// Tests only the element's first vertex, inclusively, against the box from the view's
		/// origin (its lower-left corner) to origin plus extents. With origin (10.01, 49.995), a
		/// vertex at x 10.0 is outside.
		/// </summary>
		private static bool Inside(Element element, View view)
		{
			Point3d p = element.GetVertices()[0];
			return p.X >= view.Origin.X && p.X <= view.Origin.X + view.Extents.X && p.Y >= view.Origin.Y && p.Y <= view.Origin.Y + view.Extents.Y;
		}

		[Fact]
		public void Job01_LoadShowsTheToolbar()
		{
			// The toolbar is reached through the strip that owns tsi0, and its form must already
			// be visible on load, before any power click.
			ToolStrip toolbar = ToolbarManager.tsi0.Owner;
			ToolStripItem[] buttons = toolbar.Items.Cast<ToolStripItem>().ToArray();

			Assert.Equal("RenvaLio 3dm", toolbar.Text);
			Assert.True(toolbar.FindForm().Visible);
			// The numbers in the keys are not positions: the fourth button carries 4-Overlays and
			// the fifth 3-SaveObjects. Job08's Click(3) and Job09's Click(4) agree with this
			// order.
			Assert.Equal(new[] { "0-Power-Off", "1-Footprints-Disabled", "2-PickLocation", "4-Overlays", "3-SaveObjects", "5-HelpHome" },
				buttons.Select(b => b.ImageKey.Replace("SDK-Plugin-Toolbar-", "").Replace("-16", "")));
			// Before the viewer is powered, only power and help can be used.
			Assert.Equal(new[] { true, false, false, false, false, true }, buttons.Select(b => b.Enabled));
			// The image list must also hold the power-on and footprints-enabled keys, which the
			// buttons switch to in Job02_2 and Job06, not only the keys shown now.
			Assert.All(new[] { "0-Power-On", "1-Footprints-Enabled" }.Select(k => "SDK-Plugin-Toolbar-" + k + "-16").Concat(buttons.Select(b => b.ImageKey)),
				key => Assert.True(toolbar.ImageList.Images.ContainsKey(key), key));
		}

		[Fact]
		public void Job02_1_FailedOpenLeavesNoPlugin()
		{
			// AppData/RenvaLio can't be made where a file stands in its place
			string broken = Path.Combine(host.AppData, "broken");
			Directory.CreateDirectory(broken);
			File.WriteAllText(Path.Combine(broken, "RenvaLio"), "");
			// Points the plugin's settings folder at the broken place. Once this is reset below,
			// Job03 finds the state file under host.AppData/RenvaLio.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", broken);
			try
			{
				// Every command runs while the open fails; none may throw or leave a plugin
				// behind.
				ButtonPlugin.RenvaLioPluginCommand("");
				ButtonFootprints.RenvaLioFootprintsCommand("");
				ButtonOverlays.RenvaLioOverlaysCommand("");
				ButtonMeasurements.RenvaLioMeasurementsCommand("");
				ToolPickLocation.RenvaLioPickLocationCommand("");
			}
			finally
			{
				// This is restored even on failure, or every later job would open against the
				// broken folder.
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", host.AppData);
			}

			Assert.Null(PluginMicrostation.INSTANCE);
			Assert.False(Button(1).Enabled);
		}

		[Fact]
		public void Job02_2_PowerOpensTheViewer()
		{
			// Button 0 is power: the first click creates the shared plugin and starts its viewer.
			Click(0);

			PluginMicrostation plugin = PluginMicrostation.INSTANCE;
			Assert.True(plugin.isReady());
			Assert.NotNull(MapObjects.HOST_CRS);
			Assert.Equal("SDK-Plugin-Toolbar-0-Power-On-16", Button(0).ImageKey);
			Assert.True(Enumerable.Range(1, 4).All(i => Button(i).Enabled));
			// Levels and view-change handlers appear some time after the click, so they are
			// polled.
			WaitFor(() => LAYERS.All(name => LevelNamed(name) != null) && ViewChangeHandler.oEventHandlers != null);
			string log = host.LogText();
			// SDKViewerHost.StartViewer and the Viewer3DM constructor write these lines through
			// Message, so they show that the plugin passed on its startup CRS and login host.
			Assert.Contains("Created with CRS 4326", log);
			Assert.Contains("login host 'demo.mapping3d.example'", log);
			Assert.Contains("PluginMicroStation: Created Microstation plugin", log);

			// Power again once the viewer's connection is gone restarts it
			Viewer.close();
			// close clears only the viewer's connected flag, and isReady is seen to follow it.
			Assert.False(plugin.isReady());
			Click(0);
			Assert.True(plugin.isReady());
			// The restart reuses the plugin instead of replacing the shared instance.
			Assert.Same(plugin, PluginMicrostation.INSTANCE);
		}

		[Fact]
		public void Job03_AppStateIsKeptForTheNextOpen()
		{
			string stateFile = Path.Combine(host.AppData, "RenvaLio", "microstation_3dmc_app_state.ini");
			// setFocusPosition fires onAppStateChanged with camera=x,y,z. The invariant format
			// prints 10.0 as 10, and the file already holds the text when the call returns.
			Viewer.setFocusPosition(new Coordinate("4326", 10.0, 50.0, 12.5, true));
			Assert.Equal("camera=10,50,12.5", File.ReadAllText(stateFile));

			// A second plugin reads that file when it is built. Its viewer parses the camera, and
			// getGlobals gives it back as its only object, even after Close.
			PluginMicrostation next = new PluginMicrostation();
			next.Close();
			Coordinate camera = next.getViewer().getGlobals().get(0).spatialPoint;
			Assert.Equal(new[] { 10.0, 50.0, 12.5 }, new[] { camera.x, camera.y, camera.z });

			// An empty state file starts the viewer without a saved state
			File.WriteAllText(stateFile, "");
			next = new PluginMicrostation();
			next.Close();
			// Without the camera= prefix the viewer keeps no camera, so getGlobals is empty.
			Assert.Equal(0, next.getViewer().getGlobals().size());
		}

		[Fact]
		public void Job04_FootprintsFollowTheView()
		{
			View view = Utilities.ComApp.ActiveDesignFile.Views[0];
			// The counts 16 and 11 come from the footprints file beside the assembly and the
			// view's extent, and every footprint must lie inside the view.
			WaitFor(() => OnLevel(FOOTPRINTS).Length == 16);
			Assert.All(OnLevel(FOOTPRINTS), e => Assert.True(Inside(e, view)));
			// The scale the plugin passed to getFootprints2D is read back from that method's log
			// line.
			Assert.Contains("scale 6761.7", host.LogText());

			// The view moves east and is redrawn
			view.Origin = new Point3d { X = 10.01, Y = 49.995 };
			view.Redraw();
			// Footprints left of x 10.01 must be gone, not merely joined by new ones.
			WaitFor(() => OnLevel(FOOTPRINTS).Length == 11 && OnLevel(FOOTPRINTS).All(e => Inside(e, view)));

			// The view moves back, and east again while the viewer is still answering: the later view wins
			string fifo = Path.Combine(host.AppData, "footprints.fifo"), footprints = Path.Combine(Path.GetDirectoryName(typeof(Viewer3DM).Assembly.Location), "footprints.txt");
			// Opening a FIFO for reading blocks until a writer opens it, so File.ReadAllLines
			// keeps the answer for the first view pending.
			System.Diagnostics.Process.Start("mkfifo", fifo).WaitForExit();
			// Splitting on the marker gives one piece more than there are requests, so a rise over
			// before means a new request has started.
			Func<int> asked = () => host.LogText().Split(new[] { "Requesting streaming footprints" }, StringSplitOptions.None).Length;
			int before = asked();
			Environment.SetEnvironmentVariable("VIEWER_FOOTPRINTS", fifo);
			view.Origin = new Point3d { X = 9.99, Y = 49.995 };
			view.Redraw();
			WaitFor(() => asked() > before);
			view.Origin = new Point3d { X = 10.01, Y = 49.995 };
			view.Redraw();
			// Cleared after the second redraw: any request that read the FIFO waits for cp below.
			Environment.SetEnvironmentVariable("VIEWER_FOOTPRINTS", null);
			// Written by another process, as Mono refuses a writer in the process that reads the file
			System.Diagnostics.Process.Start("timeout", "10 cp \"" + footprints + "\" \"" + fifo + "\"").WaitForExit();
			// Had the answer for x 9.99 been drawn last, footprints outside this view would remain
			// and this wait would not be met.
			WaitFor(() => OnLevel(FOOTPRINTS).Length == 11 && OnLevel(FOOTPRINTS).All(e => Inside(e, view)));
		}

		[Fact]
		public void Job05_1_OtherLayersFollowTheViewer()
		{
			// setFocusPosition fires the app state, field of view and globals signals, and measure
			// fires the measure signal; the layers redraw from these.
			Viewer.setFocusPosition(At(10.002, 50.001));
			Viewer.measure(false, At(10.0, 50.0), At(10.001, 50.0));

			// The globals level holds the camera, at the x just set.
			WaitFor(() => OnLevel("3D Mapping Globals").Length == 1 && OnLevel("3D Mapping Globals")[0].GetVertices()[0].X == 10.002);
			WaitFor(() => OnLevel("3D Mapping Field of Views").Length == 1 && OnLevel("3D Mapping Measurements").Length == 1);
			Element view = OnLevel("3D Mapping Field of Views")[0];
			// The field of view is a triangle, drawn as a filled shape whose four vertices repeat
			// the first point to close it.
			Assert.Equal(MsdElementType.msdElementTypeShape, view.Type);
			Assert.Equal(MsdFillMode.msdFillModeFilled, view.FillMode);
			// Colours read back as 0xRRGGBB: blue here, and red 0xFF0000 in Job05_2.
			Assert.Equal(0x0000FF, Model.InternalColorToRGBColor(view.Color));
			// These assertions require transparency to follow the outline colour's alpha, 255
			// here, not the fill's 64: 1 − 255/255 = 0, while alpha 51 in Job05_2 gives 1 − 51/255
			// = 0.8.
			Assert.Equal(0.0, view.Transparency);
			Assert.Equal(4, view.GetVertices().Length);
			// An open two-point measurement stays a line with two vertices.
			Assert.Equal(2, OnLevel("3D Mapping Measurements")[0].GetVertices().Length);
		}

		[Fact]
		public void Job05_2_LayerDrawsSymbolsAndReportsFailures()
		{
			// A layer of its own, built directly, so its level holds only what update draws.
			MapObjectLayer layer = new MapObjectLayer("Test layer", PluginMicrostation.INSTANCE);
			CoordinatePart square = new CoordinatePart();
			square.points.add(At(0.0, 0.0));
			square.points.add(At(0.001, 0.0));
			square.points.add(At(0.001, 0.001));
			// The symbol path is relative to the spatial point, so the part point (0.001, 0) lands
			// at (10.001, 50.0).
			MapObject symbol = new MapObject { spatialPoint = At(10.0, 50.0), symbolPath = new CoordinatePath(), color = renvalio.mapping3d.sdk.viewer.Color.fromRGBA(255, 0, 0, 51) };
			symbol.symbolPath.parts.add(square);
			AList<MapObject> list = new AList<MapObject>(MapObject.TYPE);
			list.add(symbol);

			// The symbol's part is placed at its point, and closed
			Assert.True(layer.update(list));
			Element drawn = OnLevel("Test layer").Single();
			// Three part points plus the first one repeated give four vertices.
			Assert.Equal(new[] { 10.0, 10.001, 10.001, 10.0 }, drawn.GetVertices().Select(p => p.X));
			Assert.Equal(new[] { 50.0, 50.0, 50.001, 50.0 }, drawn.GetVertices().Select(p => p.Y));
			Assert.Equal(0x00FF0000, Model.InternalColorToRGBColor(drawn.Color));
			Assert.Equal(0.8, drawn.Transparency, 3);

			// An area without points fails: logged, and false
			MapObject empty = new MapObject { spatialArea = new CoordinatePath() };
			empty.spatialArea.parts.add(new CoordinatePart());
			list.add(empty);
			// One bad object makes the whole update return false.
			Assert.False(layer.update(list));
			Assert.Contains("MapObjectLayer: Error while updating layer 'Test layer'", host.LogText());

			// A null list counts as success and empties the level.
			Assert.True(layer.update(null));
			Assert.Empty(OnLevel("Test layer"));
		}

		[Fact]
		public void Job06_FootprintsButtonShowsOrHidesAllLayers()
		{
			// The first click hides all four levels and shows the disabled image; the second click
			// restores both.
			Click(1);
			Assert.All(LAYERS, name => Assert.False(LevelNamed(name).IsDisplayed));
			Assert.Equal("SDK-Plugin-Toolbar-1-Footprints-Disabled-16", Button(1).ImageKey);

			Click(1);
			Assert.All(LAYERS, name => Assert.True(LevelNamed(name).IsDisplayed));
			Assert.Equal("SDK-Plugin-Toolbar-1-Footprints-Enabled-16", Button(1).ImageKey);
		}

		[Fact]
		public void Job07_PickLocation()
		{
			// Button 2 starts the pick location tool. A data point with no viewer request pending
			// moves the camera, which shows as the first global.
			Click(2);
			Utilities.ComApp.CadInputQueue.SendDataPoint(new Point3d { X = 10.003, Y = 50.004 });
			Assert.Equal(10.003, Viewer.getGlobals().get(0).spatialPoint.x);

			// Asked for by the viewer, the next point is the pick position, and the camera stays
			Viewer.requestPickPosition();
			Utilities.ComApp.CadInputQueue.SendDataPoint(new Point3d { X = 10.006, Y = 50.007 });
			// The pick position keeps x and y exactly as sent.
			Assert.Equal(new[] { 10.006, 50.007 }, new[] { Viewer.getPickPosition().x, Viewer.getPickPosition().y });
			Assert.Equal(10.003, Viewer.getGlobals().get(0).spatialPoint.x);

			// Each pick takes one point, and the next pick is a focus position again
			Utilities.ComApp.CadInputQueue.SendDataPoint(new Point3d { X = 10.009, Y = 50.0 });
			// The tool has ended, so this point changes nothing.
			Assert.Equal(10.003, Viewer.getGlobals().get(0).spatialPoint.x);
			Click(2);
			Utilities.ComApp.CadInputQueue.SendDataPoint(new Point3d { X = 10.009, Y = 50.0 });
			Assert.Equal(10.009, Viewer.getGlobals().get(0).spatialPoint.x);
			// A later focus pick leaves the last pick position as it was.
			Assert.Equal(10.006, Viewer.getPickPosition().x);
		}

		/// <summary>
		/// Sets the colour, adds and selects the element, then returns it so callers can set more
		/// properties on it.
		/// </summary>
		private static Element Selected(Element element, int color = 0)
		{
			element.Color = color;
			Model.AddElement(element);
			Model.SelectElement(element);
			return element;
		}

		[Fact]
		public void Job08_SelectionBecomesOverlays()
		{
			Application app = Utilities.ComApp;
			Point3d[] two = { new Point3d { X = 10.0, Y = 50.0 }, new Point3d { X = 10.001, Y = 50.0 } };
			Point3d[] three = { two[0], two[1], new Point3d { X = 10.001, Y = 50.001 } };
			// Colour 30 on this level lets the test check that the second line, given colour -1,
			// takes its colour from the level.
			Level level = app.ActiveDesignFile.AddNewLevel("Overlay level");
			level.ElementColor = 30;
			// The half sweep is an open arc from (10.001, 50) round to (9.999, 50); the full sweep
			// is a closed ellipse.
			Ellipse3d half = new Ellipse3d { Center = two[0], Vector0 = new Point3d { X = 0.001 }, Vector90 = new Point3d { Y = 0.001 }, Sweep = Math.PI };
			Ellipse3d full = half;
			full.Sweep = 2.0 * Math.PI;

			Selected(app.CreateLineElement1(null, ref two), 5).Transparency = 0.5;
			Selected(app.CreateLineElement1(null, ref three), -1).Level = level;
			Selected(app.CreateEllipticalElement1(null, ref half, MsdFillMode.msdFillModeNotFilled));
			Selected(app.CreateEllipticalElement1(null, ref full, MsdFillMode.msdFillModeNotFilled));
			Selected(app.CreateShapeElement1(null, ref three, MsdFillMode.msdFillModeFilled)).FillColor = 30;
			Selected(app.CreateShapeElement1(null, ref three, MsdFillMode.msdFillModeNotFilled));
			Element[] chain = { app.CreateLineElement1(null, ref two), app.CreateLineElement1(null, ref three) };
			Selected(app.CreateComplexShapeElement1(ref chain, MsdFillMode.msdFillModeFilled));
			Element[] inner = { app.CreateLineElement1(null, ref three) };
			// The outer cell holds a line and a nested cell; the shared cell reuses inner.
			Element[] members = { app.CreateLineElement1(null, ref two), app.CreateCellElement1("inner", ref inner, ref two[0], false) };
			Selected(app.CreateCellElement1("outer", ref members, ref two[0], false));
			Selected(app.CreateSharedCellElement1("shared", ref inner, ref two[0]));

			// Button 3 sends the selection to the viewer as overlays and clears the selection.
			Click(3);

			MapObject[] overlays = Viewer.getOverlayObjects();
			Assert.False(Model.AnyElementsSelected);
			// Nine selected elements give ten overlays, because the outer cell yields its own line
			// and its nested cell's line separately.
			Assert.Equal(10, overlays.Length);
			int rgb5 = Model.InternalColorToRGBColor(5), rgb30 = Model.InternalColorToRGBColor(30);
			// Colour 5 with transparency 0.5 gives alpha 127: 255 × 0.5 = 127.5, cut to 127.
			Assert.Equal(new[] { rgb5 >> 16, rgb5 >> 8 & 255, rgb5 & 255, 127 }, new[] { overlays[0].color.r, overlays[0].color.g, overlays[0].color.b, overlays[0].color.a });
			Assert.Equal(rgb30 & 255, overlays[1].color.b);
			Assert.Equal(3, overlays[1].spatialLine.parts.get(0).points.size());
			// Arcs stay open; ellipses are closed lines, not areas
			Coordinate[] arc = overlays[2].spatialLine.parts.get(0).points.toArray(), ellipse = overlays[3].spatialLine.parts.get(0).points.toArray();
			Assert.NotEqual(arc[0].x, arc.Last().x, 9);
			Assert.Equal(new[] { ellipse[0].x, ellipse[0].y }, new[] { ellipse.Last().x, ellipse.Last().y });
			// Shapes are areas, closed; an unfilled one has a fully transparent fill
			Assert.Equal(new[] { 255, 0 }, new[] { overlays[4].fillColor.a, overlays[5].fillColor.a });
			Assert.Equal(rgb30 & 255, overlays[4].fillColor.b);
			// A closing point is added to each shape: 3 vertices give 4, and the complex shape's 2
			// + 3 give 6.
			Assert.Equal(4, overlays[4].spatialArea.parts.get(0).points.size());
			Assert.Equal(6, overlays[6].spatialArea.parts.get(0).points.size());
			// The members of cells, nested and shared ones too
			Assert.Equal(new[] { 2, 3, 3 }, overlays.Skip(7).Take(3).Select(o => o.spatialLine.parts.get(0).points.size()));

			// Nothing selected clears the viewer's overlays
			Click(3);
			Assert.Empty(Viewer.getOverlayObjects());
		}

		private static Element[] SaveMeasurement()
		{
			Element[] before = Model.GetElements();
			Click(4);
			// Only new elements with no level count, which leaves out what the plugin's layers
			// draw on their own levels.
			return Model.GetElements().Where(e => e.Level == null && !before.Contains(e)).ToArray();
		}

		[Fact]
		public void Job09_SaveMeasurement()
		{
			// With no measurement, the save button must log and add nothing.
			Viewer.clearMeasurement();
			WaitFor(() => OnLevel("3D Mapping Measurements").Length == 0);
			Assert.Empty(SaveMeasurement());
			Assert.Contains("UpdateMeasurement: There is no current measurement", host.LogText());

			// A closed measurement saves as a filled shape, its three points closed to four
			// vertices.
			Viewer.measure(true, At(10.0, 50.0), At(10.001, 50.0), At(10.001, 50.001));
			WaitFor(() => OnLevel("3D Mapping Measurements").Length == 1);
			Element area = SaveMeasurement().Single();
			Assert.Equal(MsdElementType.msdElementTypeShape, area.Type);
			Assert.Equal(MsdFillMode.msdFillModeFilled, area.FillMode);
			Assert.Equal(4, area.GetVertices().Length);

			Viewer.measure(false, At(10.0, 50.0), At(10.001, 50.0), At(10.001, 50.001));
			WaitFor(() => OnLevel("3D Mapping Measurements").FirstOrDefault()?.Type == MsdElementType.msdElementTypeLineString);
			Element line = SaveMeasurement().Single();
			Assert.Equal(MsdElementType.msdElementTypeLineString, line.Type);
			// An open measurement saves as a line string of weight 3.
			Assert.Equal(3, line.LineWeight);

			// A point: a filled circle 8 pixels wide in the selected view, 400 pixels high
			Viewer.measure(false, At(10.002, 50.002));
			// Waiting until the layer shows the point makes the save read this measurement, not
			// the line before it.
			WaitFor(() => OnLevel("3D Mapping Measurements").FirstOrDefault()?.GetVertices().Length == 2);
			Element circle = SaveMeasurement().Single();
			Point3d[] curve = circle.ConstructVertexList(0.0);
			Assert.Equal(MsdElementType.msdElementTypeEllipse, circle.Type);
			Assert.Equal(MsdFillMode.msdFillModeFilled, circle.FillMode);
			// The view counts as 400 pixels high, so 8 pixels are 8/400 of Extents.Y: a height of
			// 0.016 gives a circle 0.00032 wide.
			Assert.Equal(8 * Utilities.ComApp.ActiveDesignFile.Views[0].Extents.Y / 400, curve.Max(p => p.X) - curve.Min(p => p.X), 9);
			Assert.Equal(10.002, (curve.Max(p => p.X) + curve.Min(p => p.X)) / 2, 9);
		}

		[Fact]
		public void Job10_HelpOpensTheBrowser()
		{
			string bin = Path.Combine(host.AppData, "bin"), opened = Path.Combine(host.AppData, "opened");
			Directory.CreateDirectory(bin);
			// A script named xdg-open that writes its first argument into the opened file.
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
			System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			try
			{
				// Put first on PATH so that this script is found before any other opener.
				Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
				Click(5);
				WaitFor(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
				Assert.Equal(ButtonHelp.HELP_HOME, File.ReadAllText(opened).Trim());

				// No browser to be had: logged, not thrown
				Environment.SetEnvironmentVariable("PATH", host.AppData);
				Click(5);
				Assert.Contains("ButtonHelp: Could not open the help pages", host.LogText());
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}

		[Fact]
		public void Job11_ZoomToTheViewersExtent()
		{
			View view = Utilities.ComApp.ActiveDesignFile.Views[0];
			// zoomToData bounds all footprints and fires onZoomToExtent; the origin and extents
			// asserted below are what zoomToExtent sets from those bounds.
			Viewer.zoomToData();

			// Host and viewer coordinates match here: the lower-left corner (9.99, 49.996) is the
			// origin, and the upper corner minus it gives 0.04 by 0.016.
			Assert.Equal(new[] { 9.99, 49.996 }, new[] { view.Origin.X, view.Origin.Y });
			Assert.Equal(0.04, view.Extents.X, 9);
			Assert.Equal(0.016, view.Extents.Y, 9);
			// The redraw asks for the footprints of the new extent: all of them
			WaitFor(() => OnLevel(FOOTPRINTS).Length == 30);
		}

		[Fact]
		public void Job12_UnloadRemovesTheViewHandlers()
		{
			Assert.True(ViewChangeHandler.HandlersInstalled);
			// Unloading by the add-in path must take the view-change handlers off.
			MicroStationHost.Unload(host.AddInPath);
			Assert.False(ViewChangeHandler.HandlersInstalled);
		}
	}
}
