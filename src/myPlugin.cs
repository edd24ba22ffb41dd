/*
 * Registers a MicroStation add-in and turns selected drawing elements into viewer overlays. The
 * add-in constructor stores the single instance. Run hooks the reload and unload events and builds
 * the toolbar, and unloading removes the view-change handlers. Overlays reads the active model's
 * selection and converts each element into a MapObject in the viewer CRS, descending recursively
 * into cells and shared cells. Colours come from the element's colour or its level, with alpha
 * derived from transparency. The resulting list is sent to the viewer as overlays, or the overlays
 * are cleared when nothing was converted. The selection is then cleared.
 */
namespace plugin_3dm_microstation
{
    using Bentley.Interop.MicroStationDGN;
    using Bentley.MstnPlatformNET;
    using com.nordenia.tool.message;
    using renvalio.mapping3d.sdk.viewer;
    using plugin_3dm_microstation.CUI;
    using System;
    using Bentley.MstnPlatformNET.InteropServices;

    /// <summary>
    /// The attribute gives the task ID under which the host loads this class as an add-in.
    /// </summary>
    [AddIn(MdlTaskID = "OrbitGT")]
    internal sealed class myPlugin : AddIn
    {
        /// <summary>
        /// Set only by the constructor, so both this property and Instance return null until the
        /// add-in has been constructed.
        /// </summary>
        internal static myPlugin s_App { get; private set; }

        /// <summary>
        /// The constructor is private and takes the native descriptor handed to the base AddIn. It
        /// records this object as the single instance.
        /// </summary>
        private myPlugin(IntPtr mdlDesc) : base(mdlDesc)
        {
            s_App = this;
        }

        internal static myPlugin Instance
        {
            // Get the single instance of myPlugin class
            get { return s_App; }
        }


        /// <summary>
        /// Event hooks are attached before the toolbar is built, so the unload cleanup is
        /// registered even if the toolbar setup throws. Returning 0 completes the add-in's start.
        /// </summary>
        protected override int Run(string[] commandLine)
        {
            this.ReloadEvent += new ReloadEventHandler(PluginMicrostation_ReloadEvent);
            this.UnloadedEvent += new UnloadedEventHandler(PluginMicrostation_UnloadedEvent);

            // Configure the toolbar for the CUI fram plugin 
            ToolbarManager.BuildToolbar();
            
            return 0;
        }


        private void PluginMicrostation_ReloadEvent(AddIn sender, AddIn.ReloadEventArgs eventArgs)
        {
            // A reload only shows a message box; no state is rebuilt here.
            System.Windows.Forms.MessageBox.Show("Plugin reload event!!!");
        }

        private void PluginMicrostation_UnloadedEvent(AddIn sender, AddIn.UnloadedEventArgs eventArgs)
        {
            // Removes the view-change handlers when the add-in unloads, so that no view events
            // reach code that is no longer loaded.
            ViewChangeHandler.RemoveHandlers();
        }
    }

    internal class Overlays
    {
        /// <summary>
        /// Convert all selected elements to map objects
        /// </summary>
        private static AList<MapObject> GetSelectedEntities()
        {
            // The list is created with MapObject.TYPE as its element type, which the viewer's list
            // class takes at construction.
            AList<MapObject> list = new AList<MapObject>(MapObject.TYPE);
            // When nothing is selected, the enumerator is never requested and an empty list is
            // returned.
            if (Utilities.ComApp.ActiveModelReference.AnyElementsSelected)
            {
                ElementEnumerator selectedElements = Utilities.ComApp.ActiveModelReference.GetSelectedElements();
                if (selectedElements == null)
                {
                    Message.WriteLine("Overlays: No entities selected");
                }
                else
                {
                    // Each selected element goes through doAddElement. Element types without a
                    // case there add nothing, so the returned count can be lower than the number
                    // of selected elements.
                    while (selectedElements.MoveNext())
                    {
                        Bentley.Interop.MicroStationDGN.Element element = selectedElements.Current;
                        doAddElement(list, element);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Create a map object from a MicroStation feature and ad it to the target list
        /// </summary>
        private static void doAddElement(AList<MapObject> targetList, Bentley.Interop.MicroStationDGN.Element el)
        {
            // Maps transparency to an alpha value by truncation. Example: transparency 0 gives
            // 255, and transparency 0.5 gives 127.5, which truncates to 127.
            int alfa = (int)((1.0 - el.Transparency) * 255);

            switch (el.Type)
            {
                // For a cell, only its sub-elements are converted, and each one recursively, so
                // nested cells are flattened. Each sub-element takes its colour from its own level
                // and colour, not from the cell's.
                case MsdElementType.msdElementTypeCellHeader:
                    // Iterate over the cell's sub elements
                    CellElement cElement = el.AsCellElement();
                    ElementEnumerator cEnum = cElement.GetSubElements();
                    while (cEnum.MoveNext())
                    {
                        Bentley.Interop.MicroStationDGN.Element oSubElement = cEnum.Current;
                        // Recursive call
                        doAddElement(targetList, oSubElement);
                    }
                    break;
                case MsdElementType.msdElementTypeSharedCell:
                    // Iterate over the cell's sub elements
                    SharedCellElement cScElement = el.AsSharedCellElement();
                    ElementEnumerator cEnum1 = cScElement.GetSubElements();
                    while (cEnum1.MoveNext())
                    {
                        Bentley.Interop.MicroStationDGN.Element oSubElement = cEnum1.Current;
                        // Recursive call
                        doAddElement(targetList, oSubElement);
                    }
                    break;
                // Ellipses and arcs are stroked into vertices and stored as spatialLine, even when
                // closed, so in the viewer they appear as outlines rather than areas.
                case MsdElementType.msdElementTypeEllipse:
                case MsdElementType.msdElementTypeArc:
                    // Add feature
                    MapObject lmo = new MapObject();
                    lmo.color = getColor(el.Level, el.Color, alfa);

                    // Create part
                    CoordinatePart lpart = new CoordinatePart();
                    lpart.crs = MapObjects.VIEWER_CRS_CODE.ToString();

                    Point3d[] lpts = el.ConstructVertexList(0.0);
                    for (int i = 0; i <= lpts.GetUpperBound(0); i++)
                    {
                        lpart.points.add(MapObjects.TransformPointToViewer(lpts[i]));
                    }

                    // Create closed polygon if necessary
                    if (el.IsClosedElement())
                    {
                        // Closure is tested on x and y only. If they differ, a copy of the first
                        // point, with its own z and 3D flag, is appended.
                        if (lpart.points.get(0).x != lpart.points.get(lpart.points.size() - 1).x || lpart.points.get(0).y != lpart.points.get(lpart.points.size() - 1).y)
                        {
                            lpart.points.add(new Coordinate(MapObjects.VIEWER_CRS_CODE.ToString(), lpart.points.get(0).x, lpart.points.get(0).y, lpart.points.get(0).z, lpart.points.get(0).z != 0.0));
                        }
                    }

                    CoordinatePath lpath = new CoordinatePath();
                    lpath.crs = MapObjects.VIEWER_CRS_CODE.ToString();
                    lpath.parts.add(lpart);
                    lmo.spatialLine = lpath;

                    targetList.add(lmo);
                    break;
                // Lines and line strings read their vertices directly and also become a
                // single-part spatialLine.
                case MsdElementType.msdElementTypeLine:
                case MsdElementType.msdElementTypeLineString:
                    // Add feature
                    MapObject lsmo = new MapObject();
                    lsmo.color = getColor(el.Level, el.Color, alfa);

                    // Create part
                    CoordinatePart lspart = new CoordinatePart();
                    lspart.crs = MapObjects.VIEWER_CRS_CODE.ToString();

                    Point3d[] lspts = el.AsLineElement().AsVertexList().GetVertices();
                    for (int i = 0; i <= lspts.GetUpperBound(0); i++)
                    {
                        lspart.points.add(MapObjects.TransformPointToViewer(lspts[i]));
                    }

                    // Create closed polygon if necessary
                    if (el.IsClosedElement())
                    {
                        if (lspart.points.get(0).x != lspart.points.get(lspart.points.size() - 1).x || lspart.points.get(0).y != lspart.points.get(lspart.points.size() - 1).y)
                        {
                            lspart.points.add(new Coordinate(MapObjects.VIEWER_CRS_CODE.ToString(), lspart.points.get(0).x, lspart.points.get(0).y, lspart.points.get(0).z, lspart.points.get(0).z != 0.0));
                        }
                    }

                    CoordinatePath lspath = new CoordinatePath();
                    lspath.crs = MapObjects.VIEWER_CRS_CODE.ToString();
                    lspath.parts.add(lspart);
                    lsmo.spatialLine = lspath;

                    targetList.add(lsmo);
                    break;
                // Shapes become spatialArea, with an outline colour and a separate fill colour.
                case MsdElementType.msdElementTypeShape:
                    ShapeElement shp = el.AsShapeElement();

                    // Add feature
                    MapObject pmo = new MapObject();
                    pmo.color = getColor(el.Level, shp.Color, alfa);
                    if (shp.FillMode == MsdFillMode.msdFillModeFilled)
                    {
                        pmo.fillColor = getColor(el.Level, shp.FillColor, alfa);
                    }
                    else
                    {
                        // An unfilled shape still gets a fill colour, but with alpha 0, so the
                        // viewer draws no visible fill.
                        pmo.fillColor = getColor(el.Level, shp.FillColor, 0);
                    }

                    // Create part
                    CoordinatePart ppart = new CoordinatePart();
                    ppart.crs = MapObjects.VIEWER_CRS_CODE.ToString();
                    Point3d[] ppts = shp.AsVertexList().GetVertices();
                    for (int i = 0; i <= ppts.GetUpperBound(0); i++)
                    {
                        ppart.points.add(MapObjects.TransformPointToViewer(ppts[i]));
                    }
                    // Close polygon
                    if (el.IsClosedElement())
                    {
                        if (ppart.points.get(0).x != ppart.points.get(ppart.points.size() - 1).x || ppart.points.get(0).y != ppart.points.get(ppart.points.size() - 1).y)
                        {
                            ppart.points.add(new Coordinate(MapObjects.VIEWER_CRS_CODE.ToString(), ppart.points.get(0).x, ppart.points.get(0).y, ppart.points.get(0).z, ppart.points.get(0).z != 0.0));
                        }
                    }

                    CoordinatePath ppath = new CoordinatePath();
                    ppath.crs = MapObjects.VIEWER_CRS_CODE.ToString();
                    ppath.parts.add(ppart);
                    pmo.spatialArea = ppath;

                    targetList.add(pmo);
                    break;
                // Complex shapes are stroked through ConstructVertexList rather than read as a
                // vertex list. They otherwise follow the same colour, fill and closing steps as
                // simple shapes.
                case MsdElementType.msdElementTypeComplexShape:
                    ComplexShapeElement cshp = el.AsComplexShapeElement();

                    // Add feature
                    MapObject cpmo = new MapObject();
                    cpmo.color = getColor(el.Level, cshp.Color, alfa);
                    if (cshp.FillMode == MsdFillMode.msdFillModeFilled)
                    {
                        cpmo.fillColor = getColor(el.Level, cshp.FillColor, alfa);
                    }
                    else
                    {
                        cpmo.fillColor = getColor(el.Level, cshp.FillColor, 0);
                    }

                    // Create part
                    CoordinatePart cppart = new CoordinatePart();
                    cppart.crs = MapObjects.VIEWER_CRS_CODE.ToString();
                    Point3d[] cppts = cshp.ConstructVertexList(0.0);
                    for (int i = 0; i <= cppts.GetUpperBound(0); i++)
                    {
                        cppart.points.add(MapObjects.TransformPointToViewer(cppts[i]));
                    }
                    // Close polygon
                    if (el.IsClosedElement())
                    {
                        if (cppart.points.get(0).x != cppart.points.get(cppart.points.size() - 1).x || cppart.points.get(0).y != cppart.points.get(cppart.points.size() - 1).y)
                        {
                            cppart.points.add(new Coordinate(MapObjects.VIEWER_CRS_CODE.ToString(), cppart.points.get(0).x, cppart.points.get(0).y, cppart.points.get(0).z, cppart.points.get(0).z != 0.0));
                        }
                    }

                    CoordinatePath cppath = new CoordinatePath();
                    cppath.crs = MapObjects.VIEWER_CRS_CODE.ToString();
                    cppath.parts.add(cppart);
                    cpmo.spatialArea = cppath;

                    targetList.add(cpmo);
                    break;
            }
        }

        /// <summary>
        /// A colour index of -1 makes the level's element colour the source. Otherwise the
        /// element's own index is used. Either index is converted to an RGB value by the active
        /// model.
        /// </summary>
        private static renvalio.mapping3d.sdk.viewer.Color getColor(Bentley.Interop.MicroStationDGN.Level elemLevel, int elemColor, int alfa)
        {
            int rgb = 0;
            if (elemColor == -1)
            {
                rgb = Utilities.ComApp.ActiveModelReference.InternalColorToRGBColor(elemLevel.ElementColor);
            }
            else
            {
                rgb = Utilities.ComApp.ActiveModelReference.InternalColorToRGBColor(elemColor);
            }

            System.Drawing.Color col = System.Drawing.Color.FromArgb(rgb);
            // Only the red, green and blue channels of the converted colour are kept. The alpha
            // always comes from the alfa argument.
            return renvalio.mapping3d.sdk.viewer.Color.fromRGBA(col.R, col.G, col.B, alfa);
        }

        
        /// <summary>
        /// Converts the current selection and replaces or clears the viewer's overlays. Exceptions
        /// are caught and only logged.
        /// </summary>
        internal static void doAddOverlays(Viewer3DM viewer)
        {

            try
            {
                Message.WriteLine("Overlays: Adding the selected features as overlays");

                // Create overlay objects
                AList<MapObject> objects = GetSelectedEntities();
                Message.WriteLine("Overlays: Created " + objects.size() + " map objects");

                // An empty selection clears the viewer's overlays instead of adding nothing.
                if (objects.size() > 0)
                {
                    viewer.addOverlayObjects(objects);
                }
                else
                {
                    viewer.clearOverlayObjects();
                }

                // Unselect all elements
                Utilities.ComApp.ActiveModelReference.UnselectAllElements();
            }
            catch (Exception e)
            {
                Message.WriteLine("Overlays: Error while adding overlays: " + e);
            }
        }
    }
}
