/*
 * Builds one reusable WPF context menu from named definitions in a ContextMenuModels and reports
 * clicks through the Talkback event. A caller attaches the menu to an element with
 * SetupContextMenu, then calls BuildRightClickMenu to fill it with one MenuItem per definition
 * entry. Each item carries a TalkbackItems as its command parameter and uses the controller itself
 * as its ICommand. Clicking an item runs Execute, which empties and hides the menu and then raises
 * Talkback with that item's data. Closing the menu also empties and hides it, so items are rebuilt
 * for every showing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using Common.configuration;
using Common.models;

namespace Common.controllers
{
    /// <summary>
    /// Carries the TalkbackItems of the clicked menu item to Talkback subscribers.
    /// </summary>
    public class ContextMenuControllerTalkbackEventArgs : EventArgs
    {
        public TalkbackItems Talkback;

        public ContextMenuControllerTalkbackEventArgs(TalkbackItems items)
        {
            Talkback = items;
        }
    }

    /// <summary>
    /// Pairs a menu entry's click talkback string with key/value pairs that an ITalkbackConstructor
    /// fills in for the clicked item; the dictionary starts empty and can only be filled, not
    /// replaced.
    /// </summary>
    public class TalkbackItems
    {
        public string TalkbackString { get; private set; }
        public Dictionary<string, string> ValuePairs { get; private set; }

        public TalkbackItems(string talkbackString)
        {
            TalkbackString = talkbackString;
            ValuePairs = new Dictionary<string, string>();
        }
    }

    public class ContextMenuController : ICommand
    {
        public event EventHandler<ContextMenuControllerTalkbackEventArgs> Talkback;

        public ContextMenuModels Model { get; set; }

        /// <summary>
        /// A single menu instance shared by every element given to SetupContextMenu; each build
        /// clears and refills it.
        /// </summary>
        private ContextMenu _contextMenu = new ContextMenu();

        public ContextMenuController(ContextMenuModels model)
        {
            Model = model;
            _contextMenu.Closed += new RoutedEventHandler(_contextMenu_Closed);
        }

        /// <summary>
        /// A finalizer runs on the finalizer thread, but a WPF object may only be changed on its
        /// own thread, so the unsubscribe is posted to the menu's dispatcher. The new delegate has
        /// the same target and method as the one added in the constructor, so it compares equal and
        /// the -= removes that subscription.
        /// </summary>
        ~ContextMenuController()
        {
            ContextMenu menu = _contextMenu;
            RoutedEventHandler handler = new RoutedEventHandler(_contextMenu_Closed);
            menu.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => menu.Closed -= handler));
        }

        public void SetupContextMenu(FrameworkElement fe)
        {
            fe.ContextMenu = _contextMenu;
        }

        /// <summary>
        /// Replaces the menu's items with the entries of the definition named contextMenuId; the
        /// label replacer and talkback constructor are optional and are skipped when null.
        /// </summary>
        public void BuildRightClickMenu(string contextMenuId, object item, 
            ITextReplacer labelTextReplacer,
            ITalkbackConstructor talkbackConstructor)
        {
            // Clearing and hiding first means every early return below leaves an empty, hidden
            // menu, for example when the id is null or not found in Model.ContextMenus.
            _contextMenu.Items.Clear();
            _contextMenu.Visibility = Visibility.Hidden;

            if (contextMenuId == null)
            {
                return;
            }

            ContextMenuDefinition menuDef = null;
            if (!Model.ContextMenus.TryGetValue(contextMenuId, out menuDef))
            {
                return;
            }

            bool hasItem = false;

            foreach (ContextMenuItemDefinition itemDef in menuDef.items)
            {
                string displayLabel;

                if (labelTextReplacer != null)
                {
                    displayLabel = labelTextReplacer.ReplaceText(itemDef.Label);
                }
                else
                {
                    displayLabel = itemDef.Label;
                }

                // Each entry gets its own TalkbackItems, so every item's value pairs describe the
                // same clicked object but the entry's own talkback string.
                TalkbackItems talkback = new TalkbackItems(itemDef.ClickTalkBack);

                if (talkbackConstructor != null)
                {
                    talkbackConstructor.BuildTalkback(itemDef.ClickTalkBack, item, talkback.ValuePairs);
                }

                MenuItem mi = new MenuItem();
                mi.Header = displayLabel;
                mi.CommandParameter = talkback;
                mi.Command = this;
                _contextMenu.Items.Add(mi);
                hasItem = true;
            }

            // The menu is only made visible when the definition had at least one entry; an empty
            // definition keeps it hidden.
            if ( hasItem )
            {
                _contextMenu.Visibility = Visibility.Visible;
            }

        }


        /// <summary>
        /// Resets the menu whenever it closes without a click, matching the reset that Execute does
        /// after a click.
        /// </summary>
        void _contextMenu_Closed(object sender, RoutedEventArgs e)
        {
            _contextMenu.Items.Clear();
            _contextMenu.Visibility = Visibility.Hidden;
        }



        #region ICommand Members

        /// <summary>
        /// Every menu item can always run; the menu itself decides what is offered.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true; 
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Runs when a menu item is clicked; the menu is emptied before the event is raised, so
        /// handlers see a cleared menu.
        /// </summary>
        public void Execute(object parameter)
        {
            _contextMenu.Items.Clear();
            _contextMenu.Visibility = Visibility.Hidden;

            // A parameter that is not a TalkbackItems, including null, ends the call without
            // raising Talkback.
            TalkbackItems strParam = parameter as TalkbackItems;
            if (strParam == null)
            {
                return;
            }

            if (Talkback != null)
            {
                Talkback(this, new ContextMenuControllerTalkbackEventArgs(strParam));
            }
        }

        #endregion
    }
}
