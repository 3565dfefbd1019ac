/*
 * Lets the user drag widgets around the dashboard editor grid and resize them in whole cells. A
 * drag-start handler finds the placement under the thumb and stores it along with a drag cursor.
 * Each drag delta shifts its position or size by at most one cell per axis, and drag completion
 * clears the target and restores the cursor. Cell size and bounds come from the Grid used as the
 * items panel, whose row and column counts limit movement.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Interaction logic for WidgetManagerCustomView.xaml
    /// </summary>
    public partial class WidgetManagerCustomView : UserControl
    {
        /// <summary>
        /// The placement being dragged, set only between drag start and drag completion. While it
        /// is null, deltas are ignored.
        /// </summary>
        private CustomDashboardWidget mTargetWidget;

        public WidgetManagerCustomView()
        {
            InitializeComponent();
        }

        private void OnMoveThumbDragDelta(object sender, DragDeltaEventArgs args)
        {
            if (mTargetWidget == null)
            {
                return;
            }

            var itemsPanel = GetItemsPanel(WidgetControl);
            // Cell size in pixels comes from the panel's current size. For example, an 800 px wide
            // grid with 16 columns gives 50 px columns and a 27.5 px threshold to move one cell.
            var columnWidth = itemsPanel.ActualWidth / itemsPanel.ColumnDefinitions.Count;
            var rowHeight = itemsPanel.ActualHeight / itemsPanel.RowDefinitions.Count;

            var horizontalChangeToMove = columnWidth * 0.55;
            var verticalChangeToMove = rowHeight * 0.55;

            // Moving right is allowed only while the right edge is inside the grid. With 16
            // columns, X = 13 and Width = 3 already reaches the edge, so X stays 13.
            if (args.HorizontalChange > horizontalChangeToMove)
            {
                if (mTargetWidget.X + mTargetWidget.Width < itemsPanel.ColumnDefinitions.Count)
                {
                    mTargetWidget.X++;
                }
            }
            else if  (args.HorizontalChange < -horizontalChangeToMove)
            {
                if (mTargetWidget.X > 0)
                {
                    mTargetWidget.X--;
                }
            }

            if (args.VerticalChange > verticalChangeToMove)
            {
                if (mTargetWidget.Y + mTargetWidget.Height < itemsPanel.RowDefinitions.Count)
                {
                    mTargetWidget.Y++;
                }
            }
            else if (args.VerticalChange < -verticalChangeToMove)
            {
                if (mTargetWidget.Y > 0)
                {
                    mTargetWidget.Y--;
                }
            }
        }

        /// <summary>
        /// Resizing keeps X and Y fixed and moves the far edge. Growth is bounded by the grid just
        /// as moving is, and shrinking stops at one cell.
        /// </summary>
        private void OnResizeThumbDragDelta(object sender, DragDeltaEventArgs args)
        {
            if (mTargetWidget == null)
            {
                return;
            }

            var itemsPanel = GetItemsPanel(WidgetControl);
            var columnWidth = itemsPanel.ActualWidth / itemsPanel.ColumnDefinitions.Count;
            var rowHeight = itemsPanel.ActualHeight / itemsPanel.RowDefinitions.Count;

            var horizontalChangeToMove = columnWidth * 0.55;
            var verticalChangeToMove = rowHeight * 0.55;

            if (args.HorizontalChange > horizontalChangeToMove)
            {
                if (mTargetWidget.X + mTargetWidget.Width < itemsPanel.ColumnDefinitions.Count)
                {
                    mTargetWidget.Width++;
                }
            }
            else if (args.HorizontalChange < -horizontalChangeToMove)
            {
                if (mTargetWidget.Width > 1)
                {
                    mTargetWidget.Width--;
                }
            }

            if (args.VerticalChange > verticalChangeToMove)
            {
                if (mTargetWidget.Y + mTargetWidget.Height < itemsPanel.RowDefinitions.Count)
                {
                    mTargetWidget.Height++;
                }
            }
            else if (args.VerticalChange < -verticalChangeToMove)
            {
                if (mTargetWidget.Height > 1)
                {
                    mTargetWidget.Height--;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree to the nearest element whose type is exactly ContentPresenter
        /// and uses its DataContext. It returns null if no such element exists or its context isn't
        /// a placement.
        /// </summary>
        private CustomDashboardWidget GetWidgetFromThumb(DependencyObject thumb)
        {
            var dp = thumb;
            while (dp != null && dp.GetType() != typeof(ContentPresenter))
            {
                dp = VisualTreeHelper.GetParent(dp);
            }

            if (dp != null)
            {
                var contentPresenter = dp as FrameworkElement;
                return contentPresenter.DataContext as CustomDashboardWidget;
            }

            return null;
        }

        private void OnResizeThumbDragStarted(object sender, DragStartedEventArgs args)
        {
            mTargetWidget = GetWidgetFromThumb(sender as DependencyObject);
            // OverrideCursor applies across the whole application until OnAnyThumbDragCompleted
            // resets it.
            Mouse.OverrideCursor = Cursors.SizeNWSE;
        }

        private void OnMoveThumbDragStarted(object sender, DragStartedEventArgs args)
        {
            mTargetWidget = GetWidgetFromThumb(sender as DependencyObject);
            Mouse.OverrideCursor = Cursors.ScrollAll;
        }

        private void OnAnyThumbDragCompleted(object sender, DragCompletedEventArgs args)
        {
            mTargetWidget = null;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Gets the panel containing our grid of items for a given grid. Ex. we set the column/row amount in WidgetManagerCustomView.xaml dynamically
        /// but need access to these definitions from the parent
        /// </summary>
        /// <param name="itemsControl">The grid content</param>
        /// <returns></returns>
        private Grid GetItemsPanel(DependencyObject itemsControl)
        {
            // The items panel is the first visual child of the first ItemsPresenter found. If that
            // child isn't a Grid, the result is null.
            DependencyObject grid = GetVisualChild<ItemsPresenter>(itemsControl);
            DependencyObject gridInChild = VisualTreeHelper.GetChild(grid, 0);
            return gridInChild as Grid;
        }

        /// <summary>
        /// Depth-first search that returns the first descendant of type T, searching each child's
        /// subtree before its next sibling. It returns null when there is none.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;

                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// As a preview handler, this opens the menu on mouse press, before the button handles the
        /// click.
        /// </summary>
        private void OnNewButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                button.ContextMenu.IsOpen = true;
            }
        }
    }
}
