/*
 * Wraps a grid column with a name, a description and a sort flag, plus two optional callbacks: one
 * creates cells for an item, and the other reports whether a row was updated. Cells are reached
 * through the owning grid at this column's index. The value helpers treat row 0 and below as
 * outside the item rows, returning null or doing nothing there.
 */
using SourceGrid;
using SourceGrid.Cells;

namespace TeltaDex
{
    /// <summary>
    /// Represents a SellanexGrid column and provides some useful operations for setting item.
    /// Generic type is the type of item in outer collection.
    /// </summary>
    public class SellanexGridColumn<ItemType> : GridColumn 
    {
        public delegate void ColumnCreator<T>(T item);
        public delegate bool ColumnUpdator(int rowId);
        
        public string Name;
        public string Description;
        public bool Sortable;
       
        private readonly ColumnCreator<ItemType> _creator;
        private readonly ColumnUpdator _updator;
        
        protected SellanexGridColumn(Grid grid, ColumnCreator<ItemType> creator, ColumnUpdator updator)
            : base(grid)
        {
            _creator = creator;
            _updator = updator;
        }

        private Grid Owner
        {
          get { return (Grid) Grid; }
        }

        public Cell this[int row]
        {
            get { return (Cell) this.Owner[row, this.Index]; }
            set { this.Owner[row, this.Index] = value; }
        }

        /// <summary>
        /// Without an updater, every row counts as updated.
        /// </summary>
        public bool Update(int row)
        {
            return _updator == null || _updator(row);
        }

        public void Create(ItemType item)
        {
            if (_creator!=null) _creator(item);
        }
 
        public object GetValueAt(int row)
        {
            if (row <= 0) return null;
            var cell = this[row];
            return cell == null ? null : (cell.Value);
        }

        public void SetValueAt(int row,object value)
        {
            // Writes are skipped for row 0, for negative rows and for rows with no cell in this
            // column.
            if(row<=0 || this[row]==null) return;
            this[row].Value = value;
        }

        public bool ExistsAt(int row)
        {
            return this[row] != null;
        }
    }
}
