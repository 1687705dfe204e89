/*
 * Records one parent for each derived data type in a dictionary that the static constructor fills
 * once. IsDescendantOf answers ancestry questions by walking that chain upward. Types with no
 * entry, such as Number, String and Window, end the chain. IsWindowType builds on that walk.
 */
using System.Collections.Generic;

namespace Elmerio.Sal.SymbolTable
{
    /// <summary>
    /// Relations between the data types: which type derives from which.
    /// </summary>
    public static class DataTypeUtils
    {
        /// <summary>
        /// Maps a child type to its single parent, so that ColumnDate leads to Column, then Field,
        /// then Control, then Window.
        /// </summary>
        private static Dictionary<DataType, DataType> mParents = new Dictionary<DataType, DataType>();

        static DataTypeUtils()
        {
            SetParent(DataType.Number, DataType.Long, DataType.Decimal, DataType.LongChar, DataType.DecimalChar, DataType.Integer);
            SetParent(DataType.String, DataType.AlphaString, DataType.StringLiteral);
            SetParent(DataType.Window, DataType.TopLevelWindow, DataType.Control, DataType.Grid, DataType.ParentWindow,
                DataType.Menu, DataType.ContextMenu);
            SetParent(DataType.TopLevelWindow, DataType.Form, DataType.Mdi, DataType.ParentGrid, DataType.SplitterForm,
                DataType.Application);
            SetParent(DataType.Control, DataType.Field, DataType.PushButton, DataType.Checkable, DataType.List,
                DataType.ChildGrid, DataType.ScrollBar, DataType.TabControl, DataType.TabPage, DataType.Frame,
                DataType.GroupBox, DataType.BackgroundText, DataType.Picture, DataType.ProgressBar, DataType.ListView,
                DataType.TreeView, DataType.Line, DataType.MonthCalendar, DataType.DateTimePicker, DataType.NumericUpDown,
                DataType.VisListBox, DataType.VisDropDownListBox, DataType.VisDropDownTreeView, DataType.DirListBox,
                DataType.DirTreeListBox, DataType.DriveListBox, DataType.DriveComboBox, DataType.Graph, DataType.ActiveX,
                DataType.Splitter);
            SetParent(DataType.Field, DataType.DataField, DataType.Column);
            SetParent(DataType.Column, DataType.ColumnBinary, DataType.ColumnDate, DataType.ColumnDecimal, DataType.ColumnString);
            SetParent(DataType.Checkable, DataType.CheckBox, DataType.RadioButton);
            SetParent(DataType.List, DataType.ListBox, DataType.ComboBox);
        }

        /// <summary>
        /// The indexer is used instead of Add, so a type named as a child twice keeps its last
        /// parent rather than throwing.
        /// </summary>
        private static void SetParent(DataType parent, params DataType[] children)
        {
            foreach (DataType child in children)
            {
                mParents[child] = parent;
            }
        }

        /// <summary>
        /// True when type is ancestor, or derives from it through its parents.
        /// </summary>
        public static bool IsDescendantOf(DataType type, DataType ancestor)
        {
            // A type equal to ancestor returns true with no lookup. For example, ColumnDate
            // against Control steps to Column, then Field, then Control, and returns true. Against
            // TopLevelWindow it reaches Window, which has no parent, and returns false.
            while (type != ancestor)
            {
                if (!mParents.TryGetValue(type, out type))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True for a window and for the top-level windows; controls are not window types.
        /// </summary>
        public static bool IsWindowType(DataType type)
        {
            // Window is tested on its own because it is the parent of TopLevelWindow, not a
            // descendant of it. Form gives true, while PushButton, Menu and ParentWindow give
            // false.
            return type == DataType.Window || IsDescendantOf(type, DataType.TopLevelWindow);
        }
    }
}
