/*
 * Lays out a node-link chart in a clockwise pattern: intermediate nodes are placed on an inner
 * rectangle, and their leaves are placed in groups along the perimeter of a larger outer
 * rectangle. Positions along that outer perimeter are a single coordinate that starts at the
 * top-left corner and increases clockwise through the top, right, bottom and left sides. Each
 * layout pass first computes per-branch proportions, then the rectangle sizes, then the branch
 * start positions, then the leaves group by group, and finally the intermediate positions. Placing
 * the leaves fills shared state that later branches read: occupied perimeter intervals and, for
 * each side, the nodes nearest its two corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NodeLinkChart.Model;
using NodeLinkChart.Visual;

namespace NodeLinkChart.Layout.PearlChart
{
    /// <summary>
    /// Places each branch's leaves as a contiguous run along the outer perimeter, starting near the
    /// branch's width hint. A run that does not fit is cut short and ends with a "more" node, and
    /// paging can put a "pre" node at its start.
    /// </summary>
    public class ClockwiseLayoutStrategy : BaseNodeLeafLayoutStrategy
    {
        /// <summary>
        /// Perimeter spans already taken by earlier leaf groups. A group's span is added when the
        /// next group starts, so computeBounds keeps later groups clear of it. The spans are reset
        /// to 0..peri at the start of every leaf pass.
        /// </summary>
        LayoutIntervals intervals = new LayoutIntervals(0,1);
        /// <summary>
        /// Indexed [side][end]. End 0 collects the leaves nearest the side's starting corner and
        /// end 1 collects those nearest its ending corner, so the Last node of each list is the
        /// current frontier at that corner.
        /// </summary>
        private LinkedList<LeafPosition>[][] cornerNodes;
        /// <summary>
        /// The Last node of each corner list, recorded when a leaf group starts. revertCornerNodes
        /// can then undo that group's additions when the group must be placed again from its first
        /// leaf.
        /// </summary>
        private LeafPosition[][] cornerNodeSnapshot;
        /// <summary>
        /// Start [0] and end [1] perimeter coordinates of each side, indexed Top=0, Right=1,
        /// Bottom=2, Left=3 to match the OutCodes casts used throughout.
        /// </summary>
        private double[][] cornerPeri;

        /// <summary>
        /// Size and offset of the outer rectangle that carries the leaves, and its perimeter
        /// length; recomputed on every pass by computeSizeInvariants.
        /// </summary>
        private double rectH;
        private double rectW;
        private double rectHOff;
        private double rectWOff;
        private double peri;
        /// <summary>
        /// Inner rectangle for intermediate nodes: 40% of the arrange size, centered by a 30%
        /// offset on each axis.
        /// </summary>
        private double innerRectH;
        private double innerRectW;
        private double innerRectHOff;
        private double innerRectWOff;
        private double innerPeri;

        /// <summary>
        /// Creates the 4x2 corner lists, snapshots and corner coordinates up front, so later passes
        /// only clear and refill them and never allocate them.
        /// </summary>
        public ClockwiseLayoutStrategy(NLElementDataProvider dataProvider)
            : base(dataProvider)
        {
            cornerNodes = new LinkedList<LeafPosition>[4][];
            cornerNodeSnapshot = new LeafPosition[4][];
            cornerPeri = new double[4][];
            for (int i = cornerNodes.Length - 1; i >= 0; --i)
            {
                cornerNodes[i] = new LinkedList<LeafPosition>[2];
                cornerNodeSnapshot[i] = new LeafPosition[2];
                cornerPeri[i] = new double[2];
                for (int j = cornerNodes[i].Length - 1; j >= 0; --j)
                {
                    cornerNodes[i][j] = new LinkedList<LeafPosition>();
                    cornerNodeSnapshot[i][j] = null;
                    cornerPeri[i][j] = 0;
                }
            }
        }

        #region IElementLayoutStrategy Members

        public override LayoutStrategies LayoutStrategy
        {
            get { return LayoutStrategies.Clockwise; }
        }

        /// <summary>
        /// Repeats the placement for a new size but skips computeStructureInvariants, so branch
        /// proportions and hints from the last layoutElements pass are reused. Returns early when
        /// there are no visuals or the first visual list is empty.
        /// </summary>
        public override void resizeElements(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize)
        {
            base.resizeElements(visuals, moreVisuals, premoreVisuals, arrangeSize);
            if (visuals == null || visuals.Count == 0)
                return;
            if (visuals[0] == null || visuals[0].Count == 0)
                return;

            // The order matters: the start positions and leaf placement read rectW, rectH and
            // peri, and the intermediate placement reads overallProp, which
            // computeIntermediateNodeStartPositions may overwrite.
            computeSizeInvariants(arrangeSize);
            computeIntermediateNodeStartPositions();
            computeLeafPositions(visuals[(int)ElementVisual.LeafNode], moreVisuals, premoreVisuals);
            computeInterPositions(visuals);

            //position root node
            placeNodes(((ISimpleNodeVisual)visuals[(int)ElementVisual.Node][0]));

            placeLinks(visuals, arrangeSize);
        }

        /// <summary>
        /// Full layout: it also rebuilds the per-branch proportions before running the same
        /// sequence of steps as resizeElements.
        /// </summary>
        public override void layoutElements(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize)
        {
            base.layoutElements(visuals, moreVisuals, premoreVisuals, arrangeSize);
            if (visuals == null || visuals.Count == 0)
                return;
            if (visuals[0] == null || visuals[0].Count == 0)
                return;

            // Must run before the size step, because it sets overallProp, maxWidth and
            // widthCenterHint, which the later steps scale by the perimeter.
            computeStructureInvariants(visuals, moreVisuals, premoreVisuals);
            computeSizeInvariants(arrangeSize);
            computeIntermediateNodeStartPositions();
            computeLeafPositions(visuals[(int)ElementVisual.LeafNode], moreVisuals, premoreVisuals);
            computeInterPositions(visuals);

            //position root node
            placeNodes(((ISimpleNodeVisual)visuals[(int)ElementVisual.Node][0]));

            placeLinks(visuals, arrangeSize);
        }

        /// <summary>
        /// Supplies this strategy's own placement types, so the base class collections interPos,
        /// leafPos, morePos and premorePos hold InterPosition and LeafPosition objects that the
        /// casts in this class depend on.
        /// </summary>
        protected override BaseIntermediatePlacementInfo createIntermediate(NodeLinkChart.Visual.ISimpleNodeVisual node)
        {
            return new InterPosition(node);
        }

        protected override BaseLeafPlacementInfo createLeaf(NodeLinkChart.Visual.ISimpleNodeVisual node)
        {
            return new LeafPosition(node);
        }        

        #endregion

        #region Node Placement
        private void computeStructureInvariants(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals)
        {
            computeIntermediateHints();
        }

        /// <summary>
        /// Computes each branch's share of the perimeter. With side hints, branches are first
        /// spread evenly along their hinted side. In every case, branches are ordered by side and
        /// then by order, and each one receives a running midpoint proportion.
        /// </summary>
        private void computeIntermediateHints()
        {
            if (haveHints)
            {
                // Groups the branches per hinted side, keyed by their order; a SortedList throws
                // when two branches on one side share the same order.
                Dictionary<OutCodes, SortedList<int, InterPosition>> outcodeToSidedPosition = new Dictionary<OutCodes, SortedList<int, InterPosition>>();
                Dictionary<OutCodes, int> outcodeToSideCount = new Dictionary<OutCodes, int>();
                Dictionary<OutCodes, int> outcodeToSideTotalWidth = new Dictionary<OutCodes, int>();

                //organize branches according to the side
                SortedList<int, InterPosition> temp;
                // Each branch on a side adds its childCount to that side's total, which becomes
                // the denominator of maxWidth below.
                foreach (InterPosition branch in this.interPos.Values)
                {
                    if (!outcodeToSidedPosition.TryGetValue(branch.sideHint, out temp))
                    {
                        temp = new SortedList<int, InterPosition>();
                        outcodeToSideCount[branch.sideHint] = 0;
                        outcodeToSideTotalWidth[branch.sideHint] = 0;
                        outcodeToSidedPosition[branch.sideHint] = temp;
                    }
                    temp.Add(branch.order, branch);
                    outcodeToSideCount[branch.sideHint] += 1;
                    outcodeToSideTotalWidth[branch.sideHint] += branch.childCount;
                }

                //set the percentages, spacing along the side
                //totalcountchildren over the sum of the total children along that side gives the maxwidth the branch is allowed to be
                foreach (KeyValuePair<OutCodes, SortedList<int, InterPosition>> outcodes in outcodeToSidedPosition)
                {
                    // Spaces n branches evenly and keeps them off the corners. For example, three
                    // branches get spacing 0.25 and sit at 0.25, 0.5 and 0.75 of the side.
                    double spacing = 1.0 / ((double)outcodes.Value.Count + 1);
                    double percent = spacing;
                    foreach (InterPosition branch in outcodes.Value.Values)
                    {
                        branch.percentAlongSide = percent;
                        percent += spacing;

                        // A side's branches share 30% of the perimeter in proportion to their
                        // children. For example, children counts of 2 and 6 give 0.3*2/8=0.075 and
                        // 0.3*6/8=0.225.
                        branch.maxWidth = 0.3 * ((double)branch.childCount / (double)outcodeToSideTotalWidth[outcodes.Key]);
                    }
                }
            }
            {
                // Runs whether or not hints exist: it sets optimalOverall and overallProp, and
                // sets width hints when there are no side hints.
                List<InterPosition> temp = new List<InterPosition>(interPos.Values.Count);
                foreach (InterPosition p in interPos.Values)
                {
                    temp.Add(p);
                }
                // Orders by side hint first, then by order within a side, so the cumulative
                // proportions below follow the clockwise side sequence.
                temp.Sort(delegate(InterPosition p1, InterPosition p2)
                {
                    if (p1.sideHint != p2.sideHint)
                        return (int)p1.sideHint - (int)p2.sideHint;
                    return p1.order - p2.order;
                });
                double totalProp = 0;
                double totalWidthProp = 0; 

                // Childless intermediates count as one slot, so they still receive room. For
                // example, 3 leaves plus one childless branch give four slots of 0.25 each.
                double eachChildArea = 1.0 / ((double)totalLeafCount + childlessIntermediateCount);
                double eachLeafWidth = 1.0 / ((double)totalLeafCount);

                foreach (InterPosition p in temp)
                {
                    bool hadNoChildren = false;
                    int pChildCount = p.childCount;
                    // Treats a childless branch as one child for its area only; its maxWidth stays
                    // 0 below when hints are absent.
                    if (pChildCount == 0)
                    {
                        hadNoChildren = true;
                        pChildCount = 1;
                    }

                    // The branch is centered in its slice of the cumulative area. With the 0.25
                    // slots above, a 2-child branch gets 0.25, a following childless branch gets
                    // 0.625, and a 1-child branch after that gets 0.875.
                    double pArea = ((double)pChildCount) * eachChildArea;
                    p.optimalOverall = totalProp + pArea / 2;
                    p.overallProp = totalProp + pArea / 2;
                    totalProp += pArea;

                    // Without hints, width is a share of all leaves and the center is the running
                    // midpoint of those widths. With hints, computeIntermediateNodeStartPositions
                    // sets widthCenterHint later.
                    if (!haveHints)
                    {
                        p.maxWidth = (hadNoChildren) ? 0.0 : p.childCount * eachLeafWidth;
                        p.widthCenterHint = totalWidthProp + p.maxWidth / 2.0;
                    }
                    totalWidthProp += p.maxWidth;
                }
            }
        }

        /// <summary>
        /// The outer rectangle leaves at least 100px of height and 200px of width free, but never
        /// takes less than 80% of either axis. For example, a height of 600 gives max(500,480)=500,
        /// and a height of 400 gives max(300,320)=320.
        /// </summary>
        private void computeSizeInvariants(Size arrangeSize)
        {
            //calculate sizes and rotations    
            rectH = Math.Max(arrangeSize.Height - 100, arrangeSize.Height * .8);
            rectW = Math.Max(arrangeSize.Width - 200, arrangeSize.Width * .8);
            // Half of the remaining space on each side centers the outer rectangle in the arrange
            // area.
            rectHOff = (arrangeSize.Height - rectH) / 2;
            rectWOff = (arrangeSize.Width - rectW) / 2;
            peri = 2 * (rectH + rectW);

            innerRectH = arrangeSize.Height * .4;
            innerRectW = arrangeSize.Width * .4;
            innerRectHOff = arrangeSize.Height * .3;
            innerRectWOff = arrangeSize.Width * .3;
            innerPeri = 2 * (innerRectH + innerRectW);

            //top left is 0
            //top right is 1
            //br br is 2
            //bl bl is 3
            cornerPeri[0][0] = 0;
            // Each side's range on the perimeter follows clockwise from the top-left corner; the
            // Left side ends at peri, where the coordinate wraps back to 0.
            cornerPeri[0][1] = rectW;
            cornerPeri[1][0] = rectW;
            cornerPeri[1][1] = rectW + rectH;
            cornerPeri[2][0] = rectW + rectH;
            cornerPeri[2][1] = rectW + rectH + rectW;
            cornerPeri[3][0] = rectW + rectH + rectW;
            cornerPeri[3][1] = peri;
        }

        /// <summary>
        /// Only with side hints: maps each branch's position along its side to a fraction of the
        /// whole outer perimeter, overwriting the area-based overallProp from
        /// computeIntermediateHints.
        /// </summary>
        private void computeIntermediateNodeStartPositions()
        {
            if (!haveHints)
                return;

            // Stretches the even spacing by 1.5 around the side's middle: propOnSide = 1.5*percent
            // - 0.25, so 0.25, 0.5 and 0.75 become 0.125, 0.5 and 0.875. With six or more
            // branches, the first percent (at most 1/7) maps below 0, before the side's start.
            double percentMax = 1.5;
            double spaceShift = (1.0 - percentMax) / 2.0;

            foreach (InterPosition p in interPos.Values)
            {
                // The side's offset along the perimeter is added, then the sum is divided by peri.
                // For example, on the Right side with rectW 800, rectH 500 and propOnSide 0.5,
                // this gives (250+800)/2600 ≈ 0.404.
                double propOnSide = percentMax * p.percentAlongSide + spaceShift;
                switch (p.sideHint)
                {
                    case OutCodes.Top:
                        p.overallProp = propOnSide * rectW / peri;
                        break;
                    case OutCodes.Right:
                        p.overallProp = (propOnSide * rectH + rectW) / peri;
                        break;
                    case OutCodes.Bottom:
                        p.overallProp = (propOnSide * rectW + rectW + rectH) / peri;
                        break;
                    case OutCodes.Left:
                    default:
                        p.overallProp = (propOnSide * rectH + rectW + rectH + rectW) / peri;
                        break;
                }
                p.widthCenterHint = p.overallProp;
            }
        }

        /// <summary>
        /// Entry point for a normal pass: no scrolling parent, and ScrollTowardsEnd as the default
        /// direction.
        /// </summary>
        private void computeLeafPositions(List<ISimpleNodeLinkElementVisual> leaves, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals)
        {
            computeLeafPositions(leaves, moreVisuals, premoreVisuals, false, null, ScrollDirection.ScrollTowardsEnd);
        }

        /// <summary>
        /// Walks the leaves in list order and treats each run of leaves with the same parent as one
        /// group. For each group it computes perimeter bounds, then places leaves clockwise one
        /// after another, moving a leaf past corners when it collides with nodes on a neighbouring
        /// side. When a leaf no longer fits, it shows the group's "more" node and hides the rest,
        /// or restarts the group further left. When scrolling, only the scrolling parent's children
        /// are placed, and the bounds stored by the previous pass are reused.
        /// </summary>
        protected override void computeLeafPositions(List<ISimpleNodeLinkElementVisual> leaves, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, bool isScrolling, string scrollingParent, ScrollDirection scrollTo)
        {
            // Corner frontiers and occupied intervals describe only the current pass, so both are
            // emptied before any leaf is placed.
            for (int i = cornerNodes.Length - 1; i >= 0; --i)
            {
                for (int j = cornerNodes[i].Length - 1; j >= 0; --j)
                {
                    cornerNodes[i][j].Clear();
                }
            }
            intervals.reset(0, peri);

            // Per-group cursor state. cOrder is the leaf's index within its group, and
            // cOrderOffset is the group's first list index, used for restarts. periStart and
            // periEnd delimit the span placed so far, and periStartRight and periEndLeft are the
            // group's outer limits. truepearl turns false once the group overflows.
            string cParent = null;
            int cOrder = 0, cOrderOffset = 0;
            int? cPageStart = null;
            int? cPageEnd = null;

            // Once false, every remaining leaf of the current group is marked hidden without being
            // positioned.
            bool truepearl = true;
            bool doPage = false;
            OutCodes prevSide = OutCodes.None;
            int cycles = 0;
            double periStart = 0; double periStartRight = 0;
            double periEnd = 0; double periEndLeft = 0;
            InterPosition prevInter = null;
            LeafPosition morePos = null;
            LeafPosition prePos = null;
            BaseLeafPlacementInfo imo = null;
            // The loop index i is changed inside the loop: it is decremented to place a "pre" node
            // before the same leaf, and reset to cOrderOffset-1 to restart a group.
            for (int i = 0; i < leaves.Count; i++)
            {
                ISimpleNodeVisual leaf = leaves[i] as ISimpleNodeVisual;
                if (leaf == null) continue;

                //Scrolling considers only the nodes children if there is a scrolling parent
                if (isScrolling && leaf.getParentNodeKey() != scrollingParent)
                {
                    // When the scrolling parent's run ends, its page range is stored on it before
                    // other parents' leaves are skipped.
                    if (cParent == scrollingParent && prevInter != null)
                    {
                        prevInter.pageStartIndex = cPageStart;
                        prevInter.pageEndIndex = cPageEnd;
                        prevInter = null;
                    }
                    continue;
                }

                // cOrder is incremented before the parent check, so a new group resets it to 0 and
                // its first leaf has order 0.
                ++cOrder;
                LeafPosition p = (LeafPosition)leafPos[leaf.getKey()];
                //if the node has changed, check to see if the new parent is an intermediate or the root
                if (leaf.getParentNodeKey() != cParent)
                {
                    // Recorded at the start of every group, so that a restart of this group can
                    // roll the corner lists back to this point.
                    takeCornerNodeSnapshot();

                    // The finished group occupied a span, so that span, padded by LeafMinSpacing,
                    // is reserved for later groups. When not scrolling, the span is also stored so
                    // scrolling passes can reuse it.
                    if (periStart != periEnd)
                    {
                        intervals.addInterval(periStart, periEnd + LeafMinSpacing);
                        if (!isScrolling)
                        {
                            prevInter.childPeriMin = periStart;
                            prevInter.childPeriMax = periEnd;
                        }
                    }

                    if (prevInter != null)
                    {
                        prevInter.pageStartIndex = cPageStart;
                        prevInter.pageEndIndex = cPageEnd;
                    }

                    cOrder = 0;
                    cOrderOffset = i;
                    cPageStart = null;
                    cPageEnd = null;

                    truepearl = true;
                    cParent = leaf.getParentNodeKey();

                    // Leaves are expected to arrive grouped by parent key, and each parent key is
                    // looked up in interPos.
                    prevInter = interPos[cParent] as InterPosition;

                    // The group's "more" and "pre" nodes start hidden, with index -1, and only
                    // become visible if the code below places them.
                    morePos = null;
                    if (this.morePos.TryGetValue(cParent, out imo))
                    {
                        morePos = (LeafPosition)imo;
                        morePos.hidden = true;
                        morePos.placementIndex = -1;
                    }
                    if (this.premorePos.TryGetValue(cParent, out imo))
                    {
                        prePos = (LeafPosition)imo;
                        prePos.hidden = true;
                        prePos.placementIndex = -1;
                    }

                    //calculate the bounds for this branch
                    //intervals is calculated in a different manner when scrolling since bounds are calculated different when scrolling
                    if (!isScrolling)
                    {
                        // The outputs are, in order, the absolute left limit, the absolute right
                        // limit and the starting span, which opens empty (periStart == periEnd).
                        computeBounds(prevInter, peri, out periStartRight, out periEndLeft, out periStart, out periEnd);
                    }
                    else
                    {
                        // When scrolling, the span stored by the last normal pass is reused. If a
                        // "more" node exists, the right limit stops LeafMinSpacing before where
                        // that node sits.
                        periStartRight = prevInter.childPeriMin;
                        if (morePos != null)
                        {
                            periEndLeft = morePos.periMin - LeafMinSpacing;
                        }
                        else
                        {
                            periEndLeft = prevInter.childPeriMax;
                        }
                        periStart = periStartRight;
                        periEnd = periStart;
                    }

                    // A "pre" node is needed when the page does not start at the first child.
                    // pageStartIndex is nullable, so a null index compares false and means no
                    // paging. When scrolling, the index is shifted by one in the scroll direction
                    // first.
                    if(isScrolling)
                        doPage = (prevInter.pageStartIndex + ((scrollTo == ScrollDirection.ScrollTowardsBeginning) ? -1 : 1)) > 0;
                    else
                        doPage = (prevInter.pageStartIndex > 0);
                }

                //determine if this node is hidden
                bool isLeafHidden = false;

                // Leaves before the page start are hidden. Scrolling towards the end hides one
                // more leaf (cOrder <= start) and scrolling towards the beginning hides one fewer
                // (cOrder < start-1).
                if (isScrolling)
                {
                    if (scrollTo == ScrollDirection.ScrollTowardsBeginning)
                    {
                        if (cOrder < prevInter.pageStartIndex - 1)
                            isLeafHidden = true;
                    }
                    if (scrollTo == ScrollDirection.ScrollTowardsEnd)
                    {
                        if (cOrder <= prevInter.pageStartIndex)
                            isLeafHidden = true;
                    }
                }
                else if (cOrder < prevInter.pageStartIndex)
                    isLeafHidden = true;

                //if this node is hidden and the layout is pearling, set this node's value in the visuals to null and move on
                if (isLeafHidden || (!truepearl))
                {
                    // Hidden leaves keep their old geometry and take no perimeter space; the -1
                    // index marks them as unplaced.
                    p.hidden = true;
                    p.placementIndex = -1;
                    continue;
                }

                // Places the "pre" node in this slot instead. Decrementing cOrder and i makes the
                // loop's next iteration handle the same leaf again at the same order.
                if (doPage)
                {
                    p = prePos;
                    cOrder--;
                    i--;
                }

                p.hidden = false;

                // Every leaf except a group's first starts one spacing gap after the previous
                // leaf's end.
                if (cOrder != 0)
                {
                    periEnd += LeafMinSpacing;
                }

                // globalEnd begins at the group's right limit and may be pulled back below when
                // the leaf would collide with the next side's corner.
                bool foundOpenSpot = false;
                double periPlacement = periEnd;
                double globalEnd = periEndLeft;
                bool truePlacmentNotRequired = true;
                OutCodes lastSide = OutCodes.None;
                int numTimesRemovedLast = 0;
                // Places the leaf and retries while it collides with nodes at the end corner of
                // the previous side, each time moving it past that corner. The loop stops when no
                // collision remains or placement fails.
                while (!foundOpenSpot && truePlacmentNotRequired != false)
                {
                    positionLeafNode(p, periPlacement, HorizontalAlignment.Left, true);
                    foundOpenSpot = true;

                    // If a retry moved the leaf onto another side, its earlier entry at the old
                    // side's start corner is withdrawn. After four such withdrawals the search
                    // gives up below.
                    if (lastSide != OutCodes.None && lastSide != p.side && cornerNodes[(int)(lastSide)][0].Last.Value == p)
                    {
                        cornerNodes[(int)(lastSide)][0].RemoveLast();
                        ++numTimesRemovedLast;
                    }
                    lastSide = p.side;

                    // Only a leaf that becomes the new frontier at its side's starting corner can
                    // collide with the previous side's ending-corner frontier.
                    if (cornerNodes[(int)(p.side)][0].Last == null ||
                        isLeftOf(p, cornerNodes[(int)(p.side)][0].Last.Value))
                    {
                        cornerNodes[(int)(p.side)][0].AddLast(p);
                        if (cornerNodes[(int)(OutCodesHelper.pred(p.side))][1].Last != null &&
                            overlaps(p, cornerNodes[(int)(OutCodesHelper.pred(p.side))][1].Last.Value, LeafMinSpacing))
                        {
                            //this group must completely wrap around the ellipse
                            //make sure there is no intermediate node int he way

                            double predPeri = 0;
                            // After the run has passed the Left side or wrapped once, coordinates
                            // on the Top side lie above peri, so the corner base is peri rather
                            // than 0.
                            if ((prevSide == OutCodes.Left || cycles > 0) && p.side == OutCodes.Top)
                            {
                                //set this nodes start periPlacememnt to the end of its corner on the predecessor side
                                predPeri = cornerPeri[3][1] + cornerNodes[3][1].Last.Value.periCornerAddition + LeafMinSpacing;
                            }
                            else
                            {
                                // The new start clears the corner by the neighbour's half
                                // thickness (periCornerAddition) plus the spacing gap.
                                predPeri = cornerPeri[(int)(p.side)][0] + cornerNodes[(int)(OutCodesHelper.pred(p.side))][1].Last.Value.periCornerAddition + LeafMinSpacing;
                            }

                            // The moved start lies beyond the group's right limit; for the Top
                            // side, that limit is first brought back into 0..peri.
                            if ((p.side == OutCodes.Top && predPeri > wrap(periEndLeft, peri)) ||
                                (p.side != OutCodes.Top && predPeri > periEndLeft))
                            {
                                //we have nowhere to go - mission failed
                                truePlacmentNotRequired = false;
                                break;
                            }
                            else if (p.side == OutCodes.Top && periEndLeft > peri && predPeri < peri)
                            {
                                // Keeps coordinates increasing across the wrap. For example, with
                                // peri 2600, a right limit of 2700 and predPeri 30, the retry uses
                                // 2630.
                                periPlacement = predPeri + peri;
                            }
                            else
                            {
                                periPlacement = predPeri;
                            }
                            foundOpenSpot = false;
                            if (numTimesRemovedLast >= 4)
                            {
                                truePlacmentNotRequired = false;
                                break;
                            }
                        }
                    }
                }

                // The node that ends the run: either the leaf itself, or the "more" node placed
                // right after it when more children remain.
                LeafPosition placementReplacement = null;
                //test the right side for open spaces - after all the left side is always free at this point
                if (truePlacmentNotRequired)
                {
                    if (cornerNodes[(int)(p.side)][1].Last == null || isLeftOf(cornerNodes[(int)(p.side)][1].Last.Value, p))
                    {
                        cornerNodes[(int)(p.side)][1].AddLast(p);
                        // A "more" node is needed only if this is not the group's last child
                        // (childCount != cOrder+1), a "more" node exists, and the pass is neither
                        // scrolling nor placing a "pre" node.
                        if (!(prevInter.childCount == (cOrder + 1) || morePos == null || isScrolling || doPage))
                        {
                            positionMoreNode(p, morePos, LeafMinSpacing);
                            placementReplacement = morePos;
                        }
                        else
                        {
                            placementReplacement = p;
                        }

                        // If the run's end reaches the next side's starting-corner frontier, the
                        // limit is pulled back to just before that corner and placement fails, so
                        // the fallback logic below decides what to show.
                        if (cornerNodes[(int)(OutCodesHelper.succ(p.side))][0].Last != null &&
                            overlaps(placementReplacement, cornerNodes[(int)(OutCodesHelper.succ(p.side))][0].Last.Value, LeafMinSpacing))
                        {
                            //make this the north star and then re do the real ; which should cause it to go to the left side going counter clockwise to the predecessor and wrap around
                            globalEnd = cornerPeri[(int)(p.side)][1] - cornerNodes[(int)(OutCodesHelper.succ(p.side))][0].Last.Value.periCornerAddition;
                            foundOpenSpot = false;
                            truePlacmentNotRequired = false;
                        }
                    }
                }


                // No corner collision: the run's end only has to stay within globalEnd.
                if (truePlacmentNotRequired)
                {
                    if (!foundOpenSpot)
                    {
                        positionLeafNode(p, periPlacement, HorizontalAlignment.Left, true);
                    }
                    if (placementReplacement == null)
                    {
                        if (!((prevInter.childCount == (cOrder + 1) || morePos == null || isScrolling || doPage)))
                        {
                            positionMoreNode(p, morePos, LeafMinSpacing);
                            placementReplacement = morePos;
                        }
                        else
                        {
                            placementReplacement = p;
                        }
                    }
                    if (placementReplacement.periMax > globalEnd)
                    {
                        truePlacmentNotRequired = false;
                    }
                }
                // Fallback when the leaf (or leaf plus "more") does not fit: shows a "more" node
                // in its place, or restarts the group further left.
                if (!truePlacmentNotRequired)
                {
                    double predictedPeriMax;
                    if (placementReplacement == null)
                    {
                        predictedPeriMax = p.periMax;
                    }
                    else
                    {
                        predictedPeriMax = placementReplacement.periMax;
                    }

                    // On a group's first leaf, or for a "pre" node, the "more" node takes the
                    // leaf's slot. If even that does not fit, the group's span collapses to empty.
                    if ((cOrder == 0 && placementReplacement == null && morePos != null && !isScrolling) || doPage)
                    {
                        positionLeafNode(morePos, periPlacement, HorizontalAlignment.Left, true);
                        if (morePos.periMax <= globalEnd)
                        {
                            morePos.hidden = false;
                        }
                        else if (cOrder == 0 || doPage)
                        {
                            periEnd = periStart;
                        }
                    }
                    else
                    {
                        // Restarts the group from its absolute left limit when the span already
                        // used past that limit exceeds the overflow, wrapped into 0..peri, beyond
                        // the right limit. Shifting left then gives the whole group room.
                        if ((periStart - periStartRight) > wrap(predictedPeriMax - periEndLeft - LeafMinSpacing, peri) && !isScrolling)
                        {
                            //we have gone all the way once around and we are colliding with a single node
                            wrap(predictedPeriMax - periEndLeft, peri);
                            periStart = periStartRight;
                            periEnd = periStart;
                            cOrder = -1;
                            // The loop's i++ and ++cOrder bring i back to the group's first leaf
                            // with cOrder 0, and revertCornerNodes removes this group's corner
                            // entries.
                            i = cOrderOffset - 1;
                            cPageStart = null;
                            cPageEnd = null;

                            if (isScrolling)
                                doPage = (prevInter.pageStartIndex + ((scrollTo == ScrollDirection.ScrollTowardsBeginning) ? -1 : 1)) > 0;
                            else
                                doPage = (prevInter.pageStartIndex > 0);

                            revertCornerNodes();
                            continue;
                        }
                        // For a later leaf, the "more" node goes right after the previous leaf,
                        // and truepearl stops placement of the rest of the group.
                        if (cOrder > 0)
                        {
                            if (!isScrolling)
                                positionMoreNode((LeafPosition)leafPos[leaves[i - 1].getKey()], morePos, LeafMinSpacing);
                            morePos.hidden = false;
                            truepearl = false;
                        }
                        else
                        {
                            if (isScrolling)
                            {
                                morePos.hidden = false;
                            }
                            else
                            {
                                // For the first leaf when not scrolling, the "more" node alone is
                                // tried at the current end; if it overflows the right limit, the
                                // group shows nothing.
                                positionLeafNode(morePos, periEnd, HorizontalAlignment.Left, true);
                                if (morePos.periMax <= periEndLeft)
                                {
                                    morePos.hidden = false;
                                }
                                else
                                {
                                    periEnd = periStart;
                                }
                            }
                        }
                    }
                    // The leaf is not shown, so it leaves the corner frontiers. A visible "more"
                    // node joins them if it is a frontier, and takes over the leaf's half
                    // thickness as its corner addition.
                    if (morePos == null || !morePos.hidden)
                    {
                        if (cornerNodes[(int)(p.side)][0].Last != null && cornerNodes[(int)(p.side)][0].Last.Value == p)
                        {
                            cornerNodes[(int)(p.side)][0].RemoveLast();
                        }
                        if (cornerNodes[(int)(p.side)][1].Last != null && cornerNodes[(int)(p.side)][1].Last.Value == p)
                        {
                            cornerNodes[(int)(p.side)][1].RemoveLast();
                        }
                        if (morePos != null)
                        {
                            bool overlap = false;
                            if (cornerNodes[(int)(morePos.side)][0].Last == null || isLeftOf(morePos, cornerNodes[(int)(morePos.side)][0].Last.Value))
                            {
                                cornerNodes[(int)(morePos.side)][0].AddLast(morePos);
                                overlap = true;
                            }
                            if (cornerNodes[(int)(morePos.side)][1].Last == null || isLeftOf(cornerNodes[(int)(morePos.side)][1].Last.Value, morePos))
                            {
                                cornerNodes[(int)(morePos.side)][1].AddLast(morePos);
                                overlap = true;
                            }
                            if (overlap)
                            {
                                morePos.periCornerAddition = p.periCornerAddition;
                            }
                        }
                    }

                    // A visible "more" node defines the group's span end. When it straddles a
                    // corner, the end is measured from that corner plus its half thickness.
                    if (morePos != null && !morePos.hidden)
                    {
                        if (cOrder == 0)
                            periStart = morePos.periMin;

                        int corner = onCorner(p);
                        if (corner != -1)
                            periEnd = cornerAdjustedLeafMax(morePos, p.side, corner);
                        else
                            periEnd = morePos.periMax;

                        morePos.placementIndex = cOrder;
                        prevSide = morePos.side;
                        // cycles becomes 1 once the run passes peri, i.e. wraps past the top-left
                        // corner; later Top-side collision checks then use peri as the corner
                        // base.
                        if (cycles == 0 && periEnd > peri) cycles = 1;
                    }
                    p.hidden = true;
                    truepearl = false;
                }
                else
                {
                    // The first placed node fixes the span start. If the start had not moved from
                    // the left limit, the limit follows it, so a later restart begins here.
                    if (cOrder == 0 || doPage)
                    {
                        //the lowest point the more falls at
                        if (periStart == periStartRight)
                            periStartRight = p.periMin;
                        periStart = p.periMin;
                    }

                    // A leaf that straddles its side's end corner reserves the corner plus its
                    // half thickness; otherwise its own end is used.
                    int corner = onCorner(p);
                    if(corner != -1 && corner == 1)
                        periEnd = cornerAdjustedLeafMax(p, p.side, corner);
                    else
                        periEnd = p.periMax;

                    // A "pre" node occupies a slot but is not a page member, so it does not change
                    // the page range. Clearing doPage lets the same leaf be placed normally on the
                    // repeat iteration.
                    if (!doPage)
                    {
                        p.placementIndex = cOrder;
                        if (cPageStart == null)
                            cPageStart = cOrder;
                        cPageEnd = cOrder;
                    }
                    else
                        doPage = false;

                    prevSide = p.side;
                    if (cycles == 0 && periEnd > peri) 
                        cycles = 1;
                }
            }
            // Closes the final group the same way a parent change closes the others, because no
            // further leaf triggers that step.
            if (prevInter != null)
            {
                if (periStart != periEnd)
                {
                     intervals.addInterval(periStart, periEnd + LeafMinSpacing);
                     if(!isScrolling)
                     {
                         prevInter.childPeriMin = periStart;
                         prevInter.childPeriMax = periEnd;
                     }
                }

                prevInter.pageStartIndex = cPageStart;
                prevInter.pageEndIndex = cPageEnd;
            }
        }

        /// <summary>
        /// Computes a branch's perimeter limits. The center is widthCenterHint*peri, and the width
        /// is maxWidth*peri, clipped by the nearest occupied intervals. The starting span is empty,
        /// opening at the left limit or closer to the branch.
        /// </summary>
        private void computeBounds(InterPosition interPosition, double peri, out double absoluteLeftPeriBound, out double absoluteRightPeriBound, out double startingLeftPeriBound, out double startingRightPeriBound)
        {
            // For example, with peri 2000, maxWidth 0.1 and widthCenterHint 0.25: maxW is 200 and
            // the center is 500, giving limits of 400 and 600-LeafMinSpacing before clipping.
            double _maxW = peri * interPosition.maxWidth;
            double _halfmaxWidth = (peri * interPosition.maxWidth) / 2;   

            absoluteLeftPeriBound = 0; absoluteRightPeriBound = 0;

            // If the center lies in a taken interval, it is moved just past the right bound that
            // inInterval reports. If that point is also taken, every bound is 0 and the group gets
            // no room.
            double center = peri * interPosition.widthCenterHint;
            if (intervals.inInterval(center, false, ref absoluteLeftPeriBound, ref absoluteRightPeriBound))
            {
                center = absoluteRightPeriBound + LeafMinSpacing;
                if (intervals.inInterval(center, false, ref absoluteLeftPeriBound, ref absoluteRightPeriBound))
                {
                    absoluteLeftPeriBound = absoluteRightPeriBound = startingLeftPeriBound = startingRightPeriBound = 0;
                    return;
                }
            }

            absoluteLeftPeriBound = center - _halfmaxWidth;
            absoluteRightPeriBound = center + _halfmaxWidth - LeafMinSpacing;

            //the absolute bounds are limited by the walls of intervals nearest to this interPosition's calculated center
            double leftWall = intervals.biggestSmallerThan(center);
            // A left wall of 0 while intervals exist is replaced by the last wall before peri,
            // minus peri, so the left limit can be a negative coordinate across the top-left
            // corner.
            if (leftWall == 0 && !intervals.isEmpty())
                leftWall = intervals.biggestSmallerThan(peri) - peri;
            // Mirrors the left case: a right wall equal to peri is replaced by the first wall
            // after 0, plus peri.
            double rightWall = intervals.smallestBiggerThan(center);
            if (rightWall == peri && !intervals.isEmpty())
                rightWall = intervals.smallestBiggerThan(0) + peri;
            if (leftWall > absoluteLeftPeriBound)
                absoluteLeftPeriBound = leftWall;
            if (rightWall < absoluteRightPeriBound)
                absoluteRightPeriBound = rightWall;

            //the starting bounds may expand outward from his interPosition's calculated center
            //the amount it can expand is defined by the boundaries of its side
            double internalVertHoriz = 2 * rectH / peri * interPosition.totalVertLength + 2 * rectW / peri * interPosition.totalHorizLength;

            // If the allowed width exceeds the branch's weighted lengths, the run starts near the
            // branch, half its horizontal length before overallProp*peri, but never left of the
            // absolute limit.
            if (_maxW > internalVertHoriz)
            {
                startingLeftPeriBound
                    = Math.Max(absoluteLeftPeriBound,
                                interPosition.overallProp * peri - interPosition.totalHorizLength / 2);
            }
            else
            {
                startingLeftPeriBound = absoluteLeftPeriBound;
            }
            startingRightPeriBound = startingLeftPeriBound;
        }

        /// <summary>
        /// brings p back into the range between 0 and loop by at most one loop
        /// </summary>
        /// <param name="p"></param>
        /// <param name="loop"></param>
        /// <returns></returns>
        private double wrap(double p, double loop)
        {
            // For example, with loop 2000: -50 becomes 1950 and 2100 becomes 100, but 4500 becomes
            // only 2500.
            if (p < 0)
            {
                return p + loop;
            }
            else if (p > loop)
            {
                return p - loop;
            }
            else
            {
                return p;
            }
        }

        /// <summary>
        /// Only each list's Last node is stored; that is enough because lists change only at their
        /// ends.
        /// </summary>
        private void takeCornerNodeSnapshot()
        {
            for (int i = cornerNodes.Length - 1; i >= 0; --i)
            {
                for (int j = cornerNodes[i].Length - 1; j >= 0; --j)
                {
                    cornerNodeSnapshot[i][j] = (cornerNodes[i][j].Last != null) ? cornerNodes[i][j].Last.Value : null;
                }
            }
        }

        /// <summary>
        /// Pops entries until each list ends at its snapshot node again. A list with no snapshot is
        /// cleared, and if the snapshot node was already removed, the list is popped until empty.
        /// </summary>
        private void revertCornerNodes()
        {
            for (int i = cornerNodes.Length - 1; i >= 0; --i)
            {
                for (int j = cornerNodes[i].Length - 1; j >= 0; --j)
                {
                    if (cornerNodeSnapshot[i][j] == null)
                    {
                        cornerNodes[i][j].Clear();
                        continue;
                    }
                    while (cornerNodes[i][j].Last != null && cornerNodes[i][j].Last.Value != cornerNodeSnapshot[i][j])
                    {
                        cornerNodes[i][j].RemoveLast();
                    }
                }
            }
        }

        /// <summary>
        /// True if candidateLeft lies earlier in clockwise order on the same side: smaller leftX on
        /// Top, smaller topY on Right, larger rightX on Bottom, and larger bottomY on Left. Nodes
        /// on different sides never compare as left.
        /// </summary>
        private bool isLeftOf(LeafPosition candidateLeft, LeafPosition candidateRight)
        {
            if (candidateLeft == null) return false;
            if (candidateRight == null) return true;
            if (candidateLeft.side != candidateRight.side) return false;
            switch (candidateLeft.side)
            {
                case OutCodes.Top:
                    return (candidateLeft.leftX < candidateRight.leftX);
                case OutCodes.Right:
                    return (candidateLeft.topY < candidateRight.topY);
                case OutCodes.Bottom:
                    return (candidateLeft.rightX > candidateRight.rightX);
                case OutCodes.Left:
                    return (candidateLeft.bottomY > candidateRight.bottomY);
                default:
                    return false;
            }
        }

        private bool overlaps(LeafPosition a, LeafPosition b, double buffer)
        {
            if (a == null || b == null)
                return false;
            // The boxes are expanded by buffer on every edge. For example, with buffer 5, a box
            // ending at x=100 overlaps one starting at x=104.
            if (a.leftX < b.rightX + buffer && a.rightX > b.leftX - buffer && a.topY < b.bottomY + buffer && a.bottomY > b.topY - buffer)
                return true;
            return false;
        }

        /// <summary>
        /// Places a "more" node right after leafp, using the size along leafp's side. If it would
        /// cross the side's end corner, it starts past that corner, clearing leafp's half
        /// thickness.
        /// </summary>
        private void positionMoreNode(LeafPosition leafp, LeafPosition mpos, double spacing)
        {
            switch (leafp.side)
            {
                case OutCodes.Top:
                case OutCodes.Bottom:
                    mpos.periLength = mpos.node.getNodeSize().Width;
                    break;
                case OutCodes.Left:
                case OutCodes.Right:
                default:
                    mpos.periLength = mpos.node.getNodeSize().Height;
                    break;
            }

            double periStart;
            // For example, with a corner at 800, a leaf spanning 750..790, spacing 5 and a 20-long
            // "more" node: 790+5+20 > 800, so the "more" node starts at 800 + the leaf's
            // periCornerAddition + 5.
            if (leafp.periMin < cornerPeri[(int)leafp.side][1] && leafp.periMax + spacing + mpos.periLength > cornerPeri[(int)leafp.side][1])
            {
                periStart = cornerAdjustedLeafMax(leafp, leafp.side, 1) + spacing;
            }
            else
            {
                periStart = leafp.periMax + spacing;
            }
            positionLeafNode(mpos, periStart, HorizontalAlignment.Left, true);
        }

        /// <summary>
        /// The corner's perimeter coordinate plus half the node's thickness across the side, i.e.
        /// the point where a node bending round that corner stops overlapping it.
        /// </summary>
        private double cornerAdjustedLeafMax(LeafPosition leafp, OutCodes side, int corner)
        {
            return cornerPeri[(int)side][corner] + leafp.periCornerAddition;
        }

        /// <summary>
        /// Returns 1 if the node spans its side's end corner, 0 if it spans the start corner, and
        /// -1 otherwise.
        /// </summary>
        private int onCorner(LeafPosition pos)
        {
            if (pos.periMin < cornerPeri[(int)(pos.side)][1] && pos.periMax > cornerPeri[(int)(pos.side)][1])
            {
                return 1;
            }
            else if (pos.periMin < cornerPeri[(int)(pos.side)][0] && pos.periMax > cornerPeri[(int)(pos.side)][0])
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// True when more than half the node lies past its side's end corner. The Left side uses
        /// periMin plus half its length, since that side ends at peri, where coordinates wrap.
        /// </summary>
        private bool overCorner(LeafPosition pos)
        {
            if (pos.side != OutCodes.Left)
                return (wrap(pos.periMax, peri) - pos.periLength / 2) > cornerPeri[(int)pos.side][1];
            else
                return (wrap(pos.periMin, peri) + pos.periLength / 2) > cornerPeri[(int)pos.side][1];
        }

        /// <summary>
        /// Converts a perimeter coordinate into a side and point, sizes the node there, and records
        /// its perimeter span. A node that mostly overhangs a corner is re-centered once on that
        /// corner, without any further corner check.
        /// </summary>
        private void positionLeafNode(LeafPosition pos, double periProp, HorizontalAlignment align, Boolean doCorner)
        { 
            double startX, startY;
            OutCodes side;
            getRectanglePosition(periProp, out startX, out startY, out side);
            positionNode(pos, startX, startY, side, align);    
    
	        // Left alignment means the node runs clockwise from periProp, Right means it ends at
	        // periProp, and Center means it is centered on it.
	        switch(align){
	            case HorizontalAlignment.Left:
                    pos.periMin = periProp;
                    pos.periMax = periProp + pos.periLength;
                    break;
		        case HorizontalAlignment.Right:
			        pos.periMin = periProp - pos.periLength;
                    pos.periMax = periProp;
			        break;
                case HorizontalAlignment.Center:
                case HorizontalAlignment.Stretch:
			        pos.periMin = periProp - pos.periLength/2;
			        pos.periMax = periProp + pos.periLength/2;
			        break;
	        }
	
	        if(doCorner && overCorner(pos))
	        {
    		    double prop;
                // A negative coordinate wraps onto the Left side but lies before that side's
                // start, so the node snaps to coordinate 0 rather than peri.
                if (pos.side == OutCodes.Left && periProp < cornerPeri[3][0])
                {
                    prop = cornerPeri[0][0];
                }
                else
                {
                    prop = cornerPeri[(int)pos.side][1];
                }

                // The 0.4 nudge matters at the last corner: peri itself resolves to the Left side
                // in getRectanglePosition, while peri+0.4 wraps to 0.4, on the Top side.
                positionLeafNode(pos, prop + 0.4, HorizontalAlignment.Center, false);
	        }
        }
        /// <summary>
        /// Builds the node's box around point (x,y) on a side. The node is centered across the side
        /// line, with periCornerAddition as its half thickness, and extends along the side as align
        /// dictates. Shared by leaves and intermediates through IPositionable.
        /// </summary>
        private void positionNode<K>(K pos, double x, double y, OutCodes side, HorizontalAlignment align)
            where K : BasePlacementInfo, IPositionable
        {
            Size size = pos.node.getNodeSize();
            pos.side = side;
            switch (side)
            {
                case OutCodes.Top:
                    pos.periCornerAddition = size.Height / 2d;
                    pos.periLength = size.Width;
                    pos.topY = y - pos.periCornerAddition;
                    pos.bottomY = y + pos.periCornerAddition;

                    switch (align)
                    {
                        case HorizontalAlignment.Left:
                            pos.leftX = x;
                            pos.rightX = x + size.Width;
                            break;
                        case HorizontalAlignment.Center:
                        case HorizontalAlignment.Stretch:
                            pos.leftX = x - size.Width / 2;
                            pos.rightX = x + size.Width / 2;
                            break;
                        case HorizontalAlignment.Right:
                            pos.leftX = x - size.Width;
                            pos.rightX = x;
                            break;
                    }
                    break;
                case OutCodes.Right:
                    pos.periCornerAddition = size.Width / 2d;
                    pos.periLength = size.Height;
                    pos.leftX = x - pos.periCornerAddition;
                    pos.rightX = x + pos.periCornerAddition;

                    switch (align)
                    {
                        case HorizontalAlignment.Left:
                            pos.topY = y;
                            pos.bottomY = y + size.Height;
                            break;
                        case HorizontalAlignment.Center:
                        case HorizontalAlignment.Stretch:
                            pos.topY = y - size.Height / 2;
                            pos.bottomY = y + size.Height / 2;
                            break;
                        case HorizontalAlignment.Right:
                            pos.topY = y - size.Height;
                            pos.bottomY = y;
                            break;
                    }
                    break;
                // On the Bottom side, clockwise travel runs right to left, so Left alignment
                // extends the box to smaller x.
                case OutCodes.Bottom:
                    pos.periCornerAddition = size.Height / 2d;
                    pos.periLength = size.Width;
                    pos.topY = y - pos.periCornerAddition;
                    pos.bottomY = y + pos.periCornerAddition;

                    switch (align)
                    {
                        case HorizontalAlignment.Left:
                            pos.leftX = x - size.Width;
                            pos.rightX = x;
                            break;
                        case HorizontalAlignment.Center:
                        case HorizontalAlignment.Stretch:
                            pos.leftX = x - size.Width / 2;
                            pos.rightX = x + size.Width / 2;
                            break;
                        case HorizontalAlignment.Right:
                            pos.leftX = x;
                            pos.rightX = x + size.Width;
                            break;
                    }
                    break;
                // On the Left side, clockwise travel runs upward, so Left alignment extends the
                // box to smaller y.
                case OutCodes.Left:
                    pos.periCornerAddition = size.Width / 2d;
                    pos.periLength = size.Height;
                    pos.leftX = x - pos.periCornerAddition;
                    pos.rightX = x + pos.periCornerAddition;

                    switch (align)
                    {
                        case HorizontalAlignment.Left:
                            pos.topY = y - size.Height;
                            pos.bottomY = y;
                            break;
                        case HorizontalAlignment.Center:
                        case HorizontalAlignment.Stretch:
                            pos.topY = y - size.Height / 2;
                            pos.bottomY = y + size.Height / 2;
                            break;
                        case HorizontalAlignment.Right:
                            pos.topY = y;
                            pos.bottomY = y + size.Height;
                            break;
                    }
                    break;
                // Every node must have a real side; None makes it throw.
                case OutCodes.None:
                    throw new ArgumentOutOfRangeException("side");

            }
        }

        /// <summary>
        /// Maps a perimeter coordinate clockwise from the top-left corner. For example, with rectW
        /// 800 and rectH 500: 1000 falls on the Right side at y=rectHOff+200, and 1500 on the
        /// Bottom side at x=rectWOff+600.
        /// </summary>
        private void getRectanglePosition(double periProp, out double x, out double y, out OutCodes outcode)
        {
            // wrap handles only one extra loop, so coordinates between 0 and 2*peri (or between
            // -peri and 0) map correctly.
            periProp = wrap(periProp, peri);
            double pos = periProp;
            if (pos < rectW)
            {
                x = rectWOff + pos;
                y = rectHOff;
                outcode = OutCodes.Top;
            }
            else if (pos < rectW + rectH)
            {
                x = rectWOff + rectW;
                y = rectHOff + (pos - rectW);
                outcode = OutCodes.Right;
            }
            else
                if (pos < rectW + rectH + rectW)
                {
                    x = rectWOff + rectW - (pos - rectW - rectH);
                    y = rectHOff + rectH;
                    outcode = OutCodes.Bottom;
                }
                else
                {
                    x = rectWOff;
                    y = rectHOff + rectH - (pos - rectW - rectH - rectW);
                    outcode = OutCodes.Left;
                }
        }        

        /// <summary>
        /// Lets positionNode write the along-side length and half thickness on both leaf and
        /// intermediate placement types.
        /// </summary>
        private interface IPositionable
        {
            double periLength { get; set; }
            double periCornerAddition { get; set; }
        }
        /// <summary>
        /// Placement state for an intermediate node and its leaf group. Proportions are fractions
        /// of the perimeter, and childPeriMin/Max are absolute perimeter coordinates.
        /// </summary>
        private class InterPosition: BaseIntermediatePlacementInfo, IPositionable
        {
            public double periLength { get; set; }
            public double periCornerAddition { get; set; }

            /// <summary>
            /// maxWidth and widthCenterHint size and center the leaf run as fractions of peri.
            /// percentAlongSide is the even position on the hinted side. optimalOverall keeps the
            /// area-based proportion, while overallProp may be replaced by the hinted one.
            /// </summary>
            public double maxWidth;
            public double widthCenterHint;
            public double sideWeight;
            public double percentAlongSide;
            public double optimalOverall = 0;
            public double overallProp = 0;

            /// <summary>
            /// The children's span from the last non-scrolling pass; scrolling passes reuse it as
            /// their limits.
            /// </summary>
            public double childPeriMin;
            public double childPeriMax;

            public InterPosition(ISimpleNodeVisual node)
                : base(node)
            {
            }

        }

        /// <summary>
        /// A leaf's geometry plus its span on the outer perimeter (periMin..periMax), which the
        /// overflow, corner and interval logic compares.
        /// </summary>
        private class LeafPosition : BaseLeafPlacementInfo, IPositionable
        {
            public double periLength { get; set; }
            public double periCornerAddition { get; set; }            
            public double periMin;
            public double periMax;
            
            public LeafPosition(ISimpleNodeVisual node) : base(node)
            {}
        }

        #endregion

        #region Intermediate Node Placement

        /// <summary>
        /// Centers each intermediate that has placement info on the inner rectangle at its
        /// overallProp; this runs after leaf placement, since that step does not change
        /// overallProp.
        /// </summary>
        private void computeInterPositions(List<List<ISimpleNodeLinkElementVisual>> visuals)
        {
            BaseIntermediatePlacementInfo ipos;
            double startX, startY;
            InterPosition p;
            foreach (ISimpleNodeLinkElementVisual branch in visuals[(int)ElementVisual.IntermediateNode])
            {
                if (interPos.TryGetValue(branch.getKey(), out ipos))
                {
                    p = (InterPosition)ipos;
                    getInnerRectanglePosition(p.overallProp, out startX, out startY, out p.side);
                    positionNode(p, startX, startY, p.side, HorizontalAlignment.Center);
                }
            }
        }

        /// <summary>
        /// Like getRectanglePosition, but it takes a fraction of the inner perimeter and normalizes
        /// it with loops, so any number of turns is removed. An exact 1 remains 1 and resolves to
        /// the top-left corner on the Left side.
        /// </summary>
        private void getInnerRectanglePosition(double prop, out double x, out double y, out OutCodes outcode)
        {
            while (prop > 1)
            {
                prop -= 1;
            }

            while (prop < 0)
            {
                prop += 1;
            }

            double pos = innerPeri * prop;
            if (pos < innerRectW)
            {
                x = innerRectWOff + pos;
                y = innerRectHOff;
                outcode = OutCodes.Top;
            }
            else if (pos < innerRectW + innerRectH)
            {
                x = innerRectWOff + innerRectW;
                y = innerRectHOff + (pos - innerRectW);
                outcode = OutCodes.Right;
            }
            else
                if (pos < innerRectW + innerRectH + innerRectW)
                {
                    x = innerRectWOff + innerRectW - (pos - innerRectW - innerRectH);
                    y = innerRectHOff + innerRectH;
                    outcode = OutCodes.Bottom;
                }
                else
                {
                    x = innerRectWOff;
                    y = innerRectHOff + innerRectH - (pos - innerRectW - innerRectH - innerRectW);
                    outcode = OutCodes.Left;
                }
        }

        #endregion

        #region Link Placement

        /// <summary>
        /// Gives the arrow direction for scrolling on each side. Scrolling towards the end follows
        /// clockwise travel (right on Top, down on Right, left on Bottom, up on Left); scrolling
        /// towards the beginning points the opposite way.
        /// </summary>
        protected override PointDirection computePointing(OutCodes side, ScrollDirection scroll)
        {
            switch (side)
            {
                case OutCodes.Top:
                    if (scroll == ScrollDirection.ScrollTowardsEnd)
                        return PointDirection.PointRight;
                    else
                        return PointDirection.PointLeft;
                case OutCodes.Right:
                    if (scroll == ScrollDirection.ScrollTowardsEnd)
                        return PointDirection.PointDown;
                    else
                        return PointDirection.PointUp;
                case OutCodes.Bottom:
                    if (scroll == ScrollDirection.ScrollTowardsEnd)
                        return PointDirection.PointLeft;
                    else
                        return PointDirection.PointRight;
                case OutCodes.Left:
                    if (scroll == ScrollDirection.ScrollTowardsEnd)
                        return PointDirection.PointUp;
                    else
                        return PointDirection.PointDown;
                default:
                    return PointDirection.PointNowhere;
            }
        }

        #endregion
    }
}
