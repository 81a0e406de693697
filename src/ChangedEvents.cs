/*
 * Declares the change-notification delegate and the change kinds it reports, from a general
 * invalidate down to item, column, focus, selection and column-state changes.
 */
using System;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    public delegate void ChangedEventHandler(Object source, ChangedEventArgs e);

    /// <summary>
    /// Defines possible event types .
    /// </summary>
    public enum ChangedTypes
    {
        GeneralInvalidate,
        SubItemChanged,
        SubItemCollectionChanged,
        ItemChanged,
        ItemCollectionChanged,
        ColumnChanged,
        ColumnCollectionChanged,
        FocusedChanged,
        SelectionChanged,
        ColumnStateChanged
    }
}
