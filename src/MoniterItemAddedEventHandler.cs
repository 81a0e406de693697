/*
 * Delegate signature taking a sender and MoniterItemAddedEventArgs, for item-added notifications.
 */
using System;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    public delegate void MoniterItemAddedEventHandler(Object sender, MoniterItemAddedEventArgs args);
}
