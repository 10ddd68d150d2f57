/*
 * Event data for a configuration update that carries the names of the changed items. The
 * constructor keeps the caller's list reference and replaces the empty list the field starts with.
 */
using System;
using System.Collections.Generic;

namespace Common.configuration
{
    public class ConfigUpdatedEventArgs : EventArgs
    {
        private List<String> changedItems = new List<string>();

        public ConfigUpdatedEventArgs(List<String> changedItemsIn)
        {
            changedItems = changedItemsIn;
        }

        public List<String> ChangedItems
        {
            get { return changedItems; }
            set { changedItems = value; }
        }
    }
}
