// Replacement for the outside library Microsoft.Msagl.GraphViewerGdi: GViewer, written from the
// callers (src/TargetMapping/NetworkView.xaml.cs). Layout is handed on to the Msagl package.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Core.Layout;
using Microsoft.Msagl.Drawing;
using Microsoft.Msagl.Layout.Layered;
using Microsoft.Msagl.Miscellaneous;
using DrawingColor = Microsoft.Msagl.Drawing.Color;
using DrawingNode = Microsoft.Msagl.Drawing.Node;
using GeometryNode = Microsoft.Msagl.Core.Layout.Node;

namespace Microsoft.Msagl.GraphViewerGdi
{
	/// <summary>
	/// A Windows Forms control that lays out a Microsoft.Msagl.Drawing graph with the Msagl package
	/// and draws it with GDI+, fitted to the control. The toolbar zooms; dragging the background
	/// pans, the wheel zooms. The node under the mouse is SelectedObject; clicks select nodes (Ctrl
	/// toggles, Shift adds) and double clicks report the node under the mouse.
	/// </summary>
	public class GViewer : UserControl, IViewer
	{
		private const int ZoomInImage = 0;
		private const int ZoomOutImage = 1;
		private const int ZoomFitImage = 2;
		private readonly Dictionary<DrawingNode, PointF> _centers = new Dictionary<DrawingNode, PointF>();
		private readonly Dictionary<DrawingNode, RectangleF> _drawnBounds = new Dictionary<DrawingNode, RectangleF>();
		private readonly List<DrawingNode> _selectedNodes = new List<DrawingNode>();
		private readonly ToolBarButton _zoomInButton = new ToolBarButton { ImageIndex = ZoomInImage, ToolTipText = "Zoom In" };
		private readonly ToolBarButton _zoomOutButton = new ToolBarButton { ImageIndex = ZoomOutImage, ToolTipText = "Zoom Out" };
		private readonly ToolBarButton _zoomFitButton = new ToolBarButton { ImageIndex = ZoomFitImage, ToolTipText = "Fit" };
		private Graph _graph;
		private RectangleF _graphBounds;
		private double _zoom = 1;
		private PointF _pan;
		private System.Drawing.Point _mouseDownPosition;
		private System.Drawing.Point _lastMousePosition;
		private bool _dragging;
		private EventHandler<MsaglMouseEventArgs> _msaglMouseMove;

		public GViewer()
		{
			DoubleBuffered = true;
			BackColor = System.Drawing.Color.White;
			ToolBar = new ToolBar { Appearance = ToolBarAppearance.Flat, ImageList = CreateImages(), Dock = DockStyle.Top };
			ToolBar.Buttons.AddRange(new[] { _zoomInButton, _zoomOutButton, _zoomFitButton });
			ToolBar.ButtonClick += OnToolBarButtonClick;
			Controls.Add(ToolBar);
		}

		/// <summary>
		/// The node under the mouse changed (see SelectedObject).
		/// </summary>
		public event EventHandler SelectionChanged;

		public event Action NodeDoubleClickedEvent;

		/// <summary>
		/// The set of clicked (selected) nodes changed, by the mouse or by SelectNodes.
		/// </summary>
		public event Action<IEnumerable<DrawingNode>> NodeSelectionChanged;

		event EventHandler<MsaglMouseEventArgs> IViewer.MouseMove
		{
			add { _msaglMouseMove += value; }
			remove { _msaglMouseMove -= value; }
		}

		/// <summary>
		/// The toolbar: zoom in, zoom out and fit. Its image list holds eight 16x16 images: 0 zoom
		/// in, 1 zoom out, 2 fit, 3 blank, 4 redo, 5 redo unavailable, 6 undo, 7 undo unavailable;
		/// the host adds its own buttons with those images.
		/// </summary>
		public ToolBar ToolBar { get; }

		public LayoutMethod CurrentLayoutMethod { get; set; }

		// The switches below hide buttons this viewer does not have (open, print, navigation,
		// undo/redo, layout settings, save graph, save image, reset layout); they are kept as set.
		public bool OpenGraphVisible { get; set; }
		public bool PrintButtonVisible { get; set; }
		public bool NavigationVisible { get; set; }
		public bool UndoRedoButtonVisible { get; set; }
		public bool LayoutAlgorithmSettingsButtonVisible { get; set; }
		public bool SaveGraphButtonVisible { get; set; }
		public bool SaveButtonVisible { get; set; }
		public bool ResetLayoutVisible { get; set; }

		/// <summary>
		/// The graph shown; setting it lays it out and fits it to the control.
		/// </summary>
		public Graph Graph
		{
			get { return _graph; }
			set
			{
				_graph = value;
				_selectedNodes.Clear();
				_drawnBounds.Clear();
				SelectedObject = null;
				Layout(value);
				_zoom = 1;
				_pan = PointF.Empty;
				Invalidate();
			}
		}

		/// <summary>
		/// The node under the mouse, or null.
		/// </summary>
		public object SelectedObject { get; private set; }

		/// <summary>
		/// Makes the nodes the selected set and raises NodeSelectionChanged.
		/// </summary>
		public void SelectNodes(List<DrawingNode> nodes)
		{
			_selectedNodes.Clear();
			_selectedNodes.AddRange(nodes);
			NodeSelectionChanged?.Invoke(_selectedNodes.ToList());
			Invalidate();
		}

		#region Layout

		/// <summary>
		/// Lays the graph out with its own settings, or layered when it has none, and keeps each
		/// node's centre (y up, as Msagl gives it) and the bounding box.
		/// </summary>
		private void Layout(Graph graph)
		{
			_centers.Clear();
			_graphBounds = RectangleF.Empty;
			if (graph == null || graph.NodeCount == 0)
				return;

			var geometry = new GeometryGraph();
			var map = new Dictionary<DrawingNode, GeometryNode>();
			using (var bitmap = new Bitmap(1, 1))
			using (var g = Graphics.FromImage(bitmap))
			{
				foreach (var node in graph.NodeMap.Values)
				{
					var size = GetNodeSize(g, node);
					var geometryNode = new GeometryNode(CurveFactory.CreateEllipse(size.Width / 2, size.Height / 2, new Microsoft.Msagl.Core.Geometry.Point()), node);
					map.Add(node, geometryNode);
					geometry.Nodes.Add(geometryNode);
				}
			}
			foreach (var edge in graph.Edges)
			{
				if (edge.SourceNode != edge.TargetNode)
					geometry.Edges.Add(new Microsoft.Msagl.Core.Layout.Edge(map[edge.SourceNode], map[edge.TargetNode]));
			}

			var settings = graph.LayoutAlgorithmSettings ?? new SugiyamaLayoutSettings();
			LayoutHelpers.CalculateLayout(geometry, settings, null);

			foreach (var pair in map)
				_centers[pair.Key] = new PointF((float)pair.Value.Center.X, (float)pair.Value.Center.Y);
			var box = geometry.BoundingBox;
			var margin = (float)graph.Attr.Margin;
			_graphBounds = RectangleF.FromLTRB((float)box.Left - margin, (float)box.Bottom - margin, (float)box.Right + margin, (float)box.Top + margin);
		}

		/// <summary>
		/// The size of a node's shape around its label at its current font size and label margin;
		/// a circle takes the larger side.
		/// </summary>
		private static SizeF GetNodeSize(Graphics g, DrawingNode node)
		{
			using (var font = new Font(FontFamily.GenericSansSerif, (float)node.Label.FontSize, GraphicsUnit.Pixel))
			{
				var text = g.MeasureString(node.Label.Text ?? string.Empty, font);
				// An ellipse holding a w x h box is sqrt(2) times larger than the box.
				float width = (text.Width + 2 * node.Attr.LabelMargin) * 1.42f;
				float height = (text.Height + 2 * node.Attr.LabelMargin) * 1.42f;
				if (node.Attr.Shape == Shape.Circle)
					width = height = Math.Max(width, height);
				return new SizeF(width, height);
			}
		}

		#endregion

		#region Drawing

		private RectangleF ViewArea
		{
			get
			{
				int top = ToolBar.Visible ? ToolBar.Height : 0;
				return new RectangleF(0, top, ClientSize.Width, Math.Max(1, ClientSize.Height - top));
			}
		}

		/// <summary>
		/// The scale from graph units to pixels: the fit of the bounding box times the zoom.
		/// </summary>
		private float Scale
		{
			get
			{
				var area = ViewArea;
				if (_graphBounds.Width <= 0 || _graphBounds.Height <= 0)
					return 1;
				return (float)(Math.Min(area.Width / _graphBounds.Width, area.Height / _graphBounds.Height) * _zoom);
			}
		}

		/// <summary>
		/// Maps a graph point (y up) to the control, centring the bounding box and adding the pan.
		/// </summary>
		private PointF ToScreen(PointF p)
		{
			var area = ViewArea;
			float scale = Scale;
			float cx = _graphBounds.Left + _graphBounds.Width / 2;
			float cy = _graphBounds.Top + _graphBounds.Height / 2;
			return new PointF(area.Left + area.Width / 2 + (p.X - cx) * scale + _pan.X, area.Top + area.Height / 2 - (p.Y - cy) * scale + _pan.Y);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			_drawnBounds.Clear();
			if (_graph == null)
				return;
			var g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.SetClip(ViewArea);
			float scale = Scale;

			// The host's delegate may restyle each node, so it runs before anything is drawn.
			var drawn = new List<DrawingNode>();
			foreach (var node in _graph.NodeMap.Values)
			{
				if (node.IsHidden || !_centers.ContainsKey(node))
					continue;
				if (node.DrawNodeDelegate != null && node.DrawNodeDelegate(node, g))
					continue;
				drawn.Add(node);
			}

			foreach (var edge in _graph.Edges)
			{
				if (edge.Attr.Color.A == 0 || !_centers.ContainsKey(edge.SourceNode) || !_centers.ContainsKey(edge.TargetNode))
					continue;
				using (var pen = new Pen(ToGdi(edge.Attr.Color), Math.Max(1, scale)))
					g.DrawLine(pen, ToScreen(_centers[edge.SourceNode]), ToScreen(_centers[edge.TargetNode]));
			}

			foreach (var node in drawn)
				DrawNode(g, node, scale);
		}

		private void DrawNode(Graphics g, DrawingNode node, float scale)
		{
			var size = GetNodeSize(g, node);
			var center = ToScreen(_centers[node]);
			var bounds = new RectangleF(center.X - size.Width * scale / 2, center.Y - size.Height * scale / 2, size.Width * scale, size.Height * scale);
			_drawnBounds[node] = bounds;

			using (var fill = new SolidBrush(ToGdi(node.Attr.FillColor)))
				g.FillEllipse(fill, bounds);
			if (node.Attr.Color.A != 0 && node.Attr.LineWidth > 0)
			{
				using (var pen = new Pen(ToGdi(node.Attr.Color), (float)Math.Max(1, node.Attr.LineWidth * scale)))
					g.DrawEllipse(pen, bounds);
			}
			if (string.IsNullOrEmpty(node.Label.Text) || node.Label.FontSize * scale < 1)
				return;
			using (var font = new Font(FontFamily.GenericSansSerif, (float)(node.Label.FontSize * scale), GraphicsUnit.Pixel))
			using (var brush = new SolidBrush(ToGdi(node.Label.FontColor)))
			using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
			{
				g.DrawString(node.Label.Text, font, brush, bounds, format);
			}
		}

		private static System.Drawing.Color ToGdi(DrawingColor color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		/// <summary>
		/// Draws the toolbar images: zoom in, zoom out, fit, a blank, then redo and undo arrows,
		/// each in black and in grey for unavailable.
		/// </summary>
		private static ImageList CreateImages()
		{
			var images = new ImageList { ImageSize = new System.Drawing.Size(16, 16), ColorDepth = ColorDepth.Depth32Bit };
			images.Images.Add(DrawImage(g => { g.DrawLine(Pens.Black, 3, 8, 13, 8); g.DrawLine(Pens.Black, 8, 3, 8, 13); }));
			images.Images.Add(DrawImage(g => g.DrawLine(Pens.Black, 3, 8, 13, 8)));
			images.Images.Add(DrawImage(g => g.DrawRectangle(Pens.Black, 2, 3, 11, 9)));
			images.Images.Add(DrawImage(g => { }));
			images.Images.Add(DrawImage(g => DrawArrow(g, Brushes.Black, false)));
			images.Images.Add(DrawImage(g => DrawArrow(g, Brushes.Gray, false)));
			images.Images.Add(DrawImage(g => DrawArrow(g, Brushes.Black, true)));
			images.Images.Add(DrawImage(g => DrawArrow(g, Brushes.Gray, true)));
			return images;
		}

		private static Bitmap DrawImage(Action<Graphics> draw)
		{
			var bitmap = new Bitmap(16, 16);
			using (var g = Graphics.FromImage(bitmap))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				draw(g);
			}
			return bitmap;
		}

		/// <summary>
		/// A horizontal arrow pointing left (undo) or right (redo).
		/// </summary>
		private static void DrawArrow(Graphics g, Brush brush, bool left)
		{
			g.FillRectangle(brush, 4, 7, 8, 2);
			var head = left
				? new[] { new PointF(1, 8), new PointF(6, 3), new PointF(6, 13) }
				: new[] { new PointF(15, 8), new PointF(10, 3), new PointF(10, 13) };
			g.FillPolygon(brush, head);
		}

		#endregion

		#region Mouse

		private DrawingNode HitNode(System.Drawing.Point p)
		{
			// The last drawn node is on top, so the search runs backwards.
			foreach (var pair in _drawnBounds.Reverse())
			{
				var r = pair.Value;
				double dx = (p.X - (r.X + r.Width / 2)) / (r.Width / 2);
				double dy = (p.Y - (r.Y + r.Height / 2)) / (r.Height / 2);
				if (dx * dx + dy * dy <= 1 && !pair.Key.IsHidden)
					return pair.Key;
			}
			return null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			_mouseDownPosition = _lastMousePosition = e.Location;
			_dragging = e.Button == MouseButtons.Left && HitNode(e.Location) == null;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (_dragging)
			{
				_pan = new PointF(_pan.X + e.X - _lastMousePosition.X, _pan.Y + e.Y - _lastMousePosition.Y);
				_lastMousePosition = e.Location;
				Invalidate();
			}
			var node = HitNode(e.Location);
			if (node != SelectedObject)
			{
				SelectedObject = node;
				Cursor = node != null ? Cursors.Hand : Cursors.Default;
				SelectionChanged?.Invoke(this, EventArgs.Empty);
			}
			_msaglMouseMove?.Invoke(this, new MsaglMouseEventArgs(e.Button == MouseButtons.Left));
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (SelectedObject != null)
			{
				SelectedObject = null;
				SelectionChanged?.Invoke(this, EventArgs.Empty);
			}
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// A left click (not a drag) selects the node under the mouse, or clears the selection on
		/// the background; Ctrl toggles the node and Shift adds it.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			_dragging = false;
			if (e.Button != MouseButtons.Left || Math.Abs(e.X - _mouseDownPosition.X) + Math.Abs(e.Y - _mouseDownPosition.Y) > 3)
				return;
			var node = HitNode(e.Location);
			if ((ModifierKeys & Keys.Control) != 0)
			{
				if (node == null)
					return;
				if (!_selectedNodes.Remove(node))
					_selectedNodes.Add(node);
			}
			else if ((ModifierKeys & Keys.Shift) != 0)
			{
				if (node == null || _selectedNodes.Contains(node))
					return;
				_selectedNodes.Add(node);
			}
			else
			{
				_selectedNodes.Clear();
				if (node != null)
					_selectedNodes.Add(node);
			}
			NodeSelectionChanged?.Invoke(_selectedNodes.ToList());
			Invalidate();
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (e.Button == MouseButtons.Left && HitNode(e.Location) != null)
				NodeDoubleClickedEvent?.Invoke();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			Zoom(e.Delta > 0 ? 1.2 : 1 / 1.2);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Invalidate();
		}

		private void OnToolBarButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if (e.Button == _zoomInButton)
				Zoom(1.2);
			else if (e.Button == _zoomOutButton)
				Zoom(1 / 1.2);
			else if (e.Button == _zoomFitButton)
			{
				_zoom = 1;
				_pan = PointF.Empty;
				Invalidate();
			}
		}

		/// <summary>
		/// Zooms about the centre of the view.
		/// </summary>
		private void Zoom(double factor)
		{
			_zoom *= factor;
			_pan = new PointF((float)(_pan.X * factor), (float)(_pan.Y * factor));
			Invalidate();
		}

		#endregion
	}
}
