/*
 * LinkStringsModel keeps a dictionary of per-ID link descriptions and refreshes it from a
 * LinkStringsConfig. UpdateConfig walks the keys the config reports as updated. For each key it
 * reuses or creates a LinkStringModel, overlays whichever settings the config item supplies, and
 * stores it. It then raises Changed once with the set of touched IDs. Models persist between
 * updates, so a setting missing from a later update keeps its earlier value until Clear drops
 * everything.
 */
using Common.configuration;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Common.models
{
    /// <summary>
    /// Text and styling for one link. The id is fixed at construction and is the same key the model
    /// is stored under in LinkStringsModel.LinkStrings.
    /// </summary>
    public class LinkStringModel
    {
        /**
         * Represents the styling and text of a link at a certain point on a 
         * chart or diagram. 
         */
        public String id { get;  private set; }
        public String LabelText { get; set; }
        public String CallbackText { get; set; }
        public String TooltipText { get; set; }
        public HorizontalAlignment LinkHAlignment { get; set; }
        public bool Blink { get; set; }
        public double BlinkDurationOn { get; set; }
        public double BlinkDurationOff { get; set; }

        /// <summary>
        /// These defaults are the values a link keeps when the configuration never supplies the
        /// matching setting: blink off, on-duration 1.0, off-duration 0.5, and stretched alignment.
        /// </summary>
        public LinkStringModel(String id)
        {
            this.id = id;
            Blink = false;
            BlinkDurationOff = 0.5;
            BlinkDurationOn = 1.0;
            LinkHAlignment = HorizontalAlignment.Stretch;
        }


    }

    public class LinkStringsModelChangedEventArgs : EventArgs
    {
         // The set of link strings IDs that were changed with this config object
         private HashSet<String> changedModels;


        /// <summary>
        /// Wraps a single ID in a new one-element set.
        /// </summary>
        public LinkStringsModelChangedEventArgs(String changedModel)
        {
            changedModels = new HashSet<string>();
            changedModels.Add(changedModel);
        }

        /// <summary>
        /// Keeps the caller's set object itself. ChangedModels hands back that same instance, so a
        /// change made through either reference is seen by both.
        /// </summary>
        public LinkStringsModelChangedEventArgs(HashSet<String> changedModelsIn)
        {
            changedModels = changedModelsIn;
        }

        public HashSet<String> ChangedModels
        {
            get
            {
                return changedModels;
            }
        }
    }


    public class LinkStringsModel
    {
        public event EventHandler<LinkStringsModelChangedEventArgs> Changed;


        public Dictionary<string, LinkStringModel> LinkStrings { get; private set; }
        /// <summary>
        /// Only non-null while UpdateConfig runs; it gathers the keys touched in that one call.
        /// </summary>
        private HashSet<string> changedLinks;

        public LinkStringsModel()
        {
            LinkStrings = new Dictionary<string, LinkStringModel>();
        }

        public void UpdateConfig (LinkStringsConfig config)
        {

            // A fresh set on each call, so IDs from an earlier update are never reported again.
            changedLinks = new HashSet<string>();
            
            if (config != null)
            {
                BaseConfigurationItem linkItem;
                LinkStringModel linkStrModel;

                // Create / Reset Models
                foreach(string key in config.getUpdates()) 
                {
                    config.getConfigurationValue<BaseConfigurationItem>(key, out linkItem);
                    // An existing model is reused, so settings this update leaves out keep their
                    // previous values.
                    if (!LinkStrings.TryGetValue(key, out linkStrModel))
                    {
                        linkStrModel = new LinkStringModel(key);
                    }
                    initializeLink(linkStrModel, linkItem);
                    // The indexer adds a new entry or re-stores the same reused instance.
                    LinkStrings[key] = linkStrModel;
                    changedLinks.Add(key);
                }               
            }

            // The event fires at most once per call, and only when at least one key was processed
            // and someone subscribed. A null config or an empty update list raises nothing.
            if(changedLinks != null && changedLinks.Count > 0 && Changed != null)
            {
                LinkStringsModelChangedEventArgs e = new LinkStringsModelChangedEventArgs(changedLinks);
                Changed(this, e);
            }
            changedLinks = null; 
        }

        /// <summary>
        /// Each setting is overwritten only when the item supplies it. For example, an item holding
        /// just "linkblink" = true sets Blink and leaves the label, callback, tooltip, alignment
        /// and both durations as they were.
        /// </summary>
        private void initializeLink(LinkStringModel link, BaseConfigurationItem item)
        {
            string val;
            if (item.getConfigurationValue<String>("linktext", out val))
            {
                link.LabelText = val;
            }

            if (item.getConfigurationValue<String>("linkcallback", out val))
            {
                link.CallbackText = val;
            }

            if (item.getConfigurationValue<String>("linktooltip", out val))
            {
                link.TooltipText = val;
            }
            HorizontalAlignment hHalign;
            if (item.getConfigurationValue<HorizontalAlignment>("linkhorizontalalignment", out hHalign))
            {
                link.LinkHAlignment = hHalign;
            }

            bool bval;
            if (item.getConfigurationValue<bool>("linkblink", out bval))
            {
                link.Blink = bval;
            }

            double dVal;
            // dVal is shared by both duration lookups, but each assignment is gated on its own
            // lookup succeeding.
            if (item.getConfigurationValue<double>("linkblinkdurationon", out dVal))
            {
                link.BlinkDurationOn = dVal;
            }

            if (item.getConfigurationValue<double>("linkblinkdurationoff", out dVal))
            {
                link.BlinkDurationOff = dVal;
            }

        }

        /// <summary>
        /// Removes every model without raising Changed.
        /// </summary>
        public void Clear()
        {
            LinkStrings.Clear();
        }
    }
}
