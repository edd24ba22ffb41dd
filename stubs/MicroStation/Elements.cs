// Stand-in for MicroStation (a CAD host): the elements of a design file, written from the add-in's calls.
// One class holds what every element type needs; the subclasses are there for the add-in's casts.
namespace Bentley.Interop.MicroStationDGN
{
	using System;
	using System.Collections.Generic;

	public class Element : VertexList
	{
		// Vertices of lines, line strings and shapes; the curve of arcs and ellipses; the members of
		// cells and complex shapes
		internal Point3d[] vertices = new Point3d[0];
		internal Ellipse3d ellipse;
		internal Element[] members = new Element[0];

		internal Element(MsdElementType type)
		{
			Type = type;
		}

		public MsdElementType Type { get; private set; }
		public Level Level { get; set; }
		// A colour index of the design file's colour table; -1 takes the level's colour
		public int Color { get; set; }
		// 0 is opaque, 1 fully transparent
		public double Transparency { get; set; }
		public int LineWeight { get; set; }
		public MsdFillMode FillMode { get; set; }
		public int FillColor { get; set; }

		public bool IsClosedElement()
		{
			return Type == MsdElementType.msdElementTypeShape || Type == MsdElementType.msdElementTypeComplexShape || Type == MsdElementType.msdElementTypeEllipse;
		}

		// Arcs and ellipses give points along their curve, 36 segments to a full turn; complex
		// shapes the vertices of their members in turn
		public Point3d[] ConstructVertexList(double tolerance)
		{
			if (Type == MsdElementType.msdElementTypeEllipse || Type == MsdElementType.msdElementTypeArc)
			{
				int segments = Math.Max(2, (int)Math.Ceiling(36.0 * Math.Abs(ellipse.Sweep) / (2.0 * Math.PI)));
				List<Point3d> points = new List<Point3d>();
				for (int i = 0; i <= segments; i++)
				{
					double angle = ellipse.Start + ellipse.Sweep * i / segments;
					double c = Math.Cos(angle), s = Math.Sin(angle);
					points.Add(new Point3d
					{
						X = ellipse.Center.X + c * ellipse.Vector0.X + s * ellipse.Vector90.X,
						Y = ellipse.Center.Y + c * ellipse.Vector0.Y + s * ellipse.Vector90.Y,
						Z = ellipse.Center.Z + c * ellipse.Vector0.Z + s * ellipse.Vector90.Z
					});
				}
				if (IsClosedElement())
				{
					points[segments] = points[0];
				}
				return points.ToArray();
			}
			if (members.Length > 0)
			{
				List<Point3d> points = new List<Point3d>();
				foreach (Element member in members)
				{
					points.AddRange(member.ConstructVertexList(tolerance));
				}
				return points.ToArray();
			}
			return GetVertices();
		}

		public VertexList AsVertexList()
		{
			return this;
		}

		public Point3d[] GetVertices()
		{
			return (Point3d[])vertices.Clone();
		}

		public LineElement AsLineElement()
		{
			return (LineElement)this;
		}

		public ShapeElement AsShapeElement()
		{
			return (ShapeElement)this;
		}

		public ComplexShapeElement AsComplexShapeElement()
		{
			return (ComplexShapeElement)this;
		}

		public CellElement AsCellElement()
		{
			return (CellElement)this;
		}

		public SharedCellElement AsSharedCellElement()
		{
			return (SharedCellElement)this;
		}

		public ElementEnumerator GetSubElements()
		{
			return new ElementEnumerator(members);
		}

		// The stand-in renders nothing; redrawing one element fires no view event
		public void Redraw(MsdDrawingMode DrawMode)
		{
		}
	}

	public class LineElement : Element
	{
		internal LineElement(MsdElementType type) : base(type) { }
	}

	public class ShapeElement : Element
	{
		internal ShapeElement() : base(MsdElementType.msdElementTypeShape) { }
	}

	public class ComplexShapeElement : Element
	{
		internal ComplexShapeElement() : base(MsdElementType.msdElementTypeComplexShape) { }
	}

	public class CellElement : Element
	{
		internal CellElement() : base(MsdElementType.msdElementTypeCellHeader) { }
	}

	public class SharedCellElement : Element
	{
		internal SharedCellElement() : base(MsdElementType.msdElementTypeSharedCell) { }
	}

	public class ElementEnumerator
	{
		private readonly Element[] elements;
		private int index = -1;

		internal ElementEnumerator(Element[] elements)
		{
			this.elements = elements;
		}

		public bool MoveNext()
		{
			return ++index < elements.Length;
		}

		public Element Current
		{
			get { return elements[index]; }
		}
	}
}
