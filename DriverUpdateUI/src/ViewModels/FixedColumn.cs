/*
 * Marks GridView columns as fixed-width through an attached Width property registered on this
 * class, which is never instantiated. SetWidth or ApplyWidth store the width on a column, and
 * IsFixedColumn and GetFixedWidth read it back through helpers of LayoutColumn.
 */
using System.Windows;
using System.Windows.Controls;

namespace DriverUpdateUI.ViewModels {
    public sealed class FixedColumn : LayoutColumn {
        // Private constructor to prevent this class being constructed
        private FixedColumn() {}

        public static readonly DependencyProperty WidthProperty = DependencyProperty.
            RegisterAttached("Width", typeof (double), typeof (FixedColumn));

        public static double GetWidth(DependencyObject obj) {
            return (double) obj.GetValue(WidthProperty);
        }

        public static void SetWidth(DependencyObject obj, double width) {
            obj.SetValue(WidthProperty, width);
        }

        /// <summary>
        /// A null column counts as not fixed instead of throwing.
        /// </summary>
        public static bool IsFixedColumn(GridViewColumn column) {
            if (null == column)
                return false;

            return HasPropertyValue(column, WidthProperty);
        }

        public static double? GetFixedWidth(GridViewColumn column) {
            return GetColumnWidth(column, WidthProperty);
        }

        /// <summary>
        /// Returns the same column so calls can be chained.
        /// </summary>
        public static GridViewColumn ApplyWidth(GridViewColumn gridViewColumn, double width) {
            SetWidth(gridViewColumn, width);

            return gridViewColumn;
        }
    }
}
