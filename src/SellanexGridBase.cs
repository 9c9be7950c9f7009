/*
 * Supplies shared behaviour for grids whose row 0 holds column headers and whose rows from 1
 * onward hold items. CreateColumn builds a column that appends itself to the grid while being
 * constructed, then sets width limits and header metadata; CreateColumnHeader later places a
 * header cell in that column's row 0. The selection helpers read the selected row indexes and
 * count item rows from 1. RemoveAll shrinks the grid back to the header row alone.
 */
using System.Drawing;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;

namespace TeltaDex
{
    /// <summary>
    /// Common base class for all sellanex grids.
    /// </summary>
    class SellanexGridBase<T> : Grid
    {
        protected const int MaxSellanexColumnWidth = 10000;
        protected const int MinSellanexColumnWidth = 100;
        protected const int GridRowHeight = 28;

        /// <summary>
        /// A positive width fixes the column size by turning auto-size off; zero or less keeps the
        /// default auto-size mode.
        /// </summary>
        protected SellanexGridColumnInfo CreateColumn(int width,string name,string description,SellanexGridColumn<T>.ColumnCreator<T> creator,SellanexGridColumn<T>.ColumnUpdator updator,bool sortable)
        {
            var column = new SellanexGridColumnInfo(this,creator,updator) {Width=width};
            if(width>0) column.AutoSizeMode=AutoSizeMode.None;
            column.MaximalWidth=MaxSellanexColumnWidth;
            column.MinimalWidth=MinSellanexColumnWidth;
            column.Name = name;
            column.Description = description;
            column.Sortable = sortable;
            return column;
        }

        protected SellanexGridColumnInfo CreateColumn(int width, string name, string description, SellanexGridColumn<T>.ColumnCreator<T> creator, SellanexGridColumn<T>.ColumnUpdator updator)
        {
            return CreateColumn(width, name, description, creator, updator, true);
        }

        protected virtual ColumnHeader CreateColumnHeader(object value, string toolTip, bool sortable)
        {
            var cellHead = new ColumnHeader(value)
                               {
                                   View = { Font = GridFont },
                                   AutomaticSortEnabled = sortable,                               
                               };
            if (!string.IsNullOrEmpty(toolTip))
            {
                cellHead.ToolTipText = toolTip;
                // The tooltip controller is added only when there is tooltip text to show.
                cellHead.AddController(new ToolTipText());
            }
            return cellHead;
        }

        protected void CreateColumnHeader(SellanexGridColumnInfo colInfo)
        {
            var columnHeader = CreateColumnHeader(colInfo.Name, colInfo.Description,colInfo.Sortable);
            // Row 0 is the header row throughout these grids.
            colInfo[0] = columnHeader;
        }

        protected virtual void InitializeColumns() { }

        /// <summary>
        /// Field initializers run before any constructor body, so these fonts exist when
        /// InitializeColumns runs from the base constructor.
        /// </summary>
        protected readonly Font GridFont = new Font("Arial", 9);
        protected readonly Font EditorFont = new Font("Arial", 13);

        protected SellanexGridBase()
        {
            // This is a virtual call from the base constructor, so overrides run before the derived
            // constructors' bodies, and what those bodies set must not be relied on yet.
            InitializeColumns();
        }


        protected int[] SelectedRowsIndex
        {
            get { return Selection.GetSelectionRegion().GetRowsIndex(); }
        }

        public bool SelectionExists
        {
            get { return SelectedRowsIndex.Length > 0; }
        }

        protected bool AllSelected
        {
            // Row 0 is the header, so all rows count as selected when the selection size equals
            // RowsCount minus 1; with no items, an empty selection also counts as all.
            get { return SelectedRowsIndex.Length == RowsCount - 1; }
        }

        public bool HasItems
        {
            get { return RowsCount > 1; }
        }

        public bool SingleSelected
        {
            get { return SelectedRowsIndex.Length == 1; }
        }

        public int SingleSelectedRowId
        {
            get
            {
                // With exactly one row selected, that row is returned; otherwise, if the grid
                // holds a single item row (RowsCount 2), row 1 is returned; in all other cases the
                // result is -1.
                if (SingleSelected) return SelectedRowsIndex[0];
                if (RowsCount == 2) return 1;
                return -1;
            }
        }

        public virtual void RemoveSelection()
        {
            if(!SelectionExists) return;
            int[] indices = SelectedRowsIndex;
            // Each removal shifts later rows up by one, so the nth removed index is reduced by n;
            // selected rows 2 and 5, taken in that order, are removed as 2 and then 4.
            int decrement = 0;
            foreach (int i in indices)
            {
                var nowId = i - decrement;
                Rows.Remove(nowId);
                decrement++;
            }
            Selection.ResetSelection(false);
        }

        protected void SelectAll()
        {
            // The range runs from row 1 to the last row in column 1, leaving the header row out.
            var pos1 = new Position(1, 1);
            var pos2 = new Position(RowsCount - 1, 1);
            var range = new Range(pos1, pos2);
            Selection.SelectRange(range, true);
        }

        public virtual void RemoveAll()
        {
            // Keeps a single row, the header, and all current columns.
            Redim(1,ColumnsCount);
        }

        public class SellanexGridColumnInfo : SellanexGridColumn<T>
        {
            public SellanexGridColumnInfo(Grid grid, ColumnCreator<T> creator, ColumnUpdator updator)
                : base(grid, creator, updator)
            {
                // The column appends itself to the grid's columns, so columns appear in the order
                // they are created.
                grid.Columns.Insert(grid.Columns.Count, this);
            }
        }
    }
}
