/*
 * Shows a list of file paths as grid rows under a fixed header row (row 0), with columns for row
 * number, source file, destination name, PDF page range (Start/End) and processing status. Each
 * column pairs a create callback and an update callback: AddItem inserts a row at the end and runs
 * every column's create callback, while UpdateCells runs each update callback row by row and lets
 * the source column drop rows. Page counts for the range columns are read on a background worker
 * and written back on the UI thread. Visibility, destination names and busy or tab-change state
 * all come from Global.MainWindow and Global.CurrentPage. Row moves and deletes carry the
 * selection flags with the rows, and a shared loading circle marks the item being processed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Editors;
using LANTEVIO.Controls;
using TeltaDex.Properties;
using NumericUpDown = SourceGrid.Cells.Editors.NumericUpDown;
using TextBox = System.Windows.Forms.TextBox;
using Button = SourceGrid.Cells.Controllers.Button;
using AutoSizeMode = SourceGrid.AutoSizeMode;

namespace TeltaDex
{
  [ToolboxItem(true)]
  class SellanexGrid : SellanexGridBase<string>
  {
    KeyController _keyController;
    /// <summary>
    /// Created on first use. Load registers it with the grid, and EnableControllers switches it on
    /// and off.
    /// </summary>
    KeyController KeyProcessor
    {
      get { return _keyController ?? (_keyController = new KeyController()); }
    }

    ErrorController _errorController;
    /// <summary>
    /// A single instance is attached to every status cell that reports an error.
    /// </summary>
    ErrorController ErrorProcessor
    {
      get { return _errorController ?? (_errorController = new ErrorController()); }
    }

    #region grid columns

    public SellanexGridColumnInfo Id;

    /// <summary>
    /// primary key
    /// </summary>
    public SellanexGridColumnInfo Source;
    /// <summary>
    /// Holds only a file name; UpdateSourceColumn joins it with the output folder to find the file
    /// on disk.
    /// </summary>
    public SellanexGridColumnInfo Destination;

    /// <summary>
    /// pdf only
    /// </summary>
    public SellanexGridColumnInfo Start;
    /// <summary>
    /// Has no callbacks of its own; CreateFromToCell creates its cells together with Start's.
    /// </summary>
    public SellanexGridColumnInfo End;

    public SellanexGridColumnInfo Status;

    #endregion

    /// <summary>
    /// Every create callback fills row RowsCount - 1, because AddItem inserts the new row at the
    /// end before calling them.
    /// </summary>
    private void CreateIdColumn(string item)
    {
      Id[RowsCount - 1] = CreateRowHeader(RowsCount - 1);
    }

    private void CreateSourceColumn(string item)
    {
      Source[RowsCount - 1] = CreateFileNameCell(item);
    }

    private void CreateDestinationColumn(string item)
    {
      // A hidden column gets no cell here; UpdateDestinationColumn creates it later on a tab
      // change if the row still lacks one.
      if(!IsColumnVisible(Destination))
      {
        return;
      }

      string destination = GetDestination(item);
      CreateDestinationCell(RowsCount - 1, destination);
    }

    private void CreateFromToColumns(string item)
    {
      // Start's visibility also stands for End, because both cells are created together.
      if(IsColumnVisible(Start))
      {
        CreateFromToCell(RowsCount - 1, item);
      }
    }

    private void CreateStatusColumn(string item)
    {
      Status[RowsCount - 1] = CreateRegularCell(ItemStatus.Idle.ToString());
    }

    #region 公共方法
    /// <summary>
    /// Freezing turns off auto-size and key handling. UpdateCells does this while the main window
    /// is busy.
    /// </summary>
    public void FreezeCells(bool freeze)
    {
      EnableAutoSize(!freeze);
      EnableControllers(!freeze);
    }

    public void UpdateCells()
    {
      if(Global.MainWindow.IsBusy)
      {
        FreezeCells(true);
        return;
      }
      if(SelectionExists && Global.MainWindow.TabPageChanging)
      {
        // 当页面切换时，重置选择状态，此时无需担心标签选择事件带来的性能消耗，
        // 在重置完成后，当所有事件处理完毕时，应该会触发一次当前页面的更新操作
        Selection.ResetSelection(false);
      }

      FreezeCells(false);

      // perform them all together at the end when all updating is finished.
      JustifyCells();

      UpdateColumns();
      // The Source column may have dropped rows after the Id column was numbered.
      UpdateColumn(Id);

      PerformLayout();
    }

    /// <summary>
    /// Sizes the rows and stretches Source and Destination into the width the fixed columns leave
    /// free. For example, with a width of 800 and a vertical scrollbar, 780 remains; minus four
    /// visible 100-pixel columns, that leaves 380, so Source gets 380*2/3 = 253 and Destination
    /// gets 127.
    /// </summary>
    private void JustifyCells()
    {
      AutoSizeCells();
      // Starts at 1 so the header row keeps its own height.
      for(int i = 1; i < RowsCount; i++)
      {
        Rows[i].Height = GridRowHeight;
      }

      // Leaves 20 pixels for the vertical scrollbar when VScroll is true.
      int gridAvailableWidth = VScroll ? Width - 20 : Width;
      foreach(SellanexGridColumnInfo colInfo in Columns)
      {
        if(colInfo != Source && colInfo != Destination && IsColumnVisible(colInfo))
        {
          gridAvailableWidth -= colInfo.Width;
        }
      }

      Source.Width = IsColumnVisible(Destination) ? (gridAvailableWidth * 2 / 3) : gridAvailableWidth;
      if(IsColumnVisible(Destination))
      {
        Destination.Width = gridAvailableWidth - Source.Width;
      }
    }

    private void UpdateColumns()
    {
      foreach(SellanexGridColumnInfo colInfo in Columns)
      {
        UpdateColumn(colInfo);
      }
    }

    /// <summary>
    /// Worked example: with rows 0 to 3, if row 1 is removed, viewRow 1 gives compensation 1,
    /// viewRow 2 updates data row 1 (formerly row 2), and viewRow 3 updates data row 2.
    /// </summary>
    public void UpdateColumn(SellanexGridColumnInfo colInfo)
    {
      int compensation = 0;
      int totalRows = RowsCount;
      for(int viewRow=0; viewRow < totalRows; viewRow++)
      {
        int dataRow = viewRow - compensation;
        // The loop still runs for the row count taken at the start. Each removal takes one row
        // away and adds one to the compensation, so dataRow stays within the rows that remain.
        if(!colInfo.Update(dataRow))
        {
          compensation++;
        }
      }
    }

    /// <summary>
    /// The header row is skipped; each data row shows its own index, so the numbers stay correct
    /// after removals and sorting.
    /// </summary>
    bool UpdateIdColumn(int row)
    {
      if(row == 0)
      {
        return true;
      }

      Id.SetValueAt(row, row);

      return true;
    }

    /// <summary>
    /// Runs only when a previous page exists. A source that already matches the current format is
    /// kept. Otherwise the previous page's output file in the output folder takes its place, as
    /// when a.docx becomes OutputFolder\a.pdf. Failing that, the row is removed and false is
    /// returned, so UpdateColumn shifts its index.
    /// </summary>
    bool UpdateSourceColumn(int row)
    {
      if(row > 0 && Global.MainWindow.PreviousPage != null)
      {
        FileFormat format = Global.MainWindow.Format;
        
        string source = (string)Source.GetValueAt(row);
        
        if(format.IsOneOf(source))
        {
          return true;
        }

        object destinationValue = Destination.GetValueAt(row);
        if(!IsColumnVisible(Destination) || destinationValue == null)
        {
          RemoveRow(row);
          return false;
        }

        string destination = Path.Combine(Global.MainWindow.OutputFolder, destinationValue.ToString());
        if(format.IsOneOf(destination) && File.Exists(destination))
        {
          Source.SetValueAt(row, destination);
          return true;
        }

        RemoveRow(row);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Row 0 only syncs the column's visibility. Data rows are rewritten only during a tab page
    /// change.
    /// </summary>
    bool UpdateDestinationColumn(int row)
    {
      bool visible = IsColumnVisible(Destination);
      if(row == 0)
      {
        Destination.Visible = visible;
      }
      if(row > 0 && Global.MainWindow.TabPageChanging)
      {
        if(visible)
        {
          string source = (string)Source.GetValueAt(row);
          string destination = GetDestination(source);
          string text = Path.GetFileName(destination);
          // The row may have been added while the column was hidden, so it may have no cell yet.
          if(!Destination.ExistsAt(row))
          {
            CreateDestinationCell(row, text);
          }
          else
          {
            Destination.SetValueAt(row, text);
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Row 0 sets visibility for both range columns. On a tab change, each data row gets new cells,
    /// which also starts a fresh page count.
    /// </summary>
    bool UpdateFromToColumn(int row)
    {
      bool visible = IsColumnVisible(Start);
      if(row == 0)
      {
        Start.Visible = visible;
        End.Visible = visible;
        return true;
      }
      if(row > 0 && Global.MainWindow.TabPageChanging)
      {
        if(visible)
        {
          CreateFromToCell(row, (string)Source.GetValueAt(row));
        }
      }
      return true;
    }

    /// <summary>
    /// A tab change resets every data row's status to Idle.
    /// </summary>
    bool UpdateStatusColumn(int row)
    {
      if(row > 0 && Global.MainWindow.TabPageChanging)
      {
        Status.SetValueAt(row, ItemStatus.Idle.ToString());
      }
      return true;
    }
    #endregion

    /// <summary>
    /// Source and Destination start with width 0. JustifyCells gives them the leftover width, and
    /// EnableAutoSize sets auto-size only on columns whose width is 0.
    /// </summary>
    protected override void InitializeColumns()
    {
      Id = CreateColumn(
        100, 
        Resources.IdColumnName,
        Resources.IdColumnDescription, 
        CreateIdColumn,
        UpdateIdColumn,
        false);

      Source = CreateColumn(
        0,
        Resources.SourceColumnName,
        Resources.SourceColumnDescription, 
        CreateSourceColumn,
        UpdateSourceColumn);

      Destination = CreateColumn(
        0, 
        Resources.DestinationColumnName,
        Resources.DestinationColumnDescription,
        CreateDestinationColumn, 
        UpdateDestinationColumn);

      Start = CreateColumn(
        100, 
        Resources.StartColumnName, 
        Resources.FromColumnDescription,
        CreateFromToColumns, 
        UpdateFromToColumn);

      End = CreateColumn(
        100, 
        Resources.EndColumnName, 
        Resources.ToColumnDescription,
        null,
        null);

      Status = CreateColumn(
        100,
        Resources.StatusColumnName,
        Resources.StatusColumnDescription,
        CreateStatusColumn,
        UpdateStatusColumn);
    }

    /// <summary>
    /// The editor's range runs from 1 to the page count in steps of 1. One editor is shared by a
    /// row's Start and End cells.
    /// </summary>
    private NumericUpDown CreatePageNumericEditor(int numOfPages)
    {
      NumericUpDown numericUpDownEditor = new NumericUpDown(
        typeof(decimal),
        new decimal(numOfPages),
        new decimal(1),
        new decimal(1)) 
        {
            EditableMode = EditableMode.SingleClick,
            UseCellViewProperties = false
        };
      numericUpDownEditor.Control.Font = EditorFont;
      TextBox box = numericUpDownEditor.Control.Controls[1] as TextBox;
      // The TextChanged hook copies each typed value into the cell immediately rather than waiting
      // for the edit to end. It is skipped if the inner control at index 1 is not a TextBox.
      if(box != null)
      {
        box.TextChanged += (sender, e) =>
        {
          var cell = numericUpDownEditor.EditCell as Cell;
          cell.Value = numericUpDownEditor.GetEditedValue();
        };
      }
      return numericUpDownEditor;
    }

    /// <summary>
    /// Records the file and row at the moment counting starts, so the result can be checked against
    /// the row's contents when it arrives.
    /// </summary>
    struct SellanexGridItem
    {
      public readonly string FileName;
      public readonly int RowIndex;
      public SellanexGridItem(string fileName, int row)
      {
        FileName = fileName;
        RowIndex = row;
      }
    }
    delegate void FromToCellsUpdator(SellanexGridItem item, int numOfPages);

    /// <summary>
    /// Runs on the UI thread. A positive count fills only cells still at 0 with 1 and the page
    /// count. A count of 0 or less marks the file as unreadable: both cells are set to 0, an error
    /// naming the file is shown, and the row is selected.
    /// </summary>
    void UpdateFromToCells(SellanexGridItem item, int numOfPages)
    {
      lock(this)
      {
        string source;
        // A row that was moved or removed meanwhile no longer holds the counted file and is left as
        // it is.
        if((source = (string)Source.GetValueAt(item.RowIndex)) != item.FileName)
        {
          return;
        }

        Cell startCell = Start[item.RowIndex];
        Cell endCell = End[item.RowIndex];
        if(numOfPages > 0)
        {
          var editor = CreatePageNumericEditor(numOfPages);
          if((int)startCell.Value == 0)
          {
            startCell.Value = 1;
            startCell.Editor = editor;
          }
          if((int)endCell.Value == 0)
          {
            endCell.Value = numOfPages;
            endCell.Editor = editor;
          }
        }
        else
        {
          startCell.Value = endCell.Value = 0;
          string tip = Resources.InvalidFileItemsTip;
          tip = tip.Replace("{file}", Path.GetFileName(source));
          Global.MainWindow.ShowError(tip);
          Selection.SelectRow(item.RowIndex, true);
        }
      }
    }

    /// <summary>
    /// Runs on the worker thread, so the page count is read off the UI thread. The result is passed
    /// to UpdateFromToCells through Invoke when the grid needs it.
    /// </summary>
    void CalculateNumberOfPagesAndUpdateCells(object sender, DoWorkEventArgs e)
    {
      SellanexGridItem item = (SellanexGridItem)e.Argument;
      int numOfPages = SharpHelper.GetNumberOfPagesOfPdfFile(item.FileName);
      if(InvokeRequired)
      {
        Invoke(new FromToCellsUpdator(UpdateFromToCells), item, numOfPages);
      }
      else
      {
        UpdateFromToCells(item, numOfPages);
      }
    }

    /// <summary>
    /// When the row above holds the same file and already has an editor, the page range continues
    /// from there without counting again. For example, with 10 pages and a previous range of 1 to
    /// 4, the new range is 5 to 10; a previous range of 3 to 1 is swapped to 1 to 3 first, giving 4
    /// to 10; a previous end of 10 wraps back to 1. Otherwise a background worker counts the pages.
    /// </summary>
    private void CreateFromToCell(int row, string item)
    {
      Cell startCell = CreateRegularCell(0), endCell = CreateRegularCell(0);
      Start[row] = startCell;
      End[row] = endCell;

      // Row 1 has only the header above it, so there is no earlier item to continue from.
      if(row > 1)
      {
        string source = (string)Source.GetValueAt(row - 1);
        if(source == item)
        {
          Cell lastStart = Start[row - 1], lastEnd = End[row - 1];
          if(null != lastStart && null != lastEnd)
          {
            NumericUpDown editor = (NumericUpDown)lastStart.Editor;
            if(null != editor)
            {
              endCell.Editor = startCell.Editor = editor;
              int max = int.Parse(editor.Control.Maximum.ToString());
              int start = int.Parse(lastStart.Value.ToString());
              int end = int.Parse(lastEnd.Value.ToString());
              if(start > end)
              {
                int tmp = start;
                start = end;
                end = tmp;
              }

              if(end < max)
              {
                startCell.Value = end + 1;
              }
              else
              {
                startCell.Value = 1;
              }

              endCell.Value = max;
              return;
            }
          }
        }
      }
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += CalculateNumberOfPagesAndUpdateCells;
      worker.RunWorkerAsync(new SellanexGridItem(item, row));
    }

    private static string GetDestination(string item) 
    {
      return Global.CurrentPage.GetDestination(item);
    }

    private static bool IsColumnVisible(SellanexGridColumnInfo colInfo)
    {
      return Global.CurrentPage.IsColumnVisible(colInfo);
    }

    private void CreateDestinationCell(int row, string fileName)
    {
      Destination[row] =  CreateFileNameCell(fileName);
    }

    #region selection data
    /// <summary>
    /// Both move flags are recomputed each time they are read, so they reflect the current
    /// selection.
    /// </summary>
    bool _canSelectionMoveUp;
    public bool CanSelectionMoveUp
    {
      get
      {
        UpdateSelectionRelatedMembers();
        return _canSelectionMoveUp;
      }
    }

    bool _canSelectionMoveDown;
    public bool CanSelectionMoveDown
    {
      get
      {
        UpdateSelectionRelatedMembers();
        return _canSelectionMoveDown;
      }
    }

    /// <summary>
    /// Returns the path of the single selected row, or of the only data row when RowsCount is 2
    /// (header plus one row). The path must exist and be a PDF; otherwise an empty string is
    /// returned.
    /// </summary>
    public string OperateItem
    {
      get
      {
        string item = string.Empty;
        int selectedIndex = -1;
        if(SingleSelected)
        {
          selectedIndex = SelectedRowsIndex[0];
        }
        if(RowsCount == 2)
        {
          selectedIndex = 1;
        }
        if(selectedIndex != -1)
        {
          string file = (string)Source.GetValueAt(selectedIndex);
          if(File.Exists(file) && FileFormat.PdfFormat.IsOneOf(file))
          {
            item = file;
          }
        }

        return item;
      }
    }
    #endregion

    #region UI components

    private Header CreateHeader(object value)
    {
      return new Header(value) {View = {Font = GridFont}};
    }

    private RowHeader CreateRowHeader(object value) 
    {
      return new RowHeader(value) { View = { Font = GridFont } };
    }

    Cell CreateFileNameCell(string text)
    {
      var cell = CreateRegularCell(text);
      cell.ToolTipText = text;
      return cell;
    }

    Cell CreateRegularCell(object value)
    {
      return new Cell(value) {View = {Font = GridFont}};
    }

    /// <summary>
    /// A single circle is created on the first AddLoadingCircle call and reused for later items.
    /// </summary>
    void CreateLoadingCircle()
    {
      _loadingCircle = new LoadingCircle
        {
          BackColor = System.Drawing.Color.Transparent,
          Color = System.Drawing.Color.Black,
          ForeColor = System.Drawing.Color.Black,
          InnerCircleRadius = 8,
          Name = "loadingCircle",
          NumberSpoke = 24,
          OuterCircleRadius = 9,
          RotationSpeed = 80,
          Size = new System.Drawing.Size(38, 23),
          SpokeThickness = 4,
          StylePreset = LoadingCircle.StylePresets.IE7,
          TabIndex = 0
        };
    }
    #endregion

    /// <summary>
    /// only useful when the file format selection has changed
    /// </summary>
    public void UpdateOutputExtension()
    {
      string outputExtension = Global.CurrentPage.DestinationFormat.Extension;
      for(int row = 1; row < RowsCount; row ++)
      {
        Cell cell = Destination[row];
        string source = (string)Source.GetValueAt(row);
        string destination = Global.CurrentPage.GetDestination(source);
        cell.Value = Path.GetFileNameWithoutExtension(destination) + outputExtension;
      }
    }

    #region data operation
    /// <summary>
    /// Moving up is possible unless the selection is one block starting at row 1. For example, for
    /// {1,2,4} the scan finds 4 where 3 was expected. Such a block, once AllSelected is ruled out,
    /// leaves room below it, so moving down is set directly. Otherwise a downward scan from
    /// RowsCount looks for a gap; with rows 1 to 5 and {2,5} selected, 2 is found where 4 was
    /// expected.
    /// </summary>
    private void UpdateSelectionRelatedMembers()
    {
      var selectedRowsIndex = SelectedRowsIndex;
      if(!SelectionExists || AllSelected)
      {
        _canSelectionMoveUp = _canSelectionMoveDown = false;
        return;
      }

      int prev = 0;
      int length = selectedRowsIndex.Length;
      _canSelectionMoveUp = false;
      for(int i = 0; i < length; i++)
      {
        int row = selectedRowsIndex[i];
        if(row != prev + 1)
        {
          _canSelectionMoveUp = true;
          break;
        }
        prev = row;
      }

      if(!_canSelectionMoveUp)
      {
        _canSelectionMoveDown = true;
        return;
      }

      _canSelectionMoveDown = false;
      int next = RowsCount;
      for(int i = length - 1; i >= 0; i--)
      {
        int row = selectedRowsIndex[i];
        if(row != next - 1)
        {
          _canSelectionMoveDown = true;
          break;
        }
        next = row;
      }
    }

    /// <summary>
    /// Moves the row step by step to the bottom, letting each lower row move up one place with its
    /// selection flag, then deletes the last row.
    /// </summary>
    private void RemoveRow(int rowPos)
    {
      for(int i = rowPos + 1; i < RowsCount; i++)
      {
        MoveUpOneRow(i);
      }

      Rows.Remove(RowsCount - 1);
      Global.MainWindow.UpdateRibbon();
    }

    public override void RemoveSelection()
    {
      base.RemoveSelection();
      Global.MainWindow.UpdateRibbon();
    }

    /// <summary>
    /// move the row one row upper.
    /// </summary>
    /// <param name="rowIndex">row index of the first row.</param>
    private void MoveUpOneRow(int rowIndex)
    {
      if(rowIndex <= 1 || rowIndex >= RowsCount)
      {
        return;
      }

      bool selected = Selection.IsSelectedRow(rowIndex);
      bool selectedAbove = Selection.IsSelectedRow(rowIndex - 1);
      this.Rows.Move(rowIndex, rowIndex - 1);
      Selection.SelectRow(rowIndex, selectedAbove);
      if(selectedAbove)
      {
        Selection.Focus(new Position(rowIndex, Source.Index), false);
      }
      
      Selection.SelectRow(rowIndex - 1, selected);
      if(selected)
      {
        Selection.Focus(new Position(rowIndex - 1, Source.Index), false);
      }
    }

    /// <summary>
    /// move the selection one row upper. This component only support single range selection.
    /// </summary>
    public void MoveUpSelection()
    {
      var rangeRegion = Selection.GetSelectionRegion();
      var rowsIndex = rangeRegion.GetRowsIndex();
      bool needMove = false;
      int prev = 0;
      for(int i = 0; i < rowsIndex.Length; i++)
      {
        int rowPos = rowsIndex[i];
        if(rowPos == prev + 1)
        {
          if(needMove)
          {
            MoveUpOneRow(rowPos);
          }
        }
        else
        {
          MoveUpOneRow(rowPos);
          needMove = true;
        }

        prev = rowPos;
      }
    }

    /// <summary>
    /// move the row one row lower.
    /// </summary>
    /// <param name="rowIndex">row index of the first row.</param>
    private void MoveDownOneRow(int rowIndex)
    {
      // last row & header
      if(rowIndex >= RowsCount - 1 || rowIndex < 1)
      {
        return;
      }

      bool selected = Selection.IsSelectedRow(rowIndex);
      bool selectedBelow = Selection.IsSelectedRow(rowIndex + 1);
      Selection.SelectRow(rowIndex, selectedBelow);
      if(selectedBelow)
      {
        Selection.Focus(new Position(rowIndex, Source.Index), false);
      }
      Selection.SelectRow(rowIndex + 1, selected);
      if(selected)
      {
        Selection.Focus(new Position(rowIndex + 1, Source.Index), false);
      }

      Rows.Move(rowIndex, rowIndex + 1);
    }

    /// <summary>
    /// move the selection one row lower. This component only support single range selection.
    /// </summary>
    public void MoveDownSelection()
    {
      var rangeRegion = Selection.GetSelectionRegion();
      var rowsIndex = rangeRegion.GetRowsIndex();
      bool needMove = false;
      int prev = RowsCount;
      for(int i = rowsIndex.Length - 1; i >= 0; i--)
      {
        int rowPos = rowsIndex[i];
        if(rowPos == prev - 1)
        {
          if(needMove)
          {
            MoveDownOneRow(rowPos);
          }
        }
        else
        {
          MoveDownOneRow(rowPos);
          needMove = true;
        }
        prev = rowPos;
      }
    }
    #endregion

    #region inner logic
    void EnableControllers(bool enabled)
    {
      KeyProcessor.Enabled = enabled;
    }

    /// <summary>
    /// When enabled, columns of width 0 get auto-size and stretch; when frozen, they get None.
    /// </summary>
    void EnableAutoSize(bool enabled)
    {
      AutoSize = enabled;
      AutoStretchColumnsToFitWidth = enabled;
      AutoSizeMode mode = enabled ? AutoSizeMode.EnableAutoSize | AutoSizeMode.EnableStretch : AutoSizeMode.None;
      foreach(SellanexGridColumnInfo colInfo in Columns)
      {
        if(colInfo.Width == 0)
        {
          colInfo.AutoSizeMode = mode;
        }
      }
    }
    #endregion

    /// <summary>
    /// AddItem also calls this with null arguments. A selection-sensitive page is refreshed only
    /// when the main window is not busy.
    /// </summary>
    private void SelectionSelectionChanged(object sender, RangeRegionChangedEventArgs e)
    {
      UpdateSelectionRelatedMembers();
      Global.MainWindow.UpdateMoveGroup();

      if(Global.CurrentPage.SelectionSensitive && !Global.MainWindow.IsBusy)
      {
        Global.CurrentPage.UpdatePage();
      }
    }

    /// <summary>
    /// Sorting reorders the rows, so row numbers are rewritten from 1.
    /// </summary>
    protected override void OnSortedRangeRows(SortRangeRowsEventArgs e)
    {
      base.OnSortedRangeRows(e);
      for(int row = 1; row < RowsCount; row++)
      {
        Id.Update(row);
      }
    }

    LoadingCircle _loadingCircle;
    /// <summary>
    /// Must run before items are added. It sets up the single header row and fixed Id column,
    /// registers the key controller, builds the headers, applies the sizes and hooks selection
    /// changes.
    /// </summary>
    public void Load()
    {
      RowsCount = 1;
      FixedRows = 1;
      FixedColumns = 1;
      // init header
      Controller.AddController(KeyProcessor);
      foreach(SellanexGridColumnInfo colInfo in Columns)
      {
        CreateColumnHeader(colInfo);
        colInfo.Visible = IsColumnVisible(colInfo);
      }

      JustifyCells();

      // grid event
      Selection.EnableMultiSelection = true;
      Selection.SelectionChanged += SelectionSelectionChanged;
    }

    /// <summary>
    /// Returns false for a missing file, a file the page rejects, or a duplicate when the page
    /// forbids redundancy. Duplicates are compared ignoring case under the current culture.
    /// </summary>
    public bool AddItem(string item)
    {
      if(!File.Exists(item))
      {
        return false;
      }

      var page = Global.CurrentPage;
      if(!page.IsValidItem(item))
      {
        return false;
      }

      int row = RowsCount;
      if(!page.AllowRedundancy)
      {
        for(int i = 1; i < RowsCount; i++)
        {
          string cellItem = (string)Source.GetValueAt(i);
          if(cellItem.Equals(item, StringComparison.CurrentCultureIgnoreCase))
          {
            return false;
          }
        }
      }
      Rows.Insert(row);
      Rows[row].Height = GridRowHeight;
      foreach(SellanexGridColumnInfo colInfo in Columns)
      {
        colInfo.Create(item);
      }

      SelectionSelectionChanged(null, null);
      return true;
    }

    /// <summary>
    /// A null array adds nothing, and the layout is computed once after all items are added.
    /// </summary>
    public void AddItems(string[] items)
    {
      if(null != items)
      {
        foreach(string item in items)
        {
          AddItem(item);
        }
      }
      JustifyCells();
    }

    /// <summary>
    /// Places the shared circle over the item's status cell and clears the cell's text. It then
    /// makes that row the only selected and focused row.
    /// </summary>
    public void AddLoadingCircle(int curItemIndex)
    {
      if(null == _loadingCircle)
      {
        CreateLoadingCircle();
      }

      _loadingCircle.Active = true;
      Cell progressbarCell = Status[curItemIndex];
      progressbarCell.Value = string.Empty;
      Position position = new Position(curItemIndex, Status.Index);
      LinkedControlValue value = new LinkedControlValue(_loadingCircle, position);
      LinkedControls.Add(value);
      ArrangeLinkedControls();

      Selection.ResetSelection(false);
      Selection.SelectRow(curItemIndex, true);
      Selection.FocusRow(curItemIndex);
    }

    /// <summary>
    /// Writes the final status. For Error, the exception is stored in the cell's Tag, and the click
    /// controller is added only if the cell does not already have one.
    /// </summary>
    public void RemoveLoadingCircle(ProcessItemEventArgs e)
    {
      LinkedControlValue value = LinkedControls.GetByControl(_loadingCircle);
      LinkedControls.Remove(value);

      Cell progressbarCell = Status[e.Index];
      progressbarCell.Value = e.Status.ToString();
      if(e.Status != ItemStatus.Error)
      {
        return;
      }
      progressbarCell.Tag = e.Exception;
      var controller = progressbarCell.FindController(typeof(ErrorController));
      if(null != controller)
      {
        return;
      }
      progressbarCell.AddController(ErrorProcessor);
    }

    /// <summary>
    /// Delete removes the whole selection when the current cell's row is selected, otherwise only
    /// that row, and then renumbers Id. Ctrl+A with no other modifier selects everything. Nothing
    /// happens while the controller is disabled.
    /// </summary>
    private class KeyController : ControllerBase
    {
      public KeyController()
      {
        Enabled = true;
      }

      public bool Enabled { private get; set; }

      public override void OnKeyDown(CellContext sender, KeyEventArgs e)
      {
        if(!Enabled)
        {
          return;
        }
        base.OnKeyDown(sender, e);
        var grid = (SellanexGrid)sender.Grid;
        if(e.KeyCode == Keys.Delete)
        {
          int row = sender.Position.Row;
          if(grid.Selection.IsSelectedRow(row))
          {
            grid.RemoveSelection();
          }
          else
          {
            grid.RemoveRow(row);
          }
          grid.UpdateColumn(grid.Id);

          return;
        }

        if(e.KeyCode == Keys.A && e.Control && !e.Shift && !e.Alt)
        {
          grid.SelectAll();
        }
      }
    }

    /// <summary>
    /// A click shows the exception that RemoveLoadingCircle stored in the cell's Tag.
    /// </summary>
    private class ErrorController : Button
    {
      public override void OnClick(CellContext sender, EventArgs e)
      {
        base.OnClick(sender, e);
        Cell cell = (Cell)sender.Cell;
        var err = (SellanexException)cell.Tag;
        Helper.ShowError(err);
      }
    }
  }
}
