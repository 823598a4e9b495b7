/*
 * Declares the operations for building rows and for adding, removing and clearing keyed elements.
 */
namespace ObjectViews
{
    public interface ICollectionStrategy
    {
        void CreateRows();
        void Remove(object innerobject, object innerkey);
        void Clear();
        void Add(object element, object key);
    }
}
