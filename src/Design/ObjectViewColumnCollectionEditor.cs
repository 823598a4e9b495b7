using System;
using System.ComponentModel.Design;

namespace ObjectViews.Design
{
    /// <summary>
    /// The ObjectViewColumnCollectionEditor provides a UI in the Windows Forms designer
    /// for the ObjectViewColumnCollection.
    /// </summary>
    public class ObjectViewColumnCollectionEditor : System.ComponentModel.Design.CollectionEditor
    {
        public ObjectViewColumnCollectionEditor(Type type)
            : base(type)
        {

        }

        protected override object CreateInstance(Type itemType)
        {
            // Only ObjectViewColumn items may be created; any other item type is rejected before
            // construction.
            if (itemType != typeof(ObjectViewColumn))
                throw new ArgumentException("Must be of type ObjectViewColumn", "itemType");

            // The new column starts with the placeholder property name "property", which the user
            // is expected to rename in the designer.
            return new ObjectViewColumn("property");
        }
    }
}
