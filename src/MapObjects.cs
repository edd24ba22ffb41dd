/*
 * Converts geometry between the drawing's master units and the viewer's geographic coordinates,
 * and adds drawing elements built from viewer coordinates. TransformPointToViewer and
 * TransformPointToHost both use HOST_CRS, so it must be assigned before any conversion runs.
 * InsertPoint, InsertLine and InsertArea pass their input through GetMapObjectGeometry, which
 * turns a MapObject into host points. They then add a filled circle, weighted lines or filled
 * shapes to the plugin document. The shape of GetMapObjectGeometry's result depends on which
 * spatial field is set, so each caller casts it to the form it expects.
 */
using System;
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using renvalio.mapping3d.sdk.viewer;
using com.nordenia.tool.message;

namespace plugin_3dm_microstation
{
    /// <summary>
    /// Class for converting features to/from map objects in the Viewer3DM.
    /// This class can be used for instanciating overlays as well as being used during editing.
    /// </summary>
    internal class MapObjects
    {
        internal static string CRS = Constants.CRS_WGS84;
        /// <summary>
        /// Written as a string into every Coordinate made in this class, so viewer points carry
        /// this code as their CRS.
        /// </summary>
        internal static int VIEWER_CRS_CODE = 4326;
        internal static GeographicCoordinateSystem VIEWER_CRS = null;
        /// <summary>
        /// Starts as null, and every conversion below dereferences it, so it must be assigned
        /// before the first transform.
        /// </summary>
        internal static GeographicCoordinateSystem HOST_CRS = null;

        internal static Coordinate TransformPointToViewer(Point3d src)
        {
            // The result is marked 3D only when the host point has a nonzero Z. A point at Z 0.0
            // still passes its elevation but becomes a 2D coordinate.
            GeoPoint3D geoPoint = MapObjects.HOST_CRS.LatLongFromMasterUnits(ref src);
            return new Coordinate(MapObjects.VIEWER_CRS_CODE.ToString(), geoPoint.Longitude, geoPoint.Latitude, geoPoint.Elevation, src.Z != 0.0);
        }

        /// <summary>
        /// Inverse of TransformPointToViewer: x is taken as longitude, y as latitude and z as
        /// elevation, and the result comes back in drawing master units.
        /// </summary>
        internal static Point3d TransformPointToHost(Coordinate src)
        {
            GeoPoint3D geoPoint = new GeoPoint3D();
            geoPoint.Longitude = src.x;
            geoPoint.Latitude = src.y;
            geoPoint.Elevation = src.z;
            // Uses the same HOST_CRS as the forward transform. The source's is3D flag is not read,
            // so z is always passed in as elevation.
            return MapObjects.HOST_CRS.MasterUnitsFromLatLong(ref geoPoint);
        }

        /// <summary>
        /// Returns a scale taken from the first view that is both open and selected. It returns 1.0
        /// when no such view exists or when any step throws. It takes the longitude span between
        /// the view origin and its far corner, scales that span by a constant and the cosine of the
        /// origin latitude, and divides by the corner's pixel X times a second constant. Example: a
        /// span of 0.01 at latitude 0 gives 1113.19; with a corner pixel X of 1000 the divisor is
        /// about 0.2646, giving a scale of about 4207.
        /// </summary>
        internal static double GetDocumentScale()
        {
            double documentScale = 1.0;
            try
            {
                foreach (View view in Utilities.ComApp.ActiveDesignFile.Views)
                {
                    if (view.IsOpen && view.IsSelected)
                    {
                        // Calculate the pixel size
                        Point3d p3dOriginE = new Point3d { X = view.Origin.X + view.Extents.X, Y = view.Origin.Y, Z = 0.0 };
                        Point2d p2dCorner = view.GetPixelPosition(ref p3dOriginE, true);
                        
                        Point3d p3dOriginMax = view.Origin;
                        p3dOriginMax.X += view.Extents.X;
                        p3dOriginMax.Y += view.Extents.Y;
                        
                        Coordinate p1 = TransformPointToViewer(p3dOriginMax);
                        Coordinate p2 = TransformPointToViewer(view.Origin);
                        
                        // Only the x difference enters the result below; the y difference is
                        // computed but not used.
                        Coordinate diffP = new Coordinate(p2.crs, p1.x-p2.x, p1.y-p2.y, 0, false);
                        diffP.x = diffP.x * (111319.0 * Math.Cos(p2.y * Math.PI / 180.0));
                        
                        // Calculate scale
                        documentScale = diffP.x / (p2dCorner.X * 0.000264583333);

                        break;
                    }
                }
            }
            catch
            {
                documentScale = 1.0;
            }
            return documentScale;
        }

        internal static void InsertPoint(Coordinate pt)
        {
            Message.WriteLine("MapObjects: InsertPoint...");

            // The MapObject has no symbolPath, so GetMapObjectGeometry returns the single-point
            // list form and this cast holds.
            List<Point3d> geom = (List<Point3d>)GetMapObjectGeometry(new MapObject() { spatialPoint = pt });

            // Calculate the pixel size
            double pixelSize = 0.0;
            foreach (View view in Utilities.ComApp.ActiveDesignFile.Views)
            {
                if (view.IsOpen && view.IsSelected)
                {
                    Point3d p3dOrigin = view.Origin;
                    Point3d p3dExtents = view.Extents;
                    
                    // Find a pixel sized using GetPixelPosition
                    Point3d p3dOriginE = new Point3d { X = p3dOrigin.X + p3dExtents.X, Y = p3dOrigin.Y, Z = 0.0 };
                    Point2d p2dCorner = view.GetPixelPosition(ref p3dOriginE, true);

                    // pixelSize stays 0.0 when no open, selected view is found. Example: extents Y
                    // of 500 over a corner pixel Y of 1000 gives 0.5 master units per pixel.
                    pixelSize = p3dExtents.Y / p2dCorner.Y;
                    break;
                }
            }
            
            // Create an ellipse with the width of 8 pixels

			Ellipse3d ellipse = new Ellipse3d();
            ellipse.Center = Utilities.ComApp.Point3dFromXYZ(geom[0].X, geom[0].Y, geom[0].Z);
            ellipse.Start = 0.0;
            ellipse.Sweep = Math.PI*2.0;
            // Both axis vectors are four pixels long, giving an eight-pixel diameter. With a
            // pixelSize of 0.5, the radius is 2.0 master units.
            ellipse.Vector0 = Utilities.ComApp.Point3dFromXYZ(pixelSize*4, 0.0, 0.0);
            ellipse.Vector90 = Utilities.ComApp.Point3dFromXYZ(0.0, pixelSize*4, 0.0);
            Bentley.Interop.MicroStationDGN.Element circle = Utilities.ComApp.CreateEllipticalElement1(null, ref ellipse, Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeFilled);
            PluginMicrostation.INSTANCE.getDocument().AddElement(circle);
        }

        internal static void InsertLine(CoordinatePath path, bool closed)
        {
            Message.WriteLine("MapObjects: InsertLine...");

            // Create the geometry
            MapObject mapObject = new MapObject();
            mapObject.spatialLine = path;
            List<List<Point3d>> geom = (List<List<Point3d>>)GetMapObjectGeometry(mapObject);

            // Create the features
            foreach (List<Point3d> points in geom)
            {
                // A closed line ends back at its first vertex
                if (closed)
                {
                    // Appends to the list that GetMapObjectGeometry built for this call, so the
                    // extra vertex exists only in this element's vertex array.
                    points.Add(points[0]);
                }
                Point3d[] vertices = points.ToArray();
                // One line element is added per path part, so a multi-part path becomes several
                // separate lines.
                LineElement line = Utilities.ComApp.CreateLineElement1(null, ref vertices);

                line.LineWeight = 3;
                PluginMicrostation.INSTANCE.getDocument().AddElement(line);
            }
        }

        internal static void InsertArea(CoordinatePath path)
        {
            Message.WriteLine("MapObjects: InsertArea...");

            // Create the geometry
            MapObject mapObject = new MapObject();
            // The path is set as spatialLine, not spatialArea, so GetMapObjectGeometry appends no
            // closing vertex. Each part reaches the shape with exactly the vertices it was given.
            mapObject.spatialLine = path;
            List<List<Point3d>> geom = (List<List<Point3d>>)GetMapObjectGeometry(mapObject);

            // Create the features
            foreach (List<Point3d> points in geom)
            {
                Point3d[] vertices = points.ToArray();
                ShapeElement shape = Utilities.ComApp.CreateShapeElement1(null, ref vertices, Bentley.Interop.MicroStationDGN.MsdFillMode.msdFillModeFilled);
                
                PluginMicrostation.INSTANCE.getDocument().AddElement(shape);
            }
        }

        #region get geometry & point symbols...

        /// <summary>
        /// Takes the plain average of every vertex across all parts. Example: (0,0) and (2,4) give
        /// (1,2).
        /// </summary>
        private static Coordinate GetPathCentroid(CoordinatePath path)
        {
            double x = 0.0, y = 0.0, z = 0.0;
            int n = 0;
            foreach (CoordinatePart part in path.parts.toArray())
            {
                foreach (Coordinate p in part.points.toArray())
                {
                    x += p.x;
                    y += p.y;
                    if (p.is3D)
                    {
                        z += p.z;
                    }
                    n++;
                }
            }
            // A path with no vertices has no centroid, so null is returned instead of dividing by
            // zero.
            if (n == 0)
            {
                return null;
            }
            // z is averaged over all n vertices, including 2D ones that added nothing to it. The
            // result is flagged 3D only when that sum is nonzero.
            return new Coordinate(path.crs, x / n, y / n, z / n, z != 0.0);
        }

        internal static Coordinate GetMapObjectCentroid(MapObject mapObject)
        {
            // The checks run point, then line, then area, so a point wins when more than one field
            // is set.
            if (mapObject.spatialPoint != null)
            {
                return mapObject.spatialPoint;
            }
            if (mapObject.spatialLine != null)
            {
                return GetPathCentroid(mapObject.spatialLine);
            }
            if (mapObject.spatialArea != null)
            {
                return GetPathCentroid(mapObject.spatialArea);
            }
            return null;
        }

        private static Point3d GetSymbolPathOrigin(MapObject mapObject)
        {
            return TransformPointToHost(GetMapObjectCentroid(mapObject));
        }

        /// <summary>
        /// Builds the symbol form of the geometry. Part 0 holds only the object's centroid,
        /// converted to host units. The remaining parts copy the symbol path's coordinates without
        /// any transform.
        /// </summary>
        private static List<List<Point3d>> GetSymbolPathGeometry(MapObject mapObject)
        {
            List<List<Point3d>> parts = new List<List<Point3d>>();

            // The first part is the origin point of the symbol
            List<Point3d> points = new List<Point3d>();
            points.Add(GetSymbolPathOrigin(mapObject));
            parts.Add(points);

            // Add the parts of the symbol
            for (int pi = 0; pi < mapObject.symbolPath.parts.size(); pi++)
            {
                points = new List<Point3d>();

                CoordinatePart part = mapObject.symbolPath.parts.get(pi);
                for (int pj = 0; pj < part.points.size(); pj++)
                {
                    Coordinate p = part.points.get(pj);
                    points.Add(new Point3d() { X = p.x, Y = p.y, Z = p.z });
                }

                // Add the closing points if not closed yet
                if (part.points.get(0).x != part.points.get(part.points.size() - 1).x || part.points.get(0).y != part.points.get(part.points.size() - 1).y || part.points.get(0).z != part.points.get(part.points.size() - 1).z)
                {
                    Coordinate p = part.points.get(0);
                    points.Add(new Point3d() { X = p.x, Y = p.y, Z = p.z });
                }

                parts.Add(points);
            }
            return parts;
        }

        /// <summary>
        /// Returns a List&lt;Point3d&gt; for a plain point and a List&lt;List&lt;Point3d&gt;&gt;
        /// for a symbol point, a line or an area. It returns null when no spatial field is set.
        /// </summary>
        internal static object GetMapObjectGeometry(MapObject mapObject)
        {
            if (mapObject.spatialPoint != null)
            {
                if (mapObject.symbolPath != null)
                {
                    return GetSymbolPathGeometry(mapObject);
                }
                else
                {
                    // A 2D point keeps its z value through the transform.
                    List<Point3d> points = new List<Point3d>();
                    Point3d pt = TransformPointToHost(mapObject.spatialPoint);
                    points.Add(pt);
                    return points;
                }
            }
            else if (mapObject.spatialLine != null)
            {
                // Add the geometry of the path
                List<List<Point3d>> parts = new List<List<Point3d>>();
                for (int pi = 0; pi < mapObject.spatialLine.parts.size(); pi++)
                {
                    List<Point3d> points = new List<Point3d>();
                    CoordinatePart part = mapObject.spatialLine.parts.get(pi);
                    for (int pj = 0; pj < part.points.size(); pj++)
                    {
                        Point3d pt = TransformPointToHost(part.points.get(pj));
                        points.Add(pt);
                    }
                    parts.Add(points);
                }
                return parts;
            }
            else if (mapObject.spatialArea != null)
            {
                // Add the geometry of the path
                List<List<Point3d>> parts = new List<List<Point3d>>();
                for (int pi = 0; pi < mapObject.spatialArea.parts.size(); pi++)
                {
                    List<Point3d> points = new List<Point3d>();
                    CoordinatePart part = mapObject.spatialArea.parts.get(pi);
                    for (int pj = 0; pj < part.points.size(); pj++)
                    {
                        Point3d pt = TransformPointToHost(part.points.get(pj));
                        points.Add(pt);
                    }
                    
                    // Close the polygon
                    if (part.points.get(0).x != part.points.get(part.points.size() - 1).x || part.points.get(0).y != part.points.get(part.points.size() - 1).y || part.points.get(0).z != part.points.get(part.points.size() - 1).z)
                    {
                        Point3d pt = TransformPointToHost(part.points.get(0));
                        points.Add(pt);
                    }

                    parts.Add(points);
                }
                return parts;
            }
            return null;
        }

        #endregion
    }
}
