/*
 * Lays out a node-link chart around a center node: intermediate nodes, each intermediate's leaf
 * children, and per-parent "more"/"premore" marker nodes, then attaches each link to its node
 * positions. layoutElements builds placement records keyed by node key, then per-parent size
 * totals and the layout midpoint. Derived classes fill in the coordinates through
 * computeLeafPositions, createIntermediate and createLeaf. placeNodes, placeLeaves and placeLinks
 * then copy those records onto the visuals. scrollChildren shifts one parent's leaves by
 * recomputing positions, optionally animates the move, re-places leaves and that parent's links,
 * and raises OnScrollAnimationDone. The placement dictionaries, midpoint and layout size are
 * shared across all these calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NodeLinkChart.Model;
using NodeLinkChart.Model.PearlChart;
using NodeLinkChart.Visual;

namespace NodeLinkChart.Layout.PearlChart {
    public abstract class BaseNodeLeafLayoutStrategy : INodeLinkLayoutStrategy, IScrollingLayout {
        public NLElementDataProvider NodeDataProvider {
            get;
            private set;
        }

        /// <summary>
        /// Sets the defaults: no position-hint column, the default leaf spacing, links ending on
        /// node edges, page scrolling, a sliding join point and a corner radius of 7.
        /// </summary>
        public BaseNodeLeafLayoutStrategy( NLElementDataProvider dataProvider ) {
            NodeDataProvider = dataProvider;
            IntermediateNodePositionHintColumn = null;
            LeafMinSpacing = DEFAULT_SPACING;
            LinkToNodeEdges = true;
            ScrollByPage = true;
            SlidingLinkJoinPoint = true;
            NodeCornerRadius = 7;
        }

        /// <summary>
        /// Always true, so callers treat every derived strategy as supporting scrollChildren.
        /// </summary>
        public bool IsScrollingLayout {
            get { return true; }
        }

        public abstract LayoutStrategies LayoutStrategy { get; }

        protected const double DEFAULT_SPACING = 3.0;

        /// <summary>
        /// Half of the last arrange width, set by computeSizeInvariants. placeCenterNode centers
        /// the center node on this point and midpointY.
        /// </summary>
        protected double midpointX {
            get;
            private set;
        }

        protected double midpointY {
            get;
            private set;
        }

        /// <summary>
        /// Gap added between neighboring leaves of one parent when computeSizeInvariants sums their
        /// extents.
        /// </summary>
        protected double LeafMinSpacing {
            get;
            private set;
        }

        public bool LinkToNodeEdges {
            get;
            set;
        }

        /// <summary>
        /// When true and LinkToNodeEdges is set, placeLinks slides a link's end along the target's
        /// edge according to where the target sits in the layout. Otherwise the end stays at the
        /// edge's middle.
        /// </summary>
        public bool SlidingLinkJoinPoint {
            get;
            set;
        }

        /// <summary>
        /// Inset from a corner used by the sliding join point when the join falls near either end
        /// of an edge.
        /// </summary>
        public double NodeCornerRadius {
            get;
            set;
        }

        /// <summary>
        /// Computed bounds of one node in layout coordinates, plus the side it was given and
        /// whether it should be shown. placeNodes and placeLeaves copy leftX/topY and hidden onto
        /// the node visual.
        /// </summary>
        protected class BasePlacementInfo {
            public ISimpleNodeVisual node;
            public int order;
            public OutCodes side;
            public double leftX, topY, rightX, bottomY;
            public bool hidden;
            
            /// <summary>
            /// Derived from the stored edges; for example, leftX 10 and rightX 60 give a width of
            /// 50.
            /// </summary>
            public double Width {
                get { return rightX - leftX; }
            }
            
            public double Height {
                get { return bottomY - topY; }
            }
            
            public BasePlacementInfo( ISimpleNodeVisual node ) {
                this.node = node;
            }
        }

        /// <summary>
        /// Placement for an intermediate node. computeSizeInvariants refills the totals and maxima,
        /// and children keeps the parent's leaves in the order they were added.
        /// </summary>
        protected class BaseIntermediatePlacementInfo : BasePlacementInfo {
            public double totalHorizLength, totalVertLength, maxChildWidth, maxChildHeight;
            public int childCount {
                get { return children.Count; }
            }
            
            public List<BaseLeafPlacementInfo> children = new List<BaseLeafPlacementInfo>();
            /// <summary>
            /// Filled from the hint column in computeStructureInvariants; stays None when there is
            /// no hint or the value cannot be read.
            /// </summary>
            public OutCodes sideHint = OutCodes.None;
            /// <summary>
            /// First and last child indexes of the visible page, set by the derived layout.
            /// scrollChildren treats null as 0.
            /// </summary>
            public int? pageStartIndex = null, pageEndIndex = null;
            
            public BaseIntermediatePlacementInfo( ISimpleNodeVisual node )
                : base( node ) { }
        }

        protected class BaseLeafPlacementInfo : BasePlacementInfo {
            /// <summary>
            /// Starts at -1 and is set by the derived layout. placeLeaves and placeLinks treat
            /// values of 0 or less on more/premore markers as the marker's resting state: no arrow,
            /// link shown if not hidden.
            /// </summary>
            public int placementIndex = -1;

            public BaseLeafPlacementInfo( ISimpleNodeVisual node )
                : base( node ) { }
        }

        /// <summary>
        /// Keyed by intermediate node key. Every leaf's parent key must be present here, or the
        /// indexer in computeStructureInvariants and updateLeaves throws.
        /// </summary>
        protected Dictionary<string, BaseIntermediatePlacementInfo> interPos = new Dictionary<string, BaseIntermediatePlacementInfo>();
        protected Dictionary<string, BaseLeafPlacementInfo> leafPos = new Dictionary<string, BaseLeafPlacementInfo>();
        /// <summary>
        /// More and premore placements are keyed by the key of the dictionary passed in.
        /// animateToNewPositions and placeLinks look them up by the parent or source node key.
        /// </summary>
        protected Dictionary<string, BaseLeafPlacementInfo> morePos = new Dictionary<string, BaseLeafPlacementInfo>();
        protected Dictionary<string, BaseLeafPlacementInfo> premorePos = new Dictionary<string, BaseLeafPlacementInfo>();
        protected int totalLeafCount = 0;
        /// <summary>
        /// Counts intermediates with no leaf. Each intermediate adds one, and its first leaf
        /// subtracts one.
        /// </summary>
        protected int childlessIntermediateCount = 0;
        /// <summary>
        /// True only when a hint column and data provider exist and no intermediate that has an
        /// element lacked a usable hint.
        /// </summary>
        protected bool haveHints = false;
        private Size _layoutSize = new Size( 0.0, 0.0 );
        /// <summary>
        /// Rebuilt on every placement pass with each node whose placement is hidden, and cleared
        /// before each pass so entries do not pile up.
        /// </summary>
        private List<ISimpleNodeVisual> hiddenChildren = new List<ISimpleNodeVisual>( );

        public List<ISimpleNodeVisual> HiddenNodes {
            get { return hiddenChildren; }
        }

        public string IntermediateNodePositionHintColumn {
            get;
            set;
        }

        /// <summary>
        /// Keeps the placement records and only refreshes the midpoint, layout size and per-parent
        /// totals for a new arrange size.
        /// </summary>
        public virtual void resizeElements( List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string,ISimpleNodeVisual> premoreVisuals, Size arrangeSize ) {
            computeSizeInvariants( visuals, arrangeSize );
        }

        /// <summary>
        /// An empty or null visuals list returns early and leaves the previous placement state
        /// untouched. Otherwise structure is rebuilt before sizes, because the size pass walks the
        /// new interPos records.
        /// </summary>
        public virtual void layoutElements( List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisual, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize ) {
            if ( visuals == null || visuals.Count == 0 ) {
                return;
            }

            computeStructureInvariants( visuals, moreVisual, premoreVisuals );
            computeSizeInvariants( visuals, arrangeSize );
        }

        /// <summary>
        /// Only a BasePearlStrategyModel changes anything, and only the sliding-join setting. Any
        /// other model type is ignored.
        /// </summary>
        public virtual void applyStrategyModel( ILayoutStrategyModel strategyModel ) {
            BasePearlStrategyModel model = strategyModel as BasePearlStrategyModel;
            if ( model != null ) {
                SlidingLinkJoinPoint = model.SlidingLinkJoinPoint;
            }
        }

        
        protected abstract void computeLeafPositions( List<ISimpleNodeLinkElementVisual> leaves, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, bool isScrolling, string scrollingParent, ScrollDirection scrollTo );
        protected abstract BaseIntermediatePlacementInfo createIntermediate( ISimpleNodeVisual node );
        protected abstract BaseLeafPlacementInfo createLeaf( ISimpleNodeVisual node );

        public event EventHandler<ScrollAnimationDoneEventArgs> OnScrollAnimationDone;

        public bool ScrollByPage {
            get;
            set;
        }

        /// <summary>
        /// Scrolls the leaves of one parent. Without page scrolling, a single computeLeafPositions
        /// call gives the new positions; leaves and that parent's links are placed at once, or
        /// after the animation ends. With page scrolling, the target index lies just outside the
        /// current page. For example, a page showing children 4..7 targets 3 when scrolling back
        /// and 8 when scrolling forward. scrollIteration then steps until that child is reached.
        /// </summary>
        public void scrollChildren( string parentKey, List<List<ISimpleNodeLinkElementVisual>> visuals, ScrollDirection scrollTo, double animationMS, Dictionary<string,ISimpleNodeVisual> moreVisuals, Dictionary<string,ISimpleNodeVisual> premoreVisuals ) {
            if ( !ScrollByPage ) {
                computeLeafPositions( visuals[4], moreVisuals, premoreVisuals, true, parentKey, scrollTo );
                if ( animationMS > 0.0 ) {
                    animateToNewPositions( visuals, moreVisuals, premoreVisuals, parentKey, scrollTo, animationMS, delegate( ) {
                        // Runs once the animation completes, so final positions replace the
                        // animated values and the event fires only after the motion ends.
                        HiddenNodes.Clear();
                        placeLeaves();
                        placeLinks( visuals[3], parentKey, _layoutSize );
                        if ( OnScrollAnimationDone != null ) {
                            OnScrollAnimationDone( this, new ScrollAnimationDoneEventArgs( parentKey ) );
                        }
                    } );
                }
                else {
                    HiddenNodes.Clear();
                    placeLeaves();
                    placeLinks( visuals[3], parentKey, _layoutSize );
                    if ( OnScrollAnimationDone != null ) {
                        OnScrollAnimationDone( this, new ScrollAnimationDoneEventArgs( parentKey ) );
                    }
                }
                return;
            }

            BaseIntermediatePlacementInfo inter;
            // An unknown parent key does nothing and raises no event.
            if ( !interPos.TryGetValue( parentKey, out inter ) ) {
                return;
            }

            int currentStart, desired;
            currentStart = inter.pageStartIndex ?? 0;
            if ( scrollTo == ScrollDirection.ScrollTowardsBeginning ) {
                desired = currentStart - 1;
            }
            else {
                desired = (inter.pageEndIndex ?? 0) + 1;
            }

            scrollIteration( inter, currentStart, desired, parentKey, visuals, scrollTo, animationMS, moreVisuals, premoreVisuals );
        }

        /// <summary>
        /// Performs one recompute step and decides whether another is needed. It stops when the
        /// page start did not move or is null; when scrolling back, it stops once the start is 0,
        /// the end equals the target, or the end passed it; when scrolling forward, it stops once
        /// the end is the last child, the start equals the target, or the start passed it. On an
        /// overshoot, one opposite-direction recompute is made first. With animation, the next step
        /// starts from the completion callback, so steps play one after another. Without animation,
        /// steps recurse at once, and placement happens only on the last one.
        /// </summary>
        private bool scrollIteration( BaseIntermediatePlacementInfo inter, int currentStart, int desired, string parentKey, List<List<ISimpleNodeLinkElementVisual>> visuals, ScrollDirection scrollTo, double animationMS, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals ) {
            bool tryMore = true;
            computeLeafPositions( visuals[4], moreVisuals, premoreVisuals, true, parentKey, scrollTo );
            if ( currentStart == inter.pageStartIndex || inter.pageStartIndex == null ) {
                tryMore = false;
            }
            else {
                if ( scrollTo == ScrollDirection.ScrollTowardsBeginning ) {
                    if ( inter.pageStartIndex == 0 ) {
                        tryMore = false;
                    }
                    else if ( inter.pageEndIndex == desired ) {
                        tryMore = false;
                    }
                    else if ( inter.pageEndIndex < desired ) {
                        // we've missed the call. back up till the a call is made
                        computeLeafPositions( visuals[4], moreVisuals, premoreVisuals, true, parentKey, ScrollDirection.ScrollTowardsEnd );
                        tryMore = false;
                    }
                }
                else {
                    if ( inter.pageEndIndex == inter.childCount - 1 ) {
                        tryMore = false;
                    }
                    else if ( inter.pageStartIndex == desired ) {
                        tryMore = false;
                    }
                    else if ( inter.pageStartIndex > desired ) {
                        // we've missed the call. back up till the a call is made
                        computeLeafPositions( visuals[4], moreVisuals, premoreVisuals, true, parentKey, ScrollDirection.ScrollTowardsBeginning );
                        tryMore = false;
                    }
                }

                // Remember where this step left the page so the next step can tell whether it
                // moved.
                currentStart = inter.pageStartIndex ?? 0;
            }

            if ( animationMS > 0.0 ) {
                animateToNewPositions( visuals, moreVisuals, premoreVisuals, parentKey, scrollTo, animationMS, delegate( ) {
                    HiddenNodes.Clear();
                    this.placeLeaves();
                    this.placeLinks( visuals[3], parentKey, _layoutSize );
                    // Placement is done after every animated step so that the next step animates
                    // from where the visuals actually are.
                    if ( tryMore ) {
                        scrollIteration( inter, currentStart, desired, parentKey, visuals, scrollTo, animationMS, moreVisuals, premoreVisuals );
                    }
                    else if (OnScrollAnimationDone != null) {
                        OnScrollAnimationDone( this, new ScrollAnimationDoneEventArgs( parentKey ) );
                    }
                } );
            }
            else {
                if ( tryMore ) {
                    scrollIteration( inter, currentStart, desired, parentKey, visuals, scrollTo, animationMS, moreVisuals, premoreVisuals );
                }
                else {
                    HiddenNodes.Clear();
                    placeLeaves();
                    placeLinks( visuals[3], parentKey, _layoutSize );
                    if ( OnScrollAnimationDone != null ) {
                        OnScrollAnimationDone( this, new ScrollAnimationDoneEventArgs( parentKey ) );
                    }
                }
            }
           
            return tryMore;
        }

        /// <summary>
        /// Rebuilds all placement records from scratch. visuals[2] holds the intermediate nodes and
        /// visuals[4] the leaves. Each intermediate gets its list index as order and an optional
        /// side hint. Each leaf is appended to its parent's children. More and premore markers are
        /// created hidden until the derived layout places them.
        /// </summary>
        private void computeStructureInvariants( List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals ) {
            List<ISimpleNodeLinkElementVisual> interiors = visuals[2];
            List<ISimpleNodeLinkElementVisual> leaves = visuals[4];

            interPos.Clear();
            leafPos.Clear();
            morePos.Clear();
            premorePos.Clear();
            childlessIntermediateCount = 0;

            // Reused as the ref target for every hint read.
            string hintVal = "";
            haveHints = IntermediateNodePositionHintColumn != null && NodeDataProvider != null;

            for ( int i = 0; i < interiors.Count; ++i ) {
                ISimpleNodeLinkElementVisual interior = interiors[i];
                BaseIntermediatePlacementInfo interPI = createIntermediate( (ISimpleNodeVisual)interior );
                interPos[interior.getKey()] = interPI;
                ++childlessIntermediateCount;

                if ( IntermediateNodePositionHintColumn != null && NodeDataProvider != null && interior.getElement() != null ) {
                    if ( NodeDataProvider.GetDataValue( interior.getElement(), IntermediateNodePositionHintColumn, ref hintVal ) ) {
                        interPI.sideHint = OutCodesHelper.convertHint( hintVal );
                    }

                    // A single intermediate without a usable hint turns hint-based placement off
                    // for the whole chart.
                    if ( interPI.sideHint == OutCodes.None ) {
                        haveHints = false;
                    }
                }

                interPI.order = i;
            }

            foreach ( ISimpleNodeLinkElementVisual leaf in leaves ) {
                BaseIntermediatePlacementInfo parentPI = interPos[leaf.getParentNodeKey()];
                // The first leaf of a parent takes that parent out of the childless count.
                if ( parentPI.childCount == 0 ) {
                    --childlessIntermediateCount;
                }

                BaseLeafPlacementInfo leafPI = createLeaf( (ISimpleNodeVisual) leaf );
                leafPos[leaf.getKey()] = leafPI;
                leafPI.order = parentPI.childCount - 1;

                parentPI.children.Add( leafPI );
            }

            if ( moreVisuals != null ) {
                foreach ( KeyValuePair<string, ISimpleNodeVisual> kv in moreVisuals ) {
                    BaseLeafPlacementInfo morePI = createLeaf( kv.Value );
                    morePos[kv.Key] = morePI;
                    morePI.hidden = true;
                }
            }

            if ( premoreVisuals != null ) {
                foreach ( KeyValuePair<string, ISimpleNodeVisual> kv in premoreVisuals ) {
                    BaseLeafPlacementInfo premorePI = createLeaf( kv.Value );
                    premorePos[kv.Key] = premorePI;
                    premorePI.hidden = true;
                }
            }
        }

        /// <summary>
        /// Adds placement records only for leaves not yet in leafPos. They start hidden and are
        /// appended after the parent's existing children. Existing records keep their positions.
        /// Sizes are then recomputed, and the result comes from updateLeavesOverride, which by
        /// default reports false.
        /// </summary>
        public bool updateLeaves( List<List<ISimpleNodeLinkElementVisual>> visuals, Size arrangeSize ) {
            List<ISimpleNodeLinkElementVisual> leaves = visuals[4];
            List<BaseLeafPlacementInfo> newLeaves = new List<BaseLeafPlacementInfo>();
            foreach ( ISimpleNodeLinkElementVisual leaf in leaves ) {
                if ( !leafPos.ContainsKey( leaf.getKey() ) ) {
                    BaseIntermediatePlacementInfo parentPI = interPos[leaf.getParentNodeKey()];
                    BaseLeafPlacementInfo leafPI = createLeaf((ISimpleNodeVisual) leaf );
                    leafPI.hidden = true;
                    leafPos[leaf.getKey()] = leafPI;
                    leafPI.order = parentPI.childCount - 1;

                    parentPI.children.Add( leafPI );
                    newLeaves.Add( leafPI );
                }
            }

            computeSizeInvariants( visuals, arrangeSize );
            return updateLeavesOverride( newLeaves, arrangeSize );
        }

        /// <summary>
        /// Hook for derived layouts to place the newly added leaves; the base version does nothing
        /// and returns false.
        /// </summary>
        protected virtual bool updateLeavesOverride( List<BaseLeafPlacementInfo> newLeaves, Size arrangeSize ) {
            return false;
        }

        /// <summary>
        /// Stores the arrange size and midpoint, then refreshes every parent's totals. Each total
        /// is the sum of its children's widths (or heights) plus one spacing per gap. For example,
        /// three leaves 40, 50 and 60 wide with spacing 3 give 2*3 + 150 = 156. The maxima track
        /// the widest and tallest child.
        /// </summary>
        private void computeSizeInvariants( List<List<ISimpleNodeLinkElementVisual>> visuals, Size arrangeSize ) {
            _layoutSize = arrangeSize;
            midpointX = arrangeSize.Width / 2.0;
            midpointY = (arrangeSize.Height / 2.0);

            List<ISimpleNodeLinkElementVisual> interior = visuals[2];
            List<ISimpleNodeLinkElementVisual> leaves = visuals[4];
            
            foreach ( BaseIntermediatePlacementInfo par in interPos.Values ) {
                par.totalHorizLength = (par.childCount - 1) * LeafMinSpacing;
                par.totalVertLength = par.totalHorizLength;
                par.maxChildWidth = 0.0;
                par.maxChildHeight = 0.0;
            }

            foreach ( ISimpleNodeLinkElementVisual child in leaves ) {
                // Leaves whose parent has no placement record are skipped rather than failing.
                if ( interPos.ContainsKey( child.getParentNodeKey() ) ) {
                    BaseIntermediatePlacementInfo par = interPos[child.getParentNodeKey()];
                    par.totalHorizLength += ((ISimpleNodeVisual)child).getNodeSize().Width;
                    par.totalVertLength += ((ISimpleNodeVisual)child).getNodeSize().Height;
                    par.maxChildWidth = Math.Max( par.maxChildWidth, ((ISimpleNodeVisual)child).getNodeSize().Width );
                    par.maxChildHeight = Math.Max( par.maxChildHeight, ((ISimpleNodeVisual)child).getNodeSize().Height );
                }
            }
        }

        /// <summary>
        /// Places the center node, then the intermediates and leaves from their records, and
        /// rebuilds HiddenNodes along the way. Hidden nodes keep their old location.
        /// </summary>
        protected void placeNodes( ISimpleNodeVisual centerNode ) {
            HiddenNodes.Clear();
            placeCenterNode( centerNode );
            foreach ( BasePlacementInfo par in interPos.Values ) {
                ISimpleNodeVisual node = par.node;
                node.Hidden = par.hidden;
                if ( par.hidden ) {
                    HiddenNodes.Add( par.node );
                }
                else {
                    node.setLocation( par.leftX, par.topY );
                }
            }

            placeLeaves();
        }

        /// <summary>
        /// Copies leaf, more and premore records onto their visuals. Hidden ones go into
        /// HiddenNodes, and shown ones are moved to leftX/topY. Does not clear HiddenNodes itself,
        /// so callers clear it first.
        /// </summary>
        protected virtual void placeLeaves() {
            foreach ( BasePlacementInfo child in leafPos.Values ) {
                ISimpleNodeVisual node = child.node;
                node.Hidden = child.hidden;

                if ( child.hidden ) {
                    HiddenNodes.Add( child.node );
                }
                else {
                    node.setLocation( child.leftX, child.topY );
                }

                // Leaves are reset to full opacity whether shown or hidden, so a leaf faded out
                // during a scroll animation appears normally if shown later.
                node.getVisual().Opacity = 1.0;
            }

            foreach ( BaseLeafPlacementInfo child in morePos.Values ) {
                ISimpleNodeVisual node = child.node;
                node.Hidden = child.hidden;

                if ( child.hidden ) {
                    HiddenNodes.Add( child.node );
                }
                else {
                    node.setLocation( child.leftX, child.topY );
                    IMoreNodeVisual moreNode = node as IMoreNodeVisual;
                    if ( moreNode != null ) {
                        // A more marker with placement index 0 or less shows no direction arrow.
                        // Otherwise the derived class chooses the arrow from the marker's side and
                        // scroll direction.
                        if ( child.placementIndex <= 0 ) {
                            moreNode.PointTo = PointDirection.PointNowhere;
                        }
                        else {
                            moreNode.PointTo = computePointing( child.side, moreNode.ScrollTo );
                        }
                    }
                }
            }

            foreach ( BasePlacementInfo child in premorePos.Values ) {
                ISimpleNodeVisual node = child.node;
                node.Hidden = child.hidden;

                if ( child.hidden ) {
                    HiddenNodes.Add( child.node );
                }
                else {
                    node.setLocation( child.leftX, child.topY );
                    IMoreNodeVisual moreNode = node as IMoreNodeVisual;
                    if ( moreNode != null ) {
                        moreNode.PointTo = computePointing( child.side, moreNode.ScrollTo );
                    }
                }
            }

        }

        protected abstract PointDirection computePointing( OutCodes side, ScrollDirection scroll );
        
        /// <summary>
        /// Centers the node on the midpoint; for example, a 100x40 node in an 800x600 layout goes
        /// to (350, 280). A null node is ignored.
        /// </summary>
        private void placeCenterNode( ISimpleNodeVisual centerNode ) {
            if ( centerNode == null ) {
                return;
            }

            centerNode.setLocation( midpointX - centerNode.getNodeSize().Width / 2.0, midpointY - centerNode.getNodeSize().Height / 2.0 );
        }

        /// <summary>
        /// Only lists whose first element is not a node are treated as link lists, and every link
        /// in them is placed.
        /// </summary>
        protected void placeLinks( List<List<ISimpleNodeLinkElementVisual>> visuals, Size arrangeSize ) {
            foreach ( List<ISimpleNodeLinkElementVisual> list in visuals ) {
                if ( list != null && list.Count != 0 && !list[0].isNode() ) {
                    placeLinks( list, null, arrangeSize );
                }
            }
        }

        /// <summary>
        /// Positions links, or only those whose parent key matches parentKey when one is given. A
        /// link is hidden when its source is hidden or its target placement is hidden. A link whose
        /// target has a null key is a marker link; it is looked up in the more/premore records by
        /// its source key and shown only while that marker is not hidden and its placement index is
        /// 0 or less. The start is the source node's center. The end is the target's placement
        /// corner (or current location, when no record exists) plus an offset: on the facing edge
        /// when LinkToNodeEdges is set and a record exists, and at the node's center otherwise.
        /// </summary>
        private void placeLinks( List<ISimpleNodeLinkElementVisual> list,string parentKey, Size arrangeSize ) {
            foreach ( ISimpleNodeLinkElementVisual link in list ) {
                if ( parentKey != null && ! link.getParentNodeKey().Equals( parentKey ) ) {
                    continue;
                }

                ISimpleLinkVisual linkVisual = (ISimpleLinkVisual)link;

                bool hidden = false;
                BaseLeafPlacementInfo plInfo = null;
                if ( linkVisual.SourceNode.Hidden ) {
                    linkVisual.Hidden = true;
                    continue;
                }

                // A target key found in leafPos sets plInfo. If it is not found, plInfo stays null
                // and the link stays visible.
                if ( linkVisual.TargetNode.getKey() != null ) {
                    if ( leafPos.TryGetValue( linkVisual.TargetNode.getKey(), out plInfo ) ) {
                        hidden = plInfo.hidden;
                    }
                }
                else {
                    if (morePos.TryGetValue(linkVisual.SourceNode.getKey(),out plInfo) || premorePos.TryGetValue(linkVisual.SourceNode.getKey(),out plInfo)) {
                        if ( plInfo.placementIndex <= 0 && !plInfo.hidden) {
                            hidden = false;
                        }
                        else {
                            hidden = true;
                        }
                    }
                    else {
                        if ( linkVisual.TargetNode.Hidden ) {
                            hidden = true;
                        }
                        else {
                            hidden = false;
                        }
                    }
                }

                if ( hidden ) {
                    linkVisual.Hidden = true;
                    continue;
                }

                linkVisual.Hidden = false;

                double localX = 0.0, localY = 0.0;

                if ( plInfo != null && LinkToNodeEdges ) {
                    if ( SlidingLinkJoinPoint ) {
                        computeWeightedTargetEdgeLocalOffset( plInfo.node, plInfo.side, arrangeSize, NodeCornerRadius, out localX, out localY );
                    }
                    else {
                        computeTargetEdgeLocalOffset( plInfo.node, plInfo.side, out localX, out localY );
                    }
                }
                else {
                    localX = linkVisual.TargetNode.getNodeSize().Width / 2.0;
                    localY = linkVisual.TargetNode.getNodeSize().Height / 2.0;
                }

                // A false return from setStart or setEnd hides the link instead of drawing it at a
                // rejected point.
                if ( !linkVisual.setStart( linkVisual.SourceNode.getLocation().X + linkVisual.SourceNode.getNodeSize().Width / 2.0, linkVisual.SourceNode.getLocation().Y + linkVisual.SourceNode.getNodeSize().Height / 2.0 ) ) {
                    linkVisual.Hidden = true;
                    continue;
                }

                if ( plInfo == null ) {
                    if ( !linkVisual.setEnd( linkVisual.TargetNode.getLocation().X + localX, linkVisual.TargetNode.getLocation().Y + localY ) ) {
                        linkVisual.Hidden = true;
                    }
                }
                else if ( !linkVisual.setEnd( plInfo.leftX + localX, plInfo.topY + localY ) ) {
                    linkVisual.Hidden = true;
                }
            }
        }

        private delegate void OnAnimationDone( );

        /// <summary>
        /// Animates every leaf of the given parent, then that parent's more and premore markers,
        /// from where they are to their new records. Only the first horizontal animation created
        /// carries onDone, so the callback runs once per call. If every node returns early, no
        /// animation carries it and it does not run.
        /// </summary>
        private void animateToNewPositions( List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string,ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, string parentKey, ScrollDirection scrollTo, double animationMS, OnAnimationDone onDone ) {
            BaseLeafPlacementInfo mPos = null, premPos = null;
            morePos.TryGetValue( parentKey, out mPos );
            premorePos.TryGetValue( parentKey, out premPos );

            Duration span = new Duration( TimeSpan.FromMilliseconds( animationMS ) );
            // Used for fading out a disappearing node's link so the link vanishes well before the
            // node finishes moving.
            Duration quarterSpan = new Duration( TimeSpan.FromMilliseconds( animationMS / 4.0 ) );

            bool onlyOneCompletedHandler = false;

            // Shared through ref so each node's link search resumes after the previous match.
            int lastLinkIndex = 0;
            
            foreach ( BasePlacementInfo p in leafPos.Values ) {
                animateNode( p, parentKey, scrollTo, premPos, mPos, visuals, ref lastLinkIndex, span, onDone, ref onlyOneCompletedHandler, quarterSpan );
            }
            
            if ( morePos.ContainsKey( parentKey ) ) {
                BasePlacementInfo p = morePos[parentKey];
                animateNode( p, parentKey, scrollTo, premPos, mPos, visuals, ref lastLinkIndex, span, onDone, ref onlyOneCompletedHandler, quarterSpan );
            }
            
            if ( premorePos.ContainsKey( parentKey ) ) {
                BasePlacementInfo p = premorePos[parentKey];
                animateNode( p, parentKey, scrollTo, premPos, mPos, visuals, ref lastLinkIndex, span, onDone, ref onlyOneCompletedHandler, quarterSpan );
            }
        }

        /// <summary>
        /// Animates one node and the end of its incoming link. A node that becomes hidden slides
        /// toward the premore marker's position (right edge or top) while keeping its other
        /// coordinate, and fades out. A node that becomes shown starts from the more marker's
        /// position and fades in. Requires premPos or mPos to exist for those cases. Nodes of other
        /// parents, and nodes hidden both before and after, are skipped.
        /// </summary>
        private void animateNode( BasePlacementInfo p, string parentKey, ScrollDirection scrollTo, BaseLeafPlacementInfo premPos,BaseLeafPlacementInfo mPos, List<List<ISimpleNodeLinkElementVisual>> visuals, ref int lastLinkIndex, Duration span, OnAnimationDone onDone, ref bool onlyOneCompletedHandler, Duration quarterSpan ) {
            if ( p.node.getParentNodeKey() != parentKey ) {
                return;
            }

            if ( p.node.Hidden && p.hidden ) {
                return;
            }
            
            Point start, stop;
            if ( p.hidden ) {
                stop = new Point();
                if ( scrollTo == ScrollDirection.ScrollTowardsEnd ) {
                    if ( OutCodes.Bottom == p.side ||
                         OutCodes.None == p.side ) {
                        stop.X = premPos.rightX;
                        stop.Y = p.topY;
                    }
                    else {
                        stop.X = p.leftX;
                        stop.Y = premPos.topY;
                    }
                }
                else {
                    if ( OutCodes.Bottom == p.side ||
                         OutCodes.None == p.side ) {
                        stop.X = premPos.rightX;
                        stop.Y = p.topY;
                    }
                    else {
                        stop.X = p.leftX;
                        stop.Y = premPos.topY;
                    }
                }
            }
            else {
                stop = new Point( p.leftX, p.topY );
            }

            if ( p.node.Hidden ) {
                start = new Point();
                if ( scrollTo == ScrollDirection.ScrollTowardsEnd ) {
                    if ( OutCodes.Bottom == p.side ||
                         OutCodes.None == p.side ) {
                        start.X = mPos.leftX;
                        start.Y = p.topY;
                    }
                    else {
                        start.X = p.leftX;
                        start.Y = mPos.topY;
                    }
                }
                else {
                    if ( OutCodes.Bottom == p.side ||
                         OutCodes.None == p.side ) {
                        start.X = mPos.leftX;
                        start.Y = p.topY;
                    }
                    else {
                        start.X = p.leftX;
                        start.Y = mPos.bottomY;
                    }
                }
            }
            else {
                start = p.node.getLocation();
            }

            ISimpleLinkVisual link = null;
            // Round-robin search over the links in visuals[3], checking at most every link once;
            // for example, with 5 links and lastLinkIndex 0, it checks 1, 2, 3, 4, 0.
            for ( int i = 0; i < visuals[3].Count; ++i ) {
                lastLinkIndex = ( lastLinkIndex + 1 ) % visuals[3].Count;
                if ( ((ISimpleLinkVisual)visuals[3][lastLinkIndex]).TargetNode == p.node ) {
                    link = (ISimpleLinkVisual)visuals[3][lastLinkIndex];
                    break;
                }
            }

            DoubleAnimation da1 = new DoubleAnimation() {
                From = start.X,
                To = stop.X,
                Duration = span,
                FillBehavior = FillBehavior.Stop
            };
            if ( onDone != null && !onlyOneCompletedHandler ) {
                da1.Completed += delegate( object sender, EventArgs e ) { onDone( ); };
                onlyOneCompletedHandler = true;
            }

            // The final value is set first, and the animation uses FillBehavior.Stop, so the node
            // stays at stop once the animation is removed.
            Canvas.SetLeft( p.node.getVisual(), stop.X );
            p.node.getVisual().BeginAnimation( Canvas.LeftProperty, da1 );

            double localX, localY;
            if ( LinkToNodeEdges ) {
                computeTargetEdgeLocalOffset( p.node, p.side, out localX, out localY );
            }
            else {
                localX = p.node.getNodeSize().Width / 2.0;
                localY = p.node.getNodeSize().Height / 2.0;
            }

            if ( link != null ) {
                DoubleAnimation da2 = new DoubleAnimation() {
                    From = start.X + localX,
                    To = stop.X + localX,
                    Duration = span,
                    FillBehavior = FillBehavior.Stop
                };

                System.Windows.Shapes.Line line = ( (System.Windows.Shapes.Line)link.getVisual() );
                // The line end gets its final value before animating, in the same way as the node
                // position.
                line.X2 = da2.To ?? 0.0;
                link.getVisual().BeginAnimation( System.Windows.Shapes.Line.X2Property, da2 );
            }

            DoubleAnimation da3 = new DoubleAnimation() {
                From = start.Y,
                To = stop.Y,
                Duration = span,
                FillBehavior = FillBehavior.Stop
            };

            Canvas.SetTop( p.node.getVisual(), stop.Y );
            p.node.getVisual().BeginAnimation( Canvas.TopProperty, da3 );

            if ( link != null ) {
                DoubleAnimation da4 = new DoubleAnimation() {
                    From = start.Y + localY,
                    To = stop.Y + localY,
                    Duration = span,
                    FillBehavior = FillBehavior.Stop
                };

                System.Windows.Shapes.Line line = ( (System.Windows.Shapes.Line)link.getVisual() );
                line.Y2 = da4.To ?? 0.0;

                link.getVisual().BeginAnimation( System.Windows.Shapes.Line.Y2Property, da4 );
            }

            if ( p.hidden && !p.node.Hidden ) {
                DoubleAnimation da5 = new DoubleAnimation() {
                    From = p.node.getVisual().Opacity,
                    To = 0.0,
                    Duration = span,
                    FillBehavior = FillBehavior.Stop
                };
                
                p.node.getVisual().BeginAnimation( UIElement.OpacityProperty, da5 );
                if ( link != null ) {
                    DoubleAnimation da6 = new DoubleAnimation() {
                        From = link.getVisual().Opacity,
                        To = 0.0,
                        Duration = quarterSpan,
                        FillBehavior = FillBehavior.Stop
                    };

                    // After the quarter-length fade, the link is also made invisible.
                    da6.Completed += delegate( object sender, EventArgs e ) {
                        link.getVisual().Visibility = Visibility.Hidden;
                    };

                    link.getVisual().BeginAnimation( UIElement.OpacityProperty, da6 );
                }
            }
            else if ( ! p.hidden && p.node.Hidden ){
                DoubleAnimation da5 = new DoubleAnimation() {
                    From = 0.0,
                    To = 1.0,
                    Duration = span,
                    FillBehavior = FillBehavior.Stop
                };

                p.node.getVisual().BeginAnimation( UIElement.OpacityProperty, da5 );
                // Marked shown at the start of the fade-in so later placement logic treats it as
                // visible.
                p.node.Hidden = false;
            }
        }

        /// <summary>
        /// Returns the link join point relative to the node's corner: the weighting runs 0 to 1
        /// along the edge facing the link. Bottom and default use the top edge, Top uses the bottom
        /// edge, Right uses the left edge, and Left uses the right edge. Within 0.1 of either end,
        /// the point moves inward by the corner radius. For example, a 100-wide node with weighting
        /// 0.05 and radius 7 gives X = 5 + 7 = 12. With weighting 0.95, it gives 95 - 7 = 88.
        /// </summary>
        public static void computeWeightedTargetEdgeLocalOffset( ISimpleNodeVisual node, OutCodes side, double cornerRadius, double weighting, out double localOffsetX, out double localOffsetY ) {
            const double WeightingBreakPoint = 0.1;
            const double WeightingBreakPoint_compliment = 1.0 - WeightingBreakPoint;

            switch ( side ) {
            case OutCodes.Bottom:
                localOffsetX = node.getNodeSize().Width * weighting;
                localOffsetY = 0.0;

                if ( weighting < WeightingBreakPoint ) {
                    localOffsetX += cornerRadius;
                }
                else if ( weighting > WeightingBreakPoint_compliment ) {
                    localOffsetX -= cornerRadius;
                }

                break;
            case OutCodes.Top:
                localOffsetX = node.getNodeSize().Width * weighting;
                localOffsetY = node.getNodeSize().Height;
                if ( weighting < WeightingBreakPoint ) {
                    localOffsetX += cornerRadius;
                }
                else if ( weighting > WeightingBreakPoint_compliment ) {
                    localOffsetX -= cornerRadius;
                }
                break;

            case OutCodes.Right:
                localOffsetX = 0.0;
                localOffsetY = node.getNodeSize().Height * weighting;
                if ( weighting < WeightingBreakPoint ) {
                    localOffsetY += cornerRadius;
                }
                else if ( weighting > WeightingBreakPoint_compliment ) {
                    localOffsetY -= cornerRadius;
                }
                break;

            case OutCodes.Left:
                localOffsetX = node.getNodeSize().Width;
                localOffsetY = node.getNodeSize().Height * weighting;
                if ( weighting < WeightingBreakPoint ) {
                    localOffsetY += cornerRadius;
                }
                else if ( weighting > WeightingBreakPoint_compliment ) {
                    localOffsetY -= cornerRadius;
                }
                break;

            default:
                localOffsetX = node.getNodeSize().Width * weighting;
                localOffsetY = 0.0;
                if ( weighting < WeightingBreakPoint ) {
                    localOffsetX += cornerRadius;
                }
                else if ( weighting > WeightingBreakPoint_compliment ) {
                    localOffsetX -= cornerRadius;
                }
                break;
            }

        }

        /// <summary>
        /// Derives the weighting from the node center's position in the layout: one minus center Y
        /// over layout height for Left/Right, and one minus center X over layout width otherwise.
        /// For example, a node at X 100 and 100 wide in an 800-wide layout has center 150, so the
        /// weighting is 1 - 0.1875 = 0.8125.
        /// </summary>
        public static void computeWeightedTargetEdgeLocalOffset( ISimpleNodeVisual node, OutCodes side, Size layoutSize, double cornerRadius, out double localOffsetX, out double localOffsetY ) {
            double weighting;

            switch ( side ) {
            case OutCodes.Left:
            case OutCodes.Right:
                weighting = 1 - (node.getLocation().Y + node.getNodeSize().Height / 2.0) / layoutSize.Height;
                break;
            case OutCodes.Top:
            default:
                weighting = 1 - (node.getLocation().X + node.getNodeSize().Width / 2.0) / layoutSize.Width;
                break;
            }

            computeWeightedTargetEdgeLocalOffset( node, side, cornerRadius, weighting, out localOffsetX, out localOffsetY );
        }

        /// <summary>
        /// Fixed join point at the middle of the facing edge with no corner inset; for example, X =
        /// 50 on the top edge of a 100-wide node placed on the Bottom side.
        /// </summary>
        public static void computeTargetEdgeLocalOffset( ISimpleNodeVisual node, OutCodes side, out double localOffsetX, out double localOffsetY ) {
            computeWeightedTargetEdgeLocalOffset( node, side, 0.0, 0.5, out localOffsetX, out localOffsetY );
        }
    }
}
