using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MusicApp.Models.DraggableListItems
{
    /// <summary>
    /// Lets the user reorder the items of a ListView by dragging them. The ListView's ItemsSource
    /// must be an ObservableCollection of ItemType. When an item is dropped on another row, the
    /// ProcessDrop event is raised if it has handlers; otherwise the item is moved there.
    /// </summary>
    /// <typeparam name="ItemType">Type of the list's items.</typeparam>
    public class ListViewDragDropManager<ItemType> where ItemType : class
    {
        private ListView listView;
        private int indexToDrag = -1;
        private Point ptMouseDown;

        public ListViewDragDropManager(ListView listView)
        {
            this.listView = listView;
            listView.AllowDrop = true;
            listView.PreviewMouseLeftButtonDown += ListView_PreviewMouseLeftButtonDown;
            listView.PreviewMouseMove += ListView_PreviewMouseMove;
            listView.DragOver += ListView_DragOver;
            listView.Drop += ListView_Drop;
        }

        /// <summary>
        /// True while an item of this list is being dragged.
        /// </summary>
        public bool IsDragInProgress { get; private set; }

        /// <summary>
        /// Raised when an item is dropped on a row of the list. The handler moves the item and sets
        /// Effects.
        /// </summary>
        public event EventHandler<ProcessDropEventArgs<ItemType>> ProcessDrop;

        private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            indexToDrag = GetIndexUnderMouse();
            ptMouseDown = MouseUtilities.GetMousePosition(listView);
        }

        private void ListView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragInProgress || indexToDrag < 0 || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            // A drag starts only once the mouse has moved past the system's drag distance.
            Vector moved = MouseUtilities.GetMousePosition(listView) - ptMouseDown;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            ItemType item = indexToDrag < listView.Items.Count ? listView.Items[indexToDrag] as ItemType : null;
            indexToDrag = -1;
            if (item == null)
            {
                return;
            }

            IsDragInProgress = true;
            try
            {
                DragDrop.DoDragDrop(listView, item, DragDropEffects.Move);
            }
            finally
            {
                IsDragInProgress = false;
            }
        }

        private void ListView_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(typeof(ItemType)) ? DragDropEffects.Move : DragDropEffects.None;
        }

        private void ListView_Drop(object sender, DragEventArgs e)
        {
            ItemType item = e.Data.GetData(typeof(ItemType)) as ItemType;
            ObservableCollection<ItemType> items = listView.ItemsSource as ObservableCollection<ItemType>;
            if (item == null || items == null)
            {
                return;
            }

            int oldIndex = items.IndexOf(item);
            int newIndex = GetIndexUnderMouse();
            if (newIndex < 0)
            {
                // Dropped below the last row: the item goes to the end.
                newIndex = oldIndex < 0 ? items.Count : items.Count - 1;
            }
            if (newIndex == oldIndex)
            {
                return;
            }

            if (ProcessDrop != null)
            {
                var args = new ProcessDropEventArgs<ItemType>(items, item, oldIndex, newIndex, e.AllowedEffects);
                ProcessDrop(this, args);
                e.Effects = args.Effects;
            }
            else
            {
                if (oldIndex < 0)
                {
                    items.Insert(newIndex, item);
                }
                else
                {
                    items.Move(oldIndex, newIndex);
                }
                e.Effects = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// The index of the row under the mouse, or -1. MouseUtilities reads the cursor itself,
        /// because Mouse.GetPosition is not updated while a drag is in progress.
        /// </summary>
        private int GetIndexUnderMouse()
        {
            for (int i = 0; i < listView.Items.Count; i++)
            {
                if (listView.ItemContainerGenerator.ContainerFromIndex(i) is ListViewItem row)
                {
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(row);
                    if (bounds.Contains(MouseUtilities.GetMousePosition(row)))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
