// Replacement for the outside library HelixToolkit.Wpf: MeshBuilder, written from the callers
// (src/AltSplice/Splicing3DLineGraph/Splicing3DLineGraphView.xaml.cs).
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
	/// <summary>
	/// Collects triangles of boxes, spheres and tubes into one MeshGeometry3D. Normals and
	/// texture coordinates are not generated: WPF derives the normals from the triangles.
	/// </summary>
	public class MeshBuilder
	{
		private const int SphereThetaDiv = 20;
		private const int SpherePhiDiv = 10;
		private readonly Point3DCollection _positions = new Point3DCollection();
		private readonly Int32Collection _indices = new Int32Collection();

		public MeshBuilder(bool generateNormals, bool generateTextureCoordinates)
		{
		}

		/// <summary>
		/// Adds the six faces of an axis-aligned box, each with its own four corners so the faces
		/// shade flat.
		/// </summary>
		public void AddBox(Rect3D rect)
		{
			double x0 = rect.X, y0 = rect.Y, z0 = rect.Z;
			double x1 = x0 + rect.SizeX, y1 = y0 + rect.SizeY, z1 = z0 + rect.SizeZ;
			AddQuad(new Point3D(x0, y0, z1), new Point3D(x1, y0, z1), new Point3D(x1, y1, z1), new Point3D(x0, y1, z1)); // top
			AddQuad(new Point3D(x0, y1, z0), new Point3D(x1, y1, z0), new Point3D(x1, y0, z0), new Point3D(x0, y0, z0)); // bottom
			AddQuad(new Point3D(x0, y0, z0), new Point3D(x1, y0, z0), new Point3D(x1, y0, z1), new Point3D(x0, y0, z1)); // front
			AddQuad(new Point3D(x1, y1, z0), new Point3D(x0, y1, z0), new Point3D(x0, y1, z1), new Point3D(x1, y1, z1)); // back
			AddQuad(new Point3D(x0, y1, z0), new Point3D(x0, y0, z0), new Point3D(x0, y0, z1), new Point3D(x0, y1, z1)); // left
			AddQuad(new Point3D(x1, y0, z0), new Point3D(x1, y1, z0), new Point3D(x1, y1, z1), new Point3D(x1, y0, z1)); // right
		}

		/// <summary>
		/// Adds a UV sphere of 20 meridians and 10 parallels.
		/// </summary>
		public void AddSphere(Point3D center, double radius)
		{
			int start = _positions.Count;
			for (int p = 0; p <= SpherePhiDiv; p++)
			{
				double phi = Math.PI * p / SpherePhiDiv;
				for (int t = 0; t <= SphereThetaDiv; t++)
				{
					double theta = 2 * Math.PI * t / SphereThetaDiv;
					_positions.Add(new Point3D(
						center.X + radius * Math.Sin(phi) * Math.Cos(theta),
						center.Y + radius * Math.Sin(phi) * Math.Sin(theta),
						center.Z + radius * Math.Cos(phi)));
				}
			}
			AddGrid(start, SpherePhiDiv + 1, SphereThetaDiv + 1);
		}

		/// <summary>
		/// Adds a tube of the given diameter along the path, a ring of thetaDiv points at each
		/// path point joined to the next; a closed tube also joins the last point to the first.
		/// </summary>
		public void AddTube(IList<Point3D> path, double diameter, int thetaDiv, bool isTubeClosed)
		{
			var points = new List<Point3D>(path);
			if (isTubeClosed && points.Count > 1)
				points.Add(points[0]);
			if (points.Count < 2)
				return;

			int start = _positions.Count;
			double radius = diameter / 2;
			for (int i = 0; i < points.Count; i++)
			{
				// Each ring is perpendicular to the local direction of the path.
				var dir = points[Math.Min(i + 1, points.Count - 1)] - points[Math.Max(i - 1, 0)];
				dir.Normalize();
				var u = Vector3D.CrossProduct(dir, Math.Abs(dir.Z) < 0.9 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0));
				u.Normalize();
				// u x dir turns the rings so that the triangles of AddGrid face outwards.
				var v = Vector3D.CrossProduct(u, dir);
				for (int t = 0; t <= thetaDiv; t++)
				{
					double theta = 2 * Math.PI * t / thetaDiv;
					_positions.Add(points[i] + radius * (Math.Cos(theta) * u + Math.Sin(theta) * v));
				}
			}
			AddGrid(start, points.Count, thetaDiv + 1);
		}

		public MeshGeometry3D ToMesh(bool freeze)
		{
			var mesh = new MeshGeometry3D { Positions = _positions.Clone(), TriangleIndices = _indices.Clone() };
			if (freeze)
				mesh.Freeze();
			return mesh;
		}

		private void AddQuad(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
		{
			int i = _positions.Count;
			_positions.Add(p0);
			_positions.Add(p1);
			_positions.Add(p2);
			_positions.Add(p3);
			AddTriangle(i, i + 1, i + 2);
			AddTriangle(i, i + 2, i + 3);
		}

		/// <summary>
		/// Joins a rows x columns grid of positions starting at index start into quads.
		/// </summary>
		private void AddGrid(int start, int rows, int columns)
		{
			for (int r = 0; r < rows - 1; r++)
			{
				for (int c = 0; c < columns - 1; c++)
				{
					int i0 = start + r * columns + c;
					int i1 = i0 + columns;
					AddTriangle(i0, i1, i1 + 1);
					AddTriangle(i0, i1 + 1, i0 + 1);
				}
			}
		}

		private void AddTriangle(int a, int b, int c)
		{
			_indices.Add(a);
			_indices.Add(b);
			_indices.Add(c);
		}
	}
}
