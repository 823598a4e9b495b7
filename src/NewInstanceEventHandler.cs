using System;

namespace ObjectViews
{
    // should act like EventHandler Delegate
    public delegate void NewInstanceEventHandler(object sender, InstanceEventArgs e);
}
