/*
 * Lays out a node-link chart as a center node ringed by four side bands (Top, Right, Bottom,
 * Left). Each intermediate node is assigned to a side and sits between the center and its band,
 * and its leaf children are packed in a row or column inside that band, with premore and more
 * indicators marking leaves paged out before or after. layoutElements assigns sides and then calls
 * resizeElements, which chooses the center's volume from the arrange size, computes the center
 * exclusion zone, positions leaves, then intermediates, and finally calls placeNodes and
 * placeLinks. Leaf positioning carves each side's available rectangle out of what the center zone
 * and earlier sides leave free, splits it into one slot per intermediate, and restarts whenever a
 * band is too thin and the center can still shrink. State carried between calls lives in the sides
 * dictionary, the interPos, leafPos, morePos and premorePos placement maps, the center zone and
 * the adjustable volume cutoffs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Diagnostics;
using NodeLinkChart.Visual;
using NodeLinkChart.Model;
using NodeLinkChart.Model.PearlChart;

namespace NodeLinkChart.Layout.PearlChart {
    /// <summary>
    /// Stateful between calls: resizeElements relies on the side assignments that layoutElements
    /// makes through computeStructureInvariants, and on the thicknesses and cutoffs left by earlier
    /// passes.
    /// </summary>
    public class ZoneLayoutStrategy : BaseNodeLeafLayoutStrategy {

        /// <summary>
        /// Reads one length from a placement item; layoutSide and generateSplitPoints take these so
        /// one routine can measure along widths for horizontal bands and along heights for vertical
        /// bands.
        /// </summary>
        private delegate Double ItemLengthProvider<K>(K o);

        /// <summary>
        /// The largest size cutoff (in vertical height) to show the small center instead of the big one.
        /// </summary>
        private double _center_Small_Cutoff = _center_Small_Cutoff_default;

        /// <summary>
        /// The smallest size cutoff (in vertical height) to show the tiny center instead of the big one.
        /// </summary>
        private double _center_Tiny_Cutoff = _center_Tiny_Cutoff_default;

        /// <summary>
        /// The largest size cutoff (in horizontal width) to show the small center instead of the big one.
        /// </summary>
        private double _center_Small_Cutoff_Width = _center_Small_Cutoff_Width_default;

        /// <summary>
        /// The smallest size cutoff (in horizontal width) to show the tiny center instead of the big one.
        /// </summary>
        private double _center_Tiny_Cutoff_Width = _center_Tiny_Cutoff_Width_default;

        /// <summary>
        /// _layoutWidth and _layoutHeight hold the arrange size last seen by computeSizeInvariants;
        /// resizeElements compares them with the new size to decide whether side thicknesses need
        /// recomputing, and the volume cutoffs are tested against them.
        /// </summary>
        private Double _layoutWidth;
        private Double _layoutHeight;
        /// <summary>
        /// First element of visuals[0] at the last resize, or null; canCenterShrink asks it to
        /// shrink and remeasures it.
        /// </summary>
        private ISimpleNodeVisual _centerNode;


        /// <summary>
        /// Starting values for the four volume cutoff fields. resizeElements picks Tiny when width
        /// &lt; 350 or height &lt; 150, otherwise Small when width &lt; 400 or height &lt; 265,
        /// otherwise Normal; for example an arrange size of 380 x 300 gives Small. canCenterShrink
        /// can raise the instance fields above these values.
        /// </summary>
        private const double _center_Small_Cutoff_default = 265;
        private const double _center_Tiny_Cutoff_default = 150;
        private const double _center_Small_Cutoff_Width_default = 400;
        private const double _center_Tiny_Cutoff_Width_default = 350;

        /// <summary>
        /// Side used for an intermediate whose sideHint is OutCodes.None; the constructor sets
        /// Bottom. It has to be one of the four keys of sides, because computeStructureInvariants
        /// indexes the dictionary with it.
        /// </summary>
        public OutCodes DefaultHint { get; set; }

        /// <summary>
        /// When true, Top and Bottom are laid out first and span the full width while Left and
        /// Right are shortened to clear them; when false, Left and Right go first and span the full
        /// height. See computeLeafPositions and the two available-space methods.
        /// </summary>
        public Boolean TopBottomPriority { get; set; }

        /// <summary>
        /// When true, a side holding exactly one intermediate has that intermediate's leaves and
        /// indicators shifted to the middle of the side's available area at the end of layoutSide.
        /// </summary>
        public Boolean CenterSingletons { get; set; }


        //
        // CONSTRUCTOR
        //
        public ZoneLayoutStrategy( NLElementDataProvider dataProvider) : base(dataProvider) {
            // Every method indexes sides by Top, Right, Bottom or Left, so all four entries are
            // created here; OutCodes.None has no entry.
            DefaultHint = OutCodes.Bottom;
            sides[OutCodes.Top] = new SideInfo();
            sides[OutCodes.Right] = new SideInfo();
            sides[OutCodes.Bottom] = new SideInfo();
            sides[OutCodes.Left] = new SideInfo();

            // By default Left and Right take priority and lone intermediates are centered;
            // applyStrategyModel can override both.
            TopBottomPriority = false;
            CenterSingletons = true;
        }



        //
        // DATA
        //
        private Dictionary<OutCodes, SideInfo> sides = new Dictionary<OutCodes, SideInfo>();

        /// <summary>
        /// Gap kept between neighbouring intermediate slots and around the center node; several
        /// band edges also add it.
        /// </summary>
        private Double _interparentalGap = 5;

        /// <summary>
        /// Margin kept between the layout bounds and any band.
        /// </summary>
        private double _screenPadding = 10;

        /// <summary>
        /// True while layoutElements runs, so its nested resizeElements call always recomputes size
        /// invariants even at an unchanged size; afterwards, standalone resize calls recompute only
        /// when the arrange size differs.
        /// </summary>
        private Boolean _structureChanged = true;

        /// <summary>
        /// Rectangle around the center node, widened to include the first intermediate on each
        /// occupied side; the band computations keep leaves outside it. All zero when there is no
        /// center node.
        /// </summary>
        private Rect _centerZone = new Rect();

        /// <summary>
        /// A structure for storing a positioned leaf item.
        /// </summary>
        class LeafPosition : BaseLeafPlacementInfo {
            /// <summary>
            /// Leaves are created through createLeaf as this type, and layoutSide casts placements
            /// and page indicators back to it.
            /// </summary>
            public LeafPosition(ISimpleNodeVisual node) : base(node) {
            }
        }


        /// <summary>
        /// A structure for storing positoned items, along with the bounds that encompass them.
        /// </summary>
        class InterPosition : BaseIntermediatePlacementInfo {
            /// <summary>
            /// min and max bound this intermediate's slot along its side in layout coordinates, set
            /// by determineBestParentBounds from the split points plus the band origin.
            /// </summary>
            public Double min = 0;
            public Double max = 0;
            /// <summary>
            /// Union of the rectangles of this intermediate's visible leaves and indicators,
            /// rebuilt on each layoutSide pass; placeInterLeafBounds draws around it and the side's
            /// used rectangle absorbs it.
            /// </summary>
            public Rect childBounds = new Rect(0, 0, 0, 0);
            public InterPosition(ISimpleNodeVisual node) : base(node) {}
        }


        /// <summary>
        /// The information associated with one of the four interface sides in Pearl layout.
        /// </summary>
        class SideInfo {
            //
            // CONSTRUCTOR
            //
            public SideInfo() {}

            /// <summary>
            /// Empties both lists and zeroes every measure; computeStructureInvariants calls it on
            /// each side before reassigning intermediates and leaves.
            /// </summary>
            public void Clear() {
                leafPlacements.Clear();
                interPlacements.Clear();
                emptyInterCount = 0;
                sideMaxWidth = 0;
                sideMaxHeight = 0;
                sideTotalWidth = 0;
                sideTotalHeight = 0;
                avail.X = 0;
                avail.Y = 0;
                avail.Width = 0;
                avail.Height = 0;
                used.X = 0;
                used.Y = 0;
                used.Width = 0;
                used.Height = 0;
            }

            /// <summary>
            /// The collection of all leaf nodes that are found on this side. This list
            /// should be a sublist of the leafPos collection. The subordering should guarantee
            /// that leaves of the same side are still located in proper order in the group by.
            /// </summary>
            public List<LeafPosition> leafPlacements = new List<LeafPosition>();

            /// <summary>
            /// The collection of all intermediate nodes that are found on this side. This list
            /// should be a sublist of the interPos collection. The subordering should guarantee
            /// that intermediates of the same side are still located in proper order in the group by.
            /// </summary>
            public List<InterPosition> interPlacements = new List<InterPosition>();

            /// <summary>
            /// The immutable area of available space for positioning the elements on this side. Our job
            /// is to position the nodes within this space without overlapping each other.
            /// </summary>
            public Rect avail = new Rect(0,0,0,0);

            /// <summary>
            /// The area that was actually positioned after the positioning process has completed.
            /// </summary>
            public Rect used = new Rect(0,0,0,0);

            /// <summary>
            /// A count of the number of intermediate nodes found on this side that have no children (are empty). We need this to adjust our available space for placing children.
            /// </summary>
            public int emptyInterCount = 0;

            /// <summary>
            /// The size of the largest intermediate or leaf element positioned on this side. In layout algorithms that require a common dimensionality
            /// of nodes on the same side, this value may be used to update all of the elements positioned on the same side to the same size.
            /// </summary>
            public Double sideMaxWidth = 0;

            /// <summary>
            /// The size of the largest intermediate or leaf element positioned on this side. In layout algorithms that require a common dimensionality
            /// of nodes on the same side, this value may be used to update all of the elements positioned on the same side to the same size.
            /// </summary>
            public Double sideMaxHeight = 0;

            /// <summary>
            /// Sum of totalHorizLength over this side's intermediates; generateSplitPoints treats
            /// it as the length a Top or Bottom band needs.
            /// </summary>
            public Double sideTotalWidth = 0;

            /// <summary>
            /// Sum of totalVertLength over this side's intermediates, used the same way for Left
            /// and Right bands.
            /// </summary>
            public Double sideTotalHeight = 0;
        }



        //
        // BASE-ALG INTERFACE
        //
        public override LayoutStrategies LayoutStrategy => LayoutStrategies.Zone;

        /// <summary>
        /// Runs the size-dependent layout in a fixed order: the volume and center zone first
        /// because bands are carved around the center, leaves next because intermediates are placed
        /// relative to the used band areas, then node and link placement.
        /// </summary>
        public override void resizeElements( List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize) {
            base.resizeElements(visuals, moreVisuals, premoreVisuals, arrangeSize);
            
            // Bail if there is literally nothing to arrange.
            if (visuals == null || visuals.Count < 3 || (visuals[0].Count == 0 && visuals[2].Count == 0)) {
                return;
            }
            
            // If the structure of the nodes has changed, or if the size of our layout bounds have changed, we need to recalc. all our size variables.
            if ( _structureChanged || _layoutWidth != arrangeSize.Width || _layoutHeight != arrangeSize.Height) {
                computeSizeInvariants( arrangeSize );
            }

            // The nested conditional yields the first element of visuals[0], or null when it is
            // empty; the as cast also yields null for an element that is not a node visual.
            _centerNode = (visuals?.Count > 0 ? visuals[0].Count > 0 ? visuals[0][0] : null : null) as ISimpleNodeVisual;
            if (_centerNode != null && _centerNode is IVolumable) {
                Boolean changed = false;
                IVolumable volume = _centerNode as IVolumable;
                // Tiny is tested first, so a size under either tiny cutoff never lands in Small;
                // the width and height tests are ORed, so one short dimension is enough to step
                // down.
                if (_layoutWidth < _center_Tiny_Cutoff_Width || _layoutHeight < _center_Tiny_Cutoff) {
                    if (volume.CurrentVolumn != Volume.Tiny) {
                        volume.CurrentVolumn = Volume.Tiny;
                        changed = true;
                    }
                } else if (_layoutWidth < _center_Small_Cutoff_Width || _layoutHeight < _center_Small_Cutoff) {
                    if (volume.CurrentVolumn != Volume.Small) {
                        volume.CurrentVolumn = Volume.Small;
                        changed = true;
                    }
                } else {
                    if (volume.CurrentVolumn != Volume.Normal) {
                        volume.CurrentVolumn = Volume.Normal;
                        changed = true;
                    }
                }
                // Remeasured with unbounded space only when the volume changed, so getNodeSize
                // reports the new size before computeCenterZone reads it.
                if (changed) {
                    _centerNode.getVisual().Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                }
            }
            // Must run before positionLeaves, since the available-space methods clip every band
            // against _centerZone.
            computeCenterZone( _centerNode);

            // Leaves go first: positionIntermediate reads each side's used rectangle to decide how
            // far intermediates sit from their leaves.
            positionLeaves(visuals, moreVisuals, premoreVisuals);
            positionIntermediate(visuals, moreVisuals, premoreVisuals);
            // placeNodes receives the center node, or null when visuals[0] is empty.
            if (visuals[0].Count == 0) {
                placeNodes(null);
            } else {
                placeNodes((ISimpleNodeVisual)visuals[0][0]);
            }

            // Links are placed last, once every node coordinate is final.
            placeLinks( visuals, arrangeSize );
        }

        /// <remarks>We need to override here in general, because the &quot;computeLeaf&quot; process is specific to the layout algorithm.</remarks>
        public override void layoutElements( List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize) {
            // Base layout first, then the structural pass, then a full resize with the fresh side
            // assignments.
            base.layoutElements(visuals, moreVisuals, premoreVisuals, arrangeSize);
            
            // Bail if there is literally nothing to arrange.
            if (visuals == null || visuals.Count < 3 || ( visuals[0].Count == 0 && visuals[2].Count == 0 )) {
                return;
            }
            
            // Set before the nested resizeElements so it recomputes thicknesses regardless of
            // size, then cleared below.
            _structureChanged = true;

            // Update our structural invariants that hold regardless of size. These values only need to be computed when the structure of the elements has changed.
            computeStructureInvariants(visuals, moreVisuals, premoreVisuals, arrangeSize);

            // Runs the whole size-dependent pipeline with the sides just assigned.
            resizeElements(visuals, moreVisuals, premoreVisuals, arrangeSize);

            _structureChanged = false;
        }

        /// <remarks>This is an auxiliary function that draws background shapes for intermediates.</remarks>
        public void placeInterLeafBounds(Dictionary<string, Rectangle> dict, Thickness margin) {
            // Every key must name an intermediate in interPos; each shape is placed by the
            // overload below.
            foreach (string key in dict.Keys) {
                placeInterLeafBounds(key,dict[key], margin);
            }
        }

        public void placeInterLeafBounds(string interKey, Shape shape, Thickness margin) {
            // The cast expects an InterPosition, the type createIntermediate returns. Example:
            // bounds (100, 50, 200, 40) and a margin of 5 on every side give left 95, top 45,
            // width 210, height 50.
            Rect bounds = ((InterPosition)interPos[interKey]).childBounds;
            Canvas.SetLeft(shape, bounds.X - margin.Left);
            Canvas.SetTop(shape, bounds.Y - margin.Top);
            shape.Width = (bounds.Width + margin.Left + margin.Right);
            shape.Height = (bounds.Height + margin.Top + margin.Bottom);
        }

        /// <summary>
        /// Applies the layout model to the strategy.
        /// </summary>
        /// <param name="strategyModel">The layout strategy model.</param>
        public override void applyStrategyModel(ILayoutStrategyModel strategyModel) {
            base.applyStrategyModel(strategyModel);

            // Any other model type passes through the base call only, and the zone-specific flags
            // keep their values.
            ZoneLayoutStrategyModel model = strategyModel as ZoneLayoutStrategyModel;
            if (model != null) {
                this.TopBottomPriority = model.TopBottomPriority;
                this.CenterSingletons = model.CenterSingletons;
            }
        }

        //
        // BASE-ALG INTERFACE -- HELPERS
        //
        /// <summary>
        /// Creates an <see cref="InterPosition"/> object given an intermediate node.
        /// </summary>
        protected override BaseIntermediatePlacementInfo createIntermediate(ISimpleNodeVisual node) {
            // Returning InterPosition gives each intermediate the min, max and childBounds fields
            // this strategy reads back through casts.
            return new InterPosition(node);
        }

        /// <summary>
        /// Helper method that creates a leaf layout information structure given a leaf node.
        /// </summary>
        /// <param name="node">our node.</param>
        /// <returns>the newly minted layout structure.</returns>
        protected override BaseLeafPlacementInfo createLeaf(ISimpleNodeVisual node) {
            return new LeafPosition(node);
        }

        /// <summary>
        /// Computes the global structural invariants that we need to know potentially before getting the first resize call.
        /// </summary>
        private void computeStructureInvariants(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize) {

            // Side lists are rebuilt from scratch on each structural change, so placements from a
            // previous structure are dropped.
            foreach( SideInfo info in sides.Values) {
                info.Clear();
            }
            // Intermediates join their side in the enumeration order of interPos, and that order
            // becomes the slot order along the side.
            foreach( InterPosition posi in interPos.Values) {
                // Grab the side that we are currently hinted to, or the default if we don't have a hint.
                OutCodes code = posi.sideHint;
                if (code == OutCodes.None) {
                    code = this.DefaultHint;
                }
                posi.side = code;
                SideInfo info = sides[code];
                info.interPlacements.Add(posi);
                if (posi.childCount == 0) {
                    info.emptyInterCount++;
                }

                // The more and premore indicators are keyed by their intermediate's key in morePos
                // and premorePos and inherit its side, so they are sized and positioned with that
                // band.
                if (morePos.ContainsKey(posi.node.getKey())) {
                    morePos[posi.node.getKey()].side = posi.side;
                }
                if (premorePos.ContainsKey(posi.node.getKey())) {
                    premorePos[posi.node.getKey()].side = posi.side;
                }
            }

            // Leaves take their parent's side; a leaf whose parent ended up with OutCodes.None
            // joins no side list and layoutSide never positions it.
            foreach( LeafPosition posi in leafPos.Values) {
                OutCodes code = interPos[posi.node.getParentNodeKey()].side;
                if (code != OutCodes.None) {
                    posi.side = code;
                    sides[code].leafPlacements.Add(posi);
                }
            }

            // Indicator arrows follow the parent's side: more points toward the end of the row or
            // column and premore toward the beginning. Visuals that are not IMoreNodeVisual or
            // whose parent is not in interPos are left alone.
            foreach( ISimpleNodeVisual visual in moreVisuals.Values) {
                BaseIntermediatePlacementInfo posi = null;
                if (visual is IMoreNodeVisual && interPos.TryGetValue(visual.getParentNodeKey(), out posi)) {
                    ((IMoreNodeVisual)visual).PointTo = computePointing(posi.side, ScrollDirection.ScrollTowardsEnd);
                }
            }

            foreach (ISimpleNodeVisual visual in premoreVisuals.Values) {
                BaseIntermediatePlacementInfo posi = null;
                if (visual is IMoreNodeVisual && interPos.TryGetValue(visual.getParentNodeKey(), out posi)) {
                    ((IMoreNodeVisual)visual).PointTo = computePointing(posi.side, ScrollDirection.ScrollTowardsBeginning);
                }
            }
        }

        /// <summary>
        /// Adds leaves that appear after the structural pass to their parent's side, then
        /// recomputes thicknesses; returns true when any side's leaf thickness changed.
        /// </summary>
        protected override Boolean updateLeavesOverride( List<BaseLeafPlacementInfo> newLeaves, Size arrangeSize) {
            //First, put all the new leaves in the sides.
            foreach( LeafPosition posi in newLeaves) {
                OutCodes code = interPos[posi.node.getParentNodeKey()].side;
                if (code != OutCodes.None) {
                    posi.side = code;
                    sides[code].leafPlacements.Add(posi);
                }
            }
            return computeSizeInvariants(arrangeSize);
        }

        /// <summary>
        /// Computes each side's common leaf thickness (tallest child for Top and Bottom, widest
        /// child for Left and Right) and its total length from the intermediates, forces every leaf
        /// and indicator on that side to that thickness, and reports whether any side's thickness
        /// changed. Each intermediate must already have one of the four sides, since sides is
        /// indexed by it.
        /// </summary>
        private Boolean computeSizeInvariants(Size arrangeSize) {
            _layoutWidth = arrangeSize.Width;
            _layoutHeight = arrangeSize.Height;
            // Old values are kept only for the dimension that matters on each side, which is
            // exactly what the final comparison checks.
            Dictionary<OutCodes, Double> old = new Dictionary<OutCodes, double>();
            old[OutCodes.Top] = sides[OutCodes.Top].sideMaxHeight;
            old[OutCodes.Bottom] = sides[OutCodes.Bottom].sideMaxHeight;
            old[OutCodes.Left] = sides[OutCodes.Left].sideMaxWidth;
            old[OutCodes.Right] = sides[OutCodes.Right].sideMaxWidth;

            foreach( SideInfo info in sides.Values) {
                info.sideMaxHeight = 0;
                info.sideMaxWidth = 0;
                info.sideTotalHeight = 0;
                info.sideTotalWidth = 0;
            }
            // Example: two Top intermediates with maxChildHeight 30 and 40 and totalHorizLength
            // 200 and 150 give Top a sideMaxHeight of 40 and a sideTotalWidth of 350.
            foreach( InterPosition info in interPos.Values) {
                SideInfo s = sides[info.side];
                s.sideMaxHeight = Math.Max(s.sideMaxHeight, info.maxChildHeight);
                s.sideMaxWidth = Math.Max(s.sideMaxWidth, info.maxChildWidth);
                s.sideTotalWidth += info.totalHorizLength;
                s.sideTotalHeight += info.totalVertLength;
            }
            // Set all the children's widths and heights to the maximum sizes.
            Boolean newBounds = false;
            // A leaf is written and remeasured only when its value differs, which avoids extra
            // layout passes; Left and Right leaves get a uniform width, Top and Bottom leaves a
            // uniform height.
            foreach (LeafPosition posi in sides[OutCodes.Left].leafPlacements) {
                if (posi.node.getVisual().Width != sides[OutCodes.Left].sideMaxWidth) {
                    posi.node.getVisual().Width = sides[OutCodes.Left].sideMaxWidth;
                    posi.node.getVisual().Measure(arrangeSize);
                }
            }
            foreach (LeafPosition posi in sides[OutCodes.Right].leafPlacements) {
                if (posi.node.getVisual().Width != sides[OutCodes.Right].sideMaxWidth) {
                    posi.node.getVisual().Width = sides[OutCodes.Right].sideMaxWidth;
                    posi.node.getVisual().Measure(arrangeSize);
                }
            }
            foreach (LeafPosition posi in sides[OutCodes.Top].leafPlacements) {
                if (posi.node.getVisual().Height != sides[OutCodes.Top].sideMaxHeight) {
                    posi.node.getVisual().Height = sides[OutCodes.Top].sideMaxHeight;
                    posi.node.getVisual().Measure(arrangeSize);
                }
            }
            foreach (LeafPosition posi in sides[OutCodes.Bottom].leafPlacements) {
                if (posi.node.getVisual().Height != sides[OutCodes.Bottom].sideMaxHeight) {
                    posi.node.getVisual().Height = sides[OutCodes.Bottom].sideMaxHeight;
                    posi.node.getVisual().Measure(arrangeSize);
                }
            }
            // Indicators follow the same rule; any side other than Left or Right is treated as
            // horizontal, and the indicator's side must be one of the four keys.
            foreach (LeafPosition posi in morePos.Values) {
                if (posi.side == OutCodes.Left || posi.side == OutCodes.Right) {
                    if (posi.node.getVisual().Width != sides[posi.side].sideMaxWidth) {
                        posi.node.getVisual().Width = sides[posi.side].sideMaxWidth;
                        posi.node.getVisual().Measure(arrangeSize);
                    }
                } else {
                    if (posi.node.getVisual().Height != sides[posi.side].sideMaxHeight) {
                        posi.node.getVisual().Height = sides[posi.side].sideMaxHeight;
                        posi.node.getVisual().Measure(arrangeSize);
                    }
                }
            }
            foreach (LeafPosition posi in premorePos.Values) {
                if (posi.side == OutCodes.Left || posi.side == OutCodes.Right) {
                    if (posi.node.getVisual().Width != sides[posi.side].sideMaxWidth) {
                        posi.node.getVisual().Width = sides[posi.side].sideMaxWidth;
                        posi.node.getVisual().Measure(arrangeSize);
                    }
                } else {
                    if (posi.node.getVisual().Height != sides[posi.side].sideMaxHeight) {
                        posi.node.getVisual().Height = sides[posi.side].sideMaxHeight;
                        posi.node.getVisual().Measure(arrangeSize);
                    }
                }
            }

            // A change on any one side is enough to return true.
            if (old[OutCodes.Top] != sides[OutCodes.Top].sideMaxHeight || old[OutCodes.Bottom] != sides[OutCodes.Bottom].sideMaxHeight || old[OutCodes.Left] != sides[OutCodes.Left].sideMaxWidth || old[OutCodes.Right] != sides[OutCodes.Right].sideMaxWidth) {
                newBounds = true;
            }
            return newBounds;
        }

        /// <summary>
        /// Places intermediates between the center node and their leaf band. Along the side, n
        /// intermediates get slots of 60% of the layout length divided by n + 3, starting two slots
        /// past the 20% mark, which keeps the group centered: width 1000 and n = 2 give slot 120
        /// and centers at 440 and 560. Across the side, each sits about 60% of the way from the
        /// leaf band toward the center, but never crosses the gap around the center.
        /// </summary>
        private void positionIntermediate(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals) {
            // Now, position the intermediate nodes.
            ISimpleNodeVisual centerPage = null;
            if (visuals[0].Count > 0) {
                centerPage = (ISimpleNodeVisual)visuals[0][0];
                Size centerSize = centerPage.getNodeSize();
                // Position the intermediate nodes on top
                // Sequestered naming scope to remove some cutter-paste errors.
                { 
                    SideInfo info = sides[OutCodes.Top];
                    if (info.interPlacements.Count > 0) {
                        Double width = _layoutWidth * 0.60;
                        Double startX = _layoutWidth * 0.2;
                        Double slot = width / (info.interPlacements.Count + 3);
                        Double lastX = slot * 2;
                        // yValue is the lowest a Top intermediate may reach: the center's top edge
                        // minus the gap.
                        Double yValue = this.midpointY - (centerSize.Height / 2.0) - _interparentalGap;
                        Double childMarg;
                        // childMarg is the inner edge of the placed leaves, or the screen padding
                        // when the side has no used area.
                        if (sides[OutCodes.Top].used.Width > 0 && sides[OutCodes.Top].used.Height > 0) {
                            childMarg = sides[OutCodes.Top].used.Bottom;
                        } else {
                            childMarg = _screenPadding;
                        }
                        // Example: midpointY 300, center height 100 and gap 5 give yValue 245;
                        // with used.Bottom at 60, actYVal = 185 * 0.6 + 60 = 171, and a 30-high
                        // intermediate gets topY = min(215, 156) = 156.
                        Double actYVal = ((yValue - childMarg) * 0.6) + childMarg;

                        foreach (InterPosition posi in info.interPlacements) {
                            posi.leftX = startX + lastX - posi.node.getNodeSize().Width / 2.0;
                            lastX += slot;
                            // We need to keep in mind that the child node may have grown bigger than the next slot.
                            posi.topY = Math.Min(( yValue - posi.node.getNodeSize().Height), (actYVal - (posi.node.getNodeSize().Height / 2.0)));
                            posi.bottomY = posi.topY + posi.node.getNodeSize().Height;
                            posi.rightX = posi.leftX + posi.node.getNodeSize().Width;
                        }
                    }
                }
                // Position the intermediate nodes on bottom
                {
                    SideInfo info = sides[OutCodes.Bottom];
                    if (info.interPlacements.Count > 0) {
                        Double width = _layoutWidth * 0.60;
                        Double startX = _layoutWidth * 0.2;
                        Double slot = width / (info.interPlacements.Count + 3);
                        Double lastX = slot * 2;
                        // Mirror of Top: yValue is the center's bottom edge plus the gap, and
                        // actYVal lies 40% of the way from yValue toward the leaves, the same
                        // point as 60% from the leaves toward the center.
                        Double yValue = this.midpointY + (centerSize.Height / 2.0) + _interparentalGap;
                        Double childMarg;
                        if (sides[OutCodes.Bottom].used.Width > 0 && sides[OutCodes.Bottom].used.Height > 0) {
                            childMarg = sides[OutCodes.Bottom].used.Top;
                        } else {
                            childMarg = this._layoutHeight - this._screenPadding;
                        }
                        Double actYVal = ((childMarg - yValue) * 0.4) + yValue;

                        foreach (InterPosition posi in info.interPlacements) {
                            posi.leftX = startX + lastX - posi.node.getNodeSize().Width / 2.0;
                            lastX += slot;
                            // Max keeps the intermediate's top at or below yValue, so it cannot
                            // overlap the center.
                            posi.topY = Math.Max(yValue, (actYVal - (posi.node.getNodeSize().Height / 2.0)));
                            posi.bottomY = posi.topY + posi.node.getNodeSize().Height;
                            // this is needed to adjust for possibly resized children
                            posi.rightX = posi.leftX + posi.node.getNodeSize().Width;
                        }
                    }
                }
                // Position the intermediate nodes on left
                {
                    SideInfo info = sides[OutCodes.Left];
                    if (info.interPlacements.Count > 0) {
                        Double height = _layoutHeight * 0.60;
                        Double startY = _layoutHeight * 0.2;
                        Double slot = height / (info.interPlacements.Count + 3);
                        Double lastY = slot * 2;
                        // Same scheme turned sideways: xValue is the center's left edge minus the
                        // gap, and intermediates are spread vertically across the middle 60% of
                        // the height.
                        Double xValue = this.midpointX - (centerSize.Width / 2.0) - _interparentalGap;
                        Double childMarg;
                        if (sides[OutCodes.Left].used.Width > 0 && sides[OutCodes.Left].used.Height > 0) {
                            // On this side the gap is added to the leaves' right edge, and the
                            // Right side subtracts it from the leaves' left edge; Top and Bottom
                            // use the raw edge.
                            childMarg = sides[OutCodes.Left].used.Right + _interparentalGap;
                        } else {
                            childMarg = this._screenPadding;
                        }
                        Double actXVal = ((xValue - childMarg) * 0.6) + childMarg;

                        foreach (InterPosition info2 in info.interPlacements) {
                            info2.topY = startY + lastY - info2.node.getNodeSize().Height / 2.0;
                            lastY += slot;
                            // Min keeps each intermediate's right edge at or left of xValue.
                            info2.leftX = Math.Min(xValue - info2.node.getNodeSize().Width, (actXVal - (info2.node.getNodeSize().Width / 2.0)));
                            info2.bottomY = info2.topY + info2.node.getNodeSize().Height;
                            info2.rightX = info2.leftX + info2.node.getNodeSize().Width;
                        }
                    }
                }
                // Position the intermediate nodes on right
                {
                    SideInfo info = sides[OutCodes.Right];
                    if (info.interPlacements.Count > 0) {
                        Double height = _layoutHeight * 0.60;
                        Double startY = _layoutHeight * 0.2;
                        Double slot = height / (info.interPlacements.Count + 3);
                        Double lastY = slot * 2;
                        Double xValue = this.midpointX + (centerSize.Width / 2.0) + _interparentalGap;
                        Double childMarg;
                        if (sides[OutCodes.Right].used.Width > 0 && sides[OutCodes.Right].used.Height > 0) {
                            childMarg = sides[OutCodes.Right].used.Left - _interparentalGap;
                        } else {
                            childMarg = this._layoutWidth - this._screenPadding;
                        }
                        Double actXVal = ((childMarg - xValue) * 0.4) + xValue;

                        foreach (InterPosition posi in info.interPlacements) {
                            posi.topY = startY + lastY - posi.node.getNodeSize().Height / 2.0;
                            lastY += slot;
                            // Max keeps each intermediate's left edge at or right of xValue, the
                            // center's right edge plus the gap.
                            posi.leftX = Math.Max(xValue, (actXVal - (posi.node.getNodeSize().Width / 2.0)));
                            posi.bottomY = posi.topY + posi.node.getNodeSize().Height;
                            // this is needed to adjust for possibly resized children
                            posi.rightX = posi.leftX + posi.node.getNodeSize().Width;
                        }
                    }
                }
            } else {
                // Without a center node the zone collapses to zero and only a Left or Right side
                // holding exactly one intermediate gets coordinates, Left checked first; the early
                // return skips the Right check.
                computeCenterZone(null);
                SideInfo info;
                info = sides[OutCodes.Left];
                if (info.interPlacements.Count == 1) {
                    InterPosition posi = info.interPlacements[0];
                    posi.leftX = _layoutWidth - _screenPadding - posi.node.getNodeSize().Width;
                    posi.topY = _layoutHeight / 2.0 - posi.node.getNodeSize().Height / 2.0;
                    posi.bottomY = posi.topY + posi.node.getNodeSize().Height;
                    posi.rightX = posi.leftX + posi.node.getNodeSize().Width;
                    return;
                }
                info = sides[OutCodes.Right];
                if (info.interPlacements.Count == 1) {
                    InterPosition posi = info.interPlacements[0];
                    posi.leftX = _screenPadding + posi.node.getNodeSize().Width;
                    posi.topY = _layoutHeight / 2.0 - posi.node.getNodeSize().Height / 2.0;
                    posi.bottomY = posi.topY + posi.node.getNodeSize().Height;
                    posi.rightX = posi.leftX + posi.node.getNodeSize().Width;
                }

            }
        }

        /// <summary>
        /// Builds _centerZone as the center node centered in the layout, extended on each occupied
        /// side by twice the gap plus the size of that side's first intermediate, and by a further
        /// 15 vertically or 20 horizontally when that intermediate shows a label. Example: layout
        /// height 600, center height 100 and a 30-high first Top intermediate give Y = 250 - 10 -
        /// 30 = 210, or 195 with a label. Only the first intermediate on each side is measured.
        /// </summary>
        private void computeCenterZone(ISimpleNodeVisual centerNode) {
            // Calculate the center node
            if (centerNode == null) {
                _centerZone.X = 0;
                _centerZone.Y = 0;
                _centerZone.Width = 0;
                _centerZone.Height = 0;
                return;
            }
            const double more_width = 15;
            const double header_width = 20;
			SideInfo nodes = sides[OutCodes.Top];
            if (nodes.interPlacements.Count > 0) {
                _centerZone.Y = (_layoutHeight - centerNode.getNodeSize().Height) / 2.0 - (2.0 * _interparentalGap) - nodes.interPlacements[0].node.getNodeSize().Height;
                if (nodes.interPlacements[0].node is IntermediateNodeVisual && ((IntermediateNodeVisual)nodes.interPlacements[0].node).ShowLabel) {
                        _centerZone.Y -= more_width;
                }
            } else {
                _centerZone.Y = ( _layoutHeight - centerNode.getNodeSize().Height) / 2.0;
            }
            nodes = sides[OutCodes.Left];
            if (nodes.interPlacements.Count > 0) {
                _centerZone.X = (_layoutWidth - centerNode.getNodeSize().Width) / 2.0 - (2.0 * _interparentalGap) - nodes.interPlacements[0].node.getNodeSize().Width;
                if (nodes.interPlacements[0].node is IntermediateNodeVisual && ((IntermediateNodeVisual)nodes.interPlacements[0].node).ShowLabel) {
                    _centerZone.X -= header_width;
                }
            } else {
                _centerZone.X = ( _layoutWidth - centerNode.getNodeSize().Width) / 2.0;
            }
            nodes = sides[OutCodes.Bottom];
            if (nodes.interPlacements.Count > 0) {
                // Height and Width are the far edge minus the Y or X already set above, so the Top
                // and Left computations must come first.
                _centerZone.Height = (_layoutHeight + centerNode.getNodeSize().Height) / 2.0 + (2.0 * _interparentalGap) + nodes.interPlacements[0].node.getNodeSize().Height - _centerZone.Y;
                if (nodes.interPlacements[0].node is IntermediateNodeVisual && ((IntermediateNodeVisual)nodes.interPlacements[0].node).ShowLabel) {
                    _centerZone.Height += more_width;
                }
            } else {
                _centerZone.Height = (_layoutHeight + centerNode.getNodeSize().Height) / 2.0 - _centerZone.Y;
            }
            nodes = sides[OutCodes.Right];
            if (nodes.interPlacements.Count > 0) {
                _centerZone.Width = (_layoutWidth + centerNode.getNodeSize().Width) / 2.0 + (2.0 * _interparentalGap) + nodes.interPlacements[0].node.getNodeSize().Width - _centerZone.X;
                if (nodes.interPlacements[0].node is IntermediateNodeVisual && ((IntermediateNodeVisual)nodes.interPlacements[0].node).ShowLabel) {
                    _centerZone.Width += header_width;
                }
            } else {
                _centerZone.Width = (_layoutWidth + centerNode.getNodeSize().Width) / 2.0 - _centerZone.X;
            }
        }

        /// <summary>
        /// Centers every intermediate horizontally on the same offset; only leftX changes.
        /// </summary>
        private void assignXs(List<InterPosition> list, Double offset) {
            foreach (InterPosition posi in list) {
                posi.leftX = offset - (posi.node.getNodeSize().Width / 2.0);
            }
        }

        /// <summary>
        /// Same n + 3 slot scheme as positionIntermediate: width 300 and three items give slot 50
        /// and centers at offset + 100, 150 and 200. Only topY changes.
        /// </summary>
        private void findYs(List<InterPosition> list, Double offset, Double width) {
            Double slot = width / (list.Count + 3);
            Double last = 2 * slot;
            foreach (InterPosition posi in list) {
                posi.topY = offset + last - posi.node.getNodeSize().Height / 2.0;
                last = last + slot;
            }
        }

        /// <summary>
        /// Centers every intermediate vertically on the same offset; only topY changes.
        /// </summary>
        private void assignYs(List<InterPosition> list, Double offset) {
            foreach (InterPosition posi in list) {
                posi.topY = offset - posi.node.getNodeSize().Height / 2.0;
            }
        }

        /// <summary>
        /// Horizontal twin of findYs, spreading centers along x and setting only leftX.
        /// </summary>
        private void findXs(List<InterPosition> list, Double offset, Double width) {
            Double slot = width / (list.Count + 3);
            Double last = 2 * slot;
            foreach (InterPosition posi in list) {
                posi.leftX = offset + last - (posi.node.getNodeSize().Width / 2.0);
                last = last + slot;
            }
        }

        /// <summary>
        /// Leaves come from visuals[4]; the call is not scrolling, so each intermediate keeps
        /// showing its current page from pageStartIndex.
        /// </summary>
        private void positionLeaves(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals) {
            this.computeLeafPositions(visuals[4], moreVisuals, premoreVisuals, false, null, ScrollDirection.ScrollTowardsEnd);
        }

        /// <summary>
        /// Shared by full layout and scrolling; when scrolling, only the intermediate whose key
        /// equals scrollingParent is relaid, with its page moved one leaf in the scrollTo
        /// direction.
        /// </summary>
        protected override void computeLeafPositions(List<ISimpleNodeLinkElementVisual> leaves, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Boolean isScrolling, String scrollingParent, ScrollDirection scrollTo) {

            // 1. Clear all our available areas
            clearBounds();

            // 2. Determine which sides we're going to want to attack
            OutCodes[] todoSides;
            // Order matters: later sides are shortened against the used areas of earlier ones, so
            // the priority pair has to be laid out first.
            if(TopBottomPriority) {
                todoSides = new OutCodes[] { OutCodes.Top, OutCodes.Bottom, OutCodes.Left, OutCodes.Right };
            } else {
                todoSides = new OutCodes[] { OutCodes.Left, OutCodes.Right, OutCodes.Top, OutCodes.Bottom };
            }

            // 3. Perform the square positioning per-side. Do this repeatedly on a per-side basis until it becomes a fixed point. Would be nice to limit these to avoid exponential blow-up, but not the end of the world.
            Boolean keepGoing;
            // keepGoing becomes true only when layoutSide shrank the center; the break then
            // restarts from the first side with the new center zone. A center that cannot shrink
            // lets the loop run once.
            do {
                keepGoing = false;
                foreach(OutCodes code in todoSides) {
                    SideInfo info = sides[code];
                    adjustAvailable( code, TopBottomPriority);

                    // Then layout the side, measuring along widths for horizontal sides and along heights for vertical sides.
                    if (code == OutCodes.Top || code == OutCodes.Bottom) {
                        // Horizontal bands measure leaves by width, find their end at rightX, and
                        // compare the band height with the intermediates' tallest child; vertical
                        // bands use height, bottomY and width.
                        keepGoing = layoutSide(code, info, moreVisuals, premoreVisuals, isScrolling, scrollingParent, scrollTo, (o) => { return o.node.getNodeSize().Width; }, (o) => { return o.rightX; }, info.avail.Height, (o) => { return o.maxChildHeight; });
                    } else {
                        keepGoing = layoutSide(code, info, moreVisuals, premoreVisuals, isScrolling, scrollingParent, scrollTo, (o) => { return o.node.getNodeSize().Height; }, (o) => { return o.bottomY; }, info.avail.Width, (o) => { return o.maxChildWidth; });
                    }

                    // Break, on this iteration, if there was a significant enough change in the space needed for the sides layout.
                    if (keepGoing) {
                        break;
                    }
                }
            } while (keepGoing);
        }

        /// <summary>
        /// Lays out one side: gives each intermediate a slot, then fills the slot with its leaves
        /// in order from the page start, putting a premore indicator at the start and a more
        /// indicator at the end when leaves are cut off. Returns true as soon as the band is
        /// thinner than an intermediate's children and the center could shrink, and the caller then
        /// restarts every side. Otherwise it updates each intermediate's childBounds and the side's
        /// used area.
        /// </summary>
        private Boolean layoutSide( OutCodes code, SideInfo info, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Boolean isScrolling, String scrollingParent, ScrollDirection scrollTo,      ItemLengthProvider<LeafPosition> widthOf,
            ItemLengthProvider<LeafPosition> endOf, double maxOtherDimension, ItemLengthProvider<InterPosition> maxOtherDimensionAvailable) {

            Boolean keepGoing = false;

            // Sum the available space from all the splits determined earlier. We will initially give everyone an equal slot of this combined space, and then gradually start filling out the slot.
            if (isScrolling) {
                // While scrolling, slots keep their earlier min and max and only one intermediate
                // is relaid, so the others' existing bounds are merged into used first;
                // clearBounds has just emptied used.
                foreach (InterPosition check in info.interPlacements) {
                    if (check.node.getKey() != scrollingParent) {
                        LayoutHelper.union(ref info.used, check.childBounds);
                    }
                }
            } else {
                determineBestParentBounds(code, info);
            }


            // Now position the children within the slots determined above.
            foreach (InterPosition interparent in info.interPlacements) {
                // Scrolling moves the page start by one leaf, clamped to 0 and to childCount - 1;
                // intermediates other than scrollingParent are skipped and keep their layout.
                if (isScrolling) {
                    if (interparent.node.getKey() != scrollingParent) {
                        continue;
                    }
                    if (scrollTo == ScrollDirection.ScrollTowardsBeginning) {
                        interparent.pageStartIndex--;
                        if (interparent.pageStartIndex < 0) {
                            interparent.pageStartIndex = 0;
                        }
                    } else {
                        interparent.pageStartIndex++;
                        if (interparent.pageStartIndex >= interparent.childCount) {
                            interparent.pageStartIndex = interparent.childCount - 1;
                        }
                    }
                }

                interparent.childBounds.X = 0;
                interparent.childBounds.Y = 0;
                interparent.childBounds.Width = 0;
                interparent.childBounds.Height = 0;
                // currentStart walks along the slot from min; destMax is the slot end minus the
                // gap for all but the last intermediate, so neighbouring groups never touch.
                Double currentStart = interparent.min;
                Double destMax = interparent.max;
                // Make sure to include the gap if this is not the last interparent.
                if (interparent != info.interPlacements[info.interPlacements.Count - 1]) {
                    destMax -= _interparentalGap;
                }
                // The alignment line across the band from findAlignment; every leaf of the side
                // shares it.
                Double yValue = findAlignment(code, info);
                Boolean fitsParent = true;
                LeafPosition more;
                // The more indicator starts hidden and is shown only when a leaf overflows; a slot
                // shorter than the indicator itself disables the whole group.
                if (morePos.ContainsKey(interparent.node.getKey())) {
                    more = (LeafPosition)morePos[interparent.node.getKey()];
                    more.hidden = true;
                    if (destMax - currentStart < widthOf(more)) {
                        fitsParent = false;
                    }
                } else {
                    more = null;
                }
                LeafPosition premore;
                // premore appears only when earlier leaves are paged out (pageStartIndex > 0,
                // which is false when it has no value); it takes the slot start and pushes the
                // first leaf past it by LeafMinSpacing. If it does not fit, the group is disabled.
                if (premorePos.ContainsKey(interparent.node.getKey())) {
                    premore = (LeafPosition)premorePos[interparent.node.getKey()];
                    if (interparent.pageStartIndex > 0) {
                        if (destMax - currentStart < widthOf(premore)) {
                            premore.hidden = true;
                            fitsParent = false;
                        } else {
                            if (interparent.pageStartIndex > 0) {
                                premore.hidden = false;
                                positionNode(premore, currentStart, yValue, code);
                                currentStart = endOf(premore) + LeafMinSpacing;
                            }
                        }
                    } else {
                        premore.hidden = true;
                    }
                } else {
                    premore = null;
                }
                // A band thinner than this intermediate's thickest child cannot hold it; the
                // center is asked to shrink first, and only when it cannot are the leaves and
                // indicators hidden.
                if (maxOtherDimension < maxOtherDimensionAvailable(interparent)) {
                    keepGoing = canCenterShrink(code, _centerNode);
                    if (keepGoing) {
                        return keepGoing;
                    }
                    fitsParent = false;
                    // Might as well hide this now, rather than spend time sizing/ positioning.
                    if (more != null) {
                        more.hidden = true;
                    }
                    if (premore != null) {
                        premore.hidden = true;
                    }
                }
                Boolean isResized = false;
                int positionedCount = 0;
                int placementIndex = -1;
                // pageStart stays true across leaves skipped by continue, because those skip the
                // reset at the end of the loop, so the page start becomes the index of the first
                // leaf that reaches placement.
                Boolean pageStart = true;
                LeafPosition first_child = null;
                // used_start and used_end track how much of the slot the visible items cover, for
                // the first-leaf check after the loop.
                Double used_start = currentStart;
                Double used_end = currentStart;
                foreach (LeafPosition child in interparent.children) {
                    placementIndex++;
                    LeafPosition posi = child;
                    if (!fitsParent) {
                        posi.hidden = true;
                        posi.placementIndex = -1;
                        continue;
                    }
                    isResized = false;
                    // When stepping back to page 1, the leaf at index 0 is placed tentatively at
                    // the slot start; after the loop it is shown only if enough slot length is
                    // left.
                    if (isScrolling && scrollTo == ScrollDirection.ScrollTowardsBeginning && placementIndex == 0 && interparent.pageStartIndex.HasValue && interparent.pageStartIndex == 1) {
                        first_child = posi as LeafPosition;
                        positionNode(first_child, interparent.min, yValue, code);
                    }
                    // Leaves before the page start are hidden and get placementIndex -1.
                    if (interparent.pageStartIndex.HasValue && placementIndex < interparent.pageStartIndex) {
                        posi.hidden = true;
                        posi.placementIndex = -1;
                        continue;
                    }
                    
                    posi.hidden = false;
                    positionNode(posi, currentStart, yValue, code);

                    Boolean safeSkip = false;
                    // Overflow test: the last leaf, or any leaf when there is no more indicator,
                    // must end by destMax; otherwise the more indicator placed right after the
                    // leaf must fit as well, so room for it is always kept.
                    if (placementIndex == interparent.childCount - 1 || more == null) {
                        safeSkip = endOf(posi) > destMax;
                    } else {
                        positionNode(more, endOf(posi) + LeafMinSpacing, yValue, code);
                        safeSkip = endOf(more) > destMax;
                    }

                    // On overflow the leaf is hidden and, if there is a more indicator, it takes
                    // the leaf's place; isResized keeps the indicator from being counted as a page
                    // index. With fitsParent false, every later leaf is hidden.
                    if (safeSkip) {
                        fitsParent = false;

                        // If we have a premore and this is our first child, then print a warning.
                        if (interparent.pageStartIndex > 0 && positionedCount == 0) {
                            Console.Out.WriteLine("WARNING: A leaf node is too large to scroll to.");
                        }

                        posi.hidden = true;
                        posi.placementIndex = -1;
                        if (more != null) {
                            more.hidden = false;
                            positionNode(more, currentStart, yValue, code);
                            posi = more;
                            isResized = true;
                            used_end = endOf(more);
                        }
                    }

                    // Visible items get consecutive placementIndex values; pageEndIndex records
                    // the last real leaf placed, and childBounds and currentStart advance past the
                    // item.
                    if (!posi.hidden) {
                        posi.placementIndex = positionedCount;
                        if (!isResized) {
                            interparent.pageEndIndex = placementIndex;
                            if (pageStart) {
                                interparent.pageStartIndex = placementIndex;
                            }
                        }
                        LayoutHelper.union(ref interparent.childBounds, new Rect(posi.leftX, posi.topY, posi.node.getNodeSize().Width, posi.node.getNodeSize().Height));
                        currentStart = endOf(posi) + LeafMinSpacing;
                        used_end = currentStart;
                        positionedCount++;
                    }

                    // This hides the premore, when there is one. It runs only when fitsParent
                    // is false and nothing has been placed yet.
                    if (!fitsParent && positionedCount == 0 && premore != null && !premore.hidden) {
                        premore.hidden = true;
                    }
                    pageStart = false;
                }

                //  Handle the existence of the first child in our calculations.
                if (isScrolling && scrollTo == ScrollDirection.ScrollTowardsBeginning && first_child != null && (interparent.max - interparent.min - (used_end - used_start)) > widthOf(first_child)) {
                    // There is room for the first leaf: every visible item shifts along the side
                    // by that leaf's length plus LeafMinSpacing, premore hides because nothing
                    // precedes the page any more, childBounds is rebuilt, and pageStartIndex goes
                    // back to 0.
                    premore.hidden = true;
                    first_child.hidden = false;
                    Double xOffset = 0;
                    Double yOffset = 0;
                    // Only the coordinate along the side shifts: x for Top and Bottom, y for Left
                    // and Right.
                    if (interparent.side == OutCodes.Top || interparent.side == OutCodes.Bottom) {
                        xOffset = ((first_child.rightX - interparent.childBounds.Left) + LeafMinSpacing);
                    } else {
                        yOffset = ((first_child.bottomY - interparent.childBounds.Top) + LeafMinSpacing);
                    }
                    interparent.childBounds.X = 0;
                    interparent.childBounds.Y = 0;
                    interparent.childBounds.Width = 0;
                    interparent.childBounds.Height = 0;
                    foreach (LeafPosition posi in interparent.children) {
                        if (posi.hidden || posi == first_child) {
                            continue;
                        }
                        posi.topY += yOffset;
                        posi.bottomY += yOffset;
                        posi.leftX += xOffset;
                        posi.rightX += xOffset;
                        LayoutHelper.union(ref interparent.childBounds, new Rect(posi.leftX, posi.topY, posi.node.getNodeSize().Width, posi.node.getNodeSize().Height));
                    }
                    LayoutHelper.union(ref interparent.childBounds, new Rect(first_child.leftX, first_child.topY, first_child.node.getNodeSize().Width, first_child.node.getNodeSize().Height));
                    if (more != null) {
                        more.topY += yOffset;
                        more.bottomY += yOffset;
                        more.leftX += xOffset;
                        more.rightX += xOffset;
                        LayoutHelper.union(ref interparent.childBounds, new Rect(more.leftX, more.topY, more.node.getNodeSize().Width, more.node.getNodeSize().Height));
                    }
                    interparent.pageStartIndex = 0;
                }

                // Now, go through and center it.
                if (CenterSingletons && info.interPlacements.Count == 1) {
                    Double yAdjust;
                    Double xAdjust;
                    findCenterOffset( code, interparent.childBounds, info.avail, out xAdjust, out yAdjust);
                    // Then, readjust all leaf children
                    foreach(LeafPosition posi in interparent.children) {
                        posi.topY += yAdjust;
                        posi.bottomY += yAdjust;
                        posi.leftX += xAdjust;
                        posi.rightX += xAdjust;
                    }
                    if (more != null) {
                        more.topY += yAdjust;
                        more.bottomY += yAdjust;
                        more.leftX += xAdjust;
                        more.rightX += xAdjust;
                    }
                    if (premore != null) {
                        premore.topY += yAdjust;
                        premore.bottomY += yAdjust;
                        premore.leftX += xAdjust;
                        premore.rightX += xAdjust;
                    }
                    interparent.childBounds.Offset(xAdjust, yAdjust);
                }

                // Each intermediate's bounds grow the side's used area, which later sides read
                // when their space is computed and positionIntermediate reads afterwards.
                LayoutHelper.union(ref info.used, interparent.childBounds);
            }
            return keepGoing;
        }

        /// <summary>
        /// Asks a volumable center to step down one volume. On success it remeasures, recomputes
        /// the center zone and raises the cutoff for the new volume to 2 past the current layout
        /// size along this side's axis, so later resizes at this size keep the smaller volume.
        /// Example: a Left band failing at width 800 that shrinks the center to Small sets the
        /// small width cutoff to 802, and 800 &lt; 802 picks Small again.
        /// </summary>
        private Boolean canCenterShrink( OutCodes code, ISimpleNodeVisual centerNode) {
            if (centerNode != null && centerNode is IVolumable) {
                if (((IVolumable)centerNode).Shrink()) {
                    _centerNode.getVisual().Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    computeCenterZone(centerNode);
                    switch (code) {
                    case OutCodes.Left:
                    case OutCodes.Right:
                        if (((IVolumable)centerNode).CurrentVolumn == Volume.Small) {
                            _center_Small_Cutoff_Width = _layoutWidth + 2;
                        } else {
                            _center_Tiny_Cutoff_Width = _layoutWidth + 2;
                        }
                        break;
                    default:
                        if (((IVolumable)centerNode).CurrentVolumn == Volume.Small) {
                            _center_Small_Cutoff = _layoutHeight + 2;
                        } else {
                            _center_Tiny_Cutoff = _layoutHeight + 2;
                        }
                        break;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Offsets that move used to the middle of avail along the side's own axis only; Bottom and
        /// any other code take the horizontal branch.
        /// </summary>
        private void findCenterOffset( OutCodes code, Rect used, Rect avail, out Double offX, out Double offY) {
            switch( code) {
            case OutCodes.Top:
                offX = ((avail.Width - used.Width) / 2) - used.X + avail.X;
                offY = 0;
                break;
            case OutCodes.Left:
                offX = 0;
                offY = ((avail.Height - used.Height) / 2) - used.Y + avail.Y;
                break;
            case OutCodes.Right:
                offX = 0;
                offY = ((avail.Height - used.Height) / 2) - used.Y + avail.Y;
                break;
            default:
                offX = ((avail.Width - used.Width) / 2) - used.X + avail.X;
                offY = 0;
                break;
            }
        }

        /// <summary>
        /// Finds the coordinate along which the leaves of the given side are aligned.
        /// </summary>
        private Double findAlignment(OutCodes code, SideInfo info) {
            // Returns the line leaves align to across the band: the inner edge, sideMaxHeight or
            // sideMaxWidth in from the outer edge and clamped to the band. Example for Top: avail
            // Y 10, height 60 and sideMaxHeight 40 give 50, where positionNode puts the leaf
            // bottoms. Other codes return 0.
            switch (code) {
            case OutCodes.Top:
                return Math.Min(info.avail.Bottom, info.avail.Y + info.sideMaxHeight);
            case OutCodes.Bottom:
                return Math.Max(info.avail.Top, info.avail.Bottom - info.sideMaxHeight);
            case OutCodes.Left:
                return Math.Min(info.avail.Right, info.avail.X + info.sideMaxWidth);
            case OutCodes.Right:
                return Math.Max(info.avail.Left, info.avail.Right - info.sideMaxWidth);
            default:
                return 0;
            }
        }

        /// <summary>
        /// Positions a node in its correct ordering (bottom horizontal, left vertical, right vertical, top horizontal).
        /// </summary>
        /// <param name="pos">Container for the node to be positioned.</param>
        /// <param name="var">A start coordinate for positioning</param>
        /// <param name="con">A constant for positioning.</param>
        /// <param name="side">The side the node is positioned on.</param>
        private void positionNode(BaseLeafPlacementInfo pos, Double var, Double con, OutCodes side) {
            // An auto-sized leaf (Width NaN) on a vertical band gets the side's common width and a
            // 500 x 500 measure; Top and Bottom do the same for Height.
            if (Double.IsNaN(pos.node.getVisual().Width)) {
                if (side == OutCodes.Left || side == OutCodes.Right) {
                    pos.node.getVisual().Width = sides[side].sideMaxWidth;
                    pos.node.getVisual().Measure(new Size(500, 500));
                }
            }
            if (Double.IsNaN(pos.node.getVisual().Height)) {
                if (side == OutCodes.Top || side == OutCodes.Bottom) {
                    pos.node.getVisual().Height = sides[side].sideMaxHeight;
                    pos.node.getVisual().Measure(new Size(500, 500));
                }
            }
            Size childSize = pos.node.getNodeSize();
            // A size under 5 in either dimension is taken as not yet measured; one remeasure at
            // 500 x 500 is tried, with a trace warning, before placement.
            if (childSize.Width < 5 || childSize.Height < 5) {
                Trace.WriteLine("Leaf may not be measured: " + (pos.node != null ? pos.node.getKey() : "null") + ". Attempting to measure.", "WARN");
                pos.node.getVisual().Measure(new Size(500, 500));
                childSize = pos.node.getNodeSize();
            }
            pos.side = side;
            // con is the alignment line and var the start along the side: Top leaves hang above
            // con, Bottom leaves sit below it, Left leaves end at it and Right leaves start at it.
            // OutCodes.None throws.
            switch (side) {
            case OutCodes.Top:
                pos.topY = con - childSize.Height;
                pos.bottomY = con;
                pos.leftX = var;
                pos.rightX = var + childSize.Width;
                break;
            case OutCodes.Bottom:
                pos.topY = con;
                pos.bottomY = con + childSize.Height;
                pos.leftX = var;
                pos.rightX = var + childSize.Width;
                break;
            case OutCodes.Left:
                pos.leftX = con - childSize.Width;
                pos.rightX = con;
                pos.topY = var;
                pos.bottomY = var + childSize.Height;
                break;
            case OutCodes.Right:
                pos.leftX = con;
                pos.rightX = con + childSize.Width;
                pos.topY = var;
                pos.bottomY = var + childSize.Height;
                break;
            case OutCodes.None:
                throw new ArgumentOutOfRangeException("side");
            }
        }

        /// <summary>
        /// Turns split points, which are offsets from the band start, into each intermediate's slot
        /// min and max; points come in pairs, so entries 2i and 2i + 1 belong to intermediate i.
        /// Left and any other code are treated as vertical.
        /// </summary>
        private void determineBestParentBounds(OutCodes code, SideInfo info) {
            if (info.interPlacements.Count == 0) {
                return;
            }
            List<Double> splitPoints;

            switch (code) {
            case OutCodes.Top:
            case OutCodes.Bottom:
                splitPoints = generateSplitPoints(info.avail.Width, info.sideTotalWidth, info.interPlacements.Count, info.interPlacements, (o) => { return o.totalHorizLength; });
                for (int i = 0; i < info.interPlacements.Count; i++) {
                    info.interPlacements[i].min = info.avail.X + splitPoints[2 * i];
                    info.interPlacements[i].max = info.avail.X + splitPoints[2 * i + 1];
                }
                break;
            case OutCodes.Left:
            default:
                splitPoints = generateSplitPoints(info.avail.Height, info.sideTotalHeight, info.interPlacements.Count, info.interPlacements, (o) => { return o.totalVertLength; });
                for (int i = 0; i < info.interPlacements.Count; i++) {
                    info.interPlacements[i].min = info.avail.Y + splitPoints[2 * i];
                    info.interPlacements[i].max = info.avail.Y + splitPoints[2 * i + 1];
                }
                break;
            }
        }

        /// <summary>
        /// Returns 2 * count offsets, a start and an end for each item. If the needed length plus
        /// gaps fits, the leftover is spread evenly before, between and after the slots: available
        /// 500, needed 300 and two items of 100 and 200 give extra 187, split 62.33 and points
        /// 62.33, 169.33, 231.67, 438.67.
        /// </summary>
        private List<Double> generateSplitPoints<K>(Double totalAvailLength, Double totalNeededLength, int count, List<K> items, ItemLengthProvider<K> lengthOf) {
            List<Double> splitPoints = new List<Double>(count * 2);
            // hack to make sure we have the geometry
            Double unknownGap = 2;

            // If we have enough space for every item to be drawn, but we have a little extra space, then just pad the scenes out to make them look nice.
            // This algorithm isn't optimal and doesn't guarantee that larger children go into larger slots.
            Double extraSpace = totalAvailLength - totalNeededLength - (_interparentalGap * count - 1) - (count * unknownGap);
            if (extraSpace > 0) {
                Double split = extraSpace / (count + 1.0);

                Double last = split;
                foreach (K posi in items) {
                    splitPoints.Add(last);
                    // Each end is capped at the total length, so no slot runs past the band.
                    last = Math.Min(last + lengthOf(posi) + _interparentalGap + unknownGap, totalAvailLength);
                    splitPoints.Add(last);
                    last = last + split;
                }
            } else {
                // We don't have space to draw every item, some are going to get cut off.
                // Try to solve for a good position that allows as much space for the non-over-sized items to be placed in.
                Double available = 0;
                // Otherwise every item starts with an equal share of the length; this first pass
                // counts the items that fit their share and pools what they leave over.
                int fittedCount = 0;
                Double proposedAvailable = totalAvailLength / count;
                for (int i = 0; i < count; i++) {
                    K item = items[i];
                    Double avail;
                    if (i < (count - 1)) {
                        avail = proposedAvailable - lengthOf(item) - _interparentalGap - unknownGap;
                    } else {
                        avail = proposedAvailable - lengthOf(item) - unknownGap;
                    }
                    if (avail >= 0) {
                        fittedCount++;
                        available += avail;
                    }
                }

                Double last2 = 0;
                // grab is the pool divided among the items not yet counted as fitted; fittedCount
                // keeps counting from the first pass, so the whole pool becomes claimable once it
                // reaches count. Example: 300 available and items of 50, 150 and 60 give shares of
                // 100; items 0 and 2 fit with 43 and 38 spare, a pool of 81, and the slots become
                // 0–57, 57–214 and 214–276.
                Double grab = count <= fittedCount ? available : available / (count - fittedCount);
                for (int i = 0; i < count; i++) {
                    K item = items[i];

                    splitPoints.Add(last2);
                    // If the item's length is larger than the proposed available, adjust up to take from the leftover pool, if there is one.
                    Double must = lengthOf(item) + ((i < count - 1) ? _interparentalGap : 0) + unknownGap;
                    Double canHave = proposedAvailable + grab;
                    // An item that fits takes only what it needs and returns its surplus to the
                    // pool, or draws its deficit from it; one that does not fit takes its share
                    // plus grab and is clipped.
                    if (canHave > must) {
                        last2 += must;
                        available -= (must - proposedAvailable);
                        fittedCount++;
                        grab = count <= fittedCount ? available : available / (count - fittedCount);
                    } else {
                        last2 += canHave;
                        available -= grab;
                        fittedCount++;
                    }
                    splitPoints.Add(last2);
                }
            }
            return splitPoints;
        }

        /// <summary>
        /// Top/Bottom priority mode: Top and Bottom span the full width minus padding and are as
        /// thick as their leaves plus the gap and a 2-unit rounding margin, without reaching into
        /// the center zone. Left and Right get the same thickness rule and are shortened vertically
        /// to clear any Top or Bottom used area that overlaps them horizontally.
        /// </summary>
        private void adjustAvailable(OutCodes code, Boolean topBottomPriority) {
            if (!topBottomPriority) {
                adjustSidePriorityAvailable(code);
                return;
            }
            SideInfo info = sides[code];
            Double startX = 0;
            Double startY = 0;
            Double endX = 0;
            Double endY = 0;

            //This offset compensates for roundoff errors.
            Double offset = 2;
            switch (code) {
            case OutCodes.Top:
                info.avail.X = _screenPadding;
                info.avail.Width = Math.Max(_layoutWidth - (2 * _screenPadding), 0);
                info.avail.Y = _screenPadding;
                // Example: padding 10, sideMaxHeight 40 and centerZone.Top 100 give endY =
                // min(100, 57) = 57 and a band 47 high.
                endY = Math.Min(_centerZone.Top, info.avail.Y + info.sideMaxHeight + _interparentalGap + offset);
                info.avail.Height = Math.Max(0, endY - info.avail.Y);
                break;
            case OutCodes.Bottom:
                info.avail.X = _screenPadding;
                info.avail.Width = Math.Max(_layoutWidth - (2 * _screenPadding), 0);
                endY = _layoutHeight - _screenPadding;
                startY = Math.Max(_centerZone.Bottom, endY - info.sideMaxHeight - _interparentalGap - offset);
                info.avail.Y = startY;
                info.avail.Height = Math.Max(0, endY - startY);
                break;
            case OutCodes.Left:
                info.avail.X = _screenPadding;
                // Example: centerZone.Left 300, padding 10 and sideMaxWidth 120 give width =
                // min(283, 127) = 127.
                info.avail.Width = Math.Max(0, Math.Min(_centerZone.Left - info.avail.X - _interparentalGap - offset, info.sideMaxWidth + _interparentalGap + offset));
                if (sides[OutCodes.Top].used.Height > 0 && sides[OutCodes.Top].used.Width > 0 && sides[OutCodes.Top].used.X < (info.avail.Right + _interparentalGap)) {
                    info.avail.Y = Math.Max(_screenPadding, sides[OutCodes.Top].used.Bottom + _interparentalGap);
                } else {
                    info.avail.Y = _screenPadding;
                }
                if (sides[OutCodes.Bottom].used.Height > 0 && sides[OutCodes.Bottom].used.Width > 0 && sides[OutCodes.Bottom].used.X < (info.avail.Right + _interparentalGap)) {
                    endY = Math.Min(_layoutHeight - _screenPadding, sides[OutCodes.Bottom].used.Top - _interparentalGap);
                } else {
                    endY = _layoutHeight - _screenPadding;
                }
                info.avail.Height = Math.Max(0, endY - info.avail.Y);
                break;
            case OutCodes.Right:
                endX = Math.Max(_layoutWidth - _screenPadding, 0);
                // Example: width 1000, sideMaxWidth 120 and centerZone.Right 700 give endX 990,
                // startX = max(700, 863) = 863 and a band 127 wide.
                startX = Math.Max(_centerZone.Right, endX - info.sideMaxWidth - _interparentalGap - offset);
                info.avail.X = startX;
                info.avail.Width = Math.Max(0, endX - startX);
                if (sides[OutCodes.Top].used.Height > 0 && sides[OutCodes.Top].used.Width > 0 && sides[OutCodes.Top].used.Right > (info.avail.Left - _interparentalGap)) {
                    info.avail.Y = Math.Max(_screenPadding, sides[OutCodes.Top].used.Bottom + _interparentalGap);
                } else {
                    info.avail.Y = _screenPadding;
                }
                if (sides[OutCodes.Bottom].used.Height > 0 && sides[OutCodes.Bottom].used.Width > 0 && sides[OutCodes.Bottom].used.Right > (info.avail.Left - _interparentalGap)) {
                    endY = Math.Min(_layoutHeight - _screenPadding, sides[OutCodes.Bottom].used.Top - _interparentalGap);
                } else {
                    endY = _layoutHeight - _screenPadding;
                }
                info.avail.Height = Math.Max(0, endY - info.avail.Y);
                break;
            }
        }

        /// <summary>
        /// Default mode: Left and Right span the full height minus padding, and Top and Bottom are
        /// narrowed to clear any Left or Right used area that reaches into their vertical range.
        /// Band thickness follows the same rules as adjustAvailable.
        /// </summary>
        private void adjustSidePriorityAvailable(OutCodes code) {
            SideInfo info = sides[code];
            Double startX = 0;
            Double startY = 0;
            Double endX = 0;
            Double endY = 0;

            //This offset compensates for roundoff errors.
            Double offset = 2;
            switch (code) {
            case OutCodes.Top:
                info.avail.Y = _screenPadding;
                endY = Math.Min(_centerZone.Top, info.avail.Y + info.sideMaxHeight + _interparentalGap + offset);
                info.avail.Height = Math.Max(0, endY - info.avail.Y);
                info.avail.X = _screenPadding;
                info.avail.Width = Math.Max(_layoutWidth - (2 * _screenPadding), 0);
                // Left is laid out before Top in this mode, so its used area is known; when it
                // reaches down into the Top band, the band starts past its right edge plus the
                // gap.
                if (sides[OutCodes.Left].used.Height > 0 && sides[OutCodes.Left].used.Width > 0 && sides[OutCodes.Left].used.Y < (info.avail.Bottom + _interparentalGap)) {
                    info.avail.X = Math.Max(_screenPadding, sides[OutCodes.Left].used.Right + _interparentalGap);
                    info.avail.Width = Math.Max(_layoutWidth - _screenPadding - info.avail.X, 0);
                }
                if (sides[OutCodes.Right].used.Height > 0 && sides[OutCodes.Right].used.Width > 0 && sides[OutCodes.Right].used.Top < (info.avail.Bottom + _interparentalGap)) {
                    endX = Math.Min(_layoutWidth - _screenPadding, sides[OutCodes.Right].used.X - _interparentalGap);
                    info.avail.Width = Math.Max(endX - info.avail.X, 0);
                }
                break;
            case OutCodes.Bottom:
                info.avail.X = _screenPadding;
                info.avail.Width = Math.Max(_layoutWidth - (2 * _screenPadding), 0);
                endY = _layoutHeight - _screenPadding;
                startY = Math.Max(_centerZone.Bottom, endY - info.sideMaxHeight - _interparentalGap - offset);
                info.avail.Y = startY;
                info.avail.Height = Math.Max(0, endY - startY);
                if (sides[OutCodes.Left].used.Height > 0 && sides[OutCodes.Left].used.Width > 0 && sides[OutCodes.Left].used.Bottom > (info.avail.Top - _interparentalGap)) {
                    info.avail.X = Math.Max(_screenPadding, sides[OutCodes.Left].used.Right + _interparentalGap);
                    info.avail.Width = Math.Max(_layoutWidth - _screenPadding - info.avail.X, 0);
                }
                if (sides[OutCodes.Right].used.Height > 0 && sides[OutCodes.Right].used.Width > 0 && sides[OutCodes.Right].used.Bottom > (info.avail.Top - _interparentalGap)) {
                    endX = Math.Min(_layoutWidth - _screenPadding, sides[OutCodes.Right].used.X - _interparentalGap);
                    info.avail.Width = Math.Max(endX - info.avail.X, 0);
                }
                break;
            case OutCodes.Left:
                info.avail.X = _screenPadding;
                info.avail.Width = Math.Max(0, Math.Min(_centerZone.Left - info.avail.X - _interparentalGap - offset, info.sideMaxWidth + _interparentalGap + offset));
                info.avail.Y = _screenPadding;
                info.avail.Height = Math.Max(0, _layoutHeight - _screenPadding - info.avail.Y);
                break;
            case OutCodes.Right:
                endX = Math.Max(_layoutWidth - _screenPadding, 0);
                startX = Math.Max(_centerZone.Right, endX - info.sideMaxWidth - _interparentalGap - offset);
                info.avail.X = startX;
                info.avail.Width = Math.Max(0, endX - startX);
                info.avail.Y = _screenPadding;
                info.avail.Height = Math.Max(0, _layoutHeight - _screenPadding - info.avail.Y);
                break;
            }
        }

        /// <summary>
        /// Resets avail and used on every side at the start of each leaf pass, so no band is
        /// clipped against areas from the previous pass; the lists and thickness values are kept.
        /// </summary>
        private void clearBounds() {
            foreach (SideInfo info in sides.Values) {
                info.avail.X = 0;
                info.avail.Y = 0;
                info.avail.Width = 0;
                info.avail.Height = 0;
                info.used.X = 0;
                info.used.Y = 0;
                info.used.Width = 0;
                info.used.Height = 0;
            }
        }

        //
        // OTHER OVERRIDES
        //
        protected override PointDirection computePointing(OutCodes side, ScrollDirection scroll) {
            // Horizontal bands page left and right and vertical bands page up and down; scrolling
            // toward the end points right or down. OutCodes.None gives PointNowhere.
            switch (side) {
            case OutCodes.Top:
            case OutCodes.Bottom:
                if (scroll == ScrollDirection.ScrollTowardsEnd) {
                    return PointDirection.PointRight;
                }
                return PointDirection.PointLeft;
            case OutCodes.Right:
            case OutCodes.Left:
                if (scroll == ScrollDirection.ScrollTowardsEnd) {
                    return PointDirection.PointDown;
                }
                return PointDirection.PointUp;
            default:
                return PointDirection.PointNowhere;
            }
        }
    }
}
