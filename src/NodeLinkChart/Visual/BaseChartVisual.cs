using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;

using NodeLinkChart.Layout;
using NodeLinkChart.Model;

using CommonWPF;
using Common.utilities;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace NodeLinkChart.Visual
{
    /// <summary>
    /// Base class for all chart visuals.
    /// The visual instance is expected to show some node link diagram, its context menus, its details etc.
    /// </summary>
    /// <seealso cref="TextChartVisual"/>
    /// <seealso cref="TrailChartVisual"/>
    /// <seealso cref="TreeChartVisual"/>
    /// <seealso cref="GraphChartVisual"/>
    public abstract class BaseChartVisual : Canvas, INodeLinkVisual
    {

        /// <summary>
        /// Dependency property for update events.
        /// </summary>
        public static readonly RoutedEvent UpdateEvent =
#pragma warning disable 618
            EventManager.RegisterRoutedEvent("Update", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BaseChartVisual));
#pragma warning restore 618

        /// <summary>
        /// Routed update event. The chart should react to this event by a layout update, which is done by setting some
        /// members. If the structure is changed, the structure dirty flag needs to be set.
        /// </summary>
        public event RoutedEventHandler Update
        {
            add { this.AddHandler(UpdateEvent, value); }
            remove { this.RemoveHandler(UpdateEvent, value); }
        }

        /// <summary>
        /// Indcates if the chart's structure has changed.
        /// </summary>
        public bool StructureDirty { get; set; }

        /// <summary>
        /// Indicates a relayout is needed due to a render size change.
        /// </summary>
        public bool NeedsReLayout { get; set; }

        /// <summary>
        /// Gets the render provider (i.e. font manager) instance used for this visual.
        /// </summary>
        public IRenderContextProvider RenderProvider { get; private set; }

        /// <summary>
        /// Base Constructor for NodeLinkChartVisual
        /// </summary>
        /// <param name="name">chart visual name</param>
        /// <param name="layout">layout type to be used</param>
        /// <param name="renderProvider">font m ager to be used</param>
        /// <param name="nodeRenderProvider">node renderer to be used</param>
        public BaseChartVisual(string name, LayoutTypes layout, IRenderContextProvider renderProvider, INodeRenderProvider nodeRenderProvider)
        {
            this.Name = name;
            this.LayoutType = layout;
            this.StructureDirty = false;
            this.NeedsReLayout = false;
            this.RenderProvider = renderProvider;
            this._nodeRenderProvider = nodeRenderProvider;
            this.Background = new SolidColorBrush(Colors.Transparent);
            ToolTipService.SetShowDuration(this, 3600000);

            Canvas.SetLeft(_animationCoverRect, 0);
            Canvas.SetTop(_animationCoverRect, 0);
            Panel.SetZIndex(_animationCoverRect, 100);
            _animationCoverRect.Width = 10000;
            _animationCoverRect.Height = 10000;
            _animationCoverRect.Fill = new SolidColorBrush(Colors.Transparent);
            _animationCoverRect.Stroke = new SolidColorBrush(Colors.Transparent);
            _animationCoverRect.StrokeThickness = 0;

            Update += HandleUpdate;
        }

        /// <summary>
        /// Let's see if our arrange size has changed so we need to redo layout
        /// </summary>
        /// <returns>the arrangeSize, unchanged (again, per the canvas implementation)</returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // The base Canvas positions children but does not re-lay out the chart; the node-link
            // layout runs only when the arranged size changed, the structure is dirty, or a
            // relayout was requested, so repeated arrange passes with the same size and clean
            // state stay cheap.
            Size ans = base.ArrangeOverride(arrangeSize);
            //	If the arrange size or bounds change or something, we need to re-layout now.
            //	Otherwise we may skip it.
            if (_lastSize != arrangeSize || StructureDirty || NeedsReLayout)
            {
                // The size is recorded before the layout runs, so a layout that triggers another
                // arrange at the same size is skipped unless a flag is set again.
                _lastSize = arrangeSize;
                // NeedsReLayout is cleared here, while StructureDirty is cleared only inside
                // handleUpdateNLLayout and only when a layout strategy exists, so a dirty
                // structure with no layout keeps forcing this branch on each arrange.
                NeedsReLayout = false;
                handleUpdateNLLayout(arrangeSize);
            }
            return ans;
        }

        /// <summary>
        /// Indicates an animation (currently for text) to fade out has completed. 
        /// The chart visual should remove itself when this  event has been fired, if it shall be replaced.
        /// Handling of Animation re arrange size is done outside the layout update as a fadeout may not be affected by layout changes.
        /// </summary>
        public event EventHandler FadeOutAnimationCompleted;

        /// <summary>
        /// Indicates a context menu should be changed / added.
        /// </summary>
        public event EventHandler<ContextMenuChangeEventArgs> ChangeContextMenu;

        /// <summary>
        /// Indicates some node was clicked. The event shall trigger the app to navigate to the clicked node.
        /// </summary>
        public event EventHandler<NodeClickedEventArgs> NodeClicked;

        /// <summary>
        /// Indicates a link was clicked. I.e. a node that looks like a link (e.g. without any additional annotations) was clicked.
        /// The event shall trigger the app to navigate to the node at the other end of that link.
        /// </summary>
        public event EventHandler<LinkClickedEventArgs> LinkClicked;

        /// <summary>
        /// Indicates that more children should be requested for the single node named in the payload.  
        /// </summary>
        public event EventHandler<MoreDataEventArgs> MoreDataNeeded;

        /// <summary>
        /// Indicates that the chart finished whatever it was doing when busy... (async data processing should wait for this event)
        /// </summary>
        public event EventHandler<System.EventArgs> DoneBeingBusy;

        /// <summary>
        /// Indicates whether this chart is busy (does not receive update events).
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// The layout type used in this visual.
        /// </summary>
        public LayoutTypes LayoutType { get; private set; }

        /// <summary>
        /// The node link model this visual is visualizing.
        /// </summary>
        public INodeLinkModel NLModel { set; get; }

        /// <summary>
        /// The layout strategy this charts uses.
        /// </summary>
        public INodeLinkLayoutStrategy layout { get; set; }

        /// <summary>
        /// The visualisation model used by this chart.
        /// </summary>
        public IVisualModel VisualModel { set; get; }

        /// <summary>
        /// Routed update event handler. The deriving chart visuals fill the actions to perform for this full update in the virtual methods.
        /// </summary>
        /// <param name="changedAspects">all changed:
        ///	 Background	arrow color and/or thickness, background circle or hub color, size, opacity and/or depth
        /// NewLinks	same root but hubbed list may have extra entries
        /// General	images and connector line counts
        ///	CurrentLinks not typically affected
        /// Links	 not typically affected
        /// </param>
        public virtual void update(HashSet<ModelChangeTypes> changedAspects)
        {
            // This flag records that an update arrived while a centre transition may be running;
            // animation_Completed and handleAnimationEnd read and reset it to decide when the
            // transition can be torn down.
            seenAnUpdate = true;
            RoutedEventArgs args = new RoutedEventArgs(UpdateEvent);
            // The routed Update event is raised before any of the work below, so HandleUpdate may
            // call handleAnimationEnd, which calls update(null) again; that nested call runs the
            // full null-branch refresh before this outer call continues.
            this.RaiseEvent(args);

            // A null set means everything changed: every step runs in the fixed order strategy,
            // structure, data, appearance, and no UpdateLayout is forced, only a visual
            // invalidation.
            if (changedAspects == null)
            {
                handleUpdateNLLayoutStrategy();
                handleUpdateNLStructure();
                handleUpdateNLData();
                internalAppearanceUpdate();
                updateNLAppearance();
                InvalidateVisual();
            }
            else
            {
                // Each change type switches on the steps that depend on it; for example {Data,
                // Appearance} runs only the data and appearance steps, while {Layout} runs all
                // four.
                bool doLayoutStrategy = false;
                bool doStructure = false;
                bool doData = false;
                bool doApearance = false;
                bool doNewLinks = false;
                if (changedAspects.Contains(ModelChangeTypes.Structure))
                {
                    doStructure = true;
                    doData = true;
                    doApearance = true;
                }

                if (changedAspects.Contains(ModelChangeTypes.Layout))
                {
                    doLayoutStrategy = true;
                    doStructure = true;	// shouldn't need when LinkLines unchanged! Better to divide into Layout (controls structure) and CurrentLinks affecting layout structure.
                    doData = true;
                    doApearance = true;
                }
                if (changedAspects.Contains(ModelChangeTypes.Data))
                {
                    doData = true;
                }

                if (changedAspects.Contains(ModelChangeTypes.Appearance))
                {
                    doApearance = true;
                }
                if (changedAspects.Contains(ModelChangeTypes.NewLinks))
                {
                    doNewLinks = true;
                }
                // New links are tried incrementally only when no structure rebuild is already
                // pending; if the subclass returns false (the base version always does), the
                // change is escalated to a full structure, data and appearance update.
                if (doNewLinks && !doStructure)
                {
                    // try just add new links rather than rerender everything
                    if (!updateNLNewLinks())
                    {
                        doStructure = true;
                        doData = true;
                        doApearance = true;
                    }
                }

                // The steps run in dependency order: the strategy is created first because the
                // structure and data steps use the layout it builds, and appearance runs last so
                // it styles the elements the structure step created.
                if (doLayoutStrategy)
                {
                    handleUpdateNLLayoutStrategy();
                }
                if (doStructure)
                {
                    handleUpdateNLStructure();
                }
                if (doData)
                {
                    handleUpdateNLData();
                }
                if (doApearance)
                {
                    internalAppearanceUpdate();
                    updateNLAppearance();
                }
                // A structure change can change the chart size, so the arrange pass is invalidated
                // to make ArrangeOverride run handleUpdateNLLayout even when the size itself is
                // unchanged.
                if (StructureDirty)
                {
                    // chart size may have changed which affects our layout!
                    this.InvalidateArrange();
                }
                // This forces measure and arrange now, so the layout reflects the change before
                // update returns instead of on a later pass.
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Modify the tooltip style according to the color information provided by the model
        /// </summary>
        private void internalAppearanceUpdate()
        {
            // Even though the XML file can be taken as the place to establish
            // the appearance of node elements, there are some that are only
            // defined in the CML, and they apply to drawn elements, not XAML
            // data bindings,  Example: ToolTip style for Text and Trail Charts
            BaseChartVisualModel mdl = VisualModel as BaseChartVisualModel;
            // Tooltip colours come only from a BaseChartVisualModel; any other visual model, or
            // none, leaves the tooltip style untouched.
            if (mdl == null)
            {
                return;
            }
            Type key;
            Brush fillColor;
            Color bd;
            Brush brd;
            // Each colour is applied only when the model sets it; an unset colour leaves the
            // existing style setter as it is, so the fallback colour after ?? is never used in
            // practice.
            if (mdl.DefaultTooltipBackground != null)
            {
                key = typeof(ToolTip);
                fillColor = new SolidColorBrush(mdl.DefaultTooltipBackground ?? Colors.PaleGoldenrod);
                // Brushes are frozen before being stored in a shared style so they can be shared
                // across every tooltip that uses the style.
                fillColor.Freeze();
                setStyleProp(key, Control.BackgroundProperty, fillColor);
                // for border, we use a darker or lighter shade of the fill color
                bd = mdl.DefaultTooltipBackground ?? Colors.PaleGoldenrod;
                // The border contrasts with the fill: a fill judged light at threshold 70 gets a
                // border 0.4 darker, any other fill a border 0.4 lighter.
                if (Common.utilities.ColourUtilities.isLight(bd, 70))
                {
                    bd = Common.utilities.ColourUtilities.darker(bd, 0.4);
                }
                else
                {
                    bd = Common.utilities.ColourUtilities.lighter(bd, 0.4);
                }
                brd = new SolidColorBrush(bd);
                brd.Freeze();
                setStyleProp(key, Control.BorderBrushProperty, brd);
            }

            if (mdl.DefaultTooltipTextColor != null)
            {
                Brush fontColor = new SolidColorBrush(mdl.DefaultTooltipTextColor ?? Colors.PaleGoldenrod);
                fontColor.Freeze();
                setStyleProp(typeof(ToolTip), Control.ForegroundProperty, fontColor);
            }
        }

        /// <summary>
        /// Modify the tooltip style according to the color information provided by the model
        /// </summary>
        /// <param name="styleKey">key for the style dictionary</param>
        /// <param name="property">property to set</param>
        /// <param name="value">value to use</param>
        /// <returns>whether the style was found, and changed (true), or otherwise (false)</returns>
        private bool setStyleProp(object styleKey, DependencyProperty property, object value)
        {
            // The style is looked up through the resource tree from this element, so the change
            // lands in whichever dictionary defines the ToolTip style and affects every user of
            // it.
            Style style = (Style)TryFindResource(styleKey);
            // A sealed style, which WPF seals once it has been applied, cannot be changed, so the
            // method gives up and returns false; the colour then applies only if the style is
            // modified before its first use.
            if (style == null || style.IsSealed)
            {
                return false;
            }

            bool found = false;
            foreach (SetterBase setterBase in style.Setters)
            {
                if (setterBase is Setter && ((Setter)setterBase).Property == property)
                {
                    ((Setter)setterBase).Value = value;
                    found = true;
                }
            }

            // When the style has no setter for the property yet, one is appended, so repeated
            // calls update that setter rather than adding duplicates.
            if (!found)
            {
                Setter newSetter = new Setter(property, value);
                style.Setters.Add(newSetter);
            }

            return true;
        }
        /// <summary>
        /// cleanUp should be called by the application when the visual should be discarded (e.g. due to a font size only change...)
        /// Adding handlers to this class  for events fired from this class need to takecare of deregistering before being removed via cleanUp!
        /// </summary>
        public virtual void cleanUp()
        {
            // The class subscribes to its own routed event in the constructor, so it must
            // unsubscribe here or the handler keeps running after the visual is discarded.
            Update -= HandleUpdate;
            if (_animationCanvasParent != null)
            {
                // A transition still in progress has left its holder canvas in a parent panel
                // outside this visual; it is removed here because nothing else would remove it.
                _animationCanvasParent.Children.Remove(_animationCanvas);
                _animationCanvasParent = null;
            }
            _animationCanvas = null;
            if (fadeoutAnimation != null)
            {
                fadeoutAnimation.Completed -= fadeoutAnimation_Completed;
                fadeoutAnimation = null;
            }
            if (fadebackAnimation != null)
            {
                fadebackAnimation.Completed -= fadebackAnimation_Completed;
                fadebackAnimation = null;
            }
        }

        /// <summary>
        /// Indicates that a full layout strategy update is needed.
        /// </summary>
        protected abstract void updateNLLayoutStrategy();

        /// <summary>
        /// Indicates that a full data update is needed.
        /// </summary>
        protected abstract void updateNLData();

        /// <summary>
        /// Indicates that a full structure update is needed.
        /// </summary>
        protected abstract void updateNLStructure();

        /// <summary>
        /// Indicates that a chart is about to be eradicated, clear all nl required setup
        /// </summary>
        protected abstract void clearNLStructure();

        /// <summary>
        /// Indicates that a full appearance update is needed.
        /// </summary>
        protected abstract void updateNLAppearance();

        /// <summary>
        /// Indicates that a full layout update is needed.
        /// </summary>
        /// <param name="arrangeSize">the rendered size of the visual</param>
        protected abstract void updateNLLayout(Size arrangeSize);

        /// <summary>
        /// Indicates that a layout update is needed due to a structure change.
        /// </summary>
        /// <param name="arrangeSize">the rendered size of the visual</param>
        protected abstract void updateNLLayoutStructure(Size arrangeSize);

        /// <summary>
        /// Recreate the layout strategy from the visual model and apply it.
        /// </summary>
        private void handleUpdateNLLayoutStrategy()
        {
            // Without a visual model the current strategy is kept, but the subclass hook still
            // runs.
            if (VisualModel != null)
            {
                // A new strategy object replaces the old one on every strategy update; it can be
                // null, in which case arrange passes do no layout work.
                layout = LayoutStrategyFactory.createLayoutStrategy(VisualModel.LayoutStrategyModel, VisualModel.MainModel);
                if (layout != null)
                {
                    layout.applyStrategyModel(VisualModel.LayoutStrategyModel);
                    layout.IntermediateNodePositionHintColumn = VisualModel.NodeHintColumn;
                }
            }
            updateNLLayoutStrategy();
        }

        /// <summary>
        /// Handle a change in the node data. I.e. counts of children to indicate 'additional' children, scoop data placeholders, whatever.
        /// </summary>
        private void handleUpdateNLData()
        {
            // With no model there is nothing to refresh, and the hint-column check below, which
            // reads VisualModel, is skipped as well.
            if (NLModel == null)
            {
                return;
            }
            updateNLData();
            // The hint column can also change with a plain data update; the layout is changed and
            // the arrange pass invalidated only when it actually differs.
            if (layout != null && layout.IntermediateNodePositionHintColumn != VisualModel.NodeHintColumn)
            {
                layout.IntermediateNodePositionHintColumn = VisualModel.NodeHintColumn;
                this.InvalidateArrange();
            }
        }

        /// <summary>
        /// Handle a change to the structure of the node link chart.
        /// </summary>
        private void handleUpdateNLStructure()
        {
            // The flag is set even when the model is null, so the next arrange still runs
            // updateNLLayoutStructure on the cleared chart.
            StructureDirty = true;
            if (NLModel == null)
            {
                clearNLStructure();
                return;
            }
            updateNLStructure();
        }

        /// <summary>
        /// Generate rendercontext font mamanger binding to the UIElement.
        /// </summary>
        /// <param name="element">element to bind to UI element</param>
        /// <param name="fontFamilyProp">FontFamilyProperty (static)</param>
        /// <param name="languageProp">FrameworkPropert (static)</param>
        protected void bindRenderProvider(FrameworkElement element, DependencyProperty fontFamilyProp, DependencyProperty languageProp,
        params KeyValuePair<DependencyProperty, string>[] bindingStrings)
        {
            bindRenderProvider(RenderProvider, element, fontFamilyProp, languageProp, bindingStrings);
        }

        /// <summary>
        /// The font family and language properties always follow the font manager's StandardFont
        /// and Language; each extra pair binds its property key to the font-manager property path
        /// named in its value. Without a font manager nothing is bound.
        /// </summary>
        public static void bindRenderProvider(IRenderContextProvider RenderProvider, FrameworkElement element,
            DependencyProperty fontFamilyProp, DependencyProperty languageProp,
            params KeyValuePair<DependencyProperty, string>[] bindingStrings)
        {
            if (RenderProvider != null && RenderProvider.FontManager != null)
            {
                var b = new Binding("StandardFont");
                b.Source = RenderProvider.FontManager;
                element.SetBinding(fontFamilyProp, b);
                var b2 = new Binding("Language");
                b2.Source = RenderProvider.FontManager;
                element.SetBinding(languageProp, b2);
                Binding b3;
                for (int i = 0; i < bindingStrings.Length; i++)
                {
                    b3 = new Binding(bindingStrings[i].Value);
                    b3.Source = RenderProvider.FontManager;
                    element.SetBinding(bindingStrings[i].Key, b3);
                }
            }
        }

        /// <summary>
        /// Handle a change in the new and current links. I.e. updates link lines for new and appearance changed and layout for others in link lines.
        /// </summary>
        protected virtual bool updateNLNewLinks()
        {
            // Returning false makes update fall back to a full structure, data and appearance
            // rebuild; subclasses return true only if they added the new links themselves.
            return false;
        }

        /// <summary>
        /// Handle updates to the controlling layout strategy if this visual's parent changes layout.
        /// </summary>
        /// <param name="arrangeSize">the size of this visual</param>
        private void handleUpdateNLLayout(Size arrangeSize)
        {
            // With no layout strategy nothing is laid out and StructureDirty stays set for a later
            // arrange.
            if (layout == null)
            {
                return;
            }
            // Asynch calls may cause updates before arrange update which cause us to enter here without handleUpdateNLStructure having set the StructureDirty flag (!)
            // This could cause the symptom whereby the Initial Expand Sub Trees work appears to do nothing (none of its children are expanded)...
            if (StructureDirty)
            {
                // The structure layout runs once per structure change; clearing the flag
                // afterwards routes later size-only changes to the cheaper updateNLLayout.
                updateNLLayoutStructure(arrangeSize);
                StructureDirty = false;
            }
            else
            {
                updateNLLayout(arrangeSize);
            }
        }

        /// <summary>
        /// Trigger a context menu refresh for the list of links using the the outer chart visual.
        /// </summary>
        /// <param name="sender">the <see cref="ILinkType"/> to check the link selection on</param>
        /// <param name="e">the list of link names to check if dashed or normal (both may apply if same link preference given for both normal and dashed)</param>
        protected void fireChangeContextMenu(object sender, ContextMenuChangeEventArgs e)
        {
            if (ChangeContextMenu != null)
            {
                ChangeContextMenu(sender, e);
            }
        }

        /// <summary>
        /// Trigger link click event handlers. Only launch if not already animating
        /// </summary>
        /// <param name="sender">the sending object</param>
        /// <param name="e">the event identifying the link data</param>
        protected void fireLinkClicked(object sender, LinkClickedEventArgs e)
        {
            // Link clicks are dropped while a centre transition is running, so a second navigation
            // cannot start mid-animation.
            if (InAnimation)
            {
                return;
            }
            if (LinkClicked != null)
            {
                LinkClicked(sender, e);
            }
        }

        /// <summary>
        /// Trigger node click event, computing the attributes to put in the string along the way, handling the format string too
        /// </summary>
        /// <param name="element">element representing the node</param>
        /// <param name="nodeVisualModel">visual model for that node</param>
        /// <param name="rootModel">root model from which the node derives</param>
        public static String createNodeClickString(INodeModel element, BaseVisualModel nodeVisualModel, RootModel rootModel)
        {
            // create the second parameter - format string using attributes
            String secondParam = null;
            object format;
            // A node click string is produced only when the node's visual model has a
            // "nodeclickstring" format; otherwise the result is null. A "nodetable" value, if
            // present, names the attribute table used for the replacement.
            if (nodeVisualModel.getPropertyValue("nodeclickstring", out format))
            {
                String formatString = format.ToString();
                String attrTableName = null;
                if (nodeVisualModel.getPropertyValue("nodetable", out format))
                {
                    attrTableName = format.ToString();
                }
                secondParam = rootModel.ReplaceText(formatString, element, attrTableName, false, null);
            }
            return secondParam;
        }

        /// <summary>
        /// Trigger node click event, computing the attributes to put in the string along the way, handling the format string too
        /// </summary>
        /// <param name="element">element representing the node</param>
        protected void fireNodeClicked(INodeModel element, BaseVisualModel nodeVisualModel, RootModel rootModel)
        {
            // The previous key stays empty when the node has no incoming links or its first
            // incoming link has no source node.
            string prev = "";
            // without a prev node key, the event wouldn't be able to place the new visual on the side the previous one came from
            if (element.getInLinks().Count > 0)
            {
                // Only the first incoming link is consulted, so for a node with several parents
                // the first listed one counts as previous.
                INodeModel src = element.getInLinks()[0].getSourceNode();
                if (src != null)
                {
                    prev = src.getKey();
                }
            }

            String secondParam = createNodeClickString(element, nodeVisualModel, rootModel);

            fireNodeClicked(this, new NodeClickedEventArgs(element.getKey(), prev, secondParam));
        }

        /// <summary>
        /// Trigger more data request event.
        /// </summary>
        /// <param name="element">element representing the node to request data for.</param>
        protected void requestMoreData(INodeModel element, int requestStart, int requestRows)
        {
            // Do stuff for event observer
            string nodeKey = element.getKey();
            // The cast has no check, so the element must be a NodeModel or the next line throws;
            // the flag is set before listeners are told, so a placeholder shows even when no one
            // handles MoreDataNeeded.
            NodeModel node = element as NodeModel;
            // This will cause the UI to render a placeholder...
            node.MoreDataRequested = true;
            if (MoreDataNeeded != null)
            {
                MoreDataNeeded(this, new MoreDataEventArgs(nodeKey, requestStart, requestRows));
            }
        }

        /// <summary>
        /// Trigger node click event handlers
        /// </summary>
        /// <param name="sender">the sending object</param>
        /// <param name="e">the event identifying the node key</param>
        private void fireNodeClicked(object sender, NodeClickedEventArgs e)
        {
            if (NodeClicked != null)
            {
                NodeClicked(sender, e);
            }
        }

        /// <summary>
        /// Indicates if there has been some handler registered for the Node Clicked event
        /// </summary>
        protected bool hasNodeClicked()
        {
            return NodeClicked != null;
        }

        /// <summary>
        /// Unlike fireNodeClicked, this passes an empty previous key and a "center:" side
        /// parameter, for example "center:left" for a left-side expansion, and any side other than
        /// bottom, left or right gives "center:unknown".
        /// </summary>
        protected void CenterNode_ListExpanded(object sender, ExpandNodeEventArgs e)
        {
            if (NodeClicked != null)
            {
                // create a string parameter for the click node from the side that was clicked on! [second param of NodeClickedEventArgs]
                String param = "center:";
                switch (e.NodeSide)
                {
                    case OutCodes.Bottom:
                        param += "bottom";
                        break;
                    case OutCodes.Left:
                        param += "left";
                        break;
                    case OutCodes.Right:
                        param += "right";
                        break;
                    default:
                        param += "unknown";
                        break;
                }

                INodeLinkElement el = e.ExpandingNode.getElement();
                NodeClicked(this, new NodeClickedEventArgs(el.getKey(), "", param));
            }
        }

        /// <summary>
        /// Flag for when animation will manage children.  This might stick around if animation is to be visible through the use of e.g. a police-camera shutter or similar rendered in the background
        /// and hence so long-lived that the Internal Animation flag is too hard to use to block events...  Set it when node link visual is handling its own animation and
        /// don't want it to be rendered...
        /// </summary>
        protected bool InAnimation { get; set; }

        /// <summary>
        /// handle the expansion transition process for centering
        /// </summary>
        /// <param name="element">the node model which represents the new center</param>
        /// <param name="nv">the visual child being expanded, which is to be removed and animated</param>
        /// <param name="centerNode">the existing center node which the child to be centered is being laid out next to</param>
        /// <param name="nodeMode">the visual model for the node to be clicked</param>
        /// <param name="rootModel">the node link chart root layout model</param>
        protected void handleCenterTransitionStart(INodeModel element, ISimpleNodeVisual nv, ISimpleNodeVisual centerNode, BaseVisualModel nodeMode, RootModel rootModel)
        {
            // click it...            
            fireNodeClicked(element, nodeMode, rootModel);

            // The click is raised before the animation starts, so listeners can begin loading the
            // new chart while the node moves.
            beginCenterTransitionAnimation(element, nv, centerNode);
        }

        /// <summary>
        /// Begin the expansion transition animation for centering after a node click
        /// </summary>
        /// <param name="element">the node model which represents the new center</param>
        /// <param name="nv">the visual child being expanded, which is to be removed and animated</param>
        /// <param name="centerNode">the existing center node which the child to be centered is being laid out next to</param>
        protected void beginCenterTransitionAnimation(INodeModel element, ISimpleNodeVisual nv, ISimpleNodeVisual centerNode)
        {
            // These flags block link clicks and tell callers to wait; every exit path must clear
            // them, either the early return below or animation_Completed.
            InAnimation = true;
            IsBusy = true;
            // Resetting this means only updates that arrive after the click count toward ending
            // the transition.
            seenAnUpdate = false;

            // some things to animate!
            // First - we need to put the old node where it started, a node as a top-level item
            Canvas holder = new Canvas();

            // need a place to hang this temporary stuff: the parent...
            DependencyObject animationCanvasParent = this.VisualParent;
            // The animation layer is hung on the nearest ancestor Panel so it can cover this
            // visual and outlive its fade-out.
            while (animationCanvasParent != null && !(animationCanvasParent is Panel))
            {
                animationCanvasParent = VisualTreeHelper.GetParent(animationCanvasParent);
            }
            if (animationCanvasParent == null)
            {
                Trace.WriteLine("No panel parent for transition animation!", "ERROR");
                InAnimation = false;
                IsBusy = false;
                return;
            }

            // A holder still waiting on the tooltip-fade timer is replaced by this one.
            if (_tick_timer != null && _animationCanvasParent != null && _animationCanvas != null)
            {
                _animationCanvasParent.Children.Remove(_animationCanvas);
            }
            _animationCanvasParent = animationCanvasParent as Panel;

            _animationCanvasParent.Children.Add(holder);
            // Storyboard target names are resolved in a name scope, so the holder needs its own
            // scope for the names registered below.
            NameScope.SetNameScope(holder, new NameScope());

            // put a panel at top level for temporary holding of dimmer attributes
            Rectangle rect = new Rectangle();
            Canvas.SetLeft(rect, 0);
            Canvas.SetTop(rect, 0);
            rect.Width = _animationCanvasParent.ActualWidth;
            rect.Height = _animationCanvasParent.ActualHeight;

            rect.Fill = new SolidColorBrush(Colors.Black); // just cover it over
            rect.Stroke = new SolidColorBrush(Colors.Transparent);
            rect.StrokeThickness = 0;
            // Need to register this name to be used with the animations.
            rect.Name = "CenterTransAnimation_rect";
            holder.Children.Add(rect);
            holder.RegisterName(rect.Name, rect);

            // A separate copy of the clicked node is animated, with tooltips and highlighting off,
            // so the live node in the chart is not moved or resized.
            SimpleNodeVisual eltTui = new SimpleNodeVisual(nv.getElement(), nv.getParentNodeKey(), _nodeRenderProvider);
            eltTui.TooltipEnabled = false;
            eltTui.AllowHilight = false;
            eltTui.applyProperties(nv.VModel);
            eltTui.prepForCenterAnimation(_centerAnimationText);
            FrameworkElement eltTuiEltn = eltTui.getVisual();

            Canvas.SetLeft(eltTuiEltn, nv.getLocation().X);
            Canvas.SetTop(eltTuiEltn, nv.getLocation().Y);
            eltTuiEltn.Name = "CenterTransAnimation_tui";
            holder.Children.Add(eltTuiEltn);
            holder.RegisterName(eltTuiEltn.Name, eltTuiEltn);

            // The holder stays invisible until doCenterTransitionAnimation sets its opacity to 1,
            // which covers the tooltip-fade delay.
            holder.Opacity = 0;
            _animationCanvas = holder;
            originalPiece = nv;

            BareNodeVisual bareNodeVisual = nv as BareNodeVisual;
            // A node with a fading tooltip waits 250 ms before the move so the tooltip does not
            // travel with it; the arguments are stashed in fields for the timer handler.
            if (bareNodeVisual != null && bareNodeVisual.TooltipNeedsToFade)
            {
                _tick_rect = rect;
                _tick_nv = nv;
                _tick_centerNode = centerNode;
                _tick_tui = eltTuiEltn;
                // A timer already pending is not replaced, so a second click in that window only
                // updates the stashed arguments, and the one tick animates the latest of them.
                if (_tick_timer == null)
                {
                    _tick_timer = new DispatcherTimer();
                    _tick_timer.Interval = TimeSpan.FromMilliseconds(250); //Time enough for tooltip to fade
                    _tick_timer.Tick += new EventHandler(_tooltipDisappearTimer_Tick);
                    _tick_timer.Start();
                }
            }
            else
            {
                doCenterTransitionAnimation(rect, nv, centerNode, eltTuiEltn);
            }
        }
        /// <summary>
        /// Allow tooltips on just clicked node to disappear before animating the node to center position
        /// Must stop _tick_timer when it completes or else
        /// </summary>
        private void _tooltipDisappearTimer_Tick(Object sender, EventArgs e)
        {
            // The timer is stopped and dropped on its first tick so the animation starts exactly
            // once; leaving it running would restart the transition every 250 ms.
            _tick_timer.Stop();
            _tick_timer.Tick -= new EventHandler(_tooltipDisappearTimer_Tick);
            _tick_timer = null;
            doCenterTransitionAnimation(_tick_rect, _tick_nv, _tick_centerNode, _tick_tui);
        }

        /// <summary>
        /// Animate the clicked node copy to the center position while the cover rectangle fades in
        /// </summary>
        private void doCenterTransitionAnimation(Rectangle rect, ISimpleNodeVisual nv, ISimpleNodeVisual centerNode, FrameworkElement tui)
        {
            _animationCanvas.Opacity = 1;
            // With a total of 0.8 s, the cover rectangle fades in over 0.4 s while the node copy
            // moves and resizes over the full 0.8 s.
            double totalAnimTime = 0.8;
            // create some animations for the panel: Either animate from CLICKED node, or just fade in the panel where it is...
            //	To animate from the CLICKED node:
            //		fade to clicked node within .5 sec (brought into high relief in last 10% (.05 to be sure it is 'within' the .5. The rest can be used with the _animationCanvas opacity for high-relief too...
            //		animate node to center to center with .7 sec as needed + size of node (translate), 
            // 
            Storyboard myTranslationStoryboard = new Storyboard();
            Timeline.SetDesiredFrameRate(myTranslationStoryboard, 60);
            firstFadeOutAnimation = new DoubleAnimation();
            firstFadeOutAnimation.From = 0.0;
            firstFadeOutAnimation.To = 1.0;
            firstFadeOutAnimation.Duration = new Duration(TimeSpan.FromSeconds(totalAnimTime / 2));
            // FillBehavior.Stop drops the rectangle's animated opacity when the fade ends; the
            // completion handler then hides the chart underneath.
            firstFadeOutAnimation.FillBehavior = FillBehavior.Stop;	// we want it to go away!
            firstFadeOutAnimation.Completed += firstFadeOutAnimation_Completed;
            myTranslationStoryboard.Children.Add(firstFadeOutAnimation);
            Storyboard.SetTargetName(firstFadeOutAnimation, rect.Name);
            Storyboard.SetTargetProperty(firstFadeOutAnimation, new PropertyPath(Rectangle.OpacityProperty));

            // With these ratios the node copy speeds up for the first 20% (0.16 s), moves at
            // constant speed for 20%, and slows down over the last 60% (0.48 s).
            double accel = 0.2;
            double decel = 0.6;

            DoubleAnimation sizeWAnimation = new DoubleAnimation();
            sizeWAnimation.From = nv.getNodeSize().Width;
            sizeWAnimation.To = centerNode.getVisual().ActualWidth;
            sizeWAnimation.Duration = new Duration(TimeSpan.FromSeconds(totalAnimTime));
            sizeWAnimation.AccelerationRatio = accel;
            sizeWAnimation.DecelerationRatio = decel;
            myTranslationStoryboard.Children.Add(sizeWAnimation);
            Storyboard.SetTargetName(sizeWAnimation, tui.Name);
            Storyboard.SetTargetProperty(sizeWAnimation, new PropertyPath(FrameworkElement.WidthProperty));

            DoubleAnimation sizeHAnimation = new DoubleAnimation();
            sizeHAnimation.From = nv.getNodeSize().Height;
            sizeHAnimation.To = centerNode.getVisual().ActualHeight;
            sizeHAnimation.Duration = new Duration(TimeSpan.FromSeconds(totalAnimTime));
            sizeHAnimation.AccelerationRatio = accel;
            sizeHAnimation.DecelerationRatio = decel;
            myTranslationStoryboard.Children.Add(sizeHAnimation);
            Storyboard.SetTargetName(sizeHAnimation, tui.Name);
            Storyboard.SetTargetProperty(sizeHAnimation, new PropertyPath(FrameworkElement.HeightProperty));

            Point fromPoint = nv.getLocation();
            // A UserControl node gives its on-screen position relative to the animation canvas,
            // which is more exact than its layout location.
            UserControl ucNV = nv as UserControl; // if we have one, better for initial position information.
            if (ucNV != null)
            {
                fromPoint = ucNV.TranslatePoint(new Point(), _animationCanvas);
            }
            // recompute where we will ultimately go...
            Point toPoint;
            // Before the first arrange, _lastSize is zero, so the parent's actual size is used;
            // the target puts the node's centre at the canvas centre, for example (800/2 - 100/2,
            // 600/2 - 40/2) = (350, 280) for an 800x600 area and a 100x40 centre node.
            if (this.VisualParent is FrameworkElement && (_lastSize.Width == 0 || _lastSize.Height == 0))
            {
                toPoint = new Point((((FrameworkElement)VisualParent).ActualWidth / 2) - (centerNode.getVisual().ActualWidth / 2),
                                 (((FrameworkElement)VisualParent).ActualHeight / 2) - (centerNode.getVisual().ActualHeight / 2));
            }
            else
            { // use values we had before...
                toPoint = new Point((_lastSize.Width / 2) - (centerNode.getVisual().ActualWidth / 2),
                                 (_lastSize.Height / 2) - (centerNode.getVisual().ActualHeight / 2));
            }
            DoubleAnimation moveLAnimation = new DoubleAnimation();
            moveLAnimation.From = fromPoint.X;
            moveLAnimation.To = toPoint.X;
            moveLAnimation.Duration = new Duration(TimeSpan.FromSeconds(totalAnimTime));
            moveLAnimation.AccelerationRatio = accel;
            moveLAnimation.DecelerationRatio = decel;
            myTranslationStoryboard.Children.Add(moveLAnimation);
            Storyboard.SetTargetName(moveLAnimation, tui.Name);
            Storyboard.SetTargetProperty(moveLAnimation, new PropertyPath(Canvas.LeftProperty));

            DoubleAnimation moveTAnimation = new DoubleAnimation();
            moveTAnimation.From = fromPoint.Y;
            moveTAnimation.To = toPoint.Y;
            moveTAnimation.Duration = new Duration(TimeSpan.FromSeconds(totalAnimTime));
            moveTAnimation.AccelerationRatio = accel;
            moveTAnimation.DecelerationRatio = decel;
            // Only the vertical move reports completion; all four motions share the same duration,
            // so this stands for the end of the whole move.
            moveTAnimation.Completed += animation_Completed;
            myTranslationStoryboard.Children.Add(moveTAnimation);
            Storyboard.SetTargetName(moveTAnimation, tui.Name);
            Storyboard.SetTargetProperty(moveTAnimation, new PropertyPath(Canvas.TopProperty));

            myTranslationStoryboard.Begin(_animationCanvas);
            // The flag is cleared after Begin and set true only in animation_Completed, which lets
            // HandleUpdate ignore updates that arrive while the node is still moving.
            mainAnimDone = false;
        }

        /// <summary> 
        /// Handle animation completion: 
        /// 1) set internal animation flag to false; 
        /// 2) show idle animation once first update event occurs
        /// </summary>
        private void animation_Completed(object sender, EventArgs e)
        {
            InAnimation = false;
            IsBusy = false;

            if (DoneBeingBusy != null)
            {
                DoneBeingBusy(this, new System.EventArgs());
            }

            // cleanUp may already have removed the holder canvas, and then the idle pulse and
            // teardown are skipped.
            if (_animationCanvas == null)
            {// out from under us...
                return;
            }

            // after animation is done, wait for the rest of the 'refresh' that is,
            // provisional node... while we're at it, do an idle, low-grade animation to indicate the node is clickable?

            mainAnimDone = true;
            // The holder pulses between full opacity and 0.8 every 1.3 s each way until
            // handleAnimationEnd replaces the animation.
            _idleAnimation.From = 1.0;
            _idleAnimation.To = 0.8;
            _idleAnimation.Duration = new Duration(TimeSpan.FromSeconds(1.3));
            _idleAnimation.RepeatBehavior = RepeatBehavior.Forever;
            _idleAnimation.AutoReverse = true;
            _idleAnimation.FillBehavior = FillBehavior.Stop;	// we want it to go away!
            _animationCanvas.BeginAnimation(Canvas.OpacityProperty, _idleAnimation);

            // If we have already seen updates come through, proceed to clean up
            if (seenAnUpdate)
            {
                handleAnimationEnd();
            }
        }

        /// <summary>
        /// Update layout is complete, after being reflowed because this visual is the new center so the old ones are left 'out in the cold'...
        /// </summary>
        private void HandleUpdate(object sender, RoutedEventArgs e)
        {
            if (mainAnimDone) // if animation to center is also complete, proceed to clean up
            {
                handleAnimationEnd();
            }
        }
        /// <summary>
        /// The last steps of disposing of the node link animation stuff
        /// </summary>
        private void handleAnimationEnd()
        {
            // The flag is cleared before update(null), because that call raises Update again, and
            // a set flag would reenter this method through HandleUpdate.
            mainAnimDone = false;
            update(null);
            // lose the flag...
            seenAnUpdate = false;
            double fadebackToSquare = 0.375;
            fadebackAnimation = new DoubleAnimation();
            fadebackAnimation.From = 0.0;
            fadebackAnimation.To = 1.0;
            fadebackAnimation.Duration = new Duration(TimeSpan.FromSeconds(fadebackToSquare));
            fadebackAnimation.FillBehavior = FillBehavior.Stop;	// we want it to go away!
            fadebackAnimation.Completed += fadebackAnimation_Completed;
            // find the parent so we can enable the legend when we go through that...
            DependencyObject legendParent = this;
            // The search starts from the parent, so this visual itself is never taken as the
            // legend owner; passing null removes the legend override set when the cover faded in.
            do
            {
                legendParent = VisualTreeHelper.GetParent(legendParent);
            }
            while (legendParent != null && !(legendParent is NodeLinkChartVisual));
            if (legendParent != null)
            {
                ((NodeLinkChartVisual)legendParent).SetLegendVisibleOverride(null);
            }
            // The chart fades back in from 0 while the holder fades out over the same 0.375 s, so
            // the two cross-fade.
            this.BeginAnimation(Canvas.OpacityProperty, fadebackAnimation);

            // The forever-repeating idle pulse is removed first so it cannot override the
            // fade-out.
            _animationCanvas.BeginAnimation(Canvas.OpacityProperty, null);
            fadeoutAnimation = new DoubleAnimation();
            fadeoutAnimation.From = 1.0;
            fadeoutAnimation.To = 0.0;
            fadeoutAnimation.Duration = new Duration(TimeSpan.FromSeconds(fadebackToSquare));
            fadeoutAnimation.FillBehavior = FillBehavior.Stop;	// we want it to go away!
            fadeoutAnimation.Completed += fadeoutAnimation_Completed;
            _animationCanvas.BeginAnimation(Canvas.OpacityProperty, fadeoutAnimation);
        }

        /// <summary>
        /// Hide the under-laid chart and its legend once the cover has faded in, and notify listeners
        /// </summary>
        private void firstFadeOutAnimation_Completed(object sender, EventArgs e)
        {
            firstFadeOutAnimation.Completed -= firstFadeOutAnimation_Completed;
            firstFadeOutAnimation = null;

            // The chart is hidden once the cover is fully opaque, so the swap under the cover is
            // never seen; it stays hidden until the fade-back completes.
            this.Opacity = 0; //Hide under-laid chart 

            DependencyObject legendParent = this;
            do
            {
                legendParent = VisualTreeHelper.GetParent(legendParent);
            }
            while (legendParent != null && !(legendParent is NodeLinkChartVisual));
            if (legendParent != null)
            {
                ((NodeLinkChartVisual)legendParent).SetLegendVisibleOverride(false);
            }
            if (FadeOutAnimationCompleted != null)
            {
                // Animation completed - so if there is a cover visual, it should be going away in fade time : this will let the app clean up if it can handle the event...
                FadeOutAnimationCompleted(sender, e);
            }
        }

        /// <summary>
        /// RE-enable our appearance and get rid of transition animation pieces when we've handled the node animation
        /// </summary>
        private void fadeoutAnimation_Completed(object sender, EventArgs e)
        {
            fadeoutAnimation.Completed -= fadeoutAnimation_Completed;
            fadeoutAnimation = null;
            // Teardown follows only the fade-out, after which the holder is invisible; cleanUp may
            // have cleared these fields already.
            _animationCanvasParent.Children.Remove(_animationCanvas);
            _animationCanvas = null;
            _animationCanvasParent = null;
            // the appearance of the chart is set to visible by the fadebackAnimation as the last step in the transition...
        }

        /// <summary>
        /// RE-enable our appearance now, without the animation (!)
        /// </summary>
        void fadebackAnimation_Completed(object sender, EventArgs e)
        {
            fadebackAnimation.Completed -= fadebackAnimation_Completed;
            fadebackAnimation = null;
            // The fade-back uses FillBehavior.Stop, so without this the opacity would snap back to
            // the 0 set when the cover faded in.
            this.Opacity = 1;
        }

        /// <summary>
        /// Trigger a chart appearing animation .
        /// </summary>
        public void doChartFadeIn()
        {
            DoubleAnimation fadein = new DoubleAnimation();
            fadein.From = 0.0;
            fadein.To = 1.0;
            fadein.Duration = TimeSpan.FromSeconds(1.0);
            fadein.FillBehavior = FillBehavior.Stop;	// we want it to go away!
            this.BeginAnimation(Canvas.OpacityProperty, fadein);
        }
        private DoubleAnimation firstFadeOutAnimation;
        private DoubleAnimation fadeoutAnimation;
        private DoubleAnimation fadebackAnimation;
        protected bool _centerAnimationText; // whether to animate text for the center node move
    #pragma warning disable 0414 //  if set and never read.
        bool seenAnUpdate = false;
        Panel _animationCanvasParent = null;
        Canvas _animationCanvas = null;
        ISimpleNodeVisual originalPiece = null;
        DispatcherTimer _tick_timer = null;
        Rectangle _tick_rect;
	    ISimpleNodeVisual _tick_nv;
	    ISimpleNodeVisual _tick_centerNode;
	    FrameworkElement _tick_tui;
		protected INodeRenderProvider _nodeRenderProvider;

        /// <summary>
        /// Tracks the last render size for updates on layout rearrange changes...
        /// </summary>
        protected Size _lastSize = new Size(0, 0);
        /// <summary>
        /// True only between the end of the move and teardown; HandleUpdate uses it to decide when
        /// to clean up.
        /// </summary>
        bool mainAnimDone = false;
        protected Rectangle _animationCoverRect = new Rectangle();

        private DoubleAnimation _idleAnimation = new DoubleAnimation();
#pragma warning restore 0414
    }
}
