/*
 * Keeps a lookup of context menu definitions keyed by menu id, filled from a ContextMenuConfig and
 * emptied by Clear.
 */
using System.Collections.Generic;
using Common.configuration;

namespace Common.models
{
    public class ContextMenuModels
    {
        public Dictionary<string,ContextMenuDefinition> ContextMenus { get; private set; }
        public ContextMenuModels()
        {
            ContextMenus = new Dictionary<string, ContextMenuDefinition>();
        }
        
        public void UpdateConfig(ContextMenuConfig config)
        {
            if (config != null)
            {
               foreach(ContextMenuDefinition definition in  config.getProperties().Values)
               {
                   // Assigning through the indexer means a definition whose MenuId already exists
                   // replaces the earlier one instead of throwing. A null config leaves the map
                   // unchanged.
                   ContextMenus[definition.MenuId] = definition;
               }
          
            }
        }

        public void Clear()
        {
            ContextMenus.Clear();
        }
    }
}
