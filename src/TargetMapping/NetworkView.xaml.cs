/*
 * Shows a view model's mapping nodes as an interactive network graph by hosting a graph viewer
 * inside a Windows Forms host within this WPF control, and keeps the two sides in step. When the
 * model raises NodesLoaded, OnNodesLoaded builds a fresh Graph: one pass creates a graph node for
 * each current node, a second pass (DrawNodes) walks links to add edges, and UpdateNodeStyle sets
 * shapes, colours and borders. Selection flows both ways, from graph selection into HighlightNodes
 * and from HighlightChanged back into viewer selection, with two ignore flags stopping each
 * direction from echoing the other. The viewer is built on the first Loaded and torn down on
 * Unloaded only once the model is gone or disposed, after which it is never rebuilt. Print and
 * save render the hosted form to a bitmap and append an image of the legend panel beneath it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Media;
using Microsoft.Msagl.Drawing;
using Microsoft.Msagl.GraphViewerGdi;
using System.Windows.Forms;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Mds;
using TACResources;
using TACResources.Print;

namespace TACViewerLibrary.TargetMapping
{
	using Graph = Microsoft.Msagl.Drawing.Graph;
	public partial class NetworkView
	{
		#region Private

		/// <summary>
		/// Form that wraps _gViewer and becomes the host's child; null before Loaded and after
		/// teardown, and every handler checks for that.
		/// </summary>
		private NetworkGraphForm _gForm;
		private GViewer _gViewer;

		/// <summary>
		/// Set while this view pushes graph selection into the model, so OnHighlightChanged does
		/// not push the same highlight back into the viewer.
		/// </summary>
		private bool _ignoreHighlightChanged;
		/// <summary>
		/// Set while OnHighlightChanged selects nodes in the viewer, so
		/// _gViewer_NodeSelectionChanged does not write that selection back into the model.
		/// </summary>
		private bool _ignoreGraphSelectionChanged;

		private System.Windows.Controls.ToolTip _tooltip;
		private NetworkViewToolTip _tooltipContent;
		/// <summary>
		/// True only while the viewer's selected object maps to a MappingNode and the model enables
		/// tooltips; _gViewer_MouseMove opens the tooltip only in that state.
		/// </summary>
		private bool _showingTooltip;

		private System.Windows.Forms.ToolBarButton _undoButton;
		private System.Windows.Forms.ToolBarButton _redoButton;

		private bool _initialized = false;
		private bool _disposed = false;

		/// <summary>
		/// Generation counter for graph rebuilds: a MappingNode whose VisitedFlag equals it has
		/// already been drawn in the current pass. Incrementing it makes every older mark stale
		/// without resetting any node, e.g. after the third rebuild nodes still marked 2 count as
		/// unvisited.
		/// </summary>
		private int _visitedFlag = 0;

		#endregion

		#region Constructor

		public NetworkView()
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(NetworkView_Loaded);
			this.Unloaded += new RoutedEventHandler(NetworkView_Unloaded);
			// The view model's events reach the public handlers below through the DataContext.
			this.DataContextChanged += (s, e) =>
			{
				// Detaching from the old model before attaching to the new one keeps a replaced
				// model from still driving this view and from holding a reference to it through
				// its event lists.
				var oldVm = e.OldValue as NetworkVM;
				if(oldVm != null)
				{
					oldVm.NodesLoaded -= OnNodesLoaded;
					oldVm.HighlightChanged -= OnHighlightChanged;
					oldVm.ColorScaleChanged -= OnColorScaleChanged;
					oldVm.ShowSubnetworkChanged -= OnShowSubnetworkChanged;
					oldVm.CanUndoRedoChanged -= OnCanUndoRedoChanged;
				}
				var newVm = e.NewValue as NetworkVM;
				if(newVm != null)
				{
					newVm.NodesLoaded += OnNodesLoaded;
					newVm.HighlightChanged += OnHighlightChanged;
					newVm.ColorScaleChanged += OnColorScaleChanged;
					newVm.ShowSubnetworkChanged += OnShowSubnetworkChanged;
					newVm.CanUndoRedoChanged += OnCanUndoRedoChanged;
				}
			};
		}

		#endregion

		#region Grid Event Handlers

		/// <summary>
		/// Copies the star sizes of the outer rows and columns (indexes 0 and 2) into the model so
		/// the split layout is kept there; it does nothing unless the grid is exactly three by
		/// three and a NetworkVM is bound.
		/// </summary>
		private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			var network = this.DataContext as NetworkVM;
			if(_grid != null && _grid.RowDefinitions.Count == 3 && _grid.ColumnDefinitions.Count == 3 && network != null)
			{
				network.Row1Height = _grid.RowDefinitions[0].Height;
				network.Row2Height = _grid.RowDefinitions[2].Height;
				network.Col1Width = _grid.ColumnDefinitions[0].Width;
				network.Col2Width = _grid.ColumnDefinitions[2].Width;
			}
		}

		/// <summary>
		/// Keeps the smaller of the two outer rows, and separately the two outer columns, from
		/// dropping below a tenth of the larger. Example: heights 0.05* and 1* give a ratio of
		/// 0.05, so they are reset to 0.1* and 1.0*. Only applies when all four sizes are
		/// star-sized.
		/// </summary>
		private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if(_grid != null && _grid.RowDefinitions.Count == 3 && _grid.ColumnDefinitions.Count == 3)
			{
				var row1 = _grid.RowDefinitions[0];
				var row2 = _grid.RowDefinitions[2];
				var col1 = _grid.ColumnDefinitions[0];
				var col2 = _grid.ColumnDefinitions[2];
				if(!row1.Height.IsStar || !row2.Height.IsStar || !col1.Width.IsStar || !col2.Width.IsStar) { return; }

				// After the swap row1 is the smaller one, so the reset below always gives 0.1 to
				// the smaller and 1.0 to the larger, whichever side it was on.
				if(row1.Height.Value > row2.Height.Value) { var temp = row2; row2 = row1; row1 = temp; }
				if(row1.Height.Value / row2.Height.Value < 0.1)
				{
					row1.Height = new GridLength(0.1, GridUnitType.Star);
					row2.Height = new GridLength(1.0, GridUnitType.Star);
					e.Handled = true;
				}

				if(col1.Width.Value > col2.Width.Value) { var temp = col2; col2 = col1; col1 = temp; }
				if(col1.Width.Value / col2.Width.Value < 0.1)
				{
					col1.Width = new GridLength(0.1, GridUnitType.Star);
					col2.Width = new GridLength(1.0, GridUnitType.Star);
					e.Handled = true;
				}
			}
		}

		#endregion

		#region Graph Event Handlers

		/// <summary>
		/// Builds the viewer at most once: _initialized blocks a second build on repeated Loaded
		/// events, and _disposed blocks rebuilding after Unloaded has torn everything down.
		/// </summary>
		private void NetworkView_Loaded(object sender, RoutedEventArgs e)
		{
			if(_initialized || _winformHost == null || _disposed) { return; }

			// Create GraphViewer
			_gViewer = new GViewer();
			_gViewer.MouseLeave += this._gViewer_MouseLeave;
			((IViewer)_gViewer).MouseMove += this._gViewer_MouseMove;
			_gViewer.Dock = System.Windows.Forms.DockStyle.Fill;
			_gViewer.Load += new EventHandler(_gViewer_Load);
			_gViewer.SelectionChanged += new EventHandler(_gViewer_SelectionChanged);

			_gViewer.NodeDoubleClickedEvent += this._gViewer_NodeDoubleClickedEvent;
			_gViewer.NodeSelectionChanged += this._gViewer_NodeSelectionChanged;
			_gViewer.CurrentLayoutMethod = LayoutMethod.SugiyamaScheme;
			_gViewer.OpenGraphVisible = false;
			_gViewer.PrintButtonVisible = false;
			_gViewer.NavigationVisible = false;
			_gViewer.UndoRedoButtonVisible = false;
			_gViewer.LayoutAlgorithmSettingsButtonVisible = false;
			_gViewer.SaveGraphButtonVisible = false;
			_gViewer.SaveButtonVisible = false;
			_gViewer.ResetLayoutVisible = false;

			// Add undo/redo buttons
			_undoButton = new System.Windows.Forms.ToolBarButton() { Name = "CustomUndoButton", ImageIndex = 7, ToolTipText = "Undo" };
			_redoButton = new System.Windows.Forms.ToolBarButton() { Name = "CustomRedoButton", ImageIndex = 5, ToolTipText = "Redo" };
			// The starting image indexes are the ones OnCanUndoRedoChanged uses when undo and redo
			// are unavailable; clicks are told apart by reference in ToolBar_ButtonClick.
			_gViewer.ToolBar.Buttons.Add(_undoButton);
			_gViewer.ToolBar.Buttons.Add(_redoButton);
			_gViewer.ToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(ToolBar_ButtonClick);

			_gForm = new NetworkGraphForm(_gViewer);
			_gForm.RightMouseDown += GFormOnRightMouseDown;

			// Absolute placement makes the offsets set in _gViewer_MouseMove screen positions
			// taken from the cursor.
			_tooltip = new System.Windows.Controls.ToolTip() { Placement = PlacementMode.Absolute };
			_tooltipContent = new NetworkViewToolTip();
			_tooltip.Content = _tooltipContent;
			_winformHost.ToolTip = _tooltip;
			_winformHost.Child = _gForm;

			// _initialized is set before the first build; OnNodesLoaded itself only needs _gViewer
			// and _gForm, so a model already in DataContext is drawn at once.
			_initialized = true;
			OnNodesLoaded(null, null);
		}

		/// <summary>
		/// Opens the host's WPF context menu at the mouse on a right button press in the form;
		/// nothing happens if no menu is assigned.
		/// </summary>
		private void GFormOnRightMouseDown(object sender, System.Windows.Forms.MouseEventArgs mouseEventArgs)
		{
			if(_winformHost.ContextMenu == null) { return; }
			_winformHost.ContextMenu.Placement = PlacementMode.Mouse;
			_winformHost.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// Tears the viewer down only when no model is bound or the bound model reports Disposed; a
		/// live model keeps the viewer so the control can be shown again. Once torn down, _disposed
		/// stays true and this instance never builds a viewer again.
		/// </summary>
		private void NetworkView_Unloaded(object sender, RoutedEventArgs e)
		{
			if(!_initialized || _disposed) { return; }

			// Only dispose when network is removed from display
			var network = this.DataContext as NetworkVM;
			if(network != null && !network.Disposed) { return; }

			if(_gViewer != null)
			{
				_gViewer.MouseLeave -= this._gViewer_MouseLeave;
				((IViewer)_gViewer).MouseMove -= this._gViewer_MouseMove;
				_gViewer.Load -= new EventHandler(_gViewer_Load);
				_gViewer.SelectionChanged -= new EventHandler(_gViewer_SelectionChanged);
				_gViewer.NodeDoubleClickedEvent -= this._gViewer_NodeDoubleClickedEvent;
				_gViewer.NodeSelectionChanged -= this._gViewer_NodeSelectionChanged;

				// Nulling the buttons makes OnCanUndoRedoChanged skip its update from here on.
				_undoButton = null;
				_redoButton = null;
				if(_gViewer.ToolBar != null) { _gViewer.ToolBar.ButtonClick -= new System.Windows.Forms.ToolBarButtonClickEventHandler(ToolBar_ButtonClick); }

				_gViewer.Dispose();
				_gViewer = null;
			}

			if(_gForm != null)
			{
				_gForm.Dispose();
				_gForm = null;
			}

			_tooltip = null;
			_tooltipContent = null;

			if(_winformHost != null)
			{
				_winformHost.ToolTip = null;
				_winformHost.Child = null;
				// The host is removed from the grid before it is disposed, so the grid no longer
				// holds a disposed child.
				if(_grid != null) { _grid.Children.Remove(_winformHost); }
				_winformHost.Dispose();
			}

			_initialized = false;
			_disposed = true;
		}

		/// <summary>
		/// Only the two custom buttons are acted on, matched by reference; every other toolbar
		/// click falls through untouched.
		/// </summary>
		private void ToolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			var network = this.DataContext as NetworkVM;
			if(e != null && network != null)
			{
				if(e.Button == _undoButton) { network.Undo(); return; }
				if(e.Button == _redoButton) { network.Redo(); return; }
			}
		}

		/// <summary>
		/// Fills the tooltip for the mapping node behind the viewer's selected object, then calls
		/// the mouse-move handler with null arguments so the tooltip opens or closes at the cursor
		/// at once instead of waiting for the next mouse move.
		/// </summary>
		private void _gViewer_SelectionChanged(object sender, EventArgs e)
		{
			Node node;
			var mappingNode = GetSelectedNode(out node);
			var networkVM = this.DataContext as NetworkVM;
			if(mappingNode != null && networkVM != null && networkVM.EnableToolTip)
			{
				_tooltipContent.SetContent(networkVM, mappingNode);
				_showingTooltip = true;
			}
			else
			{
				_showingTooltip = false;
			}
			_gViewer_MouseMove(null, null);
		}

		private void _gViewer_MouseLeave(object sender, EventArgs e)
		{
			if(_tooltip.IsOpen) { _tooltip.IsOpen = false; }
		}

		/// <summary>
		/// A null e counts as no button pressed. The tooltip is closed while the left button is
		/// held and otherwise sits 5 pixels right and 20 below the cursor, e.g. cursor (400, 300)
		/// gives offsets (405, 320).
		/// </summary>
		private void _gViewer_MouseMove(object sender, MsaglMouseEventArgs e)
		{
			if(_showingTooltip && (e == null || !e.LeftButtonIsPressed))
			{
				if(!_tooltip.IsOpen) { _tooltip.IsOpen = true; }
				var position = System.Windows.Forms.Cursor.Position;
				_tooltip.HorizontalOffset = position.X + 5;
				_tooltip.VerticalOffset = position.Y + 20;
			}
			else if(_tooltip.IsOpen)
			{
				_tooltip.IsOpen = false;
			}
		}

		/// <summary>
		/// Double-click toggles a node's place among the current nodes: an expanded node is removed
		/// unless it is the last one left, any other node is appended, and in both cases it becomes
		/// the only highlighted node.
		/// </summary>
		private void _gViewer_NodeDoubleClickedEvent()
		{
			Node node;
			var mappingNode = GetSelectedNode(out node);
			var networkVM = this.DataContext as NetworkVM;
			if(mappingNode == null || networkVM == null || _gViewer == null) { return; }

			if(mappingNode.IsExpanded)
			{
				if(networkVM.CurrentNodes.Count > 1)
				{
					networkVM.SetNodes(networkVM.CurrentNodes.Where(n => n != mappingNode).ToList(), true);
					networkVM.HighlightNodes(new List<MappingNode> { mappingNode }, true);
				}
			}
			else
			{
				var newNodes = networkVM.CurrentNodes.ToList();
				newNodes.Add(mappingNode);
				networkVM.SetNodes(newNodes, true);
				networkVM.HighlightNodes(new List<MappingNode> { mappingNode }, true);
			}
		}

		/// <summary>
		/// Turns viewer selection into model state. For each selected graph node carrying a
		/// MappingNode it records one current node whose Links contain it as its parent; a single
		/// expanded node becomes SelectedNode unless Ctrl or Shift is down, otherwise if the
		/// selection has exactly one distinct parent and no expanded node, that parent becomes
		/// SelectedNode. Example: two leaves linked only from root R select R; leaves under two
		/// different roots leave SelectedNode unchanged.
		/// </summary>
		private void _gViewer_NodeSelectionChanged(IEnumerable<Node> selectedNodes)
		{
			if(_ignoreGraphSelectionChanged) { return; }
			var networkVM = this.DataContext as NetworkVM;
			if(selectedNodes == null || _gViewer == null || _gViewer.Graph == null || networkVM == null) { return; }

			var selectedMappingNodes = new List<MappingNode>();
			var selectedMappingParents = new HashSet<MappingNode>();
			foreach(var node in selectedNodes)
			{
				if(node == null) { continue; }
				var mappingNode = node.UserData as MappingNode;
				if(mappingNode == null) { continue; }
				selectedMappingNodes.Add(mappingNode);

				// Searching from the end means the last current node linking to this one wins, and
				// the break records only one parent per selected node.
				for(var i = networkVM.CurrentNodes.Count - 1; i >= 0; i--)
				{
					var sourceMappingNode = networkVM.CurrentNodes[i];
					if(sourceMappingNode.Links.Contains(mappingNode))
					{
						selectedMappingParents.Add(sourceMappingNode);
						break;
					}
				}
			}

			// Held across both the SelectedNode change and HighlightNodes, so any highlight event
			// raised during them does not feed back into viewer selection.
			_ignoreHighlightChanged = true;
			if(selectedMappingNodes.Count == 1 && selectedMappingNodes[0].IsExpanded)
			{
				if(networkVM.SelectedNode != selectedMappingNodes[0] && (Keyboard.Modifiers & ModifierKeys.Control) == 0 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
				{
					networkVM.SelectedNode = selectedMappingNodes[0];
				}
			}
			else if(selectedMappingParents.Count == 1)
			{
				if(!selectedMappingNodes.Any(s => s.IsExpanded) && networkVM.SelectedNode != selectedMappingParents.First())
				{
					networkVM.SelectedNode = selectedMappingParents.First();
				}
			}
			networkVM.HighlightNodes(selectedMappingNodes, true);
			_ignoreHighlightChanged = false;

			// Repaint so OnDrawNode restyles every node from the updated model state.
			_gViewer.Invalidate();
		}

		/// <summary>
		/// When the viewer finishes loading with no graph or an empty one, the graph is built again
		/// from the current model.
		/// </summary>
		private void _gViewer_Load(object sender, EventArgs e)
		{
			if(_gViewer != null)
			{
				if(_gViewer.Graph == null || _gViewer.Graph.NodeCount == 0)
				{
					OnNodesLoaded(null, null);
				}
			}
		}

		/// <summary>
		/// Returns the MappingNode behind the viewer's selected object; whenever it returns null,
		/// node is also null, even if the selected object was a graph node without mapping data.
		/// </summary>
		private MappingNode GetSelectedNode(out Node node)
		{
			if(_gViewer != null && _gViewer.Graph != null)
			{
				node = _gViewer.SelectedObject as Node;
				if(node != null)
				{
					var mappingNode = node.UserData as MappingNode;
					if(mappingNode != null) { return mappingNode; }
				}
			}
			node = null;
			return null;
		}

		#endregion

		#region View Model Event Handlers

		/// <summary>
		/// Finds each highlighted node in the graph by Data.ID, the same ID the graph nodes were
		/// created with, and skips IDs the graph does not contain.
		/// </summary>
		public void OnHighlightChanged(object sender, DatabindableEventArgs e)
		{
			var networkVM = this.DataContext as NetworkVM;
			if(!_ignoreHighlightChanged && _gViewer != null && networkVM != null && _gViewer.Graph != null)
			{
				var selectedNodes = new List<Node>();
				foreach(var selectedMapping in networkVM.HighlightedNodes)
				{
					var node = _gViewer.Graph.FindNode(selectedMapping.Data.ID);
					if(node != null) { selectedNodes.Add(node); }
				}

				_ignoreGraphSelectionChanged = true;
				_gViewer.SelectNodes(selectedNodes);
				_ignoreGraphSelectionChanged = false;
				_gViewer.Invalidate();
			}
		}

		/// <summary>
		/// A repaint is enough: OnDrawNode forces UpdateNodeStyle on every paint, which recomputes
		/// fill colours from the current colour scale.
		/// </summary>
		public void OnColorScaleChanged(object sender, DatabindableEventArgs e)
		{
			if(_gViewer != null)
			{
				_gViewer.Invalidate();
			}
		}

		/// <summary>
		/// Every call replaces the viewer's graph with a new one using MDS layout settings. All
		/// current nodes get graph nodes first, then DrawNodes adds edges and linked nodes. An
		/// empty result is replaced by one placeholder node, graphs of one to three nodes get a
		/// margin of 50, and subnetwork hiding is applied last.
		/// </summary>
		public void OnNodesLoaded(object sender, DatabindableEventArgs e)
		{
			if(_gViewer == null || _gForm == null) { return; }
			var networkVM = this.DataContext as NetworkVM;
			var graph = new Graph();
			graph.LayoutAlgorithmSettings = new MdsLayoutSettings() { Exponent = 5 };

			if(networkVM != null && networkVM.CurrentNodes != null)
			{
				var showFilteredOut = !networkVM.ShowFilteredOnly;
				// One increment per rebuild, before both passes, so marks left by an earlier
				// rebuild never stop DrawNodes here.
				_visitedFlag++;
				foreach(var rootNode in networkVM.CurrentNodes)
				{
					CreateGraphNode(rootNode, graph, networkVM);
				}
				foreach (var rootNode in networkVM.CurrentNodes)
				{
					DrawNodes(rootNode, graph, networkVM, showFilteredOut);
				}
			}

			// The placeholder carries no UserData, so selection, double-click and tooltip handlers
			// all ignore it and it never gets the custom draw delegate.
			if(graph.NodeCount <= 0)
			{
				graph = new Graph();
				var node = new Node("Select a row to view");
				node.Attr.Color = Microsoft.Msagl.Drawing.Color.Transparent;
				node.Label.FontColor = Microsoft.Msagl.Drawing.Color.Silver;
				graph.AddNode(node);
			}
			if(graph.NodeCount > 0 && graph.NodeCount <= 3) { graph.Attr.Margin = 50; }

			_gViewer.Graph = graph;
			MakeVisibleOrHideNodes();
		}

		public void OnShowSubnetworkChanged(object sender, DatabindableEventArgs e)
		{
			MakeVisibleOrHideNodes();
			if(_gViewer != null)
			{
				_gViewer.Invalidate();
			}
		}

		/// <summary>
		/// In subnetwork mode, hides every node with fewer than two edges unless it is expanded,
		/// and makes edges touching a hidden node transparent rather than removing them. Example: a
		/// leaf linked from one root has one edge and is hidden; a node linked from two roots
		/// stays. Outside that mode every node is shown and every edge is gray again.
		/// </summary>
		private void MakeVisibleOrHideNodes()
		{
			var networkVM = this.DataContext as NetworkVM;
			if(_gViewer == null || networkVM == null || _gViewer.Graph == null) { return; }

			if(networkVM.ShowSubnetwork)
			{
				foreach(Node node in _gViewer.Graph.NodeMap.Values)
				{
					// Edges counts both incoming and outgoing edges of the node.
					node.IsHidden = node.Edges.Count() < 2;
					if(node.IsHidden)
					{
						var mappingNode = node.UserData as MappingNode;
						if(mappingNode != null && mappingNode.IsExpanded) { node.IsHidden = false; }
					}
				}

				foreach(var edge in _gViewer.Graph.Edges)
				{
					if(edge.SourceNode.IsHidden || edge.TargetNode.IsHidden)
					{
						edge.Attr.Color = Microsoft.Msagl.Drawing.Color.Transparent;
					}
				}
			}
			else
			{
				foreach(var node in _gViewer.Graph.NodeMap.Values)
				{
					((Node)node).IsHidden = false;
				}
				foreach(var edge in _gViewer.Graph.Edges)
				{
					edge.Attr.Color = Microsoft.Msagl.Drawing.Color.Gray;
				}
			}
		}

		#endregion

		#region Node Drawing

		/// <summary>
		/// Depth-first walk from one node: adds an edge to each link that passes the filter, styles
		/// the linked node and this node, marks this node visited, then recurses only into linked
		/// nodes that are expanded. Non-expanded links get an edge but their own links are not
		/// followed. Marking before recursing stops cycles, and the entry check stops a node
		/// reached from two roots being drawn twice.
		/// </summary>
		private void DrawNodes(MappingNode mappingNode, Graph graph, NetworkVM networkVM, bool showFilteredOut)
		{
			if(mappingNode.VisitedFlag == _visitedFlag) { return; }

			foreach(var linkedMapping in mappingNode.Links.Where(l => showFilteredOut || !l.IsFilteredOut))
			{
				// Edges are keyed by Data.ID, the same ID CreateGraphNode and FindNode use.
				var edge = graph.AddEdge(mappingNode.Data.ID, linkedMapping.Data.ID);
				edge.Attr.ArrowheadAtSource = ArrowStyle.None;
				edge.Attr.ArrowheadAtTarget = ArrowStyle.None;
				edge.Attr.Color = Microsoft.Msagl.Drawing.Color.Gray;

				UpdateNodeStyle(linkedMapping, graph, networkVM);
			}
			UpdateNodeStyle(mappingNode, graph, networkVM);

			mappingNode.VisitedFlag = _visitedFlag;
			foreach (var linkedMapping in mappingNode.Links.Where(l => showFilteredOut || !l.IsFilteredOut))
			{
				if(linkedMapping.IsExpanded && linkedMapping.VisitedFlag != _visitedFlag)
				{
					DrawNodes(linkedMapping, graph, networkVM, showFilteredOut);
				}
			}
		}

		/// <summary>
		/// Draw delegate set on each styled node. Returning true for a hidden node tells the viewer
		/// the drawing is handled, so nothing is painted; otherwise the node is restyled from
		/// current model state and false lets default rendering use those attributes.
		/// </summary>
		private bool OnDrawNode(Node node, object graphic)
		{
			if(node.IsHidden) { return true; }
			var networkVM = this.DataContext as NetworkVM;
			var mappingNode = node.UserData as MappingNode;
			if(networkVM != null && mappingNode != null)
			{
				UpdateNodeStyle(mappingNode, node, networkVM, true);
			}
			return false;
		}

		/// <summary>
		/// Reuses a graph node that already has this ID, so a node listed twice still yields one
		/// graph node.
		/// </summary>
		private void CreateGraphNode(MappingNode mappingNode, Graph graph, NetworkVM networkVM)
		{
			var node = graph.FindNode(mappingNode.Data.ID);
			if(node == null) { node = graph.AddNode(mappingNode.Data.ID); }
			UpdateNodeStyle(mappingNode, node, networkVM);
		}

		/// <summary>
		/// Looks the node up by Data.ID and does nothing when the graph does not contain it.
		/// </summary>
		private void UpdateNodeStyle(MappingNode mappingNode, Graph graph, NetworkVM networkVM, bool forceUpdate = false)
		{
			var graphNode = graph.FindNode(mappingNode.Data.ID);
			if(graphNode != null) { UpdateNodeStyle(mappingNode, graphNode, networkVM, forceUpdate); }
		}

		/// <summary>
		/// Skips nodes that already carry UserData unless forceUpdate is set, so a rebuild styles
		/// each node once while OnDrawNode restyles on every paint. Later rules override earlier
		/// ones: gray width 1, then expanded black (width 7 if selected) or neighbour of the
		/// selection black width 3, then root gold width 7, then highlighted blue width 7. Example:
		/// a highlighted root ends up blue.
		/// </summary>
		private void UpdateNodeStyle(MappingNode mappingNode, Node graphNode, NetworkVM networkVM, bool forceUpdate = false)
		{
			if(networkVM.IsDisposed) { return; }
			if(!forceUpdate && graphNode.UserData != null) { return; }

			graphNode.DrawNodeDelegate = new DelegateToOverrideNodeRendering(OnDrawNode);
			var foldChange = networkVM.GetFoldChange(mappingNode);
			graphNode.Attr.FillColor = GetColor(networkVM, foldChange);
			graphNode.Attr.LineWidth = 1;
			graphNode.Attr.Color = Microsoft.Msagl.Drawing.Color.Gray;

			// Ellipse when IsmiRNAFirst and IsFirst differ, circle when they match; e.g.
			// IsmiRNAFirst true and IsFirst false gives an ellipse with font size 12.
			if(networkVM.IsmiRNAFirst && !mappingNode.IsFirst || !networkVM.IsmiRNAFirst && mappingNode.IsFirst)
			{
				graphNode.Attr.Shape = Microsoft.Msagl.Drawing.Shape.Ellipse;
				graphNode.Attr.LabelMargin = 0;
				graphNode.Label.FontSize = 12;
			}
			else
			{
				graphNode.Attr.Shape = Microsoft.Msagl.Drawing.Shape.Circle;
				graphNode.Attr.LabelMargin = 4;
				graphNode.Label.FontSize = 14;
			}
			if(mappingNode.IsFilteredOut) { graphNode.Label.FontColor = Microsoft.Msagl.Drawing.Color.Gray; }

			if(mappingNode.IsExpanded)
			{
				graphNode.Label.FontSize = 22;
				if(graphNode.Attr.Shape == Microsoft.Msagl.Drawing.Shape.Circle) { graphNode.Attr.LabelMargin = 6; }
				graphNode.Attr.Color = Microsoft.Msagl.Drawing.Color.Black;
				if(networkVM.SelectedNode == mappingNode) { graphNode.Attr.LineWidth = 7; }
			}
			else if(networkVM.CurrentNodes.Count > 1 && networkVM.SelectedNode != null && networkVM.SelectedNode.Links.Contains(mappingNode))
			{
				// Non-expanded neighbours of the selected node get a medium black border, but only
				// when more than one current node is shown.
				graphNode.Attr.LineWidth = 3;
				graphNode.Attr.Color = Microsoft.Msagl.Drawing.Color.Black;
			}

			if(mappingNode.IsRootNode)
			{
				graphNode.Attr.Color = Microsoft.Msagl.Drawing.Color.Gold;
				graphNode.Attr.LineWidth = 7;
			}

			if(mappingNode.IsHighlighted)
			{
				graphNode.Attr.Color = Microsoft.Msagl.Drawing.Color.Blue;
				graphNode.Attr.LineWidth = 7;
			}
			graphNode.Label.Text = networkVM.GetNodeName(mappingNode);
			graphNode.UserData = mappingNode;
		}

		/// <summary>
		/// A NaN fold change maps to mid gray; any other value goes through the model's colour map,
		/// and only its red, green and blue channels are kept.
		/// </summary>
		private Microsoft.Msagl.Drawing.Color GetColor(NetworkVM networkVM, float value)
		{
			if(float.IsNaN(value)) { return new Microsoft.Msagl.Drawing.Color(127, 127, 127); }
			var color = networkVM.ColorScale.ColorMap.GetColor(value);
			return new Microsoft.Msagl.Drawing.Color(color.R, color.G, color.B);
		}

		#endregion

		#region Command Methods

		/// <summary>
		/// Switches each button between its two image indexes by availability; the buttons are null
		/// before Loaded and after teardown, so nothing changes then.
		/// </summary>
		public void OnCanUndoRedoChanged(object sender, DatabindableEventArgs e)
		{
			var networkVM = this.DataContext as NetworkVM;
			if(networkVM != null && _redoButton != null && _undoButton != null)
			{
				_undoButton.ImageIndex = networkVM.CanUndo ? 6 : 7;
				_redoButton.ImageIndex = networkVM.CanRedo ? 4 : 5;
			}
		}

		/// <summary>
		/// Prints the graph at scale 1 with the legend below it, fitted into the page margins with
		/// its aspect ratio kept. Example: a 1000x500 image on 650x900 margins is wider in ratio,
		/// so the height becomes 500/1000*650 = 325 and the drawing fills 650x325 from the top-left
		/// margin.
		/// </summary>
		private void Print_Click(object sender, RoutedEventArgs e)
		{
			var image = GetImage(1);
			var descImage = GetFooterImage();
			var finalImage = MergeTwoImages(image, descImage);

			// Set up print dialog
			var printDocument = new PrintDocument();
			var dlg = new System.Windows.Forms.PrintDialog { Document = printDocument };
			if(dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }

			// PrintPage is raised per page; HasMorePages is left false, so one page is printed.
			printDocument.PrintPage += (s, args) =>
			{
				var printImage = finalImage;
				var drawRect = args.MarginBounds;
				if((double)printImage.Width / printImage.Height > (double)drawRect.Width / drawRect.Height)
				{
					drawRect.Height = (int)((double)printImage.Height / printImage.Width * drawRect.Width);
				}
				else
				{
					drawRect.Width = (int)((double)printImage.Width / printImage.Height * drawRect.Height);
				}
				args.Graphics.DrawImage(printImage, drawRect);
			};

			printDocument.Print();
		}

		/// <summary>
		/// Temporarily enlarges the form by scaleFactor, lays it out, draws it into a new bitmap
		/// and restores the original size; e.g. factor 2 on an 800x600 form gives a 1600x1200
		/// bitmap. The caller owns the returned bitmap.
		/// </summary>
		private System.Drawing.Image GetImage(int scaleFactor)
		{
			var size = _gForm.Size;
			_gForm.Size = new System.Drawing.Size(size.Width * scaleFactor, size.Height * scaleFactor);
			_gForm.PerformLayout();

			Bitmap bitmap = null;
			if(_gForm != null)
			{
				var width = _gForm.Width;
				var height = _gForm.Height;
				bitmap = new Bitmap(width, height);
				_gForm.DrawToBitmap(bitmap, new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), new System.Drawing.Size(width, height)));
			}

			_gForm.Size = size;
			_gForm.PerformLayout();
			return bitmap;
		}

		/// <summary>
		/// Renders the legend panel to a WPF bitmap, encodes it as BMP in memory and loads it as a
		/// GDI+ bitmap. The inner copy lets the result outlive the stream, which a GDI+ bitmap
		/// loaded from a stream otherwise needs to stay open.
		/// </summary>
		private Bitmap GetFooterImage()
		{
			var footerSource = SaveImageHelper.GetBitmapSource(LedgerStackPanel, 150, 0, 0);
			Bitmap footerImage;
			using(var stream = new MemoryStream())
			{
				var encoder = new BmpBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(footerSource));
				encoder.Save(stream);
				using(var streamBitmap = new Bitmap(stream)) { footerImage = new Bitmap(streamBitmap); }
			}
			footerImage.MakeTransparent();
			return footerImage;
		}

		/// <summary>
		/// Stacks the footer under the graph on a white canvas as wide as the wider image and as
		/// tall as both together; the footer's right edge lines up with the first image's. Example:
		/// 800x600 and 300x100 give an 800x700 canvas with the footer drawn at x 500, y 605.
		/// Returns null if either image is null.
		/// </summary>
		public Bitmap MergeTwoImages(System.Drawing.Image firstImage, System.Drawing.Image secondImage)
		{
			if(firstImage == null || secondImage == null) { return null; }

			var width = firstImage.Width > secondImage.Width ? firstImage.Width : secondImage.Width;
			var height = firstImage.Height + secondImage.Height;
			var outImg = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			using(var graphics = System.Drawing.Graphics.FromImage(outImg))
			{
				graphics.Clear(System.Drawing.Color.White);
				graphics.DrawImage(firstImage, new System.Drawing.Rectangle(default(System.Drawing.Point), firstImage.Size),
					new System.Drawing.Rectangle(default(System.Drawing.Point), firstImage.Size), GraphicsUnit.Pixel);
				graphics.DrawImage(
					secondImage,
					new System.Drawing.Rectangle(new System.Drawing.Point(firstImage.Width - secondImage.Width, outImg.Height - secondImage.Height + 5), secondImage.Size),
					new System.Drawing.Rectangle(default(System.Drawing.Point), secondImage.Size), GraphicsUnit.Pixel);
			}
			return outImg;
		}

		/// <summary>
		/// Saves the merged image as PNG at double scale to the chosen path, overwriting any
		/// existing file, then opens it through the shell. Any exception, including one from
		/// opening the file, is shown in a message box instead of propagating.
		/// </summary>
		private void SaveImage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string path;
				if(!DialogService.Instance.ShowSaveFileDialogWithFilter("Save Image", "PNG|*.png", out path)) { return; }
				using(var image = GetImage(2))
				{
					using(var descImage = GetFooterImage())
					{
						using(var finalImage = MergeTwoImages(image, descImage))
						{
							using(var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
							{
								finalImage.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
							}
						}
					}
				}
				Process.Start(path);
			}
			catch(Exception ex)
			{
				System.Windows.MessageBox.Show(string.Format(MessageResource.SaveImageFailed, ex.Message));
			}
		}

		/// <summary>
		/// Clicking the fold-change legend runs the colour scale's configure command with no
		/// parameter, when a colour scale exists.
		/// </summary>
		private void _foldChange_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var networkVM = this.DataContext as NetworkVM;
			if(networkVM != null && networkVM.ColorScale != null)
			{
				networkVM.ColorScale.ConfigureCommand.Execute(null);
			}
		}

		private void _winformHost_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		#endregion
	}
}
