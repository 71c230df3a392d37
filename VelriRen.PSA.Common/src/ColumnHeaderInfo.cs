/*
 * Holds the display, filter, sort and translation settings of one grid column. Setting Filter
 * moves the filter control to the column's Position. Setting Width also resizes the bound column
 * style when one is attached; the other fields are plain data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelriRen.PSA.Common
{
    public class ColumnHeaderInfo
    {
        public string HeaderText;                        // Translated Header Text
        public string SecondaryHeaderText;               // Translated Secondary Header Text
        public Point Position;                           // Position of filter
        public DataGridColumnStyle col;                  // Associated DataGridColumnStyle, of null if this is a hidden column
        public int CNum;                                 // Column number from the order in the grid.
        public bool Default;
        public string Name;
        public string ColumnIdentifier;
        public int PixelWidth;
        public string ViewFunction;

        private IFilter _filter;
        public ColumnType Type;
        public string Icon;

        //Translation
        public string Caption;
        public string SecondaryCaption;

        public int MaxDisplayLength;
        public bool Filterable;
        public string Style;
        public ColumnAlignmentType Alignment;
        public bool Visible;
        public bool Editable;
        public string IDField;
        public string FilterText;                       //filter value

        public string SortField;
        public SortTypeInfo SortType;
        public bool Sortable;
        public string ClrType;
        public string FilterType;

        private int _width;

        public IFilter Filter
        {
            get
            {
                return this._filter;
            }
            set
            {
                this._filter = value;

                // The filter must also be a Control, or the cast throws InvalidCastException.
                // Position is copied at assignment, so changing Position later does not move a
                // filter that is already set.
                if (value != null)
                {
                    ((Control)value).Location = this.Position;
                    value.OriginalPosition = this.Position;
                }
            }
        }

        public int Width
        {
            get
            {
                return this._width;
            }
            set
            {
                // With no column style, as for a hidden column, only the stored width changes.
                if (this.col != null) this.col.Width = value;
                this._width = value;
            }
        }

        public override String ToString()
        {
            string s = Caption;
            // A null or empty caption falls back to the bracketed internal name, e.g. Name
            // "Status" gives "[Status]".
            if (s == null || s == "")
            {
                s = "[" + Name + "]";
            }
            return s;
        }
    }
}
