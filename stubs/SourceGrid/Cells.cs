// Stand-in for the SourceGrid grid library, which no package registry serves: only the members TeltaDex calls, built on Windows Forms.
// This file: cells and headers, cell controllers (events per cell, button, tool tip) and the NumericUpDown editor.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Editors;

namespace SourceGrid.Cells
{
    public class CellView
    {
        public Font Font { get; set; }
    }

    public class Cell
    {
        object _value;
        internal Grid Grid;
        internal readonly List<ControllerBase> ControllerList = new List<ControllerBase>();

        public Cell(object value) { _value = value; }

        public object Value
        {
            get => _value;
            set { _value = value; Grid?.Invalidate(); }
        }

        public CellView View { get; } = new CellView();
        public string ToolTipText { get; set; }
        public object Tag { get; set; }
        public EditorBase Editor { get; set; }

        public void AddController(ControllerBase controller) { ControllerList.Add(controller); }

        public ControllerBase FindController(Type type) { return ControllerList.Find(type.IsInstanceOfType); }
    }

    // Header cells are painted as raised header buttons.
    public class Header : Cell
    {
        public Header(object value) : base(value) { }
    }

    public class RowHeader : Header
    {
        public RowHeader(object value) : base(value) { }
    }

    // A click on a column header in a fixed row sorts the rows below it, toggling the direction.
    public class ColumnHeader : Header
    {
        public ColumnHeader(object value) : base(value) { }

        public bool AutomaticSortEnabled { get; set; } = true;
    }
}

namespace SourceGrid.Cells.Controllers
{
    public class ControllerBase
    {
        public virtual void OnClick(CellContext sender, EventArgs e) { }
        public virtual void OnKeyDown(CellContext sender, KeyEventArgs e) { }
        public virtual void OnMouseEnter(CellContext sender, EventArgs e) { }
        public virtual void OnMouseLeave(CellContext sender, EventArgs e) { }
    }

    // Makes a cell act as a button: hand cursor, clicked by the mouse or the space bar.
    public class Button : ControllerBase
    {
        public override void OnMouseEnter(CellContext sender, EventArgs e) { sender.Grid.Cursor = Cursors.Hand; }

        public override void OnMouseLeave(CellContext sender, EventArgs e) { sender.Grid.Cursor = Cursors.Default; }

        public override void OnKeyDown(CellContext sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space) OnClick(sender, EventArgs.Empty);
        }
    }

    // Shows the cell's ToolTipText while the mouse is over the cell.
    public class ToolTipText : ControllerBase
    {
        public override void OnMouseEnter(CellContext sender, EventArgs e)
        {
            sender.Grid.CellToolTip.SetToolTip(sender.Grid, sender.Cell?.ToolTipText);
        }

        public override void OnMouseLeave(CellContext sender, EventArgs e)
        {
            sender.Grid.CellToolTip.SetToolTip(sender.Grid, null);
        }
    }
}

namespace SourceGrid.Cells.Editors
{
    // An editor shows its control over the cell being edited (EditCell) and writes the value back when editing ends.
    public abstract class EditorBase
    {
        public EditableMode EditableMode { get; set; } = EditableMode.DoubleClick;
        public bool UseCellViewProperties { get; set; } = true;
        public Cell EditCell { get; internal set; }
        internal abstract Control EditControl { get; }
        internal abstract void SetEditValue(object value);
        public abstract object GetEditedValue();
    }

    public class NumericUpDown : EditorBase
    {
        readonly Type _valueType;

        public NumericUpDown(Type valueType, decimal maximum, decimal minimum, decimal increment)
        {
            _valueType = valueType;
            Control = new System.Windows.Forms.NumericUpDown { Minimum = minimum, Maximum = maximum, Increment = increment };
        }

        public System.Windows.Forms.NumericUpDown Control { get; }

        internal override System.Windows.Forms.Control EditControl => Control;

        internal override void SetEditValue(object value)
        {
            decimal number = Convert.ToDecimal(value ?? Control.Minimum);
            Control.Value = Math.Max(Control.Minimum, Math.Min(Control.Maximum, number));
        }

        public override object GetEditedValue() { return Convert.ChangeType(Control.Value, _valueType); }
    }
}
