/*
 * Adorner on a shape control that both shows and changes the selection of that shape in its
 * pathway document. Clicking the control selects its element, replacing the current selection
 * unless Ctrl is held. When the element is not selected, the adorner draws a black outline unless
 * its gene is filtered out. When it is selected, it draws a yellow band between two black ones.
 * The document's SelectionChanged is handled through a weak event manager, so the document does
 * not keep the adorner alive.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Pathways;
using Pathways.Annotations;
using Pathways.Elements;
using Pathways.UI.Controls;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    public class SelectionAdorner : Adorner
    {
        private readonly GenesFiltrationProvider _filtrationProvider;
        private static readonly Color SelectionOutlineColor = Colors.Black;
        private static readonly Color SelectionActiveOutlineColor = Colors.Yellow;
        private const int SelectionBorderWidth = 3;
        private readonly IShapeElement _pathwayElement;
        private bool _isSelected;
        /// <summary>
        /// Captured once at construction and used for the filter check.
        /// </summary>
        private string _geneSymbol;

        public SelectionAdorner([NotNull] FrameworkElement adornedElement, GenesFiltrationProvider filtrationProvider)
            : base(adornedElement)
        {
            _filtrationProvider = filtrationProvider;
            var pathwayControl = adornedElement as IPathwayControl;
            // Together with the next check, this rejects any control that does not represent a
            // shape element.
            if (!(adornedElement is IPathwayControl))
            {
                throw new ArgumentException("Adorned element must be IPathwayControl");
            }
            var pathwayElement = pathwayControl.Element;
            if (!(pathwayElement is IShapeElement))
            {
                throw new ArgumentException("Adorned element must represent IShapeElement");
            }
            adornedElement.MouseDown += AdornedElementOnMouseDown;
            adornedElement.Cursor = Cursors.Hand;
            _pathwayElement = (IShapeElement)pathwayElement;
            WeakEventManager<PathwayDocument, EventArgs>.AddHandler(_pathwayElement.Document, "SelectionChanged",
                DocumentOnSelectionChanged);
            _geneSymbol = _pathwayElement.TextLabel;
            _isSelected = _pathwayElement.Document.IsSelected(_pathwayElement);
            InvalidateVisual();
        }

        private void AdornedElementOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (!IsControlKeyPressed())
            {
                // A plain click replaces the selection, while Ctrl+click adds this element to it.
                _pathwayElement.Document.ClearSelection();
            }
            _pathwayElement.Document.SetSelected(_pathwayElement);
        }

        private static bool IsControlKeyPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        private void DocumentOnSelectionChanged(object sender, EventArgs eventArgs)
        {
            // Only a change in this element's own selection state triggers a repaint.
            if (SelectionNotChanged())
            {
                return;
            }
            // InvalidateVisual only queues a render, so the field set on the next line is already
            // current when OnRender runs.
            InvalidateVisual();
            _isSelected = _pathwayElement.Document.IsSelected(_pathwayElement);
        }

        private bool SelectionNotChanged()
        {
            return _isSelected == _pathwayElement.Document.IsSelected(_pathwayElement);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The document is queried directly here rather than through the cached flag.
            if (!_pathwayElement.Document.IsSelected(_pathwayElement))
            {
                DrawOutlineRect(drawingContext);
                return;
            }
            DrawSelectionRect(drawingContext);
        }

        private void DrawOutlineRect(DrawingContext drawingContext)
        {
            // Filtered-out genes get no outline while unselected.
            if (_filtrationProvider.IsFilteredOut(_geneSymbol))
            {
                return;
            }
            // Local coordinates: the origin is the control's corner, and the size comes from the
            // element's bounds.
            var adornerBounds = new Rect(0, 0, _pathwayElement.Bounds.Width, _pathwayElement.Bounds.Height);
            var selectionOutlinePen = new Pen(new SolidColorBrush(SelectionOutlineColor), SelectionBorderWidth);

            drawingContext.DrawRectangle(null, selectionOutlinePen, adornerBounds);
        }

        private void DrawSelectionRect(DrawingContext drawingContext)
        {
            var adornerBounds = new Rect(0, 0, _pathwayElement.Bounds.Width, _pathwayElement.Bounds.Height);
            // Example: for a 100 by 40 element with a border of 3, the outer rectangle is 106 by
            // 46 at (-3, -3) and the inner one is 94 by 34 at (3, 3).
            var adornerBoundsOuter = Rect.Inflate(adornerBounds, new Size(SelectionBorderWidth, SelectionBorderWidth));
            var adornerBoundsInner = Rect.Inflate(adornerBounds, -SelectionBorderWidth, -SelectionBorderWidth);
            Color selectionOutlineColor = SelectionOutlineColor;
            // Yellow when the cached flag says the element is selected, black otherwise.
            var selectionActiveOutlineBrush = new SolidColorBrush(_isSelected ? SelectionActiveOutlineColor : SelectionOutlineColor);
            var selectionHiddenOutlineBrush = new SolidColorBrush(selectionOutlineColor);
            var selectionActiveOutlinePen = new Pen(selectionActiveOutlineBrush, SelectionBorderWidth);
            var selectionHiddenOutlinePen = new Pen(selectionHiddenOutlineBrush, SelectionBorderWidth);

            // Drawn inner, middle and outer, giving a black, colored, black band around the
            // element.
            drawingContext.DrawRectangle(null, selectionHiddenOutlinePen, adornerBoundsInner);
            drawingContext.DrawRectangle(null, selectionActiveOutlinePen, adornerBounds);
            drawingContext.DrawRectangle(null, selectionHiddenOutlinePen, adornerBoundsOuter);
        }
    }
}
