/*
 * Compares two items by one property for sorting, in the chosen direction. ObjectViewRow arguments
 * are replaced by that property's value, other arguments are compared as they are, and null or
 * DBNull count as an empty string. If the left value is IComparable it does the comparison.
 * Otherwise the right value is compared the other way round, and if neither is comparable their
 * ToString texts are compared.
 */
using System.ComponentModel;
using System.Collections;
using System;

namespace ObjectViews
{
    public class ObjectViewComparer : IComparer
    {
        private PropertyDescriptor propertyToCompare;
        private ListSortDirection sortDirection;

        public ObjectViewComparer(PropertyDescriptor propertyToCompare, ListSortDirection sortDirection)
        {
            this.propertyToCompare = propertyToCompare;
            this.sortDirection = sortDirection;
        }

        public int Compare(object x, object y)
        {
            IComparable cValue = null;

            // The property descriptor is only applied to ObjectViewRow arguments.
            object xValue = (x is ObjectViewRow) ? propertyToCompare.GetValue(x) : x;
            object yValue = (y is ObjectViewRow) ? propertyToCompare.GetValue(y) : y;

            // For example, null against "b" becomes "" against "b", which is negative, so nulls
            // sort first in ascending order.
            if (xValue == null || xValue is System.DBNull)
            {
                xValue = string.Empty;
            }

            if (yValue == null || yValue is System.DBNull)
            {
                yValue = string.Empty;
            }

            if (xValue is IComparable)
            {
                cValue = xValue as IComparable;
                if (sortDirection == ListSortDirection.Descending)
                {
                    // Negating the comparison reverses the order for descending sorts.
                    return -cValue.CompareTo(yValue);
                }
                return cValue.CompareTo(yValue);
            }
            else if (yValue is IComparable)
            {
                cValue = yValue as IComparable;
                // y is compared to x here, so each result is negated once more.
                if (sortDirection == ListSortDirection.Descending)
                {
                    return cValue.CompareTo(xValue);
                }
                return -cValue.CompareTo(xValue);
            }
            else
            {
                if (sortDirection == ListSortDirection.Descending)
                {
                    // Neither value is comparable, so their string forms decide the order.
                    return -xValue.ToString().CompareTo(yValue.ToString());
                }
                return xValue.ToString().CompareTo(yValue.ToString());
            }
        }
    }
}
