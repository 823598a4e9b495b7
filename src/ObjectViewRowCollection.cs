/*
 * Typed list of rows built on CollectionBase.
 */
using System;

namespace ObjectViews 
{
    public class ObjectViewRowCollection : System.Collections.CollectionBase
    {
        public ObjectViewRowCollection()
        {
        }

        public ObjectViewRow this[int index]
        {
            get
            {
                return (ObjectViewRow)List[index];
            }
        }

        public ObjectViewRow Add(ObjectViewRow row)
        {
            this.List.Add(row);
            return row;
        }

        public int IndexOf(ObjectViewRow row)
        {
            return List.IndexOf(row);
        }

        public void CopyTo(System.Array array, int index)
        {
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Sort and BinarySearch work on the inner list directly, so a search needs the same
        /// comparer the list was sorted with.
        /// </summary>
        public void Sort(System.Collections.IComparer comparer) 
        {
            InnerList.Sort(comparer);
        }

        public int BinarySearch(object searchValue, System.Collections.IComparer comparer)
        {
            return InnerList.BinarySearch(searchValue, comparer);
        }
    }
}
