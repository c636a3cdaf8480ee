namespace TACViewerLibrary.AltSplice.GenomicView {
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using TACViewerLibrary.AltSplice;
    using TACResources;
    using TACResources.Print;

    /// <summary>
    /// Interaction logic for GenomicView.xaml
    /// </summary>
    public partial class GenomicView : UserControl {

        #region Controls

        private ScrollViewer _isoformScrollViewer;

        #endregion

        // distance in pixels at which point a drag becomes a valid drag operation
        private double MINIMAL_DRAG_DISTANCE = 15;

        private Point _mouseDragStartPoint;
        private bool _isDragging;

        /// <summary>
        /// Constructor
        /// </summary>
        public GenomicView() {
            this.InitializeComponent();
            // The view model's DataLoaded and ZoomAndScrollToItemEvent reach the handlers below
            // through the DataContext, so a new gene is fitted and an opened row is zoomed to.
            this.DataContextChanged += (s, e) => {
                GenomicVM oldVm = e.OldValue as GenomicVM;
                if (oldVm != null) {
                    oldVm.DataLoaded -= this.OnDataLoaded;
                    oldVm.ZoomAndScrollToItemEvent -= this.OnZoomAndScrollToItem;
                }
                GenomicVM newVm = e.NewValue as GenomicVM;
                if (newVm != null) {
                    newVm.DataLoaded += this.OnDataLoaded;
                    newVm.ZoomAndScrollToItemEvent += this.OnZoomAndScrollToItem;
                }
            };
        }

        #region Print and Save

        /// <summary>
        /// Print
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Print_Click(object sender, RoutedEventArgs e) {
            PrintHelper.Print(this.dockPanel, "TAC");
        }

        /// <summary>
        /// Save image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Save_Click(object sender, RoutedEventArgs e) {
            var mi = sender as MenuItem;
            if (mi == null) { return; }
            SaveImageHelper.SaveImage(this.dockPanel, mi.Tag as string);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handle mouse up event.  Configure intensity color scale.
        /// </summary>
        /// <param name="sender">StackPanel</param>
        /// <param name="e">event data</param>
        private void Intensity_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            GenomicVM vm = this.DataContext as GenomicVM;
            if (vm != null) {
                vm.IntensityColorScale.ConfigureCommand.Execute(null);
            }
        }

        /// <summary>
        /// Handle mouse up event.  Configure SI color scale.
        /// </summary>
        /// <param name="sender">StackPanel</param>
        /// <param name="e">event data</param>
        private void SI_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            GenomicVM vm = this.DataContext as GenomicVM;
            if (vm != null) {
                vm.SIColorScale.ConfigureCommand.Execute(null);
            }
        }

        /// <summary>
        /// Set the scale so that the entire context fits within the ViewPort.
        /// </summary>
        private void ZoomFit() {
            GenomicVM vm = this.DataContext as GenomicVM;
            if (vm != null && _isoformScrollViewer != null && vm.PC != null) {
                long totalBases = vm.PC.GetLength(vm.ViewMode);
                double viewPortWidth = _isoformScrollViewer.ViewportWidth;
                // ViewportWidth can still be 0 or NaN before the first layout pass, so ActualWidth
                // is used instead.
                if (double.IsNaN(viewPortWidth) || viewPortWidth <= 0) {
                    viewPortWidth = _isoformScrollViewer.ActualWidth;
                }
                // Pixels per base that fit the whole length into the viewport minus both track
                // margins and 5 extra pixels. Example: a 1005-pixel viewport with zero margins and
                // 1000 bases gives 1.0.
                double scale = (viewPortWidth -
                                VisualizationConstants.Genomic_Track_Margin.Left -
                                VisualizationConstants.Genomic_Track_Margin.Right - 5) / Convert.ToDouble(totalBases);
                scale = Math.Min(this.GetMaxScale(vm), scale);
                // Assigning only on a real change avoids redundant updates. A length of zero makes
                // the scale infinite, but the max-scale cap, which also divides by the length,
                // turns it back to infinity, so this guard does not stop it.
                if (scale > 0 && scale != vm.Scale) {
                    vm.Scale = scale;
                }
                // A fit always starts the view at the left edge.
                this.SetHorizontalOffset(0);
            }
        }

        /// <summary>
        /// User clicked button to sort isoform labels in ascending order.
        /// </summary>
        /// <param name="sender">MenuItem</param>
        /// <param name="e">event data</param>
        private void SortIsoform_Up_Click(object sender, RoutedEventArgs e) {
            GenomicVM vm = this.DataContext as GenomicVM;
            if (vm != null) {
                // The menu item labeled "Sort Up" sets Descending, and "Sort Down" sets Ascending.
                vm.SortDirection = ListSortDirection.Descending;
                vm.SortIsoforms();
            }
        }

        /// <summary>
        /// User clicked button to sort isoform labels in descending order.
        /// </summary>
        /// <param name="sender">MenuItem</param>
        /// <param name="e">event data</param>
        private void SortIsoform_Down_Click(object sender, RoutedEventArgs e) {
            GenomicVM vm = this.DataContext as GenomicVM;
            if (vm != null) {
                vm.SortDirection = ListSortDirection.Ascending;
                vm.SortIsoforms();
            }
        }

        /// <summary>
        /// When the scroll viewer size changes, adjust the scale so that the data displayed is 
        /// roughly the same size.
        /// </summary>
        /// <param name="sender">ScrollViewer: _psrScrollViewer</param>
        /// <param name="e"></param>
        private void _psrScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (e.WidthChanged) {
                this.Resize(e.PreviousSize.Width, e.NewSize.Width);
            }
        }

        /// <summary>
        /// Synchronize scrolling
        /// </summary>
        /// <param name="sender">ScrollViewer</param>
        /// <param name="e"></param>
        private void _psrScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            // Only horizontal changes are mirrored. Each handler skips viewers already at the
            // target offset, so the three viewers do not keep re-triggering each other's
            // ScrollChanged events.
            if (e.HorizontalChange != 0) {
                //synchronize horizontal scrolling with the isoform ScrollViewer
                if (this._isoformScrollViewer != null && _isoformScrollViewer.HorizontalOffset != e.HorizontalOffset) {
                    _isoformScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
                //synchronize horizontal scrolling with the scale ScrollViewer
                if (this._scaleScrollViewer != null && this._scaleScrollViewer.HorizontalOffset != e.HorizontalOffset) {
                    _scaleScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
            }
        }

        /// <summary>
        /// ScrollChanged event from the scrollable iso form control.  Scroll the PSR control to be in sync.
        /// iso form control.
        /// </summary>
        /// <param name="sender">ScrollViewer</param>
        /// <param name="e"></param>
        private void IsoformScrollChanged(object sender, ScrollChangedEventArgs e) {
            if (e.HorizontalChange != 0) {
                //synchronize horizontal scrolling with the _psrScrollViewer
                if (_psrScrollViewer != null && _psrScrollViewer.HorizontalOffset != e.HorizontalOffset) {
                    _psrScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
                //synchronize horizontal scrolling with the scale ScrollViewer
                if (this._scaleScrollViewer != null && this._scaleScrollViewer.HorizontalOffset != e.HorizontalOffset) {
                    _scaleScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
            }
        }

        /// <summary>
        /// ScrollChanged event from the scale control.  Scroll the PSR and Exon control to be in sync.
        /// </summary>
        /// <param name="sender">ScrollViewer</param>
        /// <param name="e"></param>
        private void ScaleScrollChanged(object sender, ScrollChangedEventArgs e) {
            if (e.HorizontalChange != 0) {
                //synchronize horizontal scrolling with the _psrScrollViewer
                if (this._psrScrollViewer != null && this._psrScrollViewer.HorizontalOffset != e.HorizontalOffset) {
                    _psrScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
                //synchronize horizontal scrolling with the isoform ScrollViewer
                if (this._isoformScrollViewer != null && _isoformScrollViewer.HorizontalOffset != e.HorizontalOffset) {
                    _isoformScrollViewer.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
            }
        }

        /// <summary>
        /// reset the scale so that the entire view is visible.
        /// </summary>
        /// <param name="sender">The scrollviewer with data</param>
        /// <param name="e">Event data</param>
        private void IsoformScrollViewer_Loaded(object sender, RoutedEventArgs e) {
            // The isoform ScrollViewer lives inside the ItemsControl template, so it can only be
            // captured once it loads. The first fit has to wait for it.
            _isoformScrollViewer = sender as ScrollViewer;
            this.ZoomFit();
        }

        /// <summary>
        /// User clicked button to zoom to fit max data within the view port.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Event data</param>
        private void ZoomFit_Click(object sender, RoutedEventArgs e) {
            this.ZoomFit();
        }

        /// <summary>
        /// User clicked button to increase scale
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Event data</param>
        private void ZoomIn_Click(object sender, RoutedEventArgs e) {
            this.Zoom(true);
        }

        /// <summary>
        /// User clicked button to reduce scale
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Event data</param>
        private void ZoomOut_Click(object sender, RoutedEventArgs e) {
            this.Zoom(false);
        }

        /// <summary>
        /// User clicked the zoom button to increase/decrease relative to zoom button.
        /// If a PSR is selected, zoom centered on the PSR.  Otherwise zoom centered on the middle
        /// of the ViewPort.
        /// </summary>
        /// <param name="zoomIn">true to increase zoom, false to decrease zoom</param>
        private void Zoom(bool zoomIn) {
            GenomicVM vm = this.DataContext as GenomicVM;
            if (vm == null || this._isoformScrollViewer == null || this._psrScrollViewer == null || this._scaleScrollViewer == null || vm.PC == null) { return; }
            // A selected PSR takes priority over a selected junction as the zoom center.
            ProbesetVM selectedItem = vm.PC.Psrs.FirstOrDefault(p => p.IsSelected);
            if (selectedItem == null) {
                selectedItem = vm.PC.Junctions.FirstOrDefault(j => j.IsSelected);
            }
            // if PSR is selected, zoom in on the PSR
            if (selectedItem != null) {
                this.ZoomAndScrollToItem(selectedItem, zoomIn);
            } else {
                double currentScale = vm.Scale;
                // Steps are 10% for the buttons, smaller than the 15% used when zooming on a
                // selected item.
                double newScale = zoomIn ? currentScale * 1.1 : currentScale * 0.9;
                newScale = Math.Min(this.GetMaxScale(vm), newScale);
                // Keeps the data at the viewport center fixed. The center is converted from pixels
                // to bases at the old scale, then to pixels at the new scale, and the margin and
                // half the viewport are restored. Example: offset 100, margin 0, viewport 400 and
                // scale 1 to 1.1 give a center of 300, so the new offset is 330 - 200 = 130.
                double newHorizontalOffset = (this._isoformScrollViewer.HorizontalOffset -
                               VisualizationConstants.Genomic_PSR_Track_Margin.Left +
                               this._isoformScrollViewer.ViewportWidth / 2.0) / currentScale *
                              newScale +
                              VisualizationConstants.Genomic_PSR_Track_Margin.Left -
                              this._isoformScrollViewer.ViewportWidth / 2.0;
                vm.Scale = newScale;
                this.SetHorizontalOffset(newHorizontalOffset);
            }
        }

        /// <summary>
        /// When the data is changed, adjust the view port so that the entire data view is visible.
        /// </summary>
        /// <param name="sender">The DataModels</param>
        /// <param name="e">Data bindable args</param>
        public void OnDataLoaded(object sender, DatabindableEventArgs e) {
            this.ZoomFit();
        }

        /// <summary>
        /// Handle changes to the ScrollViewer size. Adjust the scale so that the data is the same relative size as 
        /// prior to the parent window size change.
        /// </summary>
        /// <param name="oldWidth">From SizeChangedEventArgs e.PreviousSize.Width</param>
        /// <param name="newWidth">From SizeChangedEventArgs e.NewSize.Width;</param>
        private void Resize(double oldWidth, double newWidth) {
            // A previous width of zero means the first layout, where a ratio would divide by zero,
            // so a full fit is done instead.
            if (oldWidth == 0) {
                this.ZoomFit();
                return;
            }
            GenomicVM vm = this.DataContext as GenomicVM;
            if (vm != null && this._psrScrollViewer != null && vm.PC != null && this._isoformScrollViewer != null && this._scaleScrollViewer != null) {
                // change scale proportionally to the size change
                double factor = (newWidth - VisualizationConstants.Genomic_PSR_Track_Margin.Left -
                                    VisualizationConstants.Genomic_PSR_Track_Margin.Right);
                double prevFactor = (oldWidth - VisualizationConstants.Genomic_PSR_Track_Margin.Left -
                                    VisualizationConstants.Genomic_PSR_Track_Margin.Right);
                // The scale changes by the ratio of the usable widths (margins removed) so the
                // same range of bases stays visible. Example: widths of 500 and 1000 usable pixels
                // double the scale. If the new width is at or below the margins, newScale drops to
                // zero or below and the resize is ignored.
                double newScale = vm.Scale * factor / prevFactor;
                newScale = Math.Min(this.GetMaxScale(vm), newScale);
                if (newScale <= 0) { return; }
                // keep the horizontal offset aligned with the visible data
                double newHorizontalOffset = this._isoformScrollViewer.HorizontalOffset * factor / prevFactor;
                vm.Scale = newScale;
                this.SetHorizontalOffset(newHorizontalOffset);
            }
        }

        /// <summary>
        /// Handle the event to scroll to the location of the selected item.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Databindable Event Args</param>
        public void OnZoomAndScrollToItem(object sender, DatabindableEventArgs e) {
            if (e == null) { return; }
            ProbesetVM ib = e.Content as ProbesetVM;
            if (ib == null) {
                return;
            }
            this.ZoomAndScrollToItem(ib, true);
        }

        /// <summary>
        /// Scroll to the selected PSR and zoom in or out.
        /// </summary>
        /// <param name="pvm">Item to zoom centered on, i.e. the selected item.</param>
        /// <param name="zoomIn">Zoom in or out. If true, zoom in.</param>
        private void ZoomAndScrollToItem(ProbesetVM pvm, bool zoomIn) {
            GenomicVM vm = this.DataContext as GenomicVM;
            if (this._psrControl == null || this._isoformScrollViewer == null || this._psrScrollViewer == null ||
                this._scaleScrollViewer == null || vm == null || pvm == null) { return; }

            double psrX;
            double psrWidth;
            // Without the item's on-screen position there is nothing to center on, so the zoom is
            // skipped.
            if (!_psrControl.FindXandWidth(pvm, out psrX, out psrWidth)) {
                return;
            }

            double zoomFactor = zoomIn ? 1.15 : 0.85;

            //determine the new Scale.  It cannot exceed maxScale
            double newScale = Math.Min((_isoformScrollViewer.ViewportWidth - VisualizationConstants.Genomic_PSR_Track_Margin.Left * 2 - 10) / (psrWidth / vm.Scale), vm.Scale * zoomFactor);
            newScale = Math.Min(this.GetMaxScale(vm), newScale);
            if (newScale <= 0) { return; }

            // Centers the item: psrX / vm.Scale converts its pixel position back to bases, and
            // multiplying by newScale gives its position at the new zoom. Half the viewport is
            // then subtracted and the track margin added.
            double hOffset = psrX / vm.Scale * newScale - _isoformScrollViewer.ViewportWidth / 2.0 + VisualizationConstants.Genomic_PSR_Track_Margin.Left;

            vm.Scale = newScale;
            this.SetHorizontalOffset(hOffset);
        }

        #region Mouse Drag

        /// <summary>
        /// Start a drag operation.
        /// </summary>
        /// <param name="sender">DockPanel</param>
        /// <param name="e">Mouse event data</param>
        private void _mainPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The sample track takes its own clicks and lassos, so a press there starts no zoom drag
            // that would take its mouse capture.
            if (e.OriginalSource is SampleView.SampleLinePlotControl) { return; }
            // A drag starts only when the panel has a real height, because the rectangle is
            // stretched to that height.
            if (this._mainPanel != null && this._mouseDragRectangle != null && !double.IsNaN(this._mainPanel.ActualHeight) && !double.IsInfinity(this._mainPanel.ActualHeight) && this._mainPanel.ActualHeight > 0) {
                this._mouseDragStartPoint = e.GetPosition(this._mainPanel);
                _isDragging = true;
                Canvas.SetLeft(this._mouseDragRectangle, _mouseDragStartPoint.X);//always start the drawn line from this starting X position
                this._mouseDragRectangle.Height = this._mainPanel.ActualHeight; //stretch the line to occupy the entire height of the main panel
                this._mouseDragRectangle.Width = 0;
                e.Handled = true;
                // Mouse capture keeps MouseMove and MouseLeftButtonUp coming to the panel even if
                // the pointer leaves it during the drag.
                this._mainPanel.CaptureMouse();
            }
        }

        /// <summary>
        /// The user is dragging the mouse.
        /// </summary>
        /// <param name="sender">Dock Panel</param>
        /// <param name="e">Mouse event data</param>
        private void _mainPanel_MouseMove(object sender, MouseEventArgs e) {
            if (_isDragging && this._mainPanel != null) {
                if (e.LeftButton == MouseButtonState.Pressed) {
                    Point currentPos = e.GetPosition(this._mainPanel);
                    // The rectangle is kept left-to-right whichever way the drag goes, and it is
                    // clipped to the panel's left edge and right width.
                    double left = Math.Min(currentPos.X, _mouseDragStartPoint.X);
                    left = Math.Max(0, left);
                    double width = Math.Max(currentPos.X, _mouseDragStartPoint.X) - left;
                    width = Math.Min(this._mainPanel.ActualWidth - left, width);//force the rectangle to not extend beyond the border
                    this._mouseDragRectangle.Width = width;
                    Canvas.SetLeft(this._mouseDragRectangle, left);
                } else {
                    _isDragging = false;
                    this._mouseDragRectangle.Width = 0;
                    if (this._mainPanel.IsMouseCaptured) {
                        this._mainPanel.ReleaseMouseCapture();
                    }
                }
            }
        }

        /// <summary>
        /// The mouse is no longer captured.  End the drag sequence
        /// </summary>
        /// <param name="sender">Dock Panel</param>
        /// <param name="e">Mouse event data</param>
        private void _mainPanel_LostMouseCapture(object sender, MouseEventArgs e) {
            // Capture can be lost to other windows or controls. Resetting here ends the drag
            // without a zoom.
            if (this._mainPanel != null && this._isDragging == true) {
                _isDragging = false;
                this._mouseDragRectangle.Width = 0;
                if (this._mainPanel.IsMouseCaptured) {
                    this._mainPanel.ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// Returns the maximum scale
        /// </summary>
        /// <param name="vm">The ViewModel</param>
        /// <returns>The max scale</returns>
        private double GetMaxScale(GenomicVM vm) {
            // Caps the scale so the full length in pixels stays near int.MaxValue / 10. Example:
            // 1,000,000 bases give a max scale of about 214.7 pixels per base. With no PC the cap
            // is 1.0.
            return (vm.PC != null) ? (int.MaxValue / 10.0) / vm.PC.GetLength(vm.ViewMode) : 1.0;
        }

        /// <summary>
        /// The drag is finished.  Zoom so that the dragged window fills the view.
        /// </summary>
        /// <param name="sender">DockPanel</param>
        /// <param name="e">Mouse event data</param>
        private void _mainPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (this._mainPanel != null && this._isDragging == true && this._mouseDragRectangle != null) {
                GenomicVM vm = this.DataContext as GenomicVM;
                //zoom to the dragged window
                if (vm != null && this._psrScrollViewer != null && this._isoformScrollViewer != null && this._scaleScrollViewer != null && !double.IsNaN(_mouseDragRectangle.ActualWidth) && !double.IsInfinity(_mouseDragRectangle.ActualWidth)) {
                    // Rectangle edges are converted to content pixels by removing the track margin
                    // and adding the scroll offset.
                    double xPos1 = Canvas.GetLeft(_mouseDragRectangle) - VisualizationConstants.Genomic_Track_Margin.Left + _isoformScrollViewer.HorizontalOffset;
                    double xPos2 = Canvas.GetLeft(_mouseDragRectangle) + _mouseDragRectangle.ActualWidth - VisualizationConstants.Genomic_Track_Margin.Left + _isoformScrollViewer.HorizontalOffset;
                    // Drags narrower than MINIMAL_DRAG_DISTANCE pixels are treated as clicks and
                    // cause no zoom.
                    if (xPos2 - xPos1 >= MINIMAL_DRAG_DISTANCE) {
                        // The center and width are in bases (pixels divided by the current scale).
                        // The new scale makes that width fill the viewport minus the left margin.
                        double center = ((xPos2 - xPos1) / 2.0 + xPos1) / vm.Scale;
                        double width = (xPos2 - xPos1) / vm.Scale;
                        double scale = (_isoformScrollViewer.ViewportWidth - VisualizationConstants.Genomic_Track_Margin.Left) / width;
                        scale = Math.Min(this.GetMaxScale(vm), scale);
                        if (scale > 0) {
                            // The offset places the dragged center in the middle of the usable
                            // viewport.
                            double hOffset = center * scale - (_isoformScrollViewer.ViewportWidth - VisualizationConstants.Genomic_Track_Margin.Left) / 2.0;
                            vm.Scale = scale;
                            this.SetHorizontalOffset(hOffset);
                        }
                    }
                }
                // Cleanup runs whether or not a zoom happened.
                e.Handled = true;
                _isDragging = false;
                this._mouseDragRectangle.Width = 0;
                if (this._mainPanel.IsMouseCaptured) {
                    this._mainPanel.ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// Move the horizontal offset
        /// </summary>
        /// <param name="horizontalOffset">The horizontal offset</param>
        private void SetHorizontalOffset(double horizontalOffset) {
            // Negative, NaN or infinite offsets are dropped, so a zoom whose computed center would
            // lie left of zero keeps the previous offset on all three viewers.
            if (double.IsNaN(horizontalOffset) || double.IsInfinity(horizontalOffset) || horizontalOffset < 0) { return; }
            if (this._psrScrollViewer != null) {
                this._psrScrollViewer.ScrollToHorizontalOffset(horizontalOffset);
            }
            if (this._isoformScrollViewer != null) {
                this._isoformScrollViewer.ScrollToHorizontalOffset(horizontalOffset);
            }
            if (this._scaleScrollViewer != null) {
                this._scaleScrollViewer.ScrollToHorizontalOffset(horizontalOffset);
            }
        }

        #endregion

        #region Highlight and Selection

        private void PsrControl_ItemMouseEnter(object sender, RoutedEventArgs e) {
            ProbesetVM pvm = e.OriginalSource as ProbesetVM;
            GenomicVM vm = this.DataContext as GenomicVM;
            if (pvm != null && vm != null && vm.PC != null) {
                vm.PC.Highlight(pvm);
            }
        }

        private void PsrControl_ItemMouseLeave(object sender, RoutedEventArgs e) {
            ProbesetVM pvm = e.OriginalSource as ProbesetVM;
            GenomicVM vm = this.DataContext as GenomicVM;
            if (pvm != null && vm != null && vm.PC != null) {
                vm.PC.ClearHighlight();
            }
        }

        private void PsrControl_ItemLeftClick(object sender, RoutedEventArgs e) {
            ProbesetVM pvm = e.OriginalSource as ProbesetVM;
            GenomicVM vm = this.DataContext as GenomicVM;
            if (pvm != null && vm != null && vm.PC != null) {
                // Ctrl toggles the clicked item in the existing selection and keeps the rest.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                    //control key down
                    if (pvm.IsSelected) {
                        vm.PC.Select(vm.PC.SelectedItems.Where(p => p != pvm).ToArray());
                    } else {
                        vm.PC.Select(vm.PC.SelectedItems.Concat(new ProbesetVM[] { pvm }).ToArray());
                    }
                } else if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && pvm is PsrVM) {
                    // extend the selected PSRs to include all PSRs from first selected to current
                    var firstSelectedItem = vm.PC.SelectedItems.FirstOrDefault((p) => p is PsrVM);
                    if (firstSelectedItem != null) {
                        int firstIndex = ((PsrVM)firstSelectedItem).Index;
                        int currentIndex = ((PsrVM)pvm).Index;
                        // The bounds are swapped so the range is inclusive whichever direction the
                        // click goes.
                        if (firstIndex > currentIndex) {
                            // reverse the order
                            int tmpIndex = currentIndex;
                            currentIndex = firstIndex;
                            firstIndex = tmpIndex;
                        }
                        vm.PC.Select(vm.PC.Psrs.Where((p) => p.Index >= firstIndex && p.Index <= currentIndex));
                    } else {
                        vm.PC.Select(new ProbesetVM[] { pvm });
                    }
                } else {
                    // A plain click on a selected item clears the whole selection, not just that
                    // item.
                    if (pvm.IsSelected) {
                        vm.PC.ClearSelection();
                    } else {
                        vm.PC.Select(new ProbesetVM[] { pvm });
                    }
                }
            }
        }

        /// <summary>
        /// Handle double click event.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">event data</param>
        private void PsrControl_ItemLeftDoubleClick(object sender, RoutedEventArgs e) {
            ProbesetVM pvm = e.OriginalSource as ProbesetVM;
            GenomicVM vm = this.DataContext as GenomicVM;
            if (pvm != null && vm != null && vm.PC != null) {
                // A double click always leaves the item selected before the event is raised, but
                // an existing multi-selection is kept.
                if (!pvm.IsSelected) {
                    vm.PC.Select(new ProbesetVM[] { pvm });
                }
                vm.RaiseDoubleClickEvent(pvm);
            }
        }

        #endregion

        #endregion

    }
}
