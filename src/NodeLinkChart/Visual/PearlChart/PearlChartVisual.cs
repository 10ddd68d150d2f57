/*
 * Draws a two-ring node-link chart: a center node, the nodes its out links reach, and, for each of
 * those, a scrollable window of that node's own children. The visuals are kept in five level
 * lists: center, center links, intermediate nodes, intermediate-to-leaf links, and leaves.
 * updateNLStructure rebuilds everything from the model, and updateLeafVisuals widens a
 * per-intermediate cache of leaf visuals held in _interInfo. synchAllChildren then moves newly
 * cached leaves into the level lists and the panel before the layout resizes them. While a scroll
 * animation runs, structure, data, appearance and layout updates return early, and a resize
 * request that arrives then is replayed when the animation ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonWPF;
using System.Windows.Media;
using NodeLinkChart.Layout;
using NodeLinkChart.Model;
using NodeLinkChart.Model.PearlChart;
using System.Windows.Media.Effects;
using System.Windows.Data;
using Common.utilities;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

namespace NodeLinkChart.Visual.PearlChart
{
    public class PearlChartVisual : OverFlowChartVisual
    {
        /// <summary>
        /// Panel z-indexes for each kind of element, from the center node on top (4) down to the
        /// leaf background rectangles (-1). Elements that share a value stack in the order they are
        /// added to Children.
        /// </summary>
        private const int Center_Z = 4;
        private const int Inter_Z = 3;
        private const int Leaf_Z = 2;
        private const int LastLink_Z = 1;
        private const int FirstLink_Z = 0;
        private const int Background_Z = -1;
        /// <summary>
        /// Number of level lists: 0 center, 1 center-to-intermediate links, 2 intermediate nodes, 3
        /// intermediate-to-leaf links, 4 leaves.
        /// </summary>
        private const int NumLevels = 5;


        /// <summary>
        /// Starts with no inner lists; the NumLevels argument only sets capacity. clearNLStructure
        /// adds the five lists, so any code that indexes a level directly relies on it having run.
        /// </summary>
        private List<List<ISimpleNodeLinkElementVisual>> _nodeLinkVisuals = new List<List<ISimpleNodeLinkElementVisual>>(NumLevels) { };

        /// <summary>
        /// Typed view of the base VisualModel. The cast throws if the model set on this chart is
        /// not a PearlChartVisualModel.
        /// </summary>
        PearlChartVisualModel vm { get { return (PearlChartVisualModel)VisualModel; } }

        /// <summary>
        /// Level 2 (intermediate nodes), or null while the level lists have not yet been created.
        /// </summary>
        protected override List<ISimpleNodeLinkElementVisual> IntermediateNodes
        {
            get
            {
                if (_nodeLinkVisuals.Count > 2)
                {
                    return _nodeLinkVisuals[2];
                }
                return null;
            }
        }

        /// <summary>
        /// Level 4 (leaves), or null until all five level lists exist.
        /// </summary>
        protected override List<ISimpleNodeLinkElementVisual> LeafNodes
        {
            get
            {
                if (_nodeLinkVisuals.Count > 4)
                {
                    return _nodeLinkVisuals[4];
                }
                return null;
            }
        }
        

        /// <summary>
        /// The current center visual. It is kept so clearNLStructure can unhook its handlers before
        /// a rebuild replaces it.
        /// </summary>
        CenterNodeVisual centerNode;
        /// <summary>
        /// Set when a resize is requested during a scroll animation, and cleared whenever a layout
        /// pass actually runs. OnScrollAnimationDone checks it to replay the skipped resize.
        /// </summary>
        bool _mayNeedRelayout;

        /// <summary>
        /// Hooks the chart-wide right-click handler. Because PreviewMouseRightButtonDown tunnels,
        /// this handler runs before the node handlers below it. cleanUp removes it again.
        /// </summary>
        public PearlChartVisual(string name, IRenderContextProvider renderProvider)
            : base(name, LayoutTypes.PearlChartLayout, renderProvider, new NodeRenderProvider())
        {
            this.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(PearlChartVisual_PreviewMouseRightButtonDown);
        }

        /// <summary>
        /// Only scrolling layouts report animation completion. This subscription is paired with the
        /// unsubscription in cleanUp.
        /// </summary>
        protected override void updateNLLayoutStrategy()
        {
            if (layout.IsScrollingLayout)
            {
                ((IScrollingLayout)layout).OnScrollAnimationDone += _scrollAnimDoneHandler;
            }
        }

        /// <summary>
        /// Refreshes only the titles of existing intermediate and leaf visuals from their models.
        /// It builds no new visuals and does nothing during an animation.
        /// </summary>
        protected override void updateNLData()
        {
            if (InAnimation)
            {
                return;
            }

            // Indexes level 2 directly, so it expects clearNLStructure to have created the level
            // lists. Visuals whose key no longer resolves in the model keep their old title.
            foreach (ISimpleNodeLinkElementVisual visualNode in _nodeLinkVisuals[2])
            {
                INodeModel model = (INodeModel)NLModel.getElement(visualNode.getKey(), true);
                if (model != null && visualNode is IntermediateNodeVisual)
                {
                    ((IntermediateNodeVisual)visualNode).Title = model.getKey();
                }
            }

            foreach (ISimpleNodeLinkElementVisual visualNode in _nodeLinkVisuals[4])
            {
                INodeModel model = (INodeModel)NLModel.getElement(visualNode.getKey(), true);
                if (model != null && visualNode is BaseNodeVisual)
                {
                    // Leaf titles are set with an empty format list, so no text formatting is
                    // applied to them.
                    var list = new List<TextFormat>();
                    ((BaseNodeVisual)visualNode).setTitle(model.getKey(), list);
                }
            }
        }

        /// <summary>
        /// Called after new links arrive. It recounts children per intermediate, remeasures at the
        /// last known size, resizes all levels, then remeasures the leaf links. It always reports
        /// true.
        /// </summary>
        protected override bool updateNLNewLinks()
        {
            updateOptimizationChildCounts();
            Measure(_lastSize);
            layout.resizeElements(_nodeLinkVisuals, moreVisuals, premoreVisuals, _lastSize);
            updateLastLinkVisibility();
            return true;
        }

        /// <summary>
        /// Detaches click handlers and bindings from both the bottom and top more-node visuals
        /// before the base class handles its own clearing.
        /// </summary>
        protected override void clearMoreNodes()
        {
            //remove handler for more nodes
            foreach (ISimpleNodeVisual visual in moreVisuals.Values)
            {
                // Only MoreNodeVisual instances had the click handlers attached, so only they are
                // unhooked. Every visual is still cleaned up and unbound.
                if (visual is MoreNodeVisual)
                {
                    ((MoreNodeVisual)visual).MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(simp_MouseLeftButtonUp);
                    ((MoreNodeVisual)visual).MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(simp_MouseLeftButtonDown);
                }
                visual.cleanUp();
                BindingOperations.ClearAllBindings(visual.getVisual());
            }

            foreach (ISimpleNodeVisual visual in premoreVisuals.Values)
            {
                if (visual is MoreNodeVisual)
                {
                    ((MoreNodeVisual)visual).MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(simp_MouseLeftButtonUp);
                    ((MoreNodeVisual)visual).MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(simp_MouseLeftButtonDown);
                }
                visual.cleanUp();
                BindingOperations.ClearAllBindings(visual.getVisual());
            }
            base.clearMoreNodes();
        }

        /// <summary>
        /// Empties the panel, detaches every handler attached in updateNLStructure and
        /// updateLeafVisuals, and clears the level lists in place. It then pads the list count up
        /// to NumLevels, so afterwards there are always five empty levels.
        /// </summary>
        protected override void clearNLStructure()
        {
            Children.Clear();
            clearMoreNodes();
            //Remove CenterNode Event Handlers
            if (centerNode != null)
            {
                // Removing a new delegate built from the same method works because delegate
                // equality compares target and method.
                centerNode.PreviewMouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler(CenterNode_PreviewMouseRightButtonDown);
                centerNode.LinkClicked -= new EventHandler<LinkClickedEventArgs>(centerNode_LinkClicked);
            }

            //Remove handlers from nodes
            foreach (List<ISimpleNodeLinkElementVisual> lst in _nodeLinkVisuals)
            {
                foreach (ISimpleNodeLinkElementVisual node in lst)
                {
                    // The IntermediateNodeVisual test comes first, so an intermediate only loses
                    // the handlers attached to intermediates. Links and other visuals match
                    // neither branch and are just cleaned up and unbound.
                    if (node is IntermediateNodeVisual)
                    {
                        node.getVisual().MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(simp_MouseLeftButtonUp);
                        node.getVisual().MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(simp_MouseLeftButtonDown);
                    }
                    else if (node is SimpleNodeVisual)
                    {
                        node.getVisual().PreviewMouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler(LeafNode_PreviewMouseRightButtonDown);
                        node.getVisual().MouseLeftButtonUp -= new System.Windows.Input.MouseButtonEventHandler(simp_MouseLeftButtonUp);
                        node.getVisual().MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(simp_MouseLeftButtonDown);
                        ((SimpleNodeVisual)node).LinkClicked -= new EventHandler<LinkClickedEventArgs>(simp_LinkClicked);
                    }
                    node.cleanUp();
                    BindingOperations.ClearAllBindings(node.getVisual());
                }

                // Lists are cleared rather than replaced, so references taken elsewhere to a level
                // list stay valid.
                lst.Clear();
            }

            //make sure _nodeLinkVisuals has the same number of lists in it as the number of levels
            for (int i = _nodeLinkVisuals.Count; i < NumLevels; i++)
            {
                _nodeLinkVisuals.Add(new List<ISimpleNodeLinkElementVisual>());
            }
        }

        /// <summary>
        /// Full rebuild from the model, skipped during animation. If the model has no element for
        /// vm.CenterNodeId, the chart is left empty with five empty levels.
        /// </summary>
        protected override void updateNLStructure()
        {
            if (InAnimation)
            {
                return;
            }
            clearNLStructure();
            INodeLinkElement node = NLModel.getElement(vm.CenterNodeId, true);
            if (node == null)
            {
                return;
            }
            // The center visual gets 14pt titles and 11pt subtitles, bound through the render
            // provider so font changes propagate.
            centerNode = new CenterNodeVisual(node, null, _nodeRenderProvider, 240);
            this.bindRenderProvider(centerNode, Control.FontFamilyProperty, LanguageProperty,
                 new KeyValuePair<DependencyProperty, string>(Control.FontSizeProperty, "Font14pt"),
                new KeyValuePair<DependencyProperty, string>(BaseNodeVisual.SubTitleFontSizeProperty, "Font11pt"));
            centerNode.PreviewMouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(CenterNode_PreviewMouseRightButtonDown);
            centerNode.LinkClicked += new EventHandler<LinkClickedEventArgs>(centerNode_LinkClicked);
            centerNode.ExpandList += CenterNode_ListExpanded;
            _nodeLinkVisuals[0].Add(centerNode);

            List<ISimpleNodeLinkElementVisual> indirectLinks = _nodeLinkVisuals[1];
            List<ISimpleNodeLinkElementVisual> indirectNodes = _nodeLinkVisuals[2];
            List<ISimpleNodeLinkElementVisual> directLinks = _nodeLinkVisuals[3];
            List<ISimpleNodeLinkElementVisual> directNodes = _nodeLinkVisuals[4];
            // Keys already given a visual. Because updateLeafVisuals also adds leaf keys here, a
            // center child already shown as a leaf of an earlier intermediate gets no intermediate
            // of its own. For example, with center out links A then B, where A has child B, B
            // appears only as A's leaf.
            HashSet<string> addedNodes = new HashSet<string>();

            // Fills _interInfo, which the loop below reads for each intermediate's child window.
            buildOptimizations(node);

            foreach (ILinkModel outLink in ((INodeModel)node).getOutLinks())
            {
                INodeModel nodeModel = outLink.getTargetNode();
                // Duplicate out links to the same target produce a single intermediate, link and
                // pair of more nodes.
                if (!addedNodes.Contains(nodeModel.getKey()))
                {
                    //add InNode
                    IntermediateNodeVisual indirectNode = new IntermediateNodeVisual(nodeModel, outLink.getSourceNode().getKey(), _nodeRenderProvider);
                    addedNodes.Add(nodeModel.getKey());
                    this.bindRenderProvider(indirectNode, Control.FontFamilyProperty, LanguageProperty,
                        new KeyValuePair<DependencyProperty, string>(Control.FontSizeProperty, "Font11pt"));
                    indirectNode.MouseLeftButtonUp += simp_MouseLeftButtonUp;
                    indirectNode.MouseLeftButtonDown += simp_MouseLeftButtonDown;
                    indirectNodes.Add(indirectNode);

                    //create Edge
                    BaseLinkVisual link = new BaseLinkVisual(outLink, outLink.getSourceNode().getKey(), centerNode, indirectNode);
                    indirectLinks.Add(link);

                    //add morenode bottom
                    MoreNodeVisual more = new MoreNodeVisual(nodeModel.getKey(), ScrollDirection.ScrollTowardsEnd, _nodeRenderProvider);
                    more.MouseLeftButtonUp += simp_MouseLeftButtonUp;
                    more.MouseLeftButtonDown += simp_MouseLeftButtonDown;
                    moreVisuals[nodeModel.getKey()] = more;

                    this.bindRenderProvider(more, Control.FontFamilyProperty, LanguageProperty,
                                                               new KeyValuePair<DependencyProperty, string>(Control.FontSizeProperty, "Font9pt"));

                    //add MoreNode top
                    MoreNodeVisual premore = new MoreNodeVisual(nodeModel.getKey(), ScrollDirection.ScrollTowardsBeginning, _nodeRenderProvider);
                    premore.MouseLeftButtonUp += simp_MouseLeftButtonUp;
                    premore.MouseLeftButtonDown += simp_MouseLeftButtonDown;
                    premoreVisuals[nodeModel.getKey()] = premore;

                    this.bindRenderProvider(premore, Control.FontFamilyProperty, LanguageProperty,
                        new KeyValuePair<DependencyProperty, string>(Control.FontSizeProperty, "Font9pt"));

                    //add white bars
                    createLeafBoundsRectangle(nodeModel);

                    //add leaves and their links
                    OverFlowChartVisual.OptimizationInfo info = _interInfo[nodeModel.getKey()];
                    if (info != null)
                    {
                        info.inter = indirectNode;

                        // Builds the leaf window for this intermediate into info.leaves and
                        // info.links, skipping targets already in addedNodes. The results are then
                        // copied into levels 3 and 4.
                        updateLeafVisuals(indirectNode, addedNodes);
                        if (info != null)
                        {
                            // info.leaves and info.links are filled pairwise in updateLeafVisuals,
                            // so index i of one matches index i of the other.
                            for (int i = 0; i < info.leaves.Count; i++)
                            {
                                directNodes.Add(info.leaves[i]);
                                directLinks.Add(info.links[i]);
                            }
                        }
                    }
                }
            }

            //add elements to panel
            foreach (Rectangle rect in _leafBounds.Values)
            {
                Children.Add(rect);
                Panel.SetZIndex(rect, Background_Z);
            }
            foreach (BaseLinkVisual linkVisual in indirectLinks)
            {
                Children.Add(linkVisual.getVisual());
                Panel.SetZIndex(linkVisual.getVisual(), FirstLink_Z);
            }
            foreach (BaseLinkVisual linkVisual in directLinks)
            {
                Children.Add(linkVisual.getVisual());
                Panel.SetZIndex(linkVisual.getVisual(), LastLink_Z);
            }
            foreach (MoreNodeVisual moreVisual in moreVisuals.Values)
            {
                Children.Add(moreVisual.getVisual());
                Panel.SetZIndex(moreVisual.getVisual(), Leaf_Z);
            }
            foreach (MoreNodeVisual premoreVisual in premoreVisuals.Values)
            {
                Children.Add(premoreVisual.getVisual());
                Panel.SetZIndex(premoreVisual.getVisual(), Leaf_Z);
            }
            foreach (SimpleNodeVisual leafVisual in directNodes)
            {
                Children.Add(leafVisual.getVisual());
                Panel.SetZIndex(leafVisual.getVisual(), Leaf_Z);
            }
            foreach (IntermediateNodeVisual indirectVisual in indirectNodes)
            {
                Children.Add(indirectVisual.getVisual());
                Panel.SetZIndex(indirectVisual.getVisual(), Inter_Z);
            }
            Children.Add(centerNode);
            Panel.SetZIndex(centerNode, Center_Z);
        }

        /// <summary>
        /// Forwards link clicks from the center node to the chart's own event.
        /// </summary>
        void centerNode_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            fireLinkClicked(sender, e);
        }

        void simp_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            fireLinkClicked(sender, e);
        }

        /// <summary>
        /// The visual that last received a left press. A click counts only when press and release
        /// hit the same visual.
        /// </summary>
        private object lastDown = null;
        /// <summary>
        /// Marks the press as handled so it does not bubble to parents, and remembers the sender
        /// for the matching release.
        /// </summary>
        void simp_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            lastDown = sender;
            e.Handled = true;
        }

        /// <summary>
        /// Resolves a click by the kind of visual released. A keyless more node scrolls its
        /// parent's children, an intermediate fires a node click, and a leaf may start a center
        /// transition. Releases during an animation are ignored, and lastDown is left unchanged in
        /// that case.
        /// </summary>
        void simp_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (InAnimation)
            {
                return;
            }
            // A release over a different visual than the press cancels the click and resets the
            // tracking.
            if (lastDown != sender)
            {
                lastDown = null;
                return;
            }
            lastDown = null;
            ISimpleNodeVisual visual = sender as ISimpleNodeVisual;
            if (visual == null)
            {
                return;
            }
            // More nodes are recognised by having a null key. Their parent key names the
            // intermediate whose children scroll, and ScrollTo gives the direction.
            if (visual.getKey() == null && visual is IMoreNodeVisual)
            {
                scrollChildren(visual.getParentNodeKey(), ((IMoreNodeVisual)visual).ScrollTo);
                e.Handled = true;
                return;
            }
            if (visual is IntermediateNodeVisual)
            {
                INodeModel inode = visual.getElement() as INodeModel;
                // Intermediates are styled from the level-one node models, falling back to the
                // default node model.
                fireNodeClicked(inode, NodeLinkChart.Model.BaseChartVisualModel.getVisualModel(inode, vm.levelOneNodesModels, vm.defaultNodeModel),vm.MainModel);
                e.Handled = true;
                return;
            }
            INodeModel node = visual.getElement() as INodeModel;
            if (node == null)
            {
                return;
            }
            if (hasNodeClicked() && visual != null&&!InAnimation)//starting a transition during a scroll animation would break the layout
            {
                // A leaf click only moves the center when some listener handles node clicks. The
                // leaf is styled from the leaf node models.
                handleCenterTransitionStart(node, visual, centerNode, NodeLinkChart.Model.BaseChartVisualModel.getVisualModel(node, vm.leafNodesModels, vm.defaultNodeModel),vm.MainModel);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts a child scroll under one intermediate. It does nothing for non-scrolling layouts
        /// or while another animation runs. InAnimation is set and the cover rectangle is added
        /// before the layout starts, so every update method returns early until the animation
        /// finishes.
        /// </summary>
        void scrollChildren(string parentKey, ScrollDirection scrollDirection)
        {
            if (layout.IsScrollingLayout)
            {
                if (InAnimation)
                {
                    return;
                }
                InAnimation = true;
                Children.Add(_animationCoverRect);
                ((IScrollingLayout)layout).scrollChildren(parentKey, _nodeLinkVisuals, scrollDirection, vm.MoreAnimationMS, moreVisuals, premoreVisuals);
                updateLastLinkVisibility();
            }
        }

        /// <summary>
        /// Runs after the base finishes the animation. It applies a resize that updateNLLayout
        /// postponed while the scroll was running, using the last known size.
        /// </summary>
        override protected void OnScrollAnimationDone(object sender, ScrollAnimationDoneEventArgs e)
        {
            base.OnScrollAnimationDone(sender, e);
            if (_mayNeedRelayout)
            {
                updateNLLayout(_lastSize);
            }
        }

        /// <summary>
        /// Builds the context menu for a right-clicked leaf from the leaf configuration for the
        /// model's Type. The optional "nodetable" property is passed to the text replacer together
        /// with the node. No event fires when the type has no "contextmenu" entry.
        /// </summary>
        void LeafNode_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ISimpleNodeLinkElementVisual visual = sender as ISimpleNodeLinkElementVisual;
            if (visual == null)
            {
                return;
            }
            INodeModel model = visual.getElement() as INodeModel;
            if (model == null)
            {
                return;
            }

            //Check for node table
            String table = null;
            Object obj;
            if (vm.GetLeafNodeProperty("nodetable", model.Type, out obj))
            {
                table = obj.ToString();
            }

            if (vm.GetLeafNodeProperty("contextmenu", model.Type, out obj))
            {
                fireChangeContextMenu(this, new NodeLinkChart.Model.ContextMenuChangeEventArgs(obj.ToString(), model.getKey(), new RootTextReplacer(model,table,VisualModel.MainModel),VisualModel.MainModel.TalkbackConstructor));
            }
        }

        /// <summary>
        /// Same lookup as for leaves, but read from the center node configuration.
        /// </summary>
        void CenterNode_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ISimpleNodeLinkElementVisual visual = sender as ISimpleNodeLinkElementVisual;
            if (visual == null)
            {
                return;
            }
            var model = visual.getElement() as NodeLinkChart.Model.INodeModel;
            if (model == null)
            {
                return;
            }

            //Check for node table
            String table = null;
            Object obj;
            if (vm.GetCenterNodeProperty("nodetable", model.Type, out obj))
            {
                table = obj.ToString();
            }

            if (vm.GetCenterNodeProperty("contextmenu",model.Type,out obj))
            {
                fireChangeContextMenu(this, new NodeLinkChart.Model.ContextMenuChangeEventArgs(obj.ToString(), model.getKey(), new RootTextReplacer(model, table, VisualModel.MainModel), VisualModel.MainModel.TalkbackConstructor));
            }
        }

        /// <summary>
        /// Chart-wide menu with no node key or replacer. As a tunnelling preview handler on the
        /// chart, it runs before any node's own right-click handler.
        /// </summary>
        void PearlChartVisual_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            fireChangeContextMenu(this, new NodeLinkChart.Model.ContextMenuChangeEventArgs(vm.ConextMenu,null,null,VisualModel.MainModel.TalkbackConstructor));
        }
        /// <summary>
        /// Reapplies styles and colors to every level, skipped during animation. Each level has its
        /// own model table: leaves use leafNodesModels, intermediates levelOneNodesModels, center
        /// links levelOneLinksModels, and leaf links levelTwoLinksModels.
        /// </summary>
        protected override void updateNLAppearance()
        {
            if (InAnimation)
            {
                return;
            }
            base.updateNLAppearance();

            if (centerNode == null || centerNode.getElement() == null)
            {
                return;
            }
            String type = centerNode.getElement().Type;
            // Center type fallback. For example, a type "Person" that is missing from
            // centerNodeModels becomes "default". If there is no "default" entry either,
            // defaultNodeModel is used.
            if (type == null || type.Length == 0 || !vm.centerNodeModels.ContainsKey(type))
            {
                type = "default";
            }
            BaseVisualModel model;
            if (vm.centerNodeModels.TryGetValue(type, out model))
            {
                centerNode.applyProperties(model);
            }
            else
            {
                centerNode.applyProperties(vm.defaultNodeModel);
            }

            if (RenderProvider != null)
            {
                centerNode.updateColors(RenderProvider.ColorManager);
            }


            List < ISimpleNodeLinkElementVisual > leaves = _nodeLinkVisuals[4];
            // foreach with an explicit element type casts each item, so level 4 must hold only
            // SimpleNodeVisual and level 2 only IntermediateNodeVisual. Otherwise an
            // InvalidCastException is thrown.
            foreach (SimpleNodeVisual visual in leaves)
            {
                BaseVisualModel m = BaseChartVisualModel.getVisualModel(visual.getElement(), vm.leafNodesModels, vm.defaultNodeModel);
                visual.applyProperties(m);
                if (RenderProvider != null)
                {
                    visual.updateColors(RenderProvider.ColorManager);
                }
            }

            List < ISimpleNodeLinkElementVisual > intermediates = _nodeLinkVisuals[2];
            foreach (IntermediateNodeVisual visual in intermediates)
            {
                BaseVisualModel m = BaseChartVisualModel.getVisualModel(visual.getElement(), vm.levelOneNodesModels, vm.defaultNodeModel);
                visual.applyProperties(m);
                if (RenderProvider != null)
                {
                    visual.updateColors(RenderProvider.ColorManager);
                }
            }

            List < ISimpleNodeLinkElementVisual > links = _nodeLinkVisuals[1];
            // Levels 1 and 3 must hold only BaseLinkVisual for the same reason.
            foreach (BaseLinkVisual visual in links)
            {
                BaseVisualModel m = BaseChartVisualModel.getVisualModel(visual.getElement(), vm.levelOneLinksModels, vm.defaultLinkModel);
                visual.applyProperties(m);
                if (RenderProvider != null)
                {
                    visual.updateColors(RenderProvider.ColorManager);
                }
            }

            List < ISimpleNodeLinkElementVisual > links2 = _nodeLinkVisuals[3];
            foreach (BaseLinkVisual visual in links2)
            {
                BaseVisualModel m = BaseChartVisualModel.getVisualModel(visual.getElement(), vm.levelTwoLinksModels, vm.defaultLinkModel);
                visual.applyProperties(m);
                if (RenderProvider != null)
                {
                    visual.updateColors(RenderProvider.ColorManager);
                }
            }
        }

        /// <summary>
        /// Full placement pass, as opposed to the resize in updateNLLayout. It is dropped during
        /// animation without setting _mayNeedRelayout, so it is not replayed afterwards.
        /// </summary>
        protected override void updateNLLayoutStructure(Size arrangeSize)
        {
            if (InAnimation)
            {
                return;
            }
            _mayNeedRelayout = false;
            layout.layoutElements(_nodeLinkVisuals, moreVisuals, premoreVisuals, arrangeSize);
            updateLastLinkVisibility();
            updateOverflow(layout);
        }

        /// <summary>
        /// Resizes existing elements to the given size. During an animation the request is only
        /// flagged, and OnScrollAnimationDone replays it with _lastSize.
        /// </summary>
        protected override void updateNLLayout(Size arrangeSize)
        {
            if (InAnimation)
            {
                _mayNeedRelayout = true;
                return;
            }
            _mayNeedRelayout = false;
            layout.resizeElements(_nodeLinkVisuals, moreVisuals, premoreVisuals, arrangeSize);
            updateLastLinkVisibility();
            updateOverflow(layout);
        }

        /// <summary>
        /// Only node visuals trigger a relayout when their desired size changes. Changes from links
        /// and other children are left to the base class.
        /// </summary>
        protected override void OnChildDesiredSizeChanged(UIElement child)
        {
            base.OnChildDesiredSizeChanged(child);
            if (child is ISimpleNodeVisual)
            {
                NeedsReLayout = true;
                InvalidateArrange();
            }
        }

        //Creates the leaf visuals needed around the visible range of an intermediate node's children,
        //keeping the leaves that already exist
        protected override bool updateLeafVisuals(IntermediateNodeVisual inter, HashSet<string> visualedNodes)
        {
            //get Inter Node and check the cache
            INodeModel interNode = inter.getElement() as INodeModel;
            if (interNode == null)
            {
                return false;
            }
            OverFlowChartVisual.OptimizationInfo info = _interInfo[interNode.getKey()];
            if (info == null)
            {
                return false;
            }


            // Needed window is the visible children plus childVisualCount on each side, clamped to
            // valid child indexes. For example, visible 10..14 with childVisualCount 5 and
            // childCount 17 gives 5..16. With no children the end is -1.
            int visibilityStart = Math.Max(info.visibleStartIndex - info.childVisualCount, 0);
            int visibilityEnd = Math.Min(info.visibleEndIndex + info.childVisualCount, info.childCount - 1);


            // Cached range as child indexes. With indexOffset 0 and no cached leaves this is
            // 0..-1, so a node with no children (needed 0..-1) returns false.
            int leavesStart = info.indexOffset;
            int leavesEnd = leavesStart + info.leaves.Count - 1;
            if (info.links.Count > 0)
            {
                // The cached range ends at the child index of the last cached link.
                leavesEnd = Math.Max(leavesEnd, interNode.getOutLinks().FindLastIndex(l => Equals(l, info.links[info.links.Count - 1].getElement())));
            }
            // Nothing to do when the needed window lies inside the cached range.
            if (visibilityStart >= leavesStart && visibilityEnd <= leavesEnd)
            {
                return false;
            }

            List<ISimpleNodeVisual> newLeaves = new List<ISimpleNodeVisual>();
            List<ISimpleLinkVisual> newLinks = new List<ISimpleLinkVisual>();
            // The new range is the union of the needed window and the cached range, so the cache
            // only grows. For example, cached 0..9 and needed 5..16 rebuilds 0..16: 0..9 are
            // reused and 10..16 are created.
            visibilityStart = Math.Min(visibilityStart, leavesStart);
            visibilityEnd = Math.Max(visibilityEnd, leavesEnd);
            for (int i = visibilityStart; i <= visibilityEnd; i++)
            {
                // Indices inside the cached range are looked up in the cached lists by their out
                // link, since children shown elsewhere have no cached entry.
                if (leavesStart <= i && i <= leavesEnd)
                {
                    //reuse the existing leaf
                    int cached = info.links.FindIndex(l => Equals(l.getElement(), interNode.getOutLinks()[i]));
                    // An index inside the cached range that has no cached link, because its target
                    // was skipped as a duplicate, stays empty. It is not retried.
                    if (cached >= 0)
                    {
                        newLeaves.Add(info.leaves[cached]);
                        newLinks.Add(info.links[cached]);
                    }
                }
                else
                {
                    ILinkModel outLink = interNode.getOutLinks()[i];
                    // A target already shown elsewhere in the chart gets no second leaf, so the
                    // new lists can be shorter than the index range.
                    if (visualedNodes == null || !visualedNodes.Contains(outLink.getTargetNode().getKey()))
                    {
                        SimpleNodeVisual leaf = new SimpleNodeVisual(outLink.getTargetNode(), outLink.getSourceNode().getKey(), _nodeRenderProvider);
                        leaf.PreviewMouseRightButtonDown += LeafNode_PreviewMouseRightButtonDown;
                        leaf.MouseLeftButtonUp += simp_MouseLeftButtonUp;
                        leaf.MouseLeftButtonDown += simp_MouseLeftButtonDown;
                        leaf.LinkClicked += simp_LinkClicked;
                        // Leaves get 14pt titles and 11pt subtitles and are wired to the same
                        // click, right-click and link handlers that clearNLStructure later
                        // removes.
                        leaf.AllowHilight = false;
                        this.bindRenderProvider(leaf, Control.FontFamilyProperty, LanguageProperty,
                            new KeyValuePair<DependencyProperty, string>(Control.FontSizeProperty, "Font14pt"),
                            new KeyValuePair<DependencyProperty, string>(BaseNodeVisual.SubTitleFontSizeProperty, "Font11pt"));
                        // Recording the key keeps later intermediates and leaves from showing this
                        // target again.
                        if (visualedNodes != null)
                        {
                            visualedNodes.Add(outLink.getTargetNode().getKey());
                        }

                        BaseLinkVisual link = new BaseLinkVisual(outLink, outLink.getSourceNode().getKey(), inter, leaf);
                        newLeaves.Add(leaf);
                        newLinks.Add(link);

                        BaseVisualModel leafModel = BaseChartVisualModel.getVisualModel(leaf.getElement(), vm.leafNodesModels, vm.defaultNodeModel);
                        leaf.applyProperties(leafModel);
                        if (RenderProvider != null)
                        {
                            leaf.updateColors(RenderProvider.ColorManager);
                        }
                        BaseVisualModel linkModel = BaseChartVisualModel.getVisualModel(link.getElement(), vm.levelTwoLinksModels, vm.defaultLinkModel);
                        link.applyProperties(linkModel);
                        if (RenderProvider != null)
                        {
                            link.updateColors(RenderProvider.ColorManager);
                        }

                        //new leaves stay hidden until the layout places them
                        leaf.Hidden = true;
                        link.Hidden = true;
                        leaf.Measure(_lastSize);
                    }
                }
            }
            // Replaces the cache in order, so leaves[i] and links[i] stay paired and indexOffset
            // marks the child index where the window begins.
            info.leaves = newLeaves;
            info.links = newLinks;
            info.indexOffset = visibilityStart;
            return true;
        }

        /// <summary>
        /// Copies any cached leaves and links not yet in levels 4 and 3 into those levels and the
        /// panel, then lets the layout decide whether a resize is needed. Nothing happens while
        /// level 4 is empty.
        /// </summary>
        protected override void synchAllChildren(bool relayout)
        {
            List<ISimpleNodeLinkElementVisual> indirectLinks = _nodeLinkVisuals[1];
            List<ISimpleNodeLinkElementVisual> indirectNodes = _nodeLinkVisuals[2];
            List<ISimpleNodeLinkElementVisual> directLinks = _nodeLinkVisuals[3];
            List<ISimpleNodeLinkElementVisual> directNodes = _nodeLinkVisuals[4];
            if (directNodes.Count==0)
            {
                return;
            }

            //add elements to panel
            OverFlowChartVisual.OptimizationInfo info;
            foreach (ISimpleNodeLinkElementVisual visual in indirectNodes)
            {
                if (_interInfo.TryGetValue(visual.getKey(), out info))
                {
                    foreach (ISimpleNodeVisual leafVisual in info.leaves)
                    {
                        // Contains checks by reference, so visuals already shown are not added
                        // twice to a level or to the panel.
                        if (!directNodes.Contains(leafVisual))
                        {
                            directNodes.Add(leafVisual);
                            Children.Add(leafVisual.getVisual());
                        }
                    }
                    foreach (ISimpleLinkVisual linkVisual in info.links)
                    {
                        if (!directLinks.Contains(linkVisual))
                        {
                            directLinks.Add(linkVisual);
                            Children.Add(linkVisual.getVisual());
                            // New leaf links get the leaf-link z-index so they draw below the
                            // nodes. Leaves added here get no explicit z-index.
                            Panel.SetZIndex(linkVisual.getVisual(), LastLink_Z);
                        }
                    }
                }
            }
    
            // The layout is always asked to update leaves. A resize runs if it reports a need or
            // the caller forced one.
            bool needLayout = layout.updateLeaves(_nodeLinkVisuals, _lastSize);
            if (relayout || needLayout)
            {
                layout.resizeElements(_nodeLinkVisuals, moreVisuals, premoreVisuals, _lastSize);
                updateLastLinkVisibility();
            }
        }

        /// <summary>
        /// Despite the name, this only remeasures each intermediate-to-leaf link at the last known
        /// size. Level 3 is expected to hold only BaseLinkVisual, since the as-cast result is used
        /// without a null check.
        /// </summary>
        protected override void updateLastLinkVisibility()
        {
            List<ISimpleNodeLinkElementVisual> directLinks = _nodeLinkVisuals[3];
            //remeasure links
            foreach (ISimpleNodeLinkElementVisual visual in directLinks)
            {
                BaseLinkVisual link = visual as BaseLinkVisual;
                link.getVisual().Measure(_lastSize);
            }
        }

        /// <summary>
        /// Releases everything the chart attached: base resources, the scroll-done subscription
        /// from updateNLLayoutStrategy, the chart right-click handler, and all node handlers and
        /// bindings through clearNLStructure.
        /// </summary>
        public override void cleanUp()
        {
            base.cleanUp();
            if (layout != null && layout.IsScrollingLayout)
            {
                ((IScrollingLayout)layout).OnScrollAnimationDone -= _scrollAnimDoneHandler;
            }
            this.PreviewMouseRightButtonDown -= new System.Windows.Input.MouseButtonEventHandler(PearlChartVisual_PreviewMouseRightButtonDown);
            clearNLStructure();
        }
    }
}
