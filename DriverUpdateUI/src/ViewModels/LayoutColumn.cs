/*
 * Base for column layout helpers that read a GridViewColumn's locally set dependency property
 * values. Both helpers throw ArgumentNullException for a null column. A value counts as present
 * only when its runtime type equals the property's declared type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DriverUpdateUI.ViewModels
{
    public abstract class LayoutColumn
    {

        protected static Boolean HasPropertyValue(GridViewColumn column, DependencyProperty dp)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            Object value = column.ReadLocalValue(dp);
            // ReadLocalValue returns DependencyProperty.UnsetValue when nothing is set locally,
            // which fails the type check, so an unset property gives false.
            if ((value != null) && (value.GetType() == dp.PropertyType))
            {
                return true;
            }
            return false;
        }

        protected static Double? GetColumnWidth(GridViewColumn column, DependencyProperty dp)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            Object value = column.ReadLocalValue(dp);
            if ((value != null) && (value.GetType() == dp.PropertyType))
            {
                // For example, a local value of 150 returns 150.0 and an unset property returns
                // null. The cast expects a property declared as Double.
                return (Double)value;
            }

            return null;
        }

    }
}
