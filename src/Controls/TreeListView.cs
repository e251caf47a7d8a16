/*
 * A TreeView subclass that holds one column collection and makes sure every row, at any depth, is
 * a TreeListViewItem that can report how deep it sits. Both classes override container generation,
 * so nested children also get TreeListViewItem containers instead of plain TreeViewItems. Their
 * static constructors point default-style lookup at their own type, so their templates come from a
 * style keyed by that type. An item works out its Level on first read by asking its parent
 * container, and then keeps the value.
 */
using System.Windows;
using System.Windows.Controls;

namespace DiskSpaceCleaner.Controls
{
    /// <summary>
    /// Custom TreeView control that supports grid columns.
    /// </summary>
    public class TreeListView : TreeView
    {
        /// <summary>
        /// Registered with a null default; the instance constructor gives each control its own
        /// collection, so no collection is shared between controls.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(
                nameof(Columns),
                typeof(GridViewColumnCollection),
                typeof(TreeListView),
                new PropertyMetadata(null));

        public GridViewColumnCollection Columns
        {
            get => (GridViewColumnCollection)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        static TreeListView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView),
                new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        public TreeListView()
        {
            // Setting the value here rather than in the metadata default gives each TreeListView
            // its own collection.
            Columns = new GridViewColumnCollection();
        }

        /// <summary>
        /// Without this override the top-level rows would be plain TreeViewItems and would have no
        /// Level.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        /// <summary>
        /// Items that are already TreeListViewItems are used as their own rows, and no wrapper is
        /// made for them.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }

    /// <summary>
    /// Custom TreeViewItem that supports columns and indentation based on Level.
    /// </summary>
    public class TreeListViewItem : TreeViewItem
    {
        /// <summary>
        /// -1 means "not computed yet", since a real level is always 0 or more.
        /// </summary>
        private int _level = -1;

        /// <summary>
        /// Gets the indentation level of this item (0 for root items, 1 for children, etc.).
        /// </summary>
        public int Level
        {
            get
            {
                if (_level == -1)
                {
                    // For a top-level row the owning ItemsControl is the TreeListView itself,
                    // which is not a TreeListViewItem, so the level is 0. For a grandchild whose
                    // parent has Level 1, the level is 2. Each parent computes and keeps its own
                    // level on the way up.
                    if (ItemsControl.ItemsControlFromItemContainer(this) is TreeListViewItem parent)
                        _level = parent.Level + 1;
                    else
                        _level = 0;
                }
                return _level;
            }
        }

        static TreeListViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem),
                new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
        }

        /// <summary>
        /// Repeats the override at item level so that children of children are generated as
        /// TreeListViewItems too.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }
    }
}
