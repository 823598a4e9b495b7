/*
 * Declares the delegate for handlers that receive a sender and an InstanceEventArgs.
 */
namespace ObjectViews
{
    public delegate void RemovedInstanceEventHandler(object sender, InstanceEventArgs e);
}
