/*
 * Manages overflow for intermediate nodes that have more child leaves than can be shown at once.
 * Each intermediate node key maps to an OptimizationInfo that records the out-link index range
 * currently visible and how many leaf visuals to build. updateOverflow recomputes that range from
 * the visible leaves, asks the subclass for more leaf visuals, may request more data from the
 * model, and refreshes the counts on the "more" nodes placed before and after the range. Hovering
 * over a leaf bounds rectangle or either "more" node fades that pair's buttons in. When a scroll
 * animation finishes, a short one-shot timer reruns the update for the scrolled parent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using CommonWPF;
using NodeLinkChart.Visual.PearlChart;
using NodeLinkChart.Model;
using NodeLinkChart.Layout;
using NodeLinkChart.Layout.PearlChart;

namespace NodeLinkChart.Visual {
    public abstract class OverFlowChartVisual : BaseChartVisual {
        /// <summary>
        /// Per-intermediate-node overflow state. The visible indexes are positions in the parent's
        /// out-link list and stay -1 until a visible leaf has been located.
        /// </summary>
        protected class OptimizationInfo {
            public IntermediateNodeVisual inter;
            public int visibleStartIndex;
            public int visibleEndIndex;
            public int indexOffset;
            /// <summary>
            /// Out-link count last seen for the node; updateOptimizationChildCounts only ever
            /// raises it.
            /// </summary>
            public int childCount;
            /// <summary>
            /// Number of leaf visuals to keep built for this node, held between MinLeavesPerSide
            /// and MaxLeavesPerSide by updateOptimizationVisibilities.
            /// </summary>
            public int childVisualCount;
            public List<ISimpleLinkVisual> links = new List<ISimpleLinkVisual>();
            public List<ISimpleNodeVisual> leaves = new List<ISimpleNodeVisual>();
        }

        #region Member Variables
        /// <summary>
        /// Upper limit on childVisualCount, however wide the visible range becomes.
        /// </summary>
        protected const int MaxLeavesPerSide = 40;
        protected const int MinLeavesPerSide = 4;

        /// <summary>
        /// Keyed by intermediate node key. buildOptimizations replaces it with a new dictionary
        /// instead of clearing it.
        /// </summary>
        protected Dictionary<string, OptimizationInfo> _interInfo = new Dictionary<string, OptimizationInfo>();

        /// <summary>
        /// "More" nodes keyed by parent key. In updateMoreNodeTooltip, entries here show the count
        /// after the visible range and premoreVisuals entries show the count before it.
        /// </summary>
        protected Dictionary<string, ISimpleNodeVisual> moreVisuals = new Dictionary<string, ISimpleNodeVisual>();
        protected Dictionary<string, ISimpleNodeVisual> premoreVisuals = new Dictionary<string, ISimpleNodeVisual>();
        /// <summary>
        /// Invisible hit rectangles keyed by parent key, used only for hover testing in
        /// updateMoreButtons.
        /// </summary>
        protected Dictionary<string, Rectangle> _leafBounds = new Dictionary<string, Rectangle>();
        protected EventHandler<ScrollAnimationDoneEventArgs> _scrollAnimDoneHandler;
        #endregion

        #region Constructors
        public OverFlowChartVisual(string name, LayoutTypes layout, IRenderContextProvider renderProvider, INodeRenderProvider nodeRenderProvider)
            : base(name, layout, renderProvider, nodeRenderProvider) {
             _scrollAnimDoneHandler = new EventHandler<ScrollAnimationDoneEventArgs>(OnScrollAnimationDone);
             MouseMove += new MouseEventHandler(updateMore_MouseMove);
         }
 
        void updateMore_MouseMove(object sender, MouseEventArgs args) {
            updateMoreButtons();
        }
 
        protected virtual void clearMoreNodes() {
            moreVisuals.Clear();
            premoreVisuals.Clear();
            _leafBounds.Clear();
        }

        /// <summary>
        /// Every key in _leafBounds must also be present in moreVisuals and premoreVisuals, since
        /// the indexers throw otherwise. Both nodes of a pair fade together, and the
        /// IsMoreButtonShowing check keeps a fade from restarting on every mouse move.
        /// </summary>
        void updateMoreButtons() {
            foreach (string parentKey in _leafBounds.Keys) {
                Rectangle rect = _leafBounds[parentKey];
                MoreNodeVisual premoreNode = (MoreNodeVisual)(object)moreVisuals[parentKey];
                MoreNodeVisual moreNode = (MoreNodeVisual)(object)premoreVisuals[parentKey];
                // The mouse position is taken relative to the rectangle, so testing it against a
                // rect at the origin with the same size is a hit test in the rectangle's own
                // coordinates.
                if (new Rect(0, 0, rect.Width, rect.Height).Contains(Mouse.GetPosition(rect)) || premoreNode.IsMouseOver || moreNode.IsMouseOver) {
                    if (!premoreNode.IsMoreButtonShowing()) {
                        premoreNode.fadeInButton();
                        moreNode.fadeInButton();
                    }
                } else {
                    if (premoreNode.IsMoreButtonShowing()) {
                        premoreNode.fadeOutButton();
                        moreNode.fadeOutButton();
                    }
                }
            }
        }

        /// <summary>
        /// Worked example: nleaves 20, iiend 9 and MoreDataCount 5 give 20 - 10 + 5 = 15 items
        /// after the range, while iistart 3 means 3 items lie before it. Hidden "more" nodes are
        /// skipped.
        /// </summary>
        private void updateMoreNodeTooltip(string parentKey, IntermediateNodeVisual inter, int nleaves, int iistart, int iiend) {
            int c = 0;
            NodeModel m = inter.getElement() as NodeModel;
            if (m != null) {
                c = m.MoreDataCount;
            }
 
            List<ISimpleNodeVisual> hidden = layout.HiddenNodes;
            if (!hidden.Contains(moreVisuals[parentKey])) {
                ((MoreNodeVisual)(object)moreVisuals[parentKey]).updateTooltip(nleaves - (iiend + 1) + c);
            }
            if (!hidden.Contains(premoreVisuals[parentKey])) {
                ((MoreNodeVisual)(object)premoreVisuals[parentKey]).updateTooltip(iistart);
            }
        }
        #endregion
        /// <summary>
        /// Reapplies colours and the tooltip label to every "more" node on both sides. Colours are
        /// updated only when a render provider exists.
        /// </summary>
        protected override void updateNLAppearance() {
            BaseChartVisualModel chartModel = VisualModel as BaseChartVisualModel;
            if (chartModel == null) {
                return;
            }
 
 
 
            foreach (var gb in moreVisuals.Values) {
                if (RenderProvider != null) {
                    ((MoreNodeVisual)gb).updateColors(RenderProvider.ColorManager);
                }
                ((MoreNodeVisual)gb).ToolTipLabel = chartModel.MoreTooltipLabel;
            }
 
            foreach (var gb in premoreVisuals.Values) {
                if (RenderProvider != null) {
                    ((MoreNodeVisual)gb).updateColors(RenderProvider.ColorManager);
                }
                ((MoreNodeVisual)gb).ToolTipLabel = chartModel.MoreTooltipLabel;
            }
        }
        /// <summary>
        /// Opacity 0 keeps the rectangle invisible while still letting it take part in the hit
        /// test. Calling this again for the same key replaces the earlier rectangle.
        /// </summary>
        protected void createLeafBoundsRectangle(INodeModel node) {
            Rectangle rect = new Rectangle();
             rect.Fill = new SolidColorBrush(Colors.HotPink);
             rect.Opacity = 0;
             _leafBounds[node.getKey()] = rect;
         }
 
        /// <summary>
        /// Reacts to data that has arrived. A node is reprocessed only when its out-link count has
        /// grown past the stored childCount, so equal or smaller counts change nothing.
        /// </summary>
        protected void updateOptimizationChildCounts() {
            foreach (KeyValuePair<string, OptimizationInfo> kvp in _interInfo) { 
                INodeLinkElement el = NLModel.getElement(kvp.Key, true);
                if (el == null || !el.isNode()) {
                    continue;
                }
 
                INodeModel node = el as INodeModel;
                if (node == null) { continue; }
                if (node.getOutLinks().Count <= kvp.Value.childCount) { continue; }
 
                kvp.Value.childCount = node.getOutLinks().Count;
                updateOptimizationAndTooltip(kvp.Key);
            }
        }
 
        /// <summary>
        /// The element must be an INodeModel. One entry is built for each distinct child of the
        /// element, and duplicate targets are skipped.
        /// </summary>
        protected void buildOptimizations(INodeLinkElement element) {
            Dictionary<string, OptimizationInfo> oldInfo = _interInfo;
            _interInfo = new Dictionary<string, OptimizationInfo>();
 
            foreach (ILinkModel link in ((INodeModel)element).getOutLinks()) {
                INodeModel child = link.getTargetNode();
                if (_interInfo.ContainsKey(child.getKey())) { continue; }
                OptimizationInfo info = new OptimizationInfo();
                info.childCount = child.getOutLinks().Count;
                OptimizationInfo oldInfo2 = null;
                // When a child already had an entry, its window size is carried over so that
                // rebuilding does not shrink it back to the minimum.
                if (oldInfo.TryGetValue(child.getKey(), out oldInfo2)) {
                    info.childVisualCount = oldInfo2.childVisualCount;
                }
                else {
                    info.childVisualCount = MinLeavesPerSide;
                }
                info.visibleStartIndex = -1;
                info.visibleEndIndex = -1;
                info.indexOffset = 0;
                _interInfo[child.getKey()] = info;
            }
         }

        #region Overflow support
        /// <summary>
        /// Tooltips are refreshed only after the visibilities and visual counts have been
        /// recomputed, because they read info's indexes. For a ZoneLayoutStrategy, the hover
        /// rectangles are then placed around each node's leaves with a 6-pixel margin.
        /// </summary>
        protected void updateOverflow(INodeLinkLayoutStrategy layoutStrat) {
            foreach (ISimpleNodeLinkElementVisual atom  in IntermediateNodes) {
                IntermediateNodeVisual inter = atom as IntermediateNodeVisual;
                if (inter != null) {
                    updateOptimizationVisibilities(inter);
                    BaseChartVisualModel model = VisualModel as BaseChartVisualModel;
                    if (model == null) {
                        // Without a BaseChartVisualModel, no data request is ever made on resize.
                        determineVisualsNeeded(inter, false);
                    } else {
                        determineVisualsNeeded(inter, model.SendMoreDataOnResize);
                    }
                }
 
                OptimizationInfo info = null;
                if (_interInfo.TryGetValue(atom.getKey(), out info)) {
                    updateMoreNodeTooltip(atom.getKey(), inter, info.childCount, info.visibleStartIndex, info.visibleEndIndex);
                }
            }
            if (layoutStrat is ZoneLayoutStrategy) {
                ((ZoneLayoutStrategy)layoutStrat).placeInterLeafBounds(_leafBounds, new Thickness(6));
            }
        }

        /// <summary>
        /// Finds the first and last non-hidden leaves of this parent, in LeafNodes order, and maps
        /// them to out-link indexes. If no leaf is visible, the previous indexes stay as they were.
        /// </summary>
        private void updateOptimizationVisibilities(IntermediateNodeVisual inter) {
            OptimizationInfo info;
            if (!_interInfo.TryGetValue(inter.getKey(), out info)) {
                return;
            }
            string oldestVisibleLeafKey = null;
            string newestVisibleLeafKey = null;
 
            foreach (ISimpleNodeLinkElementVisual leaf in LeafNodes) {
                if (!leaf.getParentNodeKey().Equals(inter.getKey())) {
                    continue;
                }
                if (leaf.Hidden) { continue; }                
                if (oldestVisibleLeafKey == null) {
                    oldestVisibleLeafKey = leaf.getKey();
                }
                newestVisibleLeafKey = leaf.getKey();
            }
 
            if (oldestVisibleLeafKey == null) {
                return;
            }
 
            INodeModel model = inter.getElement() as INodeModel;
            if (model == null) { return; }

            for (int i = 0; i < model.getOutLinks().Count; i++) {
                if (model.getOutLinks()[i].getTargetNode().getKey().Equals(oldestVisibleLeafKey)) {
                    info.visibleStartIndex = i;
                }
                if (model.getOutLinks()[i].getTargetNode().getKey().Equals(newestVisibleLeafKey)) {
                    info.visibleEndIndex = i;
                    // The search stops at the last visible leaf, because nothing beyond it can
                    // change the range.
                    break;
                }
            }
 
            // Sizes the window to twice the visible span plus a margin. For start 3 and end 9 this
            // gives (9 - 3 + 2) * 2 = 16, which is then clamped to the range 4 to 40.
            info.childVisualCount = Math.Min(MaxLeavesPerSide, (info.visibleEndIndex - info.visibleStartIndex + 2) * 2);
            if (info.childVisualCount < MinLeavesPerSide) {
                info.childVisualCount = MinLeavesPerSide;
            }
        }
 
        /// <summary>
        /// While the trailing "more" node is hidden and children remain past the visible end, the
        /// loop keeps adding leaf visuals, relaying out and re-measuring. It stops when
        /// updateLeafVisuals reports no change.
        /// </summary>
        private void determineVisualsNeeded(IntermediateNodeVisual inter, bool askForMoreData) {
            INodeModel model = inter.getElement() as INodeModel;
            if (model == null) { return; }
 
            OptimizationInfo info;
            if (!_interInfo.TryGetValue(inter.getKey(), out info)) {
                return;
            }
 
            bool fullyVised = true;
            ISimpleNodeVisual moreNode = null;
            if (moreVisuals.TryGetValue(model.getKey(), out moreNode)) {
                while (moreNode.Hidden && info.childCount > info.visibleEndIndex) {
                    fullyVised = false;
                    if (!updateLeafVisuals(inter, null)) {
                        break;
                    }
                    synchAllChildren(true);
                    updateOptimizationVisibilities(inter);
                }
            }
            // The single update with synchAllChildren(false) runs only when the loop above never
            // ran.
            if (fullyVised) {
                if (updateLeafVisuals(inter, null)) {
                    synchAllChildren(false);
                }
            }
 
            if (!askForMoreData) {
                return;
            }

            int requestSize = 0;
            int requestStart = -1;
 
            int moreCount = 0;
            bool moreRequested = false;
            NodeModel nodeModel = model as NodeModel;
            if (nodeModel != null) {
                moreCount = nodeModel.MoreDataCount;
                moreRequested = nodeModel.MoreDataRequested;
            }
 
            // A request is made only while the space left after the visible range is small
            // relative to the span. For example, start 0, end 9 and childCount 20 give 18 > 11, so
            // the request size is min(20, moreCount), starting at index 20.
            if (moreCount > 0 && (info.visibleEndIndex - info.visibleStartIndex) * 2 > (info.childCount - info.visibleEndIndex)) {
                requestSize = Math.Min((info.visibleEndIndex - info.visibleStartIndex + 1) * 2, moreCount);
                requestStart = info.childCount;
            }
            // MoreDataRequested blocks repeat requests until updateOptimizationAndTooltip clears
            // it.
            if (requestSize > 0 && !moreRequested) {
                requestMoreData(nodeModel, requestStart, requestSize);
            }
        }

        /// <summary>
        /// Finds the intermediate visual by key. Its MoreDataRequested flag is cleared first so
        /// that the call to determineVisualsNeeded may request data again.
        /// </summary>
        private void updateOptimizationAndTooltip(string parentKey) {
            IntermediateNodeVisual inter = null;
            foreach (ISimpleNodeLinkElementVisual atom in IntermediateNodes) {
                if (atom.getKey() == parentKey) {
                    inter = atom as IntermediateNodeVisual;
                    break;
                }
            }
 
            if (inter != null) {
                NodeModel model = inter.getElement() as NodeModel;
                if (model != null) {
                    model.MoreDataRequested = false;
                }
                updateOptimizationVisibilities(inter);
                determineVisualsNeeded(inter, true);
            }
 
            OptimizationInfo info;
            if (inter == null || !_interInfo.TryGetValue(parentKey, out info)) {
                return;
            }
            updateMoreNodeTooltip(parentKey, inter, info.childCount, info.visibleStartIndex, info.visibleEndIndex);
        }
        
        /// <summary>
        /// The tooltip refresh is deferred by 50 ms. If a timer is already pending, only the parent
        /// key is replaced, so the pending tick uses the latest key.
        /// </summary>
        protected virtual void OnScrollAnimationDone(object sender, ScrollAnimationDoneEventArgs e) {
            InAnimation = false;
            Children.Remove(_animationCoverRect);
            if (layout is ZoneLayoutStrategy) {
                ((ZoneLayoutStrategy)layout).placeInterLeafBounds(_leafBounds, new Thickness(6));
            }
            _tick_parentKey = e.ParentKey;
            if (_tickTimer == null) {
                _tickTimer = new DispatcherTimer();
                _tickTimer.Interval = TimeSpan.FromMilliseconds(50);
                _tickTimer.Tick += new EventHandler(updateTooltip_Tick);
                _tickTimer.Start();
            }
        }
        #endregion
        #region Timer stuff
        private string _tick_parentKey;
 
        private DispatcherTimer _tickTimer;
 
        /// <summary>
        /// The timer fires once: it is stopped, detached and set to null, so the next scroll
        /// animation creates a fresh one.
        /// </summary>
        private void updateTooltip_Tick(object sender, EventArgs args) {
            _tickTimer.Stop();
            _tickTimer.Tick -= new EventHandler(updateTooltip_Tick);
            _tickTimer = null;
            updateOptimizationAndTooltip(_tick_parentKey);
        }
        #endregion

        /// <summary>
        /// Releases the mouse handler and drops the references each OptimizationInfo holds to
        /// visuals, links and leaves.
        /// </summary>
        public override void cleanUp() {
            base.cleanUp();
 
            _scrollAnimDoneHandler -= new EventHandler<ScrollAnimationDoneEventArgs>(OnScrollAnimationDone);
            MouseMove -= new MouseEventHandler(updateMore_MouseMove);
            foreach (OptimizationInfo info in _interInfo.Values) {
                info.inter = null;
                info.links.Clear();
                info.leaves.Clear();
            } 
        }

        protected abstract List<ISimpleNodeLinkElementVisual> IntermediateNodes {
            get;
        }
        protected abstract List<ISimpleNodeLinkElementVisual> LeafNodes {
            get;
        }
        /// <summary>
        /// Called repeatedly by determineVisualsNeeded. It must return false once no more leaf
        /// visuals can be added, or the loop there would not end.
        /// </summary>
        protected abstract bool updateLeafVisuals(IntermediateNodeVisual inter, HashSet<string> visualedNodes);
        protected abstract void synchAllChildren(bool relayout);
        protected abstract void updateLastLinkVisibility();
    }
}
