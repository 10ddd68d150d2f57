/*
 * Lays out a node-link chart around one center node. Simple nodes become intermediate nodes in a
 * band around the center, and all other nodes become square zones lined up along the four layout
 * edges. layoutElements builds per-node records and per-side lists from the level lists, then
 * resizeElements turns the arrange size into center, zone and band rectangles and writes them to
 * the visuals. collapseExpandNode reuses those records: it changes the side counts, recomputes
 * positions without touching the visuals, and animates from the old positions to the new ones in a
 * Storyboard. The visuals are placed only in s_Completed, which then raises
 * OnCollapseAnimationDone. The fields _sides, _nodeInfo, _centerZone, _corners, _zoneDim and
 * _maxSideDim carry state between these passes, so a layout pass must run before any collapse or
 * resize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Shapes;
using NodeLinkChart.Model;
using NodeLinkChart.Visual;
using NodeLinkChart.Layout.PearlChart;

namespace NodeLinkChart.Layout.ClusterChart
{
    /// <summary>
    /// Keeps all layout state in instance fields between calls, so one instance serves one chart
    /// and expects layoutElements to run before resizeElements or collapseExpandNode.
    /// </summary>
    public class ZoneClusterLayoutStrategy : INodeLinkLayoutStrategy
    {
        /// <summary>
        /// Cutoffs for the center node's volume in positionCenter: a layout under 150 wide or 150
        /// high makes the center Tiny, else one under 400 wide or 300 high makes it Small,
        /// otherwise Normal.
        /// </summary>
        const double Center_Small_Cutoff_Height = 300;
        const double Center_Small_Cutoff_Width = 400;
        const double Center_Tiny_Cutoff_Height = 150;
        const double Center_Tiny_Cutoff_Width = 150;
        /// <summary>
        /// Fixed side order used where every side must be visited, as in computeMaxDim and the
        /// count pass at the end of computeStructureInvariants.
        /// </summary>
        static OutCodes[] AllCodes = new OutCodes[] { OutCodes.Top, OutCodes.Bottom, OutCodes.Left, OutCodes.Right };
        #region class NodeLayoutInfo
        /// <summary>
        /// Per-node layout record stored in _nodeInfo under the node's key; positions are computed
        /// into these records first and copied onto the visuals only by the place methods.
        /// </summary>
        class NodeLayoutInfo
        {
            /// <summary>
            /// Level of the node, taken as the index of its list in visuals divided by two, so
            /// nodes from visuals[2] have depth 1 and sit directly off the center.
            /// </summary>
            public int depth;
            /// <summary>
            /// Set from an ICollapsibleNode's own state at build time, inherited from a collapsed
            /// parent, or changed by collapseExpandNode.
            /// </summary>
            public bool Collapsed;
            /// <summary>
            /// When true, the placement pass marks the visual Hidden and adds it to HiddenNodes.
            /// </summary>
            public bool Hidden;
            public ISimpleNodeVisual node;
            /// <summary>
            /// Zones with the same parent key are grouped under one intermediate node in
            /// positionSideIntermediates.
            /// </summary>
            public string parentNodeKey;
            /// <summary>
            /// Edge the node belongs to; depth-1 nodes get it from their position hint and deeper
            /// nodes copy it from their parent, so a subtree stays on one side.
            /// </summary>
            public OutCodes side = OutCodes.None;
        }
        #endregion

        #region class TZoneInfo : NodeLayoutInfo
        /// <summary>
        /// Record for a non-simple node laid out as a zone; the center node uses this type as well,
        /// through _centerZone.
        /// </summary>
        class TZoneInfo : NodeLayoutInfo
        {
            /// <summary>
            /// Target rectangle in layout coordinates, filled by positionZones for zones on the
            /// edge, by positionSideIntermediates for collapsed zones moved into the band, and by
            /// positionCenter for the center.
            /// </summary>
            public Rect zone;
            public Rect maxZone;
            /// <summary>
            /// True when a collapsed zone is drawn in the intermediate band next to the center
            /// instead of taking a slot along its edge; while true the zone does not count in the
            /// side's visibleCount.
            /// </summary>
            public bool collapsedIntoIntermediateArea;
        }
        #endregion

        #region class TIntermediateInfo : NodeLayoutInfo
        /// <summary>
        /// Record for a simple node placed in the band between the center and the zones; it holds
        /// the tree below it so collapse and placement can recurse.
        /// </summary>
        class TIntermediateInfo : NodeLayoutInfo
        {
            /// <summary>
            /// Coordinates handed to setLocation when the node is placed.
            /// </summary>
            public Point location = new Point();
            /// <summary>
            /// Nested intermediate nodes one level deeper, recursed into by collapseExpandChildren,
            /// maxNestedIntermediateSize and placeIntermediate.
            /// </summary>
            public List<TIntermediateInfo> children = new List<TIntermediateInfo>();
            /// <summary>
            /// Zones directly below this node; computeStructureInvariants adds them to the side's
            /// zones list ahead of the zones of nested intermediates.
            /// </summary>
            public List<TZoneInfo> childZones = new List<TZoneInfo>();
        }
        #endregion

        #region class TSideInfo
        /// <summary>
        /// Aggregate state for one edge, recreated by rebuildSides and refilled by
        /// computeStructureInvariants and the positioning passes.
        /// </summary>
        class TSideInfo
        {
            /// <summary>
            /// Set by adjustAvailable when the zone size has shrunk to zero; positionZones then
            /// skips the side, and every zone and intermediate on it is hidden at placement.
            /// </summary>
            public bool Hidden = false;
            public int totalDepth = 0;
            /// <summary>
            /// Zones that take a slot along the edge: the side's zones, less those hidden under a
            /// collapsed parent and those moved into the band.
            /// </summary>
            public int visibleCount = 0;
            /// <summary>
            /// Zones on the side that are not collapsed; a side with none of these puts no limit on
            /// _maxSideDim or _zoneDim.
            /// </summary>
            public int fullZoneCount = 0;
            public double zoneSpacing = 0;
            /// <summary>
            /// Strip along the edge, _zoneDim deep, across which positionZones spaces the zones.
            /// </summary>
            public Rect avail;
            /// <summary>
            /// Band between the center node and the zone strip, intermediateDepth deep, where
            /// intermediate nodes and collapsed band zones are placed.
            /// </summary>
            public Rect interAvail;
            /// <summary>
            /// Depth-1 intermediate nodes on this side, in the order they appear in visuals.
            /// </summary>
            public List<TIntermediateInfo> children = new List<TIntermediateInfo>();
            /// <summary>
            /// Every zone on this side, in the depth-first order built by
            /// computeStructureInvariants, so zones sharing a parent sit next to each other.
            /// </summary>
            public List<TZoneInfo> zones = new List<TZoneInfo>();
            /// <summary>
            /// Thickness of the band across the side, computed by determineMaxIntermediateSize and
            /// subtracted from the room left for zones.
            /// </summary>
            public double intermediateDepth = 0;
        }
        #endregion

        /// <summary>
        /// Picks either a start coordinate or an extent from a Rect, so one loop can handle
        /// horizontal and vertical sides.
        /// </summary>
        private delegate double Doublinator(Rect r);
        /// <summary>
        /// Picks either the width or the height of a Size, matching the axis along which a side
        /// runs.
        /// </summary>
        private delegate double Lengther(Size s);

        /// <summary>
        /// Holds the four edge entries created by rebuildSides; every per-side count and rectangle
        /// lives here.
        /// </summary>
        private Dictionary<OutCodes, TSideInfo> _sides = new Dictionary<OutCodes, TSideInfo>();
        /// <summary>
        /// Maps node keys to their layout records, including the center under its own key; cleared
        /// and refilled on each layoutElements.
        /// </summary>
        private Dictionary<string, NodeLayoutInfo> _nodeInfo = new Dictionary<string, NodeLayoutInfo>();

        /// <summary>
        /// Reused across layouts; its zone holds the center node's rectangle, from which every
        /// side's free space is measured.
        /// </summary>
        private TZoneInfo _centerZone = new TZoneInfo();
        /// <summary>
        /// Which side owns each corner square: index 0 is top-left, 1 top-right, 2 bottom-right and
        /// 3 bottom-left. A side that owns a corner may run its zones into it.
        /// </summary>
        private OutCodes[] _corners = new OutCodes[4];
        /// <summary>
        /// Zones collapsed through collapseExpandNode; computeWhereCollapsedZonesGo revisits them
        /// on every positioning pass, and computeStructureInvariants does not clear this list.
        /// </summary>
        private List<TZoneInfo> _collapsedZones = new List<TZoneInfo>();

        /// <summary>
        /// Half the arrange size; the center node is centered on this point and complex zones
        /// measure their angle from it.
        /// </summary>
        private double _midpointX;
        private double _midpointY;
        private double _layoutWidth;
        private double _layoutHeight;

        /// <summary>
        /// Side length of a full zone's square, shared by every expanded zone on every side.
        /// </summary>
        private double _zoneDim;
        /// <summary>
        /// Value of _zoneDim before the latest computeZoneDimAndCorners run.
        /// </summary>
        private double _zoneDimOld;
        /// <summary>
        /// Largest zone depth that fits on every side that has expanded zones, after padding, gap
        /// and band depth are taken off.
        /// </summary>
        private double _maxSideDim;
        /// <summary>
        /// Spacing between zones and between a zone strip and its neighbors, also used as the inset
        /// inside the band.
        /// </summary>
        private double _interzoneGap = 1;

        /// <summary>
        /// Margin kept free at each edge of the layout.
        /// </summary>
        private double _screenPadding = 2;

        /// <summary>
        /// Length of every move and fade animation, 500 milliseconds.
        /// </summary>
        private Duration animationTime = new Duration(new TimeSpan(0, 0, 0, 0, 500));

        /// <summary>
        /// Leaves the hint column unset and creates the four side entries, so _sides lookups work
        /// before the first layout.
        /// </summary>
        public ZoneClusterLayoutStrategy(NLElementDataProvider dataProvider)
        {
            NodeDataProvider = dataProvider;
            IntermediateNodePositionHintColumn = null;

            rebuildSides();
        }

        /// <summary>
        /// Collapses (flag true) or expands (flag false) the node with the given key and animates
        /// the chart into its new layout; the visuals are moved for real only when the storyboard
        /// completes in s_Completed.
        /// </summary>
        public void collapseExpandNode(  List<List<ISimpleNodeLinkElementVisual>> visuals, string key, bool flag)
        {
            NodeLayoutInfo info;

            // info stays null for a key not in _nodeInfo, which skips the whole body, so no
            // animation runs and no done event is raised.
            _nodeInfo.TryGetValue(key, out info);

            if (info != null)
            {
                Storyboard collapseAnimation = new Storyboard();
                // s_Completed does the final placement and raises OnCollapseAnimationDone, so the
                // layout records and the visuals differ until the animation ends.
                collapseAnimation.Completed += new EventHandler(s_Completed);

                // Kept so s_Completed can place the links of the same visuals once the animation
                // ends.
                _animatingVisuals = visuals;

                // An intermediate collapses by hiding its whole subtree; first is true so its own
                // node is not faded out.
                if (info is TIntermediateInfo)
                {
                    collapseExpandChildren(visuals, (info as TIntermediateInfo), flag, collapseAnimation, true);

                    // flip switch
                    (info as TIntermediateInfo).Hidden = false;     // because this switch only matters in layout, not in model or in controller.
                }
                else
                {
                    // For a zone only the zone itself changes state, and its collapsed size is
                    // used instead of a full square.
                    TZoneInfo z = info as TZoneInfo;
                    if (z != null)
                    {
                        z.Collapsed = flag;

                        // Tracked so computeWhereCollapsedZonesGo can decide on each pass whether
                        // the zone sits on the edge or in the band.
                        if (flag)
                            _collapsedZones.Add(z);
                        else
                            _collapsedZones.Remove(z);

                        // Reset so the recount below treats the zone as being on the edge;
                        // computeWhereCollapsedZonesGo may move it into the band again and adjust
                        // visibleCount when positionClusters runs.
                        z.collapsedIntoIntermediateArea = false;
                    }

                    // Recounts the side from scratch: hidden zones are skipped, collapsed zones
                    // count only as visible unless moved into the band, and expanded zones count
                    // in both. Three zones, one hidden, one collapsed and one expanded, give
                    // visibleCount 2 and fullZoneCount 1.
                    int fullZoneCount = 0;
                    int visibleCount = 0;
                    TSideInfo sideInfo = _sides[z.side];
                    foreach (TZoneInfo zi in sideInfo.zones)
                    {
                        if (!zi.Hidden)
                        {
                            if (zi.Collapsed)
                            {
                                if (!zi.collapsedIntoIntermediateArea)
                                    visibleCount++;
                            }
                            else
                            {
                                fullZoneCount++;
                                visibleCount++;
                            }
                        }
                    }

                    sideInfo.visibleCount = visibleCount;
                    sideInfo.fullZoneCount = fullZoneCount;
                }

                // True when the side has no expanded zone left; then every zone on the side runs
                // its pre-layout animation, not only the toggled node.
                bool allOnOneSide = _sides[info.side].fullZoneCount == 0;

                // Each prelayoutCollapseAnimate call can raise this through ref; the move
                // animations built later start after this many seconds.
                double preTimeSec = 0;

                if (allOnOneSide)
                {
                    foreach (TZoneInfo z2 in _sides[info.side].zones)
                        if (z2.node is ICollapsibleNode)
                            (z2.node as ICollapsibleNode).prelayoutCollapseAnimate(collapseAnimation, animationTime, _zoneDim, allOnOneSide, ref preTimeSec);
                }
                else
                {
                    if (info.node is ICollapsibleNode)
                        (info.node as ICollapsibleNode).prelayoutCollapseAnimate(collapseAnimation, animationTime, _zoneDim, allOnOneSide, ref preTimeSec);
                }

                // Same geometry steps as resizeElements, without re-centering, computed into the
                // layout records from the updated counts; no visual moves until the storyboard
                // completes.
                computeMaxDim();
                computeIntermediateSizes();
                positionClusters();
                positionIntermediates();

                // Read by animateZones and placeLinks to hide and then restore links into the
                // changing node or side, and by s_Completed for the post-layout animation.
                _collapsingNode = info;
                animateZones(visuals, collapseAnimation, preTimeSec);
                collapseAnimation.Begin();
            }
        }
        /// <summary>
        /// Recurses depth first through nested intermediates before handling this node's own zones,
        /// setting Collapsed and Hidden to flag on every node below and adding an opacity fade for
        /// each. At every level the side counts move by that node's number of direct zones, so an
        /// intermediate with two zones and a nested one with three changes both counts by five in
        /// total.
        /// </summary>
        private void collapseExpandChildren(List<List<ISimpleNodeLinkElementVisual>> visuals, TIntermediateInfo intermediate, bool flag, Storyboard collapseAnimation, bool first)
        {

            foreach (TIntermediateInfo child in intermediate.children)
                collapseExpandChildren(visuals, child, flag, collapseAnimation, false);

            foreach (TZoneInfo child in intermediate.childZones)
            {
                child.Collapsed = flag;
                child.Hidden = flag;

                // Fades from 1 to 0 when collapsing and from 0 to 1 when expanding;
                // FillBehavior.Stop drops the animated value at the end, so final visibility comes
                // from Hidden at placement.
                DoubleAnimation a = new DoubleAnimation(flag?1:0, flag?0:1, animationTime, FillBehavior.Stop);
                collapseAnimation.Children.Add(a);
                Storyboard.SetTarget(a, child.node.getVisual());
                Storyboard.SetTargetProperty(a, new PropertyPath("Opacity"));
            }

            intermediate.Collapsed = flag;
            intermediate.Hidden = flag;

            // The node the call started from is left visible here; the caller then resets its
            // Hidden flag.
            if (!first)
            {
                DoubleAnimation a = new DoubleAnimation(flag ? 1 : 0, flag ? 0 : 1, animationTime, FillBehavior.Stop);
                collapseAnimation.Children.Add(a);
                Storyboard.SetTarget(a, intermediate.node.getVisual());
                Storyboard.SetTargetProperty(a, new PropertyPath("Opacity"));
            }

            if (flag)
            {
                _sides[intermediate.side].visibleCount -= intermediate.childZones.Count;
                _sides[intermediate.side].fullZoneCount -= intermediate.childZones.Count;
            }
            else
            {
                _sides[intermediate.side].visibleCount += intermediate.childZones.Count;
                _sides[intermediate.side].fullZoneCount += intermediate.childZones.Count;
            }
        }

        /// <summary>
        /// Adds move animations for every visible zone and every visible simple depth-1
        /// intermediate, from its current Canvas position to the position just computed, plus
        /// end-point animations for every link. All of them begin after preTimeSec, so they follow
        /// the pre-layout animations.
        /// </summary>
        private void animateZones(List<List<ISimpleNodeLinkElementVisual>> visuals, Storyboard collapseAnimation, double preTimeSec)
        {
            TimeSpan preTimeSpan = TimeSpan.FromSeconds(preTimeSec);

            foreach (KeyValuePair<OutCodes, TSideInfo> kv in _sides)
            {
                foreach (TZoneInfo z in kv.Value.zones)
                {
                    if (!z.Hidden)
                    {
                        // Animates Canvas.Left and Canvas.Top from getLocation, the node's present
                        // spot, to the corner of the rectangle computed in the layout pass.
                        DoubleAnimation ax = new DoubleAnimation(z.node.getLocation().X, z.zone.X, animationTime, FillBehavior.Stop);
                        ax.BeginTime = new TimeSpan?(preTimeSpan);
                        collapseAnimation.Children.Add(ax);
                        DoubleAnimation ay = new DoubleAnimation(z.node.getLocation().Y, z.zone.Y, animationTime, FillBehavior.Stop);
                        ay.BeginTime = new TimeSpan?(preTimeSpan);
                        collapseAnimation.Children.Add(ay);

                        Storyboard.SetTargetProperty(ax, new PropertyPath(Canvas.LeftProperty));
                        Storyboard.SetTarget(ax, z.node.getVisual());
                        Storyboard.SetTargetProperty(ay, new PropertyPath(Canvas.TopProperty));
                        Storyboard.SetTarget(ay, z.node.getVisual());
                    }
                }

                // Only the depth-1 intermediates in the side list are animated here; nested ones
                // jump to their place when s_Completed runs placeIntermediates.
                foreach (TIntermediateInfo inter in kv.Value.children)
                {
                    if (inter.node.IsSimple && !inter.Hidden)
                    {
                        DoubleAnimation ax = new DoubleAnimation(inter.node.getLocation().X, inter.location.X, animationTime, FillBehavior.Stop);
                        ax.BeginTime = new TimeSpan?(preTimeSpan);
                        collapseAnimation.Children.Add(ax);
                        DoubleAnimation ay = new DoubleAnimation(inter.node.getLocation().Y, inter.location.Y, animationTime, FillBehavior.Stop);
                        ay.BeginTime = new TimeSpan?(preTimeSpan);
                        collapseAnimation.Children.Add(ay);

                        Storyboard.SetTargetProperty(ax, new PropertyPath(Canvas.LeftProperty));
                        Storyboard.SetTarget(ax, inter.node.getVisual());
                        Storyboard.SetTargetProperty(ay, new PropertyPath(Canvas.TopProperty));
                        Storyboard.SetTarget(ay, inter.node.getVisual());
                    }
                }
            }

            // Node lists are recognised by their first element and skipped; every element of the
            // remaining lists is treated as a link.
            foreach (List<ISimpleNodeLinkElementVisual> es in visuals)
            {
                if (es == null || es.Count == 0 || es[0].isNode())
                    continue;

                foreach (ISimpleNodeLinkElementVisual visual in es)
                {
                    ISimpleLinkVisual currentLink = (ISimpleLinkVisual)visual;

                    NodeLayoutInfo targetInfo = null;
                    if (currentLink.TargetNode.getKey() != null)
                        _nodeInfo.TryGetValue(currentLink.TargetNode.getKey(), out targetInfo);

                    NodeLayoutInfo sourceInfo = null;
                    if (currentLink.SourceNode.getKey() != null)
                        _nodeInfo.TryGetValue(currentLink.SourceNode.getKey(), out sourceInfo);

                    // Links whose source or target has no layout record are left as they are.
                    if (targetInfo == null || sourceInfo == null)
                        continue;

                    // The link is hidden during the animation when it points at the toggled node,
                    // or at any node on its side once that side has no expanded zone; placeLinks
                    // makes it visible again under the same test.
                    if (_collapsingNode != null && ((_sides[_collapsingNode.side].fullZoneCount == 0 && targetInfo.side == _collapsingNode.side) ||
                        (targetInfo == _collapsingNode)))
                        visual.getVisual().Visibility = Visibility.Hidden;

                    // x and y become the attach point relative to the target's top-left corner:
                    // the link joint of a complex node, an edge point for other non-intermediate
                    // targets, or the node's center.
                    double x = 0, y = 0;
                    if (!currentLink.TargetNode.IsSimple && (currentLink.TargetNode as IComplexNodeVisual).HasLinkJoint)
                    {
                        x = (currentLink.TargetNode as IComplexNodeVisual).LinkJoint.X;
                        y = (currentLink.TargetNode as IComplexNodeVisual).LinkJoint.Y;

                        // When the target is about to reappear, its joint was measured at its
                        // current size, so it is scaled to the new zone size; a width of 200 with
                        // _zoneDim 100 turns a joint at (150, 40) into (75, 20), and a zero width
                        // keeps a scale of 1.
                        if (targetInfo.Hidden != currentLink.TargetNode.Hidden && !targetInfo.Hidden)
                        {
                            double scale = (currentLink.TargetNode.getNodeSize().Width > 0) ? (_zoneDim / currentLink.TargetNode.getNodeSize().Width) : 1;
                            x *= scale;
                            y *= scale;
                        }
                    }
                    else if (targetInfo != null && !(currentLink.TargetNode is ClusterIntermediateNodeVisual))
                        BaseNodeLeafLayoutStrategy.computeTargetEdgeLocalOffset(targetInfo.node, targetInfo.side, out x, out y);
                    else
                    {
                        x = currentLink.TargetNode.getNodeSize().Width / 2;
                        y = currentLink.TargetNode.getNodeSize().Height / 2;
                    }

                    // Falls back to the target's center on each axis whose offset is not a finite
                    // number.
                    if (double.IsInfinity(x) || double.IsNaN(x))
                        x = currentLink.TargetNode.getNodeSize().Width / 2;
                    if (double.IsInfinity(y) || double.IsNaN(y))
                        y = currentLink.TargetNode.getNodeSize().Height / 2;

                    // New center of the source after the pending layout; the center node's record
                    // is a TZoneInfo, so links from the center also take this branch.
                    Point source = new Point();
                    if (sourceInfo is TZoneInfo)
                    {
                        source.X = ((TZoneInfo)sourceInfo).zone.X + sourceInfo.node.getNodeSize().Width / 2;
                        source.Y = ((TZoneInfo)sourceInfo).zone.Y + sourceInfo.node.getNodeSize().Height / 2;
                    }
                    else if (sourceInfo is TIntermediateInfo)
                    {
                        source.X = ((TIntermediateInfo)sourceInfo).location.X + sourceInfo.node.getNodeSize().Width / 2;
                        source.Y = ((TIntermediateInfo)sourceInfo).location.Y + sourceInfo.node.getNodeSize().Height / 2;
                    }

                    // Where the source's center is on screen now, which is the start point of the
                    // animation.
                    Point currentSource = new Point();
                    currentSource.X = sourceInfo.node.getLocation().X + sourceInfo.node.getNodeSize().Width / 2;
                    currentSource.Y = sourceInfo.node.getLocation().Y + sourceInfo.node.getNodeSize().Height / 2;

                    // New attach point on the target, from the computed zone or location plus the
                    // offset above.
                    Point realTarget = new Point();
                    if (targetInfo is TZoneInfo)
                    {
                        realTarget.X = ((TZoneInfo)targetInfo).zone.X + x;
                        realTarget.Y = ((TZoneInfo)targetInfo).zone.Y + y;
                    }
                    else if (targetInfo is TIntermediateInfo)
                    {
                        realTarget.X = ((TIntermediateInfo)targetInfo).location.X + x;
                        realTarget.Y = ((TIntermediateInfo)targetInfo).location.Y + y;
                    }

                    // Current on-screen attach point on the target.
                    Point realTarget2 = new Point();
                    realTarget2.X = targetInfo.node.getLocation().X + x;
                    realTarget2.Y = targetInfo.node.getLocation().Y + y;

                    // The target's visibility is about to change. The start point moves to the new
                    // source, and the end point either shrinks from the target into the source
                    // when hiding or grows from the source out to the target when showing. The
                    // Line's own coordinates are then set to the final values, because
                    // FillBehavior.Stop returns them to their base values when the animation ends.
                    if (targetInfo.Hidden != currentLink.TargetNode.Hidden)
                    {
                        if (!targetInfo.Hidden)
                            currentLink.Hidden = false;

                        DoubleAnimation a1 = new DoubleAnimation(currentSource.X, source.X, animationTime, FillBehavior.Stop);
                        a1.BeginTime = new TimeSpan?(preTimeSpan);
                        collapseAnimation.Children.Add(a1);
                        Storyboard.SetTarget(a1, currentLink.getVisual());
                        Storyboard.SetTargetProperty(a1, new PropertyPath(Line.X1Property));
                        DoubleAnimation a2 = new DoubleAnimation(currentSource.Y, source.Y, animationTime, FillBehavior.Stop);
                        a2.BeginTime = new TimeSpan?(preTimeSpan);
                        collapseAnimation.Children.Add(a2);
                        Storyboard.SetTarget(a2, currentLink.getVisual());
                        Storyboard.SetTargetProperty(a2, new PropertyPath(Line.Y1Property));

                        DoubleAnimation b1;
                        if (targetInfo.Hidden)
                            b1 = new DoubleAnimation(realTarget.X, source.X, animationTime, FillBehavior.Stop);
                        else
                            b1 = new DoubleAnimation(currentSource.X, realTarget.X, animationTime, FillBehavior.Stop);
                        b1.BeginTime = new TimeSpan?(preTimeSpan);
                        collapseAnimation.Children.Add(b1);
                        Storyboard.SetTarget(b1, currentLink.getVisual());
                        Storyboard.SetTargetProperty(b1, new PropertyPath(Line.X2Property));

                        DoubleAnimation b2;
                        if (targetInfo.Hidden)
                            b2 = new DoubleAnimation(realTarget.Y, source.Y, animationTime, FillBehavior.Stop);
                        else
                            b2 = new DoubleAnimation(currentSource.Y, realTarget.Y, animationTime, FillBehavior.Stop);
                        b2.BeginTime = new TimeSpan?(preTimeSpan);
                        collapseAnimation.Children.Add(b2);
                        Storyboard.SetTarget(b2, currentLink.getVisual());
                        Storyboard.SetTargetProperty(b2, new PropertyPath(Line.Y2Property));

                        (currentLink.getVisual() as Line).X1 = source.X;
                        (currentLink.getVisual() as Line).Y1 = source.Y;
                        (currentLink.getVisual() as Line).X2 = targetInfo.Hidden ? source.X : realTarget.X;
                        (currentLink.getVisual() as Line).Y2 = targetInfo.Hidden ? source.Y : realTarget.Y;
                    }
                    else if (targetInfo.Hidden)
                    {
                        (currentLink.getVisual() as Line).X1 = source.X;
                        (currentLink.getVisual() as Line).Y1 = source.Y;
                        (currentLink.getVisual() as Line).X2 = source.X;
                        (currentLink.getVisual() as Line).Y2 = source.Y;
                    }
                    else
                    {
                        // Both ends stay visible and slide from their current to their new
                        // positions, with the base values again set to the end points.
                        DoubleAnimation c1 = new DoubleAnimation(currentSource.X, source.X, animationTime, FillBehavior.Stop);
                        collapseAnimation.Children.Add(c1);
                        c1.BeginTime = new TimeSpan?(preTimeSpan);
                        DoubleAnimation c2 = new DoubleAnimation(currentSource.Y, source.Y, animationTime, FillBehavior.Stop);
                        collapseAnimation.Children.Add(c2);
                        c2.BeginTime = new TimeSpan?(preTimeSpan);

                        Storyboard.SetTargetProperty(c1, new PropertyPath(Line.X1Property));
                        Storyboard.SetTarget(c1, currentLink.getVisual());
                        Storyboard.SetTargetProperty(c2, new PropertyPath(Line.Y1Property));
                        Storyboard.SetTarget(c2, currentLink.getVisual());

                        DoubleAnimation d1 = new DoubleAnimation(realTarget2.X, realTarget.X, animationTime, FillBehavior.Stop);
                        collapseAnimation.Children.Add(d1);
                        d1.BeginTime = new TimeSpan?(preTimeSpan);
                        DoubleAnimation d2 = new DoubleAnimation(realTarget2.Y, realTarget.Y, animationTime, FillBehavior.Stop);
                        collapseAnimation.Children.Add(d2);
                        d2.BeginTime = new TimeSpan?(preTimeSpan);

                        Storyboard.SetTargetProperty(d1, new PropertyPath(Line.X2Property));
                        Storyboard.SetTarget(d1, currentLink.getVisual());
                        Storyboard.SetTargetProperty(d2, new PropertyPath(Line.Y2Property));
                        Storyboard.SetTarget(d2, currentLink.getVisual());

                        (currentLink.getVisual() as Line).X1 = source.X;
                        (currentLink.getVisual() as Line).Y1 = source.Y;
                        (currentLink.getVisual() as Line).X2 = realTarget.X;
                        (currentLink.getVisual() as Line).Y2 = realTarget.Y;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the collapse storyboard finishes: it detaches itself, stops the clock, and
        /// places zones, intermediates and links from the records computed in collapseExpandNode.
        /// The center is not placed again, since collapseExpandNode does not reposition it.
        /// </summary>
        private void s_Completed(object sender, EventArgs e)
        {
            ((ClockGroup)sender).Completed -= new EventHandler(s_Completed);
            ((ClockGroup)sender).Controller.Stop();

            // Cleared because placeClusters and placeIntermediates add every hidden node again.
            HiddenNodes.Clear();
            placeClusters(false);
            placeIntermediates();
            // _collapsingNode is still set here, so placeLinks restores the links hidden in
            // animateZones before it is cleared below.
            placeLinks(_animatingVisuals);
            _animatingVisuals = null;

            if (_collapsingNode != null && _collapsingNode.node is ICollapsibleNode)
            {
                Storyboard postCollapseAnimation = new Storyboard();
                // The node may add its own post-layout animation; when it reports none, the done
                // event is raised at once.
                bool b = (_collapsingNode.node as ICollapsibleNode).postlayoutCollapseAnimate(postCollapseAnimation);

                if (b)
                {
                    postCollapseAnimation.Completed += new EventHandler(post_Completed);
                    postCollapseAnimation.Begin();
                }
                else
                    OnCollapseAnimationDone(this, null);

                _collapsingNode = null;
            }
            else
            {
                OnCollapseAnimationDone(this, null);
            }
        }

        /// <summary>
        /// Node being collapsed or expanded, from collapseExpandNode until s_Completed starts its
        /// post-layout step.
        /// </summary>
        NodeLayoutInfo _collapsingNode = null;

        /// <summary>
        /// Raised after a collapse or expand has finished its layout and any post-layout animation.
        /// </summary>
        public event EventHandler OnCollapseAnimationDone;

        /// <summary>
        /// Ends the post-layout animation and signals completion.
        /// </summary>
        void post_Completed(object sender, EventArgs args)
        {
            ((ClockGroup)sender).Completed -= new EventHandler(post_Completed);
            ((ClockGroup)sender).Controller.Stop();

            OnCollapseAnimationDone(this, null);
        }

        #region INodeLinkLayoutStrategy Members
        public LayoutStrategies LayoutStrategy
        {
            get
            {
                return LayoutStrategies.ZoneClusters;
            }
        }

        /// <summary>
        /// The layout fits the arrange size and does not scroll.
        /// </summary>
        public bool IsScrollingLayout
        {
            get { return false; }
        }

        /// <summary>
        /// Visuals hidden by the latest placement pass, cleared and refilled on each pass.
        /// </summary>
        private List<ISimpleNodeVisual> _hiddenNodes = new List<ISimpleNodeVisual>();
        public List<ISimpleNodeVisual> HiddenNodes
        {
            get { return _hiddenNodes; }
        }

        public NLElementDataProvider NodeDataProvider { get; private set; }

        /// <summary>
        /// Name of the data column read for each node's side hint when the node has no
        /// "hintoverride" property.
        /// </summary>
        public String IntermediateNodePositionHintColumn { get; set; }

        /// <summary>
        /// Recomputes geometry for a new arrange size from the structure built by the last
        /// computeStructureInvariants, then writes it to the visuals; visuals[0][0] is the center
        /// node. Order matters: band depths feed computeMaxDim inside positionCenter, _maxSideDim
        /// feeds positionClusters, and zone rectangles feed positionIntermediates.
        /// </summary>
        public void resizeElements(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize)
        {
            // Nothing is laid out without a center node.
            if (visuals == null || visuals.Count == 0)
                return;

            if (visuals[0] == null || visuals[0].Count == 0)
                return;

            

            computeSizeInvariants(visuals, arrangeSize);
            computeIntermediateSizes();
            positionCenter((ISimpleNodeVisual)visuals[0][0]);
            positionClusters();
            positionIntermediates();


            // Emptied before placement adds the hidden nodes of this pass.
            HiddenNodes.Clear();
            placeCenterNode((ISimpleNodeVisual)visuals[0][0]);
            placeClusters(false);
            placeIntermediates();
            placeLinks(visuals);
        }

        /// <summary>
        /// Visuals of the collapse in progress, held until s_Completed places their links.
        /// </summary>
        private List<List<ISimpleNodeLinkElementVisual>> _animatingVisuals = null;

        /// <summary>
        /// Full layout: rebuilds every per-node and per-side record from the visual lists, then
        /// sizes and places them.
        /// </summary>
        public void layoutElements(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize)
        {
            if (visuals == null || visuals.Count == 0)
                return;

            if (visuals[0] == null || visuals[0].Count == 0)
                return;

            computeStructureInvariants(visuals);

            resizeElements(visuals, moreVisuals, premoreVisuals, arrangeSize);
        }


        /// <summary>
        /// Always returns false; this strategy does no separate leaf update.
        /// </summary>
        public bool updateLeaves(List<List<ISimpleNodeLinkElementVisual>> visuals, Size arrangeSize)
        {
            // not supported
            return false;
        }

        #endregion

        #region INodeLinkLayoutStrategy Members

        /// <summary>
        /// Left empty; this strategy takes no settings from a strategy model.
        /// </summary>
        public virtual void applyStrategyModel(ILayoutStrategyModel strategyModel)
        { }

        #endregion

        /// <summary>
        /// Replaces all four side records, dropping their counts, lists and rectangles.
        /// </summary>
        private void rebuildSides()
        {
            _sides[OutCodes.Top] = new TSideInfo();
            _sides[OutCodes.Right] = new TSideInfo();
            _sides[OutCodes.Bottom] = new TSideInfo();
            _sides[OutCodes.Left] = new TSideInfo();
        }

        /// <summary>
        /// Builds the layout records. visuals[0] holds the center, and the lists at even indices
        /// from 2 up hold node levels, so level i/2 comes from visuals[i]; odd lists are not read
        /// here. A node whose parent key has no record yet gets no record, so parents must sit in
        /// an earlier level. The side of a depth-1 node defaults to Bottom, is replaced by a
        /// "hintoverride" model value or else by the hint column value, and falls back to Bottom
        /// when the hint converts to None.
        /// </summary>
        private void computeStructureInvariants(List<List<ISimpleNodeLinkElementVisual>> visuals)
        {
            String hintValue=null;
            bool useHintOverride;
            OutCodes hintOutCode = OutCodes.None;

            _nodeInfo.Clear();
            rebuildSides();

            _centerZone.node = (ISimpleNodeVisual)visuals[0][0];
            _centerZone.Hidden = false; // can't be hidden
            _nodeInfo[visuals[0][0].getKey()] = _centerZone;

            List<NodeLayoutInfo> depth1 = new List<NodeLayoutInfo>();
            for (int i = 2; i < visuals.Count; i += 2)
            {
                for (int j = 0; j < visuals[i].Count; j++)
                {
                    ISimpleNodeVisual child = (ISimpleNodeVisual)visuals[i][j];

                    // Every node starts from Bottom; the hint found below matters only for depth-1
                    // nodes, since deeper ones take their parent's side.
                    hintOutCode = OutCodes.Bottom;

                    if (child.getElement() != null)
                    {
                        useHintOverride = false;

                        // A model property wins over the data column.
                        if (child.VModel.getPropertyValue<string>("hintoverride", out hintValue))
                        {
                            useHintOverride = true;
                        }
                        else if (NodeDataProvider.GetDataValue<string>(child.getElement(), IntermediateNodePositionHintColumn, ref hintValue))
                        {
                            useHintOverride = true;
                        }
                        if (useHintOverride)
                        {
                            hintOutCode = OutCodesHelper.convertHint(hintValue);

                            if(hintOutCode  == OutCodes.None)
                                hintOutCode = OutCodes.Bottom;                            
                        }
                    }


                    // Simple nodes become intermediate records, all others become zones.
                    if (child.IsSimple)
                    {
                        TIntermediateInfo inter = new TIntermediateInfo();
                        inter.depth = i / 2;
                        inter.parentNodeKey = child.getParentNodeKey();
                        inter.node = child;

                        if (child is ICollapsibleNode)
                            inter.Collapsed = (child as ICollapsibleNode).Collapsed;

                        // Depth-1 intermediates hang directly off the side; deeper ones are
                        // attached to their parent's children and share its side.
                        if (inter.depth == 1)
                        {
                            _sides[hintOutCode].children.Add(inter);
                            inter.side = hintOutCode;
                            depth1.Add(inter);
                        }
                        else
                        {
                            NodeLayoutInfo parentInfo;
                            // Without a recorded parent this node gets no record, and so nothing
                            // below it will either.
                            if (!_nodeInfo.TryGetValue(child.getParentNodeKey(), out parentInfo))
                            {
                                continue;
                            }

                            (parentInfo as TIntermediateInfo).children.Add(inter);
                            inter.side = parentInfo.side;

                            // A collapsed parent hides this intermediate too.
                            if (parentInfo.Collapsed)
                            {
                                inter.Collapsed = true;
                                inter.Hidden = true;
                            }
                        }

                        _nodeInfo[child.getElement().getKey()] = inter;
                    }
                    else
                    {
                        TZoneInfo zone = new TZoneInfo();
                        zone.depth = i / 2;
                        zone.node = child;
                        zone.parentNodeKey = child.getParentNodeKey();

                        // Depth-1 zones are placed straight on their side; deeper zones are listed
                        // under their parent intermediate.
                        if (i == 2)
                        {
                            zone.side = hintOutCode;
                            depth1.Add(zone);
                        }
                        else
                        {
                            NodeLayoutInfo parentInfo;
                            if (!_nodeInfo.TryGetValue(child.getParentNodeKey(), out parentInfo))
                            {
                                continue;
                            }

                            // The parent of a zone below depth 1 is taken to be an intermediate.
                            TIntermediateInfo parentInter = (TIntermediateInfo)parentInfo;
                            parentInter.childZones.Add(zone);
                            zone.side = ((TIntermediateInfo)parentInfo).side;


                            if (parentInter.Collapsed)
                            {
                                zone.Collapsed = true;
                                zone.Hidden = true;

                                // This decrement runs before visibleCount is set from zones.Count
                                // at the end, so a zone hidden under a collapsed parent ends up
                                // without an edge slot.
                                _sides[zone.side].visibleCount--;
                            }
                        }
                        _nodeInfo[child.getKey()] = zone;

                    }
                }
            }

            // compute max depth on each side as max sum of intermediate depths and max zone depths

            bool done = false;
            // Iterative depth-first walk that appends zones to their side's list: an
            // intermediate's own zones go in first, then the walk descends into its nested
            // intermediates and returns upward when a level's list runs out. position[d] is the
            // index reached at level d and depthInfo[d] the list being walked there; both are
            // sized visuals.Count/2+1 so every level fits, e.g. 7 lists give 4 entries.
            int[] position = new int[visuals.Count / 2 + 1];
            List<NodeLayoutInfo>[] depthInfo = new List<NodeLayoutInfo>[visuals.Count / 2 + 1];
            for (int i = 0; i < position.Length; i++)
            {
                position[i] = 0;
                depthInfo[i] = new List<NodeLayoutInfo>();
            }
            // The walk starts at the depth-1 records in visuals order, so sides list their zones
            // in that order.
            depthInfo[0] = depth1;

            int depth = 0;

            while (!done)
            {
                // Level finished: go back up one level and step past the intermediate just
                // descended from; finishing level 0 ends the walk.
                if (position[depth] >= depthInfo[depth].Count)
                {
                    if (depth == 0)
                        break;
                    else
                    {
                        depth--;
                        position[depth]++;
                    }
                }
                else
                {
                    NodeLayoutInfo info = depthInfo[depth][position[depth]];

                    if (info is TIntermediateInfo)
                    {
                        TIntermediateInfo interInfo = info as TIntermediateInfo;
                        foreach (TZoneInfo zi in interInfo.childZones)
                            _sides[info.side].zones.Add(zi);

                        // Descends without advancing position[depth], so the same entry is stepped
                        // past only once its children are done.
                        if (interInfo.children.Count > 0)
                        {
                            depth++;
                            position[depth] = 0;

                            depthInfo[depth].Clear();
                            foreach (TIntermediateInfo newInter in interInfo.children)
                                depthInfo[depth].Add(newInter);
                        }
                        else
                        {
                            position[depth]++;
                        }
                    }
                    else
                    {
                        _sides[info.side].zones.Add((TZoneInfo)info);
                        position[depth]++;
                    }
                    
                }
            }

            // visibleCount adds the zone count onto the decrements made above, and fullZoneCount
            // counts non-collapsed zones. Four zones with one hidden under a collapsed parent end
            // with visibleCount -1 + 4 = 3 and fullZoneCount 3.
            foreach (OutCodes outCode in AllCodes)
            {
                _sides[outCode].visibleCount += _sides[outCode].zones.Count;

                foreach (TZoneInfo info in _sides[outCode].zones)
                {
                    if (!info.Collapsed)
                        _sides[outCode].fullZoneCount++;
                }
            }
        }

        /// <summary>
        /// Records the arrange size and its midpoint.
        /// </summary>
        private void computeSizeInvariants(List<List<ISimpleNodeLinkElementVisual>> visuals, Size arrangeSize)
        {
            _layoutWidth = arrangeSize.Width;
            _layoutHeight = arrangeSize.Height;
            _midpointX = _layoutWidth / 2;
            _midpointY = _layoutHeight / 2;
        }

        /// <summary>
        /// Sets the center node's volume from the layout size, centers its rectangle on the
        /// midpoint, and derives _maxSideDim from the result.
        /// </summary>
        private void positionCenter(ISimpleNodeVisual centerNode)
        {

            // An 800 by 250 layout is not Tiny, but its height is under 300, so the center becomes
            // Small.
            if (centerNode is IVolumable)
            {
                if (_layoutWidth < Center_Tiny_Cutoff_Width || _layoutHeight < Center_Tiny_Cutoff_Height)
                    (centerNode as IVolumable).CurrentVolumn = Volume.Tiny;
                else if (_layoutWidth < Center_Small_Cutoff_Width || _layoutHeight < Center_Small_Cutoff_Height)
                    (centerNode as IVolumable).CurrentVolumn = Volume.Small;
                else
                    (centerNode as IVolumable).CurrentVolumn = Volume.Normal;

                // Measured with unlimited room so it recomputes its desired size for the new
                // volume before the size is read below.
                centerNode.getVisual().Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }

            // An 800 by 600 layout and a 100 by 60 center node give the rectangle (350, 270, 100,
            // 60).
            _centerZone.zone.X = _midpointX - centerNode.getNodeSize().Width / 2;
            _centerZone.zone.Y = _midpointY - centerNode.getNodeSize().Height / 2;
            _centerZone.zone.Width = centerNode.getNodeSize().Width;
            _centerZone.zone.Height = centerNode.getNodeSize().Height;
            _centerZone.maxZone = _centerZone.zone;

            computeMaxDim();
        }

        /// <summary>
        /// Finds the largest zone depth that fits on all sides holding expanded zones. For each
        /// such side it takes the distance from the center rectangle to the layout edge, less gap
        /// and padding, less the band depth when the side has intermediates. Sides without expanded
        /// zones leave the starting value, the smaller layout dimension minus both paddings.
        /// </summary>
        private void computeMaxDim()
        {
            _maxSideDim = Math.Min(_layoutWidth, _layoutHeight) - 2 * _screenPadding;  // assume that there are max plenty.  later on we will figure it out

            foreach (OutCodes outCode in AllCodes)
            {
                TSideInfo s = _sides[outCode];
                double len = _maxSideDim;

                if (s.fullZoneCount > 0)
                {
                    switch (outCode)
                    {
                        case OutCodes.Top:
                            // With the center's top at 270, padding 2 and gap 1, the top side gets
                            // 267, or 227 after a 40-deep band.
                            len = _centerZone.zone.Top;
                            break;
                        case OutCodes.Left:
                            len = _centerZone.zone.Left;
                            break;
                        case OutCodes.Right:
                            len = _layoutWidth - _centerZone.zone.Right;
                            break;
                        default: // Bottom
                            len = _layoutHeight - _centerZone.zone.Bottom;
                            break;
                    }

                    len -= (_interzoneGap + _screenPadding);

                    if (s.children.Count > 0 && s.fullZoneCount > 0)
                        len -= s.intermediateDepth;
                }

                _maxSideDim = Math.Min(_maxSideDim, len);
            }

            // Kept non-negative; a center larger than the space around it would otherwise give a
            // negative depth.
            _maxSideDim = Math.Max(_maxSideDim, 0);
        }

        #region Intermediate Node Size Computation

        /// <summary>
        /// Sets intermediate titles before reading their sizes, then stores each side's band depth
        /// measured across the side: heights for Top and Bottom, widths for Left and Right.
        /// </summary>
        private void computeIntermediateSizes()
        {
            visIntermediateLabels(OutCodes.Top);
            visIntermediateLabels(OutCodes.Right); 
            visIntermediateLabels(OutCodes.Bottom);
            visIntermediateLabels(OutCodes.Left);

            _sides[OutCodes.Top].intermediateDepth = determineMaxIntermediateSize(OutCodes.Top, (s) => s.Height, 0, true);
            _sides[OutCodes.Right].intermediateDepth = determineMaxIntermediateSize(OutCodes.Right, (s) => s.Width, 0, true);
            _sides[OutCodes.Bottom].intermediateDepth = determineMaxIntermediateSize(OutCodes.Bottom, (s) => s.Height, 0, true);
            _sides[OutCodes.Left].intermediateDepth = determineMaxIntermediateSize(OutCodes.Left, (s) => s.Width, 0, true);
        }

        /// <summary>
        /// Band depth is the largest size across the side among ClusterIntermediateNodeVisual nodes
        /// at any depth and collapsed zones moved into the band, plus one gap on each side when
        /// anything is there. Heights 30 and 24 and a band zone of 36 give 36 + 2 = 38; an empty
        /// band gives 0.
        /// </summary>
        private double determineMaxIntermediateSize(OutCodes side, Lengther lengthOf, double currMax, bool root)
        {
            currMax = maxNestedIntermediateSize(_sides[side].children, lengthOf, currMax);

            foreach (TZoneInfo zone in _sides[side].zones)
            {
                if (zone.collapsedIntoIntermediateArea)
                {
                    ICollapsibleNode collNode = zone.node as ICollapsibleNode;
                    if (collNode != null)
                        currMax = Math.Max(currMax, lengthOf(collNode.CollapsedSize));
                }
            }

            if (root && currMax > 0)
                currMax += 2.0 * _interzoneGap;

            return currMax;
        }

        /// <summary>
        /// Recurses only below ClusterIntermediateNodeVisual nodes; other node types and everything
        /// under them add nothing.
        /// </summary>
        private double maxNestedIntermediateSize(List<TIntermediateInfo> children, Lengther lengthOf, double currMax)
        {
            foreach (TIntermediateInfo inter in children)
            {
                if (inter.node is ClusterIntermediateNodeVisual)
                {
                    currMax = Math.Max(currMax, lengthOf(inter.node.getNodeSize()));
                    currMax = maxNestedIntermediateSize(inter.children, lengthOf, currMax);
                }
            }
            return currMax;
        }

        /// <summary>
        /// Shows a depth-1 cluster intermediate's title when at least one of its direct zones is a
        /// TitledBareNodeVisual showing its title label, and hides it otherwise.
        /// </summary>
        private void visIntermediateLabels(OutCodes side)
        {
            if (_sides[side].children.Count > 0)
            {
                foreach (TIntermediateInfo inter in _sides[side].children)
                {
                    ClusterIntermediateNodeVisual clusterVis = inter.node as ClusterIntermediateNodeVisual;
                    if (inter.node is ClusterIntermediateNodeVisual)
                    {
                        bool foundExpanded = false;
                        foreach (TZoneInfo zone in inter.childZones)
                        {
                            TitledBareNodeVisual clusterNodeVis = zone.node as TitledBareNodeVisual;
                            if (clusterNodeVis != null && clusterNodeVis.TitleLabelVisibility == Visibility.Visible)
                            {
                                foundExpanded = true;
                                break;
                            }
                        }

                        if (foundExpanded)
                        {
                            clusterVis.TitleVisibility = Visibility.Visible;
                        }
                        else
                        {
                            clusterVis.TitleVisibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }
        #endregion
        #region Zone Cluster Placement

        /// <summary>
        /// Order matters. Collapsed zones are assigned to edge or band first, since that changes
        /// visibleCount, _maxSideDim and band depths. Zone size and corners come next, and then
        /// each side's rectangles are set before its zones are spread across them.
        /// </summary>
        private void positionClusters()
        {
            clearBounds();

            if (_collapsedZones.Count > 0)
                computeWhereCollapsedZonesGo();

            computeZoneDimAndCorners();


            adjustAvailable(OutCodes.Top);
            positionZones(OutCodes.Top);
            adjustAvailable(OutCodes.Bottom);
            positionZones(OutCodes.Bottom);
            adjustAvailable(OutCodes.Right);
            positionZones(OutCodes.Right);
            adjustAvailable(OutCodes.Left);
            positionZones(OutCodes.Left);
        }
        /// <summary>
        /// A collapsed zone moves into the band when its side has no expanded zone or has
        /// intermediates; otherwise it stays on the edge. visibleCount follows each move, and any
        /// change re-runs computeMaxDim and computeIntermediateSizes, because band depth and side
        /// counts feed them.
        /// </summary>
        private void computeWhereCollapsedZonesGo()
        {
            bool maxDimChange = false;

            foreach (TZoneInfo zi in _collapsedZones)
            {
                TSideInfo s = _sides[zi.side];

                if (s.fullZoneCount == 0 || s.children.Count > 0)
                {
                    if (!zi.collapsedIntoIntermediateArea)
                    {
                        zi.collapsedIntoIntermediateArea = true;
                        maxDimChange = true;
                        s.visibleCount--;
                    }
                }
                else if (zi.collapsedIntoIntermediateArea)
                {
                    zi.collapsedIntoIntermediateArea = false;
                    maxDimChange = true;
                    s.visibleCount++;
                }
            }

            if (maxDimChange)
            {
                computeMaxDim();
                computeIntermediateSizes();
            }
        }

        /// <summary>
        /// Splits a length along the side into equal slots. Collapsed zones still on the edge take
        /// their collapsed extent and no slot, and absentCornerCount adds slots for corner squares
        /// taken from the side. With len 600, visibleCount 4, one collapsed zone 50 wide and one
        /// corner, 550 is shared by 4 slots, giving 137.5. With no visible zones, or no slots left,
        /// len comes back whole.
        /// </summary>
        private double computeSideDim(OutCodes side, double len, int absentCornerCount)
        {
            TSideInfo s = _sides[side];

            if (s.visibleCount == 0)
                return len;

            Lengther lengtherMaker;
            if (side == OutCodes.Top || side == OutCodes.Bottom)
                lengtherMaker = ((Size r) => { return r.Width; });
            else
                lengtherMaker = ((Size r) => { return r.Height; });

            

            int visibleZonesLeft = s.visibleCount + absentCornerCount;

            foreach (TZoneInfo zi in s.zones)
            {
                if (!zi.collapsedIntoIntermediateArea)
                {
                    ICollapsibleNode cNode = zi.node as ICollapsibleNode;
                    if (cNode != null && cNode.Collapsed)
                    {
                        len -= lengtherMaker(cNode.CollapsedSize);
                        visibleZonesLeft--;
                    }
                }
            }

            if (visibleZonesLeft <= 0)
                return len;

            return len / visibleZonesLeft;
        }

        /// <summary>
        /// Length the zones take along the side: one _zoneDim per visible zone, plus the collapsed
        /// extent of each collapsed zone on the edge. Three visible zones, one of them collapsed at
        /// 40, with _zoneDim 100 give 340.
        /// </summary>
        private double computeSideLength(OutCodes side, double zoneDim)
        {
            TSideInfo s = _sides[side];

            double len = _zoneDim * s.visibleCount;

            if (s.visibleCount != s.fullZoneCount)
            {
                Lengther lengtherMaker;
                if (side == OutCodes.Top || side == OutCodes.Bottom)
                    lengtherMaker = ((Size r) => { return r.Width; });
                else
                    lengtherMaker = ((Size r) => { return r.Height; });

                foreach (TZoneInfo zi in s.zones)
                {
                    if (zi.Collapsed && !zi.collapsedIntoIntermediateArea)
                    {
                        ICollapsibleNode cNode = zi.node as ICollapsibleNode;
                        if (cNode != null)
                        {
                            len += lengtherMaker(cNode.CollapsedSize);
                        }
                    }
                }
            }
            return len;
        }

        /// <summary>
        /// Chooses corner owners and the shared zone size in stages. It first picks corners by
        /// comparing slot sizes, then sets a zone size that makes the sides fit with their corner
        /// slots, then swaps corners where a side has spare room. Finally it sets a size that also
        /// leaves gaps and limits growth to half the step.
        /// </summary>
        private void computeZoneDimAndCorners()
        {
            // Room between the two opposite zone strips, the length left for a side's inner zones
            // before corners are settled.
            double x = (_layoutWidth - 2 * (_screenPadding + _maxSideDim));
            double y = (_layoutHeight - 2 * (_screenPadding + _maxSideDim));
            double len;

            // Next, we sort out the corner assignments.  We expect all Top and Bottom sides to receive uniform Off/On or uniform On.  This is the central cromulance assertion.
            // Since all zones on a given side are equal, the sides that are longest will "win" the corner.  Thus, top and bottom, even if not uniformly longest,
            // must win over any line segment assignments to corners.

            double topLen = computeSideDim(OutCodes.Top, x, 0);
            double bottomLen = computeSideDim(OutCodes.Bottom, x, 0);
            double leftLen = computeSideDim(OutCodes.Left, y, 0);
            double rightLen = computeSideDim(OutCodes.Right, y, 0);

            // TopLeft
            if (_sides[OutCodes.Top].visibleCount == 0)
            {
                // Top has no visible zones, so Left and Right take both top corners.
                _corners[0] = OutCodes.Left;
                _corners[1] = OutCodes.Right;
            }
            else
            {
                // The top-left corner goes to Left only when Left has visible zones and smaller
                // slots than Top; otherwise Top keeps it.
                if (leftLen < topLen && _sides[OutCodes.Left].visibleCount > 0)
                    _corners[0] = OutCodes.Left;
                else
                    _corners[0] = OutCodes.Top;

                // TopRight            
                if (rightLen < topLen && _sides[OutCodes.Right].visibleCount > 0)
                    _corners[1] = OutCodes.Right;
                else
                    _corners[1] = OutCodes.Top;
            }

            // BottomLeft
            if (_sides[OutCodes.Bottom].visibleCount == 0)
            {
                // Bottom has no visible zones, so Right and Left take both bottom corners.
                _corners[2] = OutCodes.Right;
                _corners[3] = OutCodes.Left;
            }
            else
            {
                if (leftLen < bottomLen && _sides[OutCodes.Left].visibleCount > 0)
                    _corners[3] = OutCodes.Left;
                else
                    _corners[3] = OutCodes.Bottom;

                // BottomRight            
                if (rightLen < bottomLen && _sides[OutCodes.Right].visibleCount > 0)
                    _corners[2] = OutCodes.Right;
                else
                    _corners[2] = OutCodes.Bottom;
            }

            _zoneDimOld = _zoneDim;

            // Starts at the full depth and takes the smallest slot over sides with expanded zones,
            // measured across the whole layout minus padding.
            _zoneDim = _maxSideDim;
            x = _layoutWidth - 2 * _screenPadding;
            y = _layoutHeight - 2 * _screenPadding;

            // Counts the corners this side does not own; each one takes a slot from the side. With
            // x 796, four zones on Top and only the top-left corner owned, 796 is split into 5
            // slots of 159.2.
            int cornerSharesTakenFromTop = 2;
            len = _maxSideDim;
            if (_sides[OutCodes.Top].fullZoneCount > 0)
            {
                if (_corners[0] == OutCodes.Top)
                    cornerSharesTakenFromTop--;

                if (_corners[1] == OutCodes.Top)
                    cornerSharesTakenFromTop--;

                // A side that owns both of its corners keeps the _maxSideDim starting value.
                if (cornerSharesTakenFromTop > 0)
                    len = computeSideDim(OutCodes.Top, x, cornerSharesTakenFromTop);

                _zoneDim = Math.Min(_zoneDim, len);
            }

            int cornerSharesTakenFromBottom = 2;
            len = _maxSideDim;
            if (_sides[OutCodes.Bottom].fullZoneCount > 0)
            {
                if (_corners[2] == OutCodes.Bottom)
                    cornerSharesTakenFromBottom--;

                if (_corners[3] == OutCodes.Bottom)
                    cornerSharesTakenFromBottom--;

                if (cornerSharesTakenFromBottom > 0)
                    len = computeSideDim(OutCodes.Bottom, x, cornerSharesTakenFromBottom);

                _zoneDim = Math.Min(_zoneDim, len);
            }

            int cornerSharesTakenFromLeft = 2;
            len = _maxSideDim;
            if (_sides[OutCodes.Left].fullZoneCount > 0)
            {

                if (_corners[0] == OutCodes.Left)
                    cornerSharesTakenFromLeft--;

                if (_corners[3] == OutCodes.Left)
                    cornerSharesTakenFromLeft--;

                if (cornerSharesTakenFromLeft > 0)
                    len = computeSideDim(OutCodes.Left, y, cornerSharesTakenFromLeft);

                _zoneDim = Math.Min(_zoneDim, len);
            }

            int cornerSharesTakenFromRight = 2;
            len = _maxSideDim;
            if (_sides[OutCodes.Right].fullZoneCount > 0)
            {
                if (_corners[1] == OutCodes.Right)
                    cornerSharesTakenFromRight--;

                if (_corners[2] == OutCodes.Right)
                    cornerSharesTakenFromRight--;

                if (cornerSharesTakenFromRight > 0)
                    len = computeSideDim(OutCodes.Right, y, cornerSharesTakenFromRight);

                _zoneDim = Math.Min(_zoneDim, len);
            }
            // Leaves one gap per zone and keeps the size between zero and _maxSideDim.
            _zoneDim = Math.Max(_zoneDim - _interzoneGap, 0);
            _zoneDim = Math.Min(_zoneDim, _maxSideDim);


            // decide if corners need to be put lower (other cometity)

            if (_corners[0] == OutCodes.Left
                && _sides[OutCodes.Top].fullZoneCount > 1)
            {
                // Room on Left with its corners: the available height less the top-left square
                // and, if Left does not own bottom-left, that square too. When Left's zones and
                // gaps fit in it, the corner goes back to Top. With y 596, _zoneDim 100 and Bottom
                // owning bottom-left, 396 remains, and two Left zones using 200 plus 3 gaps fit.
                double availLeft = y - _zoneDim - ((_corners[3] == OutCodes.Left) ? 0 : _zoneDim);
                if (computeSideLength(OutCodes.Left, _zoneDim) < availLeft - (_sides[OutCodes.Left].visibleCount + 1) * _interzoneGap)
                    _corners[0] = OutCodes.Top;
            }
            else if (_corners[0] == OutCodes.Top
                && _sides[OutCodes.Left].fullZoneCount > 1)
            {
                // The reverse case: Left has more than one expanded zone and Top's zones fit
                // without the corner, so Left takes it.
                double availTop = x - _zoneDim - ((_corners[1] == OutCodes.Top) ? 0 : _zoneDim);
                if (computeSideLength(OutCodes.Top, _zoneDim) < availTop - (_sides[OutCodes.Top].visibleCount + 1) * _interzoneGap)
                    _corners[0] = OutCodes.Left;
            }

            // Same test for the top-right corner, between Right and Top.
            if (_corners[1] == OutCodes.Right
                && _sides[OutCodes.Top].fullZoneCount > 1)
            {
                double availRight = y - _zoneDim - ((_corners[2] == OutCodes.Right) ? 0 : _zoneDim);
                if (computeSideLength(OutCodes.Right, _zoneDim) < availRight - (_sides[OutCodes.Right].visibleCount + 1) * _interzoneGap)
                    _corners[1] = OutCodes.Top;
            }
            else if (_corners[1] == OutCodes.Top
                && _sides[OutCodes.Right].fullZoneCount > 1)
            {
                double availTop = x - _zoneDim - ((_corners[0] == OutCodes.Top) ? 0 : _zoneDim);
                if (computeSideLength(OutCodes.Top, _zoneDim) < availTop - (_sides[OutCodes.Top].visibleCount + 1) * _interzoneGap)
                    _corners[1] = OutCodes.Right;
            }

            // Same test for the bottom-right corner, between Right and Bottom.
            if (_corners[2] == OutCodes.Right
                && _sides[OutCodes.Bottom].fullZoneCount > 1)
            {
                double availRight = y - _zoneDim - ((_corners[1] == OutCodes.Right) ? 0 : _zoneDim);
                if (computeSideLength(OutCodes.Right, _zoneDim) < availRight - (_sides[OutCodes.Right].visibleCount + 1) * _interzoneGap)
                    _corners[2] = OutCodes.Bottom;
            }
            else if (_corners[2] == OutCodes.Bottom
                && _sides[OutCodes.Right].fullZoneCount > 1)
            {
                double availBottom = x - _zoneDim - ((_corners[3] == OutCodes.Bottom) ? 0 : _zoneDim);
                if (computeSideLength(OutCodes.Bottom, _zoneDim) < availBottom - (_sides[OutCodes.Bottom].visibleCount + 1) * _interzoneGap)
                    _corners[2] = OutCodes.Right;
            }

            // Same test for the bottom-left corner, between Left and Bottom.
            if (_corners[3] == OutCodes.Left
                && _sides[OutCodes.Bottom].fullZoneCount > 1)
            {
                double availLeft = y - _zoneDim - ((_corners[0] == OutCodes.Left) ? 0 : _zoneDim);
                if (computeSideLength(OutCodes.Left, _zoneDim) < availLeft - (_sides[OutCodes.Left].visibleCount + 1) * _interzoneGap)
                    _corners[3] = OutCodes.Bottom;
            }
            else if (_corners[3] == OutCodes.Bottom
                && _sides[OutCodes.Left].fullZoneCount > 1)
            {
                double availBottom = x - _zoneDim - ((_corners[2] == OutCodes.Bottom) ? 0 : _zoneDim);
                if (computeSideLength(OutCodes.Bottom, _zoneDim) < availBottom - (_sides[OutCodes.Bottom].visibleCount + 1) * _interzoneGap)
                    _corners[3] = OutCodes.Left;
            }

            // finally: line up sides so that non-adj sides do not exceed adjsides (min(zoneA,zoneB)) but when all else fails, chop off zone dim (no interzone gap)

            double oldZoneDim = _zoneDim;
            // Final size, taken as the smallest over sides with expanded zones. Each side's inner
            // length loses one old zone size per corner the side does not own, is split into
            // slots, and loses one gap per slot plus one. With x 796, both top corners owned and
            // four zones, 199 less 5 gaps gives 194.
            _zoneDim = _maxSideDim;

            cornerSharesTakenFromTop = 2;
            len = _maxSideDim;
            if (_sides[OutCodes.Top].fullZoneCount > 0)
            {
                // Counts the corners Top does not own: 2, minus one for each owned corner.
                if (_corners[0] == OutCodes.Top)
                    cornerSharesTakenFromTop = 1;

                if (_corners[1] == OutCodes.Top)
                    cornerSharesTakenFromTop--;

                len = computeSideDim(OutCodes.Top, x - oldZoneDim * cornerSharesTakenFromTop, 0) - (_sides[OutCodes.Top].visibleCount + 1) * _interzoneGap;

                if (_zoneDim > len)
                    _zoneDim = Math.Min(_zoneDim, len);
            }

            cornerSharesTakenFromBottom = 2;
            if (_sides[OutCodes.Bottom].fullZoneCount > 0)
            {
                if (_corners[2] == OutCodes.Bottom)
                    cornerSharesTakenFromBottom = 1;

                if (_corners[3] == OutCodes.Bottom)
                    cornerSharesTakenFromBottom--;

                len = computeSideDim(OutCodes.Bottom, x - oldZoneDim * cornerSharesTakenFromBottom, 0) - (_sides[OutCodes.Bottom].visibleCount + 1) * _interzoneGap;

                if (_zoneDim > len)
                    _zoneDim = Math.Min(_zoneDim, len);
            }

            cornerSharesTakenFromLeft = 2;
            if (_sides[OutCodes.Left].fullZoneCount > 0)
            {
                if (_corners[0] == OutCodes.Left)
                    cornerSharesTakenFromLeft = 1;

                if (_corners[3] == OutCodes.Left)
                    cornerSharesTakenFromLeft--;

                len = computeSideDim(OutCodes.Left, y - oldZoneDim * cornerSharesTakenFromLeft, 0) - (_sides[OutCodes.Left].visibleCount + 1) * _interzoneGap;

                if (_zoneDim > len)
                    _zoneDim = Math.Min(_zoneDim, len);
            }

            cornerSharesTakenFromRight = 2;
            if (_sides[OutCodes.Right].fullZoneCount > 0)
            {
                if (_corners[1] == OutCodes.Right)
                    cornerSharesTakenFromRight = 1;

                if (_corners[2] == OutCodes.Right)
                    cornerSharesTakenFromRight--;

                len = computeSideDim(OutCodes.Right, y - oldZoneDim * cornerSharesTakenFromRight, 0) - (_sides[OutCodes.Right].visibleCount + 1) * _interzoneGap;

                if (_zoneDim > len)
                    _zoneDim = Math.Min(_zoneDim, len);
            }

            // Growth is damped: a new size of 150 after 100 becomes 125, while shrinking applies
            // in full.
            if (_zoneDim > oldZoneDim)
                _zoneDim = (_zoneDim + oldZoneDim) / 2.0;
        }

        /// <summary>
        /// Spreads the side's zones along its strip with equal spaces before, between and after
        /// them. The free length is the strip extent less one _zoneDim per expanded zone and less
        /// the collapsed extent of collapsed zones, divided into one more interval than there are
        /// zones. A 600 strip with three 100 zones leaves 300 and four spaces of 75, so zones start
        /// at 75, 250 and 425 from the strip start.
        /// </summary>
        private void positionZones(OutCodes side)
        {
            TSideInfo s = _sides[side];
            Doublinator doubleMaker;
            Doublinator doubleMaker2;
            Lengther lengtherMaker;

            if (side == OutCodes.Top || side == OutCodes.Bottom)
            {
                doubleMaker = ((Rect r) => { return r.Width; });
                lengtherMaker = ((Size r) => { return r.Width; });
                doubleMaker2 = ((Rect r) => { return r.X; });
            }
            else
            {
                doubleMaker = ((Rect r) => { return r.Height; });
                lengtherMaker = ((Size r) => { return r.Height; });
                doubleMaker2 = ((Rect r) => { return r.Y; });
            }


            bool includeCollapsed = false;

            int countZones = 0;
            foreach (TZoneInfo info in s.zones)
            {
                if (!info.collapsedIntoIntermediateArea)
                    countZones++;
            }
            // Every zone on the side is in the band, so they are spread over the band instead,
            // with collapsed zones counted too.
            if (countZones == 0)
            {
                includeCollapsed = true;
                countZones = s.zones.Count;
            }

            countZones++;  // because there are countZones + 1 intervals.

            double a0 = doubleMaker2(s.avail);
            double a1 = doubleMaker(s.avail) - _zoneDim * s.fullZoneCount;
            if (includeCollapsed)
            {
                a0 = doubleMaker2(s.interAvail);
                a1 = doubleMaker(s.interAvail);
            }

            if (s.fullZoneCount != s.visibleCount)
            {
                foreach (TZoneInfo info in s.zones)
                {
                    if (!info.Hidden && info.Collapsed)
                    {
                        if (includeCollapsed || !info.collapsedIntoIntermediateArea)
                        {
                            if (info.node is ICollapsibleNode)
                                a1 -= lengtherMaker((info.node as ICollapsibleNode).CollapsedSize);
                        }
                    }
                }
            }

            if (a1 < 0)
                a1 = 0;

            double spacer = a1 / countZones;
            double loc;
            // Too little room for a full gap: zones are packed one gap apart, starting from an
            // offset that centers the run in the free length.
            if (spacer < _interzoneGap)
            {
                spacer = _interzoneGap;
                loc = a0 + (a1 - _interzoneGap * (countZones - 1)) / 2;
            }
            else
            {
                loc = a0 + spacer;    // leave room for padding
            }

            // A hidden side keeps its old zone rectangles; placeClusters hides its zones anyway.
            if (!s.Hidden)
            {
                for (int i = 0; i < s.zones.Count; i++)
                {
                    TZoneInfo info = s.zones[i];

                    // A collapsed zone keeps the full depth across the side but only its collapsed
                    // extent along it.
                    double thisSize = _zoneDim;
                    if (info.Collapsed && info.node is ICollapsibleNode)
                        thisSize = lengtherMaker((info.node as ICollapsibleNode).CollapsedSize);

                    if (side == OutCodes.Top || side == OutCodes.Bottom)
                    {
                        info.zone.X = loc;
                        if (side == OutCodes.Top)
                            info.zone.Y = s.avail.Y;
                        else
                            info.zone.Y = Math.Max(s.avail.Bottom - _zoneDim, 0);
                        info.zone.Width = thisSize;
                        info.zone.Height = _zoneDim;
                    }
                    else
                    {
                        if (side == OutCodes.Left)
                            info.zone.X = s.avail.X;
                        else
                            info.zone.X = Math.Max(s.avail.Right - _zoneDim, 0);
                        info.zone.Y = loc;
                        info.zone.Width = _zoneDim;
                        info.zone.Height = thisSize;
                    }

                    // Hidden zones and zones moved into the band get a rectangle but take no room;
                    // band zones are moved again by positionSideIntermediates.
                    if (!info.Hidden)
                    {
                        if (includeCollapsed || !info.collapsedIntoIntermediateArea)
                            loc += spacer + thisSize;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the side's zone strip and band rectangles. The strip runs along the layout edge,
        /// _zoneDim deep, and stops one square plus gap short of each end whose corner the side
        /// does not own. The band lies between the center rectangle and the strip,
        /// intermediateDepth deep; along the side it spans the center's extent and reaches toward a
        /// corner the side owns.
        /// </summary>
        private void adjustAvailable(OutCodes code)
        {
            TSideInfo s = _sides[code];

            // No room for zones: the side gets empty rectangles and is hidden.
            if (_zoneDim <= 0)
            {
                s.avail.Width = 0;
                s.avail.Height = 0;
                s.interAvail.Width = 0;
                s.interAvail.Height = 0;

                s.Hidden = true;
                return;
            }

            s.Hidden = false;

            double nearZero = Math.Max(0, _centerZone.zone.Left - _zoneDim);

            double x = 0;
            double x0 = 0;
            double y = 0;
            double y1 = 0;

            switch (code)
            {
                case OutCodes.Top:
                    // With width 800, padding 2, _zoneDim 100, gap 1 and Top owning only the
                    // top-left corner, the strip runs from 2 to 697.
                    x0 = _screenPadding + (_corners[0] == code ? 0 : (_zoneDim + _interzoneGap));
                    x = _layoutWidth - _screenPadding - (_corners[1] == code ? 0 : (_zoneDim + _interzoneGap));
                    s.avail.X = x0;
                    s.avail.Width = Math.Max(x - x0, 0);

                    s.avail.Y = _screenPadding;
                    s.avail.Height = _zoneDim;

                    x0 = _screenPadding + _zoneDim;
                    x = _layoutWidth - _screenPadding - _zoneDim;
                    // Owning the corner, the band reaches toward the layout edge, but no nearer
                    // the center than the Left band's inner edge.
                    if (_corners[0] == code)
                        x0 = Math.Min(_screenPadding + _interzoneGap + (_sides[OutCodes.Left].visibleCount > 0? _zoneDim : 0), _centerZone.zone.Left - _sides[OutCodes.Left].intermediateDepth);
                    else
                        x0 = _centerZone.zone.Left;
                    if (x0 < 0)
                        x0 = 0;

                    if (_corners[1] == code)
                        x = Math.Max(_layoutWidth - _screenPadding - (_sides[OutCodes.Right].visibleCount > 0 ? _zoneDim : 0), _centerZone.zone.Right + _sides[OutCodes.Right].intermediateDepth);
                    else
                        x = _centerZone.zone.Right;
                    if (x < 0)
                        x = 0;
                    if (x > _layoutWidth)
                        x = _layoutWidth;

                    s.interAvail.X = x0;
                    s.interAvail.Width = Math.Max(x - x0, 0);
                    // The band sits right above the center node, clipped at the top of the layout.
                    s.interAvail.Y = Math.Max(0, _centerZone.zone.Top - s.intermediateDepth);   // for now
                    s.interAvail.Height = Math.Max(0, _centerZone.zone.Top - s.interAvail.Y);     // for now
                    break;

                case OutCodes.Bottom:
                    x0 = _screenPadding + (_corners[3] == code ? 0 : (_zoneDim + _interzoneGap));
                    x = _layoutWidth - _screenPadding - (_corners[2] == code ? 0 : (_zoneDim + _interzoneGap));
                    s.avail.X = x0;
                    s.avail.Width = Math.Max(x - x0, 0);
                    // The strip hugs the bottom edge, clamped at zero for very short layouts.
                    s.avail.Y = Math.Max(_layoutHeight - _zoneDim - _screenPadding, 0);
                    s.avail.Height = _zoneDim;

                    if (_corners[3] == code)
                        x0 = Math.Min(_screenPadding + _interzoneGap + (_sides[OutCodes.Left].visibleCount > 0 ? _zoneDim : 0), _centerZone.zone.Left - _sides[OutCodes.Left].intermediateDepth);
                    else
                        x0 = _centerZone.zone.Left;
                    if (x0 < 0)
                        x0 = 0;

                    if (_corners[2] == code)
                        x = Math.Max(_layoutWidth - _screenPadding - (_sides[OutCodes.Right].visibleCount > 0 ? _zoneDim : 0), _centerZone.zone.Right + _sides[OutCodes.Right].intermediateDepth);
                    else
                        x = _centerZone.zone.Right;
                    if (x < 0)
                        x = 0;
                    if (x > _layoutWidth)
                        x = _layoutWidth;

                    s.interAvail.X = x0;
                    s.interAvail.Width = Math.Max(x - x0, 0);
                    s.interAvail.Y = _centerZone.zone.Bottom;
                    // The band starts at the center's bottom and is cut off at the layout bottom.
                    s.interAvail.Height = Math.Max(0, Math.Min(_layoutHeight - _centerZone.zone.Bottom, s.intermediateDepth));     // for now
                    break;

                case OutCodes.Left:
                    s.avail.X = _screenPadding;
                    s.avail.Width = _zoneDim;

                    y = _screenPadding + (_corners[0] == code ? 0 : (_zoneDim + _interzoneGap));
                    y1 = _layoutHeight - _screenPadding - (_corners[3] == code ? 0 : (_zoneDim + _interzoneGap));
                    s.avail.Y = y;
                    s.avail.Height = Math.Max(y1 - y, 0);

                    s.interAvail.X = _screenPadding + _zoneDim;
                    s.interAvail.Width = nearZero;   // for now


                    if (_corners[0] == code)
                        y = Math.Min(_screenPadding + _interzoneGap + (_sides[OutCodes.Top].visibleCount > 0 ? _zoneDim : 0), _centerZone.zone.Top - _sides[OutCodes.Top].intermediateDepth);
                    else
                        y = _centerZone.zone.Top;
                    if (y < 0)
                        y = 0;
                    if (_corners[3] == code)
                        y1 = Math.Max(_layoutHeight - _screenPadding - (_sides[OutCodes.Bottom].visibleCount > 0 ? _zoneDim : 0), _centerZone.zone.Bottom + _sides[OutCodes.Bottom].intermediateDepth);
                    else
                        y1 = _centerZone.zone.Bottom;
                    if (y1 < 0)
                        y1 = 0;
                    if (y1 > _layoutHeight)
                        y1 = _layoutHeight;

                    // The band ends at the center's left edge and is clipped at the left of the
                    // layout.
                    s.interAvail.X = Math.Max(0, _centerZone.zone.Left - s.intermediateDepth);
                    s.interAvail.Width = Math.Max(0, _centerZone.zone.Left - s.interAvail.X);
                    s.interAvail.Y = y;
                    s.interAvail.Height = Math.Max(0, y1 - y);
                    break;

                case OutCodes.Right:
                    // The strip hugs the right edge, _zoneDim wide unless the layout is narrower.
                    x0 = Math.Max(_layoutWidth - _screenPadding - _zoneDim, 0);
                    x = Math.Min(_layoutWidth - _screenPadding, x0 + _zoneDim);
                    s.avail.X = x0;
                    s.avail.Width = Math.Max(x - x0, 0);

                    y = _screenPadding + (_corners[1] == code ? 0 : (_zoneDim + _interzoneGap));
                    y1 = _layoutHeight - _screenPadding - (_corners[2] == code ? 0 : (_zoneDim + _interzoneGap));
                    s.avail.Y = y;
                    s.avail.Height = Math.Max(y1 - y, 0);



                    if (_corners[1] == code)
                        y = Math.Min(_screenPadding + _interzoneGap + (_sides[OutCodes.Top].visibleCount > 0 ? _zoneDim : 0), _centerZone.zone.Top - _sides[OutCodes.Top].intermediateDepth);
                    else
                        y = _centerZone.zone.Top;
                    if (y < 0)
                        y = 0;
                    if (_corners[2] == code)
                        y1 = Math.Max(_layoutHeight - _screenPadding - (_sides[OutCodes.Bottom].visibleCount > 0 ? _zoneDim : 0), _centerZone.zone.Bottom + _sides[OutCodes.Bottom].intermediateDepth);
                    else
                        y1 = _centerZone.zone.Bottom;
                    if (y1 < 0)
                        y1 = 0;
                    if (y1 > _layoutHeight)
                        y1 = _layoutHeight;

                    // The band starts at the center's right edge and is cut off at the layout's
                    // right edge.
                    s.interAvail.X = _centerZone.zone.Right;
                    s.interAvail.Width = Math.Max(0, Math.Min(_layoutWidth - _centerZone.zone.Right, s.intermediateDepth));     // for now
                    s.interAvail.Y = y;
                    s.interAvail.Height = Math.Max(0, y1 - y);
                    break;
            }
        }

        /// <summary>
        /// Places intermediates side by side, each side independently.
        /// </summary>
        private void positionIntermediates()
        {
            positionSideIntermediates(OutCodes.Top);
            positionSideIntermediates(OutCodes.Right);
            positionSideIntermediates(OutCodes.Bottom);
            positionSideIntermediates(OutCodes.Left);
        }

        /// <summary>
        /// Walks the side's zones in order, collecting consecutive zones below depth 1 that share a
        /// parent. When the parent changes, a band zone comes up, or the list ends, the parent
        /// intermediate is put at the middle of the collected span, pushed past the previous item
        /// if they would overlap, and centered across the band. Depth-1 collapsed zones in the band
        /// advance the same running position. Anything larger across than the band is hidden.
        /// </summary>
        private void positionSideIntermediates(OutCodes side)
        {
            TSideInfo s = _sides[side];

            Doublinator doubleMaker;
            Doublinator doubleMaker2;
            Lengther lengtherMaker;

            if (side == OutCodes.Top || side == OutCodes.Bottom)
            {
                doubleMaker = ((Rect r) => { return r.Width; });
                lengtherMaker = ((Size r) => { return r.Width; });
                doubleMaker2 = ((Rect r) => { return r.X; });
            }
            else
            {
                doubleMaker = ((Rect r) => { return r.Height; });
                lengtherMaker = ((Size r) => { return r.Height; });
                doubleMaker2 = ((Rect r) => { return r.Y; });
            }

            String currentParent = null;
            double prevEnd = -1;
            double currLoc = 0;
            double currSpot = 0;
            TIntermediateInfo currHin = null;

            foreach (TZoneInfo zone in s.zones)
            {
                // Grouping relies on the depth-first zone order from computeStructureInvariants;
                // && binds tighter than ||, so a band zone ends a group whatever its depth.
                if (zone.depth > 1 && currentParent != zone.parentNodeKey || zone.collapsedIntoIntermediateArea)
                {
                    if (currentParent != null && currHin != null)
                    {
                        currHin.Hidden = false;
                        // Midpoint of the group's span: zones spanning 100 to 200 and 300 to 400
                        // put the intermediate at 250.
                        double loc = (currLoc + currSpot) / 2;

                        // if this location is less than the previous zone's end, move it.  hard bound at the end of the area to prevent
                        if (loc <= prevEnd || loc - lengtherMaker(currHin.node.getNodeSize()) / 2 - _interzoneGap < prevEnd)
                            loc = prevEnd + _interzoneGap + lengtherMaker(currHin.node.getNodeSize()) / 2;
                        // The next overlap check measures from this position.
                        prevEnd = loc;
                            
                        switch (side)
                        {
                            case OutCodes.Top:
                            case OutCodes.Bottom:
                                // Across the band the node sits at its middle: band start plus
                                // half the depth.
                                currHin.location = new Point(loc, s.interAvail.Top + s.intermediateDepth / 2);
                                Size nodeSize = currHin.node.getNodeSize();

                                // Too tall for the band: kept in place but hidden.
                                if (nodeSize.Height > s.interAvail.Height)
                                    currHin.Hidden = true;
                                break;
                            case OutCodes.Right:
                            case OutCodes.Left:
                                currHin.location = new Point(s.interAvail.Left + s.intermediateDepth / 2, loc);
                                if (currHin.node.getNodeSize().Width > s.interAvail.Width)
                                    currHin.Hidden = true;
                                break;
                        }

                        currentParent = null;
                        currHin = null;
                    }
                }

                if (zone.depth > 1)
                {
                    if (currentParent == null)
                    {
                        currentParent = zone.parentNodeKey;
                        currHin = _nodeInfo[currentParent] as TIntermediateInfo;

                        if (currHin != null)
                        {
                            currLoc = doubleMaker2(zone.zone);
                            // A hidden zone contributes its start but no extent.
                            currSpot = currLoc + (zone.Hidden ? 0 : doubleMaker(zone.zone));
                        }
                    }
                    else
                    {
                        // Each further zone of the group moves the span's end.
                        currSpot = doubleMaker2(zone.zone) + (zone.Hidden ? 0 : doubleMaker(zone.zone));
                    }
                }
                else
                {
                    if (zone.collapsedIntoIntermediateArea)
                    {
                        currentParent = null;
                        currHin = null;

                        // A collapsed zone in the band keeps its along-side position from
                        // positionZones, pushed past the previous item and kept inside the band's
                        // end.
                        double loc = doubleMaker2(zone.zone);


                        if (loc <= prevEnd || loc - doubleMaker(zone.zone) - _interzoneGap < prevEnd)
                            loc = prevEnd + _interzoneGap + doubleMaker(zone.zone);

                        if (loc >= doubleMaker2(s.interAvail) + doubleMaker(s.interAvail) - doubleMaker(zone.zone))
                            loc = doubleMaker2(s.interAvail) + doubleMaker(s.interAvail) - doubleMaker(zone.zone);


                        zone.Hidden = false;

                        switch (side)
                        {
                            case OutCodes.Top:
                            case OutCodes.Bottom:
                                zone.zone.X = loc;
                                // Across the band it is inset by one gap at each side.
                                zone.zone.Y = s.interAvail.Top + _interzoneGap;
                                zone.zone.Height = s.intermediateDepth - 2 * _interzoneGap;

                                Size nodeSize = (zone.node as ICollapsibleNode).CollapsedSize;

                                // A collapsed size larger than the band hides the zone.
                                if (nodeSize.Height > s.interAvail.Height)
                                    zone.Hidden = true;
                                break;
                            case OutCodes.Right:
                            case OutCodes.Left:
                                zone.zone.Y = loc;
                                zone.zone.X = s.interAvail.Left + _interzoneGap;
                                zone.zone.Width = s.intermediateDepth - 2 * _interzoneGap;

                                Size nodeSize2 = (zone.node as ICollapsibleNode).CollapsedSize;

                                if (nodeSize2.Width > s.interAvail.Width)
                                    zone.Hidden = true;
                                break;
                        }

                        // Here the zone's real end is recorded, not its midpoint.
                        prevEnd = doubleMaker2(zone.zone) + doubleMaker(zone.zone);
                    }
                }
            }

            // Flushes the last group, with the same placement rules as inside the loop.
            if (currentParent != null && currHin != null)
            {
                currHin.Hidden = false;
                double loc = (currLoc + currSpot) / 2;

                // if this location is less than the previous zone's end, move it.  hard bound at the end of the area to prevent
                if (loc <= prevEnd || loc - lengtherMaker(currHin.node.getNodeSize()) / 2 - _interzoneGap < prevEnd)
                    loc = prevEnd + _interzoneGap + lengtherMaker(currHin.node.getNodeSize()) / 2;

                switch (side)
                {
                    case OutCodes.Top:
                    case OutCodes.Bottom:
                        currHin.location = new Point(loc, s.interAvail.Top + s.intermediateDepth / 2);
                        if (currHin.node.getNodeSize().Height > s.interAvail.Height)
                            currHin.Hidden = true;
                        break;
                    case OutCodes.Right:
                    case OutCodes.Left:
                        currHin.location = new Point(s.interAvail.Left + s.intermediateDepth / 2, loc);
                        if (currHin.node.getNodeSize().Width > s.interAvail.Width)
                            currHin.Hidden = true;
                        break;
                }
                    

                currentParent = null;
                currHin = null;
            }
        }
        /// <summary>
        /// Resets only the zone strips; the bands are rewritten by adjustAvailable.
        /// </summary>
        private void clearBounds()
        {
            foreach (TSideInfo s in _sides.Values)
            {
                s.avail.X = 0;
                s.avail.Y = 0;
                s.avail.Width = 0;
                s.avail.Height = 0;
            }
        }
        #endregion
        #region Placement

        private void placeCenterNode(ISimpleNodeVisual centerNode)
        {
            centerNode.setLocation(_centerZone.zone.X, _centerZone.zone.Y);
        }
        /// <summary>
        /// Copies zone results onto the visuals: sets Hidden and records hidden nodes, arranges
        /// complex nodes to their zone size and side, and moves them unless sizeOnly is set. A zone
        /// is hidden when it is hidden itself or its side is.
        /// </summary>
        private void placeClusters(bool sizeOnly)
        {
            Vector tV = new Vector(1, 0);
            Vector parentLocation = new Vector(_midpointX, _midpointY);

            foreach (KeyValuePair<OutCodes, TSideInfo> kv in _sides)
            {
                foreach (TZoneInfo z in kv.Value.zones)
                {
                    if (!sizeOnly)
                    {
                        if (z.Hidden || kv.Value.Hidden)
                        {
                            z.node.Hidden = true;
                            HiddenNodes.Add(z.node);
                        }
                        else
                            z.node.Hidden = false;
                    }

                    if (!z.node.IsSimple)
                    {
                        // Nodes that ask for it also get the angle in degrees between the line
                        // from the layout midpoint to the zone center and the positive x axis,
                        // plus that line's squared length; a zone centered at (700, 300) with
                        // midpoint (400, 300) gets angle 0 and 90000.
                        if ((z.node as IComplexNodeVisual).NeedsRelativeLocation)
                        {
                            Vector childLocation = new Vector(z.zone.X + z.zone.Width / 2, z.zone.Y + z.zone.Height / 2);
                            Vector lineV = childLocation - parentLocation;
                            double tAngle = Vector.AngleBetween(lineV, tV);
                            double length = lineV.LengthSquared;
                            (z.node as IComplexNodeVisual).arrange(new Size(z.zone.Width, z.zone.Height), z.side, length, tAngle);
                        }
                        else
                            (z.node as IComplexNodeVisual).arrange(new Size(z.zone.Width, z.zone.Height), z.side);
                    }

                    if (!sizeOnly)
                    {
                        z.node.setLocation(z.zone.X, z.zone.Y);
                    }
                }
            }
        }
        /// <summary>
        /// Visits the depth-1 intermediates per side; placeIntermediate walks down from there.
        /// </summary>
        private void placeIntermediates()
        {
            foreach (KeyValuePair<OutCodes, TSideInfo> kv in _sides)
            {
                foreach (TIntermediateInfo z in kv.Value.children)
                    placeIntermediate(z, kv.Value.Hidden);
            }
        }

        /// <summary>
        /// Hides the node if it or its side is hidden, moves only simple nodes, and passes the
        /// side's state, not its own, to its children.
        /// </summary>
        private void placeIntermediate(TIntermediateInfo z, bool sideHidden)
        {
            if (z.Hidden || sideHidden)
            {
                z.node.Hidden = true;
                HiddenNodes.Add(z.node);
            }
            else
                z.node.Hidden = false;

            if (z.node.IsSimple)
            {
                z.node.setLocation(z.location.X, z.location.Y);
            }

            foreach (TIntermediateInfo child in z.children)
                placeIntermediate(child, sideHidden);
        }

        /// <summary>
        /// Only lists whose first element is not a node are treated as link lists.
        /// </summary>
        protected void placeLinks(List<List<ISimpleNodeLinkElementVisual>> visuals)
        {
            foreach (List<ISimpleNodeLinkElementVisual> es in visuals)
            {
                if (es != null && es.Count != 0 && !es[0].isNode())
                    placeLinks(es, null);
            }
        }

        /// <summary>
        /// Sets each link's end points from the visuals' current positions, so it must run after
        /// the nodes are placed. A null parentKey takes every link; otherwise only links with a
        /// matching parent key are set.
        /// </summary>
        private void placeLinks(List<ISimpleNodeLinkElementVisual> list, String parentKey)
        {
            foreach (ISimpleNodeLinkElementVisual visual in list)
            {
                if (parentKey == null || visual.getParentNodeKey().Equals(parentKey))
                {
                    ISimpleLinkVisual currentLink = (ISimpleLinkVisual)visual;

                    bool targetHidden = false;

                    // A link from a hidden source is hidden without further checks.
                    if (currentLink.SourceNode.Hidden)
                    {
                        currentLink.Hidden = true;
                        continue;
                    }

                    NodeLayoutInfo targetInfo = null;

                    if (currentLink.TargetNode.getKey() != null)
                    {
                        // Visibility comes from the visual's Hidden, which placement has just set;
                        // a record without a node uses its own flag, and a target with no record
                        // counts as visible.
                        if (_nodeInfo.TryGetValue(currentLink.TargetNode.getKey(), out targetInfo))
                        {
                            if (targetInfo.node != null)
                                targetHidden = targetInfo.node.Hidden;
                            else
                                targetHidden = targetInfo.Hidden;

                            // Undoes the hiding done by animateZones for links into the toggled
                            // node or its emptied side.
                            if (_collapsingNode != null && ((_sides[_collapsingNode.side].fullZoneCount == 0 && targetInfo.side == _collapsingNode.side) ||
                                (targetInfo == _collapsingNode)))
                                currentLink.getVisual().Visibility = Visibility.Visible;
                        }
                    }
                    else
                        targetHidden = false;

                    if (targetHidden)
                    {
                        currentLink.Hidden = true;
                    }
                    else
                    {
                        currentLink.Hidden = false;

                        double x = 0, y = 0;
                        // Same attach offset as animateZones, but without scaling, since the
                        // target now has its final size.
                        if (!currentLink.TargetNode.IsSimple && (currentLink.TargetNode as IComplexNodeVisual).HasLinkJoint)
                        {
                            x = (currentLink.TargetNode as IComplexNodeVisual).LinkJoint.X;
                            y = (currentLink.TargetNode as IComplexNodeVisual).LinkJoint.Y;
                        }
                        else if (targetInfo != null && !(currentLink.TargetNode is ClusterIntermediateNodeVisual))
                            BaseNodeLeafLayoutStrategy.computeTargetEdgeLocalOffset(targetInfo.node, targetInfo.side, out x, out y);
                        else
                        {
                            x = currentLink.TargetNode.getNodeSize().Width / 2;
                            y = currentLink.TargetNode.getNodeSize().Height / 2;
                        }

                        // The link starts at the source's center and ends at the target's location
                        // plus the offset.
                        currentLink.setStart(currentLink.SourceNode.getLocation().X + currentLink.SourceNode.getNodeSize().Width / 2,
                            currentLink.SourceNode.getLocation().Y + currentLink.SourceNode.getNodeSize().Height / 2);
                        currentLink.setEnd(currentLink.TargetNode.getLocation().X + x, currentLink.TargetNode.getLocation().Y + y);
                    }
                }
            }
        }
        #endregion
    }
}
