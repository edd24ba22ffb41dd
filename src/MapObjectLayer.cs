namespace plugin_3dm_microstation
{

	using System.Collections.Generic;

	using Bentley.Interop.MicroStationDGN;
	using Bentley.MstnPlatformNET.InteropServices;

	using renvalio.mapping3d.sdk.viewer;

	using MapObject = renvalio.mapping3d.sdk.viewer.MapObject;

	using Message = com.nordenia.tool.message.Message;

	// Map layer class: draws the viewer's map objects into the design file, on a level named after the layer
	internal class MapObjectLayer
	{

	  private string name;
	  private PluginMicrostation viewerHost;
	  private List<Element> elements;

	  internal MapObjectLayer(string name, PluginMicrostation viewerHost)
	  {
		this.name = name;
		this.viewerHost = viewerHost;
		this.elements = new List<Element>();
	  }

	  // The level of the layer, made where missing
	  private Level getLevel()
	  {
		foreach (Level level in Utilities.ComApp.ActiveDesignFile.Levels)
		{
		  if (level.Name == name)
		  {
			return level;
		  }
		}
		return Utilities.ComApp.ActiveDesignFile.AddNewLevel(name);
	  }

	  // Called from the timer thread. Replaces the elements drawn last time; false when that failed.
	  internal bool update(AList<MapObject> mapObjects)
	  {
		try
		{
		  ModelReference document = viewerHost.getDocument();
		  lock (elements)
		  {
			foreach (Element element in elements)
			{
			  document.RemoveElement(element);
			}
			elements.Clear();

			if (mapObjects != null)
			{
			  Level level = getLevel();
			  for (int i = 0; i < mapObjects.size(); i++)
			  {
				addMapObject(document, level, mapObjects.get(i));
			  }
			}
			Message.WriteLine("MapObjectLayer: Drew " + elements.Count + " elements on level '" + name + "'");
		  }

		  // Refresh the layers drawn after this one
		  viewerHost.refreshMapCanvas(name);
		  return true;
		}
		catch (System.Exception e)
		{
		  Message.WriteLine("MapObjectLayer: Error while updating layer '" + name + "': " + e);
		  return false;
		}
	  }

	  private void addMapObject(ModelReference document, Level level, MapObject mapObject)
	  {
		object geometry = MapObjects.GetMapObjectGeometry(mapObject);
		if (geometry is List<Point3d>)
		{
		  // A point element is a zero-length line
		  Point3d point = ((List<Point3d>)geometry)[0];
		  Point3d[] vertices = { point, point };
		  addElement(document, level, mapObject.color, Utilities.ComApp.CreateLineElement1(null, ref vertices));
		}
		else if (geometry is List<List<Point3d>>)
		{
		  List<List<Point3d>> parts = (List<List<Point3d>>)geometry;
		  // A symbol's first part is its origin, where its other parts are placed
		  bool isSymbol = mapObject.spatialPoint != null;
		  for (int pi = isSymbol ? 1 : 0; pi < parts.Count; pi++)
		  {
			Point3d[] vertices = parts[pi].ToArray();
			if (isSymbol)
			{
			  for (int pj = 0; pj < vertices.Length; pj++)
			  {
				vertices[pj].X += parts[0][0].X;
				vertices[pj].Y += parts[0][0].Y;
				vertices[pj].Z += parts[0][0].Z;
			  }
			}

			if (isSymbol || mapObject.spatialLine != null)
			{
			  addElement(document, level, mapObject.color, Utilities.ComApp.CreateLineElement1(null, ref vertices));
			}
			else
			{
			  MsdFillMode fillMode = mapObject.fillColor != null ? MsdFillMode.msdFillModeFilled : MsdFillMode.msdFillModeNotFilled;
			  Element shape = Utilities.ComApp.CreateShapeElement1(null, ref vertices, fillMode);
			  if (mapObject.fillColor != null)
			  {
				shape.FillColor = getColorIndex(document, mapObject.fillColor);
			  }
			  addElement(document, level, mapObject.color, shape);
			}
		  }
		}
	  }

	  private static int getColorIndex(ModelReference document, Color color)
	  {
		return document.RGBColorToInternalColor((color.r << 16) | (color.g << 8) | color.b);
	  }

	  private void addElement(ModelReference document, Level level, Color color, Element element)
	  {
		element.Level = level;
		if (color != null)
		{
		  element.Color = getColorIndex(document, color);
		  element.Transparency = 1.0 - color.a / 255.0;
		}
		else
		{
		  // The level's colour
		  element.Color = -1;
		}
		document.AddElement(element);
		elements.Add(element);
	  }

	  // Redraws the layer's elements; this fires no view redraw event
	  internal void refresh()
	  {
		lock (elements)
		{
		  foreach (Element element in elements)
		  {
			element.Redraw(MsdDrawingMode.msdDrawingModeNormal);
		  }
		}
	  }

	  internal void setVisible(bool visible)
	  {
		Message.WriteLine("MapObjectLayer: Level '" + name + "' " + (visible ? "shown" : "hidden"));
		getLevel().IsDisplayed = visible;
	  }
	}
}
