using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace MusicApp.Models.DraggableListItems
{
    /// <summary>
    /// EventArgs for the ProcessDrop event.<br/>
    /// This event occurs when the user has dropped an item above or below an other item.
    /// </summary>
    /// <typeparam name="ItemType">Type of the source items.</typeparam>
    public class ProcessDropEventArgs<ItemType> : EventArgs
        where ItemType : class
    {
        /// <summary>
        /// All of these are fixed at construction; only effects can change afterwards.
        /// </summary>
        private ObservableCollection<ItemType> itemsSource;
        private ItemType dataItem;
        private int oldIndex;
        private int newIndex;
        private DragDropEffects allowedEffects;
        private DragDropEffects effects;

        /// <summary>
        /// Effects is not set here, so it starts as DragDropEffects.None until a handler assigns
        /// it.
        /// </summary>
        internal ProcessDropEventArgs(ObservableCollection<ItemType> itemsSource, ItemType dataItem, int oldIndex, int newIndex, DragDropEffects allowedEffects)
        {
            this.itemsSource = itemsSource;
            this.dataItem = dataItem;
            this.oldIndex = oldIndex;
            this.newIndex = newIndex;
            this.allowedEffects = allowedEffects;
        }

        /// <summary>
        /// The list that contains the ProcessDragItemContainer.
        /// </summary>
        public ObservableCollection<ItemType> ItemsSource
        {
            get 
            {
                return itemsSource;
            }
        }
        /// <summary>
        /// The data item that is dragged.
        /// </summary>
        public ItemType DataItem
        {
            get
            {
                return dataItem;
            }
        }
        /// <summary>
        /// Old index of the DataItem.
        /// </summary>
        public int OldIndex
        {
            get
            {
                return oldIndex;
            }
        }
        /// <summary>
        /// Index where the item should be placed.
        /// </summary>
        public int NewIndex
        {
            get { return newIndex; }
        }
        /// <summary>
        /// Specifies which actions are allowed with the current drag sequence.
        /// </summary>
        public DragDropEffects AllowedEffects
        {
            get { return allowedEffects; }
        }
        /// <summary>
        /// The result: DragDropEffects.All if a transformation was applied or DragDropEffects.None if the transformation was not applied.
        /// </summary>
        public DragDropEffects Effects
        {
            // This is the only writable member, and it is how a handler reports back whether it
            // applied the move.
            set 
            {
                this.effects = value;
            }
            get => effects;
        }
    }
}
