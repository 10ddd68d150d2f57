/*
 * Arranges leaf node visuals on a ring around a center point inside a square area under a title,
 * then draws each visible link from that center to the middle of its target node. The ring pass
 * walks the angle clockwise over a 350 degree arc. It leaves a 10 degree gap centred at theta
 * minus 180 degrees and puts each leaf's rect just outside the circle, sliding it along when it
 * would overlap earlier placements. Hitting the first leaf or the gap shrinks the angular step and
 * restarts the pass a limited number of times, and late passes may park a leaf beside its
 * neighbour off the circle. Placements go into the shared _leaves list in center-relative
 * coordinates with y pointing down. Only placeLeaves turns them into canvas locations and final
 * Hidden flags, so it must run before layoutLinks reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NodeLinkChart.Visual;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace NodeLinkChart.Layout.ClusterChart
{
    /// <summary>
    /// Keeps state between calls: CenterPoint and VisibleNodeCount are read by callers, and _leaves
    /// is rebuilt on every layout pass.
    /// </summary>
    public class ClusterNodeLayout
    {
        private const double degToRad = (Math.PI / 180);
        /// <summary>
        /// Used only to size limitUp, the number of nudges a leaf gets in fallback radius mode.
        /// </summary>
        private const double fortyFive = Math.PI / 4;
        private const double rightAngle = Math.PI / 2;
        private const double circ = Math.PI * 2;
        /// <summary>
        /// Number of leaves shown by the last layout; placeLeaves recounts it from the recorded
        /// placements.
        /// </summary>
        public int VisibleNodeCount { get; private set; }
        /// <summary>
        /// Half the angular gap left empty on the ring; 5 gives a 10 degree gap and a 350 degree
        /// arc for leaves.
        /// </summary>
        private double _halfGapAngleInDegrees = 5;
        /// <summary>
        /// How many times a pass may restart with the angular step divided by 1.5 before a
        /// colliding leaf is hidden instead.
        /// </summary>
        private const int MAX_SPREAD_ATTEMPTS = 3;
        /// <summary>
        /// How many of the most recently placed leaves are rechecked after a slide; the slide
        /// around the gap marker is also done only while fewer than this many leaves are placed.
        /// </summary>
        private const int MAX_TEST_BACK = 4;
        private const bool ALLOW_OFFCIRCLE = true;
        private const bool DO_EMERGENCY_LAYOUT = true;

        /// <summary>
        /// Placements of the current pass in placing order, with rects relative to CenterPoint;
        /// cleared at the start of each pass and read by testRect and placeLeaves.
        /// </summary>
        private List<LeafInfo> _leaves;

        /// <summary>
        /// Bit flags for createRect: Left, Right, Up and Down put the new rect beside the reference
        /// rect on that side, and the Align_ flags line up its matching edge with the reference's.
        /// </summary>
        private const int Left = 0x01;
        private const int Align_bottom = 0x02;
        private const int Right = 0x04;
        private const int Align_top = 0x08;
        private const int Up = 0x10;
        private const int Down = 0x20;
        private const int Align_left = 0x40;
        private const int Align_right = 0x80;
        /// <summary>
        /// Number of side tests moveOffCircle knows, numbered 0 to 3.
        /// </summary>
        private const int Num_Tests = 4;

        public ClusterNodeLayout()
        {
            VisibleNodeCount = 0;
            _leaves = new List<LeafInfo>();
        }

        /// <summary>
        /// Ring center in canvas coordinates; set before any placement and added to every
        /// center-relative rect when leaves are placed.
        /// </summary>
        public Point CenterPoint { get; private set; }

        // Use decorator rather then labelControl to layout title
        internal void layoutNode(IComplexNodeVisual nodeVisual, ILayoutLeafProvider leafProvider,
                                 double minRadius, AdornerDecorator titleLabel,
                                 Size arrangeSize, OutCodes side, double r,
                                 double theta, bool wide)
        {
            // Use decorator rather then labelControl to layout title
            var heightToUse = arrangeSize.Height - titleLabel.DesiredSize.Height;
            // An area shorter than the title yields a zero-sized square rather than a negative
            // one.
            heightToUse = Math.Max(0, heightToUse);
            // Use decorator rather then labelControl to layout title
            var center = new Point(arrangeSize.Width/2, heightToUse/2 + titleLabel.DesiredSize.Height);

            // Must be set before the inner layout, which offsets the arrange area by it and later
            // translates placements with it.
            CenterPoint = center;

            // The leaf area is a square as tall as the space under the title, centred
            // horizontally; e.g. 400 by 300 with a 40 high title gives a 260 square at (70, 40)
            // and center (200, 170).
            var arrangeRect = new Rect(
                center.X - heightToUse/2,
                titleLabel.DesiredSize.Height,
                heightToUse,
                heightToUse);

            // Always lays out clockwise; the boolean result decides where the title goes below.
            var conclusion = layoutNode(leafProvider, minRadius, arrangeRect,
                                        r, theta,
                                        true, wide);
            // Runs after the inner layout, which has already set each leaf's location and Hidden
            // flag that the links read.
            layoutLinks(leafProvider.Links, arrangeSize);
            // On a true result the title is hidden when taller than half the height less
            // minRadius; otherwise it drops to a fifth of the height if that stays within the same
            // limit. E.g. height 300 and minRadius 50 give a limit of 100, so a 40 high title sits
            // at 60.
            if (conclusion)
            {
                // Use decorator rather then labelControl to layout title
                if (titleLabel.DesiredSize.Height > arrangeSize.Height/2 - minRadius)
                {
                    titleLabel.Visibility = Visibility.Hidden;
                }
                else
                {
                    titleLabel.Visibility = Visibility.Visible;
                    var newTop = arrangeSize.Height/5;
                    if (newTop > arrangeSize.Height/2 - minRadius)
                    {
                        Canvas.SetTop(titleLabel, 0);
                    }
                    else
                    {
                        Canvas.SetTop(titleLabel, newTop);
                    }
                }
            }
            else
            {
                titleLabel.Visibility = Visibility.Visible;
                Canvas.SetTop(titleLabel, 0);
            }

            // Use decorator rather then labelControl to layout title
            Canvas.SetLeft(titleLabel, (arrangeSize.Width - titleLabel.DesiredSize.Width)/2);
        }

        /// <summary>
        /// Returns true when there are no leaves or the last pass placed none, and false once any
        /// leaf was placed; when the emergency layout takes over, its result is returned instead.
        /// </summary>
        private bool layoutNode(ILayoutLeafProvider leafProvider, double minRadius, Rect arrangeArea,
                                double r, double theta,
                                bool clockwise,
                                bool wide)
        {
            // Arrange area moved into the same center-relative coordinates as the placements, for
            // containment tests.
            var adjustedAA = arrangeArea;
            adjustedAA.Offset(-CenterPoint.X, -CenterPoint.Y);
            // Padding added on each side of a node before overlap tests, and also the least width
            // and height a node is treated as having.
            var halfNodePad = 1.5;
            var halfErrorGap = halfNodePad / 2.0;
            if (leafProvider.NodeCount == 0)
            {
                return true;
            }
            var failed = false;
            // Angles are radians counterclockwise from the positive x axis; start is the middle of
            // the gap, opposite theta.
            var start = (theta - 180) * degToRad;
            var firstRho = (theta - 180 + _halfGapAngleInDegrees)*degToRad;
            var rho = firstRho;
            // Arc open to leaves, from firstRho to end: 350 degrees with the default half gap.
            var circumference = (360 - _halfGapAngleInDegrees*2) * degToRad;
            var end = rho + circumference;
            double delta;
            // With n leaves the step is the arc over n - 1 less 10 percent; e.g. 8 leaves give 50
            // degrees, trimmed to 45. Clockwise layout starts at end and steps with a negative
            // delta.
            if (leafProvider.NodeCount > 1)
            {
                delta = (circumference / (leafProvider.NodeCount - 1));
                delta -= .1 * delta;
                if (clockwise)
                {
                    rho = end;
                    delta = -delta;
                }
            }
            else
            {
                // A single leaf sits in the middle of the arc, opposite the gap.
                delta = .05;
                rho = rho + circumference / 2;
            }
            // Half-radian retries allowed per leaf in fallback mode; a 15 degree step gives 3.
            var limitUp = (int)Math.Round(fortyFive / Math.Abs(delta));

            // Starting angle reused by every restarted pass; delta, autoSpinOut and wideFailed
            // carry over between passes.
            var tempRho = rho;
            var wideFailed = false;
            var repeatNodeLayout = false;
            var autoSpinOut = 0;
            // Each iteration is one full pass; a pass that sets repeatNodeLayout to false restarts
            // from the first leaf, either with a smaller step or after the provider's largest node
            // size grew.
            while (!repeatNodeLayout)
            {
                var topRight = false;
                var firstLeaf = true;

                rho = tempRho;
                repeatNodeLayout = true;

                // Each pass starts from the provider's first leaf with no recorded placements.
                _leaves.Clear();
                leafProvider.ResetProvider();
                // The radius leaves room for the largest node outside the circle within the
                // square; wide also caps it at twice minRadius.
                var lastNodeSize = Math.Max(leafProvider.MaxNodeSize.Width, leafProvider.MaxNodeSize.Height);
                var radius = arrangeArea.Width / 2 - lastNodeSize;
                if (wide)
                {
                    radius = Math.Min(minRadius * 2, radius);
                }
                // Too small a radius first falls back to minRadius plus 2 if that still fits the
                // square, setting wideFailed so placements are later checked against the area;
                // otherwise the two-leaf emergency layout is used.
                var okayToLayout = radius > Math.Max(halfNodePad + 2, minRadius);
                if (!okayToLayout)
                {
                    // sometimes the nodes are so big that they'll intercept the top and bottom... so this is 
                    // going to see if the node will still fit when at first it does not look like it will.
                    radius = minRadius + 2;
                    if (radius < arrangeArea.Width / 2)
                    {
                        okayToLayout = true;
                        wideFailed = true;
                    }
                    if (!okayToLayout && leafProvider.NodeCount > 0)
                    {
                        // because of bad UI alignment, the layout should be passed into
                        // this function before continuing.
                        
                        return emergencyTwoLayout(leafProvider, minRadius, arrangeArea);
                    }
                }
                failed = !okayToLayout;
                if (!okayToLayout)
                {
                    break;
                }
                
                Rect placement = Rect.Empty;
                var prev = Rect.Empty;
                var prevPlusOne = Rect.Empty;
                
                // A 20 by 20 marker on the circle at the middle of the gap; no leaf may overlap
                // it, and it serves as the previous rect for the first leaf.
                Rect gapRect;
                getRect(start, radius, 20, 20, out gapRect);
                // When an edge of the marker lies on an axis to within 0.01, it is shifted by half
                // its size.
                if (Math.Abs(gapRect.X) < 0.01)
                {
                    gapRect.X -= 10;
                }
                else if (Math.Abs(gapRect.X - 20) < 0.01)
                {
                    gapRect.X += 10;
                }
                else if (Math.Abs(gapRect.Y) < 0.01)
                {
                    gapRect.Y += 10;
                }
                else if (Math.Abs(gapRect.Y - 20) < 0.01)
                {
                    gapRect.Y -= 10;
                }
                prev = gapRect;
                // spinSegRho is the next nominal slot angle, advanced by delta per leaf, while rho
                // is the angle actually used for the current leaf.
                var spinSegRho = rho;
                // True when the next leaf must slide from the previous placement rather than sit
                // at its nominal slot.
                var stillOnLastLoop = false;
                
                VisibleNodeCount = 0;
                // Stays true for this pass until a leaf is placed.
                failed = true;
                ISimpleNodeVisual leaf = null;
                var spinOffOut = 0;
                bool SpinOffCircle = false;
                // False while the same leaf is retried at a nudged angle, so no new leaf is
                // fetched.
                var leafTransition = true;
                var attemptCount = 0;

                // loop to place nodes
                while (okayToLayout)
                {
                    var exhausted = false;
                    if (leafTransition)
                    {
                        leaf = leafProvider.GetNextLeaf(true, out exhausted);
                        attemptCount = 0;
                    }
                    // The provider's largest node size has grown past the one the radius was based
                    // on, so the pass restarts with a fresh radius and the spread retry count
                    // reset.
                    if (exhausted) // if we've attempted to add more nodes than the pass would allow us to add...
                    {
                        // fix: bigger leaf nodes are cut off at the top and bottom
                        if (lastNodeSize < Math.Max(leafProvider.MaxNodeSize.Width, leafProvider.MaxNodeSize.Height))
                        {
                            repeatNodeLayout = false;
                            autoSpinOut = 0;
                            break;                            
                        }
                    }
                    // No more leaves: the pass ends, and since repeatNodeLayout is still true, so
                    // does the outer loop.
                    if (leaf == null)
                    {
                        break;
                    }
                    Size size1 = leaf.getNodeSize();
                    var nodeWidth = size1.Width;
                    var nodeHeight = leaf.getNodeSize().Height;
                    {
                        // Tiny nodes are treated as 1.5 units on a side so they still take up
                        // room.
                        if (nodeWidth <= halfNodePad)
                        {
                            nodeWidth = halfNodePad;
                        }
                        if (nodeHeight <= halfNodePad)
                        {
                            nodeHeight = halfNodePad;
                        }
                        // Place at the nominal slot, padded, and check whether it hits the
                        // previous placement.
                        if (!stillOnLastLoop)
                        {
                            getRect(spinSegRho, radius, nodeWidth, nodeHeight, out placement);
                            placement.Inflate(halfNodePad, halfNodePad);
                            stillOnLastLoop = prev.IntersectsWith(placement);
                            // If the last leaf would hit the gap marker, it is made to slide from
                            // the previous placement, starting at the current angle.
                            if (!stillOnLastLoop && (_leaves.Count == leafProvider.NodeCount - 1 && placement.IntersectsWith(gapRect)))
                            {
                                spinSegRho = rho;
                                stillOnLastLoop = true;
                            }
                            else if (_leaves.Count > 0)
                            {
                                topRight = topRight || !stillOnLastLoop;
                            }
                        }
                        // Off-circle placement is tried only after two step reductions, never for
                        // a pass's first leaf and not twice in a row; the side test index
                        // spinOffOut carries over between leaves until a normal placement resets
                        // it.
                        if (stillOnLastLoop && autoSpinOut > 1 && !SpinOffCircle && !firstLeaf)
                        {
                            bool spinOffSucceeded = false;
                            for (; spinOffOut < Num_Tests; spinOffOut++)
                            {
                                if (moveOffCircle(spinOffOut, rho, radius, nodeWidth, nodeHeight, prev, clockwise, halfErrorGap, adjustedAA, minRadius, gapRect, out placement))
                                {
                                    spinOffSucceeded = true;
                                    break;
                                }
                            }
                            if (spinOffSucceeded)
                            {
                                // An off-circle leaf is recorded but prev is left alone, so the
                                // next leaf still measures against the last leaf on the circle.
                                var leafOffInfo = new LeafInfo();
                                leafOffInfo.Hidden = false;
                                leafOffInfo.OffCircle = true;
                                leafOffInfo.rho = rho;
                                leafOffInfo.placement = placement;
                                leafOffInfo.node = leaf;
                                _leaves.Add(leafOffInfo);
                                failed = false;
                                leafTransition = true;
                                VisibleNodeCount++;
                                // Target angle if each placed leaf had used 1.5 steps; on the
                                // second reduction going clockwise, if rho has not yet got that
                                // far it jumps there and the next leaf is kept on the circle.
                                var desiredRho = tempRho + _leaves.Count * delta * 1.5;
                                if ((autoSpinOut != 2 || !clockwise || !(rho > desiredRho)) && (clockwise || !(rho > desiredRho)))
                                {
                                    continue;
                                }
                                stillOnLastLoop = false;
                                rho = desiredRho;
                                SpinOffCircle = true;
                                topRight = true;
                                continue;
                            }
                        }
                        // Normal placement: take the nominal angle and advance the slot for the
                        // next leaf.
                        SpinOffCircle = false;
                        spinOffOut = 0;
                        rho = spinSegRho;
                        spinSegRho += delta;
                        // Slide past the previous rect, then past the newest of the last four
                        // leaves it still hits, and, while fewer than four leaves are placed, past
                        // the gap marker.
                        if (stillOnLastLoop)
                        {
                            var newRho = rho;
                            // Pads prev only when a new leaf is taken, so retries of the same leaf
                            // do not grow it again.
                            if (leafTransition)
                            {
                                prev.Inflate(halfNodePad, halfNodePad);
                            }
                            rho = slideNode(newRho, radius, nodeWidth, nodeHeight, prev, clockwise, out placement, halfErrorGap);
                            for (var temp = _leaves.Count - 1; temp >= Math.Max(0, _leaves.Count - MAX_TEST_BACK); temp--)
                            {
                                if (_leaves[temp].placement.IntersectsWith(placement))
                                {
                                    var intersect = _leaves[temp].placement;
                                    intersect.Inflate(halfErrorGap * 2, halfErrorGap * 2);
                                    rho = slideNode(rho, radius, nodeWidth, nodeHeight, intersect, clockwise, out placement, halfErrorGap);
                                    break;
                                }
                            }
                            if (_leaves.Count < MAX_TEST_BACK && gapRect.IntersectsWith(placement))
                            {
                                var fixedIntersect = gapRect;
                                fixedIntersect.Inflate(halfErrorGap * 2, halfErrorGap * 2);
                                rho = slideNode(rho, radius, nodeWidth, nodeHeight, fixedIntersect, clockwise, out placement, halfErrorGap);
                            }
                            // Alternative slide along the previous rect's edge. After the same
                            // collision checks it is kept only if it lies a smaller clockwise
                            // distance from the starting angle; e.g. from 1.0, an alternative at
                            // 0.8 (0.2 away) beats a slide to 0.6 (0.4 away).
                            Rect rect2;
                            var alongNodeRho = slideAlongNode(newRho, radius, nodeWidth, nodeHeight, prev, clockwise, out rect2, halfErrorGap);
                            if (clockwiseDistance(newRho, alongNodeRho) < clockwiseDistance(newRho, rho))
                            {
                                for (var test0 = _leaves.Count - 1; test0 >= Math.Max(0, _leaves.Count - MAX_TEST_BACK); test0--)
                                {
                                    if (_leaves[test0].placement.IntersectsWith(rect2))
                                    {
                                        var intersect2 = _leaves[test0].placement;
                                        intersect2.Inflate(halfErrorGap * 2, halfErrorGap * 2);
                                        alongNodeRho = slideNode(alongNodeRho, radius, nodeWidth, nodeHeight, intersect2, clockwise, out rect2, halfErrorGap);
                                        break;
                                    }
                                }
                                if (_leaves.Count < MAX_TEST_BACK && gapRect.IntersectsWith(rect2))
                                {
                                    var intersect3 = gapRect;
                                    intersect3.Inflate(halfErrorGap * 2, halfErrorGap * 2);
                                    alongNodeRho = slideNode(alongNodeRho, radius, nodeWidth, nodeHeight, intersect3, clockwise, out rect2, halfErrorGap);
                                }
                            }
                            if (clockwiseDistance(newRho, alongNodeRho) < clockwiseDistance(newRho, rho))
                            {
                                rho = alongNodeRho;
                                placement = rect2;
                            }
                        }

                        // The leaf fails if it has gone more than 0.1 rad beyond firstRho, or hits
                        // the first placed leaf or the gap marker.
                        var limitProblem = clockwise && rho < firstRho - 0.1 || (!clockwise && rho > end + 0.1) || prevPlusOne.IntersectsWith(placement) || gapRect.IntersectsWith(placement);
                        if (limitProblem)
                        {
                            // Up to three restarts each divide the step by 1.5, e.g. 45, 30, 20,
                            // then 13.3 degrees; after that the leaf is hidden and placement stops
                            // for this layout.
                            if (autoSpinOut < MAX_SPREAD_ATTEMPTS)
                            {
                                delta /= 1.5;
                                autoSpinOut++;
                                repeatNodeLayout = false;
                                break;
                            }
                            leaf.Hidden = true;
                            okayToLayout = false;
                            break;
                        }                  
                        // When a slide pushed the leaf past the next nominal slot, or no restarts
                        // remain, the next leaf slides from this one, starting at this angle.
                        if (autoSpinOut >= MAX_SPREAD_ATTEMPTS || (clockwise && rho < spinSegRho || !clockwise && rho > spinSegRho))
                        {
                            spinSegRho = rho;
                            stillOnLastLoop = true;
                        }
                        else
                        {
                            stillOnLastLoop = false;
                        }
                        // In fallback radius mode, a leaf outside the area is retried with its
                        // slot moved half a radian onward, up to limitUp times; after that it is
                        // hidden and placement stops.
                        if (wideFailed && !adjustedAA.Contains(placement) && delta != 0)
                        {
                            if (attemptCount < limitUp)
                            {
                                leafTransition = false;
                                spinSegRho += Math.Sign(delta)*.5;
                                stillOnLastLoop = false;
                                attemptCount++;
                                continue;
                            }
                            leaf.Hidden = true;
                            okayToLayout = false;
                            break;
                        }
                        // Record the leaf; the first one placed in a pass becomes prevPlusOne,
                        // which later leaves must not reach.
                        var leafInfo = new LeafInfo();
                        leafInfo.Hidden = false;
                        leafInfo.rho = rho;
                        leafInfo.placement = placement;
                        leafInfo.node = leaf;
                        _leaves.Add(leafInfo);
                        prev = leafInfo.placement;
                        failed = false;
                        leafTransition = true;
                        VisibleNodeCount++;
                        if (prevPlusOne.IsEmpty)
                        {
                            prevPlusOne = placement;
                        }

                        firstLeaf = false;
                    }
                }
            }
            // In fallback mode, a pass that placed nothing, or showed at most two leaves while
            // others stayed hidden, is replaced by the emergency layout.
            if (wideFailed && (failed || (VisibleNodeCount <= 2 && leafProvider.NodeCount > VisibleNodeCount)))
            {
                return emergencyTwoLayout(leafProvider, minRadius, arrangeArea);
            }
            // Turns recorded placements into canvas locations and hides the leaves that were not
            // recorded.
            placeLeaves(leafProvider);
            return failed;
        }

        /// <summary>
        /// Tries one spot beside lastRect, chosen by testNum: left, right, above or below. A side
        /// is tried only for a range of the normalised angle that depends on the direction, or when
        /// lastRect already sticks out past the radius on that side. The rect is built by
        /// createRect with a 2 unit gap and accepted only if testRect passes.
        /// </summary>
        private bool moveOffCircle(int testNum, double rho, double radius, double w, double h,
            Rect lastRect, bool cw,
            double halfPad, Rect arrangeArea,
            double minRadius, Rect gapRect,
            out Rect posRect)
        {
            double pad = 2;
            posRect = new Rect(0, 0, w, h);

            // Distance from 0 normalises rho into 0 to 2π, e.g. -π/2 becomes 3π/2.
            var distFlip = clockwiseDistance(rho, 0);
            var flags = 0;

            if (testNum == 0) // Left
            {
                if ((cw && distFlip < Math.PI) ||
                    (!cw && distFlip > Math.PI) ||
                    (lastRect.X < -radius))
                {
                    flags = Left;

                    if ((cw && (distFlip > 3 * Math.PI / 2 && distFlip < Math.PI / 2)) ||
                        (!cw && (distFlip < 3 * Math.PI / 2 && distFlip > Math.PI / 2)))
                    {
                        flags |= Align_bottom;
                    }
                    else
                    {
                        flags |= Align_top;
                    }

                    createRect(flags, ref posRect, w, h, pad, lastRect);

                    if (testRect(posRect, minRadius, arrangeArea, gapRect))
                    {
                        return true;
                    }
                }
            }
            else if (testNum == 1) // Right
            {
                if ((cw && distFlip > Math.PI) ||
                    (!cw && distFlip < Math.PI) ||
                    (lastRect.Right > radius))
                {
                    flags = Right;

                    if ((cw && (distFlip > 3 * Math.PI / 2 || lastRect.Right > radius)) ||
                        (!cw && (distFlip > Math.PI / 2 || lastRect.Right > radius)))
                    {
                        flags |= Align_bottom;
                    }
                    else
                    {
                        flags |= Align_top;
                    }

                    createRect(flags, ref posRect, w, h, pad, lastRect);

                    if (testRect(posRect, minRadius, arrangeArea, gapRect))
                    {
                        return true;
                    }
                }
            }
            else if (testNum == 2) // Up
            {
                if ((cw && (distFlip < Math.PI / 2 || distFlip > 3 * Math.PI / 2)) ||
                    (!cw && (distFlip > Math.PI / 2 && distFlip < 3 * Math.PI / 2)) ||
                    (lastRect.Top > radius))
                {
                    flags = Up;

                    if ((cw && (distFlip < Math.PI / 2 || lastRect.Top > radius)) ||
                        (!cw && (distFlip > Math.PI) || lastRect.Top > radius))
                    {
                        flags |= Align_right;
                    }
                    else
                    {
                        flags |= Align_left;
                    }

                    createRect(flags, ref posRect, w, h, pad, lastRect);

                    if (testRect(posRect, minRadius, arrangeArea, gapRect))
                    {
                        return true;
                    }
                }
            }
            else if (testNum == 3) // Down
            {
                if ((cw && (distFlip > Math.PI / 2 && distFlip < 3 * Math.PI / 2)) ||
                    (!cw && (distFlip < Math.PI / 2 || distFlip > 3 * Math.PI / 2)) ||
                    (lastRect.Bottom < -radius))
                {
                    flags = Down;

                    if ((cw && (distFlip > Math.PI || lastRect.Bottom < -radius)) ||
                        (!cw && (distFlip < Math.PI / 2 || lastRect.Bottom < -radius)))
                    {
                        flags |= Align_left;
                    }
                    else
                    {
                        flags |= Align_right;
                    }

                    createRect(flags, ref posRect, w, h, pad, lastRect);

                    if (testRect(posRect, minRadius, arrangeArea, gapRect))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets only the coordinates its flags name and leaves the rest unchanged; e.g. Left with
        /// Align_top against a rect at (10, 20), with new width 15 and gap 2, gives (-7, 20).
        /// </summary>
        private void createRect(int flags, ref Rect posRect, double w, double h, double errorGap, Rect lastRect)
        {
            if ((flags & Left) != 0)
            {
                posRect.X = lastRect.X - w - errorGap;
            }
            if ((flags & Align_bottom) != 0)
            {
                posRect.Y = lastRect.Bottom - h;
            }
            if ((flags & Right) != 0)
            {
                posRect.X = lastRect.Right + errorGap;
            }
            if ((flags & Align_top) != 0)
            {
                posRect.Y = lastRect.Y;
            }
            if ((flags & Up) != 0)
            {
                posRect.Y = lastRect.Y - h - errorGap;
            }
            if ((flags & Down) != 0)
            {
                posRect.Y = lastRect.Bottom + errorGap;
            }
            if ((flags & Align_left) != 0)
            {
                posRect.X = lastRect.X;
            }
            if ((flags & Align_right) != 0)
            {
                posRect.X = lastRect.Right - w;
            }
        }

        /// <summary>
        /// Accepts a center-relative rect only if it lies wholly inside the area, does not cover
        /// the center, and misses the gap marker and the square of half-side minRadius around the
        /// center. It must also touch no leaf placed so far.
        /// </summary>
        private bool testRect(Rect pos, double minRadius, Rect arrangeArea, Rect gapRect)
        {
            if (!arrangeArea.Contains(pos))
            {
                return false;
            }
            if (pos.Contains(0, 0))
            {
                return false;
            }
            if (gapRect.IntersectsWith(pos))
            {
                return false;
            }
            if (pos.IntersectsWith(new Rect(-minRadius, -minRadius, 2 * minRadius, 2 * minRadius)))
            {
                return false;
            }
            
            foreach (var leaf in _leaves)
            {
                if (leaf.placement.IntersectsWith(pos))
                {
                    return false;
                }
            }

            return true;
        }
                    
        /// <summary>
        /// Quadrant 0 to 3 counterclockwise from the positive x axis, for angles from -2π up to 2π;
        /// e.g. -0.5 lands in 3, like 2π - 0.5. Angles outside that range also fall to 3.
        /// </summary>
        private int getQuadrant(double rho)
        {
            int quadrant;
            if ((rho >= 0 && rho < rightAngle) ||
                (rho >= -circ && rho < -3 * rightAngle))
            {
                quadrant = 0;
            }
            else if ((rho >= rightAngle && rho < Math.PI) ||
                     (rho >= -3 * rightAngle && rho < -Math.PI))
            {
                quadrant = 1;
            }
            else if ((rho >= Math.PI && rho < 3 * rightAngle) ||
                     (rho >= -Math.PI && rho < -rightAngle))
            {
                quadrant = 2;
            }
            else
            {
                quadrant = 3;
            }
            return quadrant;
        }

        /// <summary>
        /// Moves to the next quadrant in the direction of travel when testRect has already reached
        /// that quadrant's boundary axis; e.g. clockwise in quadrant 0, a rect whose bottom is at
        /// or below the center line counts as quadrant 3. An empty rect leaves the quadrant as it
        /// is.
        /// </summary>
        private int getQuadrant(double rho, Rect testRect, bool cw)
        {
            var q = getQuadrant(rho);
            if (testRect.IsEmpty)
            {
                return q;
            }
            if (cw)
            {
                if (q == 0 && testRect.Bottom >= 0)
                {
                    q = 3;
                }
                else if (q == 3 && testRect.X <= 0)
                {
                    q = 2;
                }
                else if (q == 2 && testRect.Y <= 0)
                {
                    q = 1;
                }
                else if (q == 1 && testRect.Right >= 0)
                {
                    q = 0;
                }
            }
            else
            {
                if (q == 0 && testRect.Left <= 0)
                {
                    q = 1;
                }
                else if (q == 1 && testRect.Y >= 0)
                {
                    q = 2;
                }
                else if (q == 2 && testRect.X >= 0)
                {
                    q = 3;
                }
                else if (q == 3 && testRect.Y <= 0)
                {
                    q = 0;
                }
            }
            return q;
        }

        /// <summary>
        /// Puts a w by h rect just outside the circle with its nearest corner on the circle point
        /// at rho; y is negated so positive angles point up on screen. E.g. rho 0, radius 100 and
        /// size 30 by 20 give (100, -20), right of the circle and just above the axis.
        /// </summary>
        private void getRect(double rho, double radius, double w, double h, out Rect posRect)
        {
            var t = radius * Math.Cos(rho);
            var t2 = -radius * Math.Sin(rho);
            if (t < 0)
            {
                t -= w;
            }
            if (t2 <= 0)
            {
                t2 -= h;
            }
            posRect = new Rect(t, t2, w, h);
        }

        /// <summary>
        /// How far one travels clockwise from rho1 to reach rho2, from 0 up to 2π; e.g. (0.5, 1.0)
        /// gives 2π - 0.5.
        /// </summary>
        private double clockwiseDistance(double rho1, double rho2)
        {
            var a = rho1 - rho2;
            while (a > circ)
            {
                a -= circ;
            }
            while (a < -circ)
            {
                a += circ;
            }
            if (a < 0)
            {
                a += circ;
            }
            return a;
        }

        /// <summary>
        /// Finds an angle at which a w by h rect clears lastRect by stacking it directly below
        /// lastRect (right half) or above it (left half) when clockwise, with its inner corner on
        /// the circle; x comes from the circle at that y. When that y lies beyond the radius, the
        /// rect goes beside lastRect at the top or bottom of the circle instead. The angle is read
        /// off the rect's corner nearest the center through cleanAngle.
        /// </summary>
        private double slideNode(double rho, double radius, double w, double h,
            Rect lastRect, bool cw, out Rect posRect, double halfPad)
        {
            posRect = new Rect(0, 0, w, h);
            
            var newRho = 0.0;
            
            double opp = 1;
            double adj = 1;
            var quadrant = getQuadrant(rho, lastRect, cw);

            if (((quadrant == 0) || (quadrant == 3)) && !cw)
            {
                var height = -h;
                double y;
                if (quadrant == 3)
                {
                    y = lastRect.Y + height;
                }
                else
                {
                    y = lastRect.Y;
                }
                double x;
                if (Math.Abs(y) <= radius && Math.Sign(y) == Math.Sign(lastRect.Y))
                {
                    x = Math.Sqrt(radius * radius - y * y);
                }
                else
                {
                    x = radius;
                }
                
                if (Math.Sign(y) == Math.Sign(lastRect.Y) && Math.Abs(y) > radius)
                {
                    posRect.X = lastRect.X - w;
                    posRect.Y = -radius - h;
                }
                else
                {
                    posRect.X = x;
                    posRect.Y = lastRect.Y + height;
                }
            }
            else if (((quadrant == 1) || (quadrant == 2)) && !cw)
            {
                var height = h;

                double y;
                if (quadrant == 2)
                {
                    y = lastRect.Bottom;
                }
                else
                {
                    y = lastRect.Bottom + height;
                }

                double x;
                if (Math.Abs(y) <= radius && Math.Sign(y) == Math.Sign(lastRect.Bottom))
                {
                    x = Math.Sqrt(radius * radius - y * y);
                }
                else
                {
                    x = radius;
                }

                if (Math.Sign(y) == Math.Sign(lastRect.Bottom) && Math.Abs(y) > radius)
                {
                    posRect.X = lastRect.Right;
                    posRect.Y = radius;
                }
                else
                {
                    posRect.X = -x - w;
                    posRect.Y = lastRect.Bottom;
                }
            }
            else if (((quadrant == 0) || (quadrant == 3)) && cw)
            {
                var height = h;
                double y;
                if (quadrant == 3)
                {
                    y = lastRect.Bottom;
                }
                else
                {
                    y = lastRect.Bottom + height;
                }
                double x;
                if (Math.Abs(y) <= radius && Math.Sign(y) == Math.Sign(lastRect.Bottom))
                {
                    x = Math.Sqrt(radius * radius - y * y);
                }
                else
                {
                    x = radius;
                }
                
                if (Math.Sign(y) == Math.Sign(lastRect.Bottom) && Math.Abs(y) > radius)
                {
                    posRect.X = lastRect.X - w;
                    posRect.Y = radius;
                }
                else
                {
                    posRect.X = x;
                    posRect.Y = lastRect.Bottom;
                }
            }
            else if (((quadrant == 1) || (quadrant == 2)) && cw)
            {
                var height = -h;

                double y;
                if (quadrant == 2)
                {
                    y = lastRect.Y + height;
                }
                else
                {
                    y = lastRect.Y;
                }
                double x;
                if (Math.Abs(y) <= radius && Math.Sign(y) == Math.Sign(lastRect.Y))
                {
                    x = Math.Sqrt(radius * radius - y * y);
                }
                else
                {
                    x = radius;
                }
                
                if (Math.Sign(y) == Math.Sign(lastRect.Y) && Math.Abs(y) > radius)
                {
                    posRect.X = lastRect.Right;
                    posRect.Y = -radius - h;
                }
                else
                {
                    posRect.X = -x - w;
                    posRect.Y = lastRect.Y - h;
                }
            }

            // Picks the corner nearest the center for the quadrant, e.g. the bottom-left corner in
            // the upper right quadrant.
            switch (quadrant)
            {
                case 0:
                    adj = posRect.X;
                    opp = posRect.Bottom;
                    break;
                case 1:
                    adj = posRect.Right;
                    opp = posRect.Bottom;
                    break;
                case 2:
                    adj = posRect.Right;
                    opp = posRect.Y;
                    break;
                case 3:
                    adj = posRect.X;
                    opp = posRect.Y;
                    break;
            }
            
            newRho = cleanAngle(rho, opp, adj, quadrant, cw);

            return newRho;
        }

        /// <summary>
        /// Alternative to slideNode that pins the new rect against a side edge of lastRect and
        /// solves the circle for its other coordinate, so it moves sideways along lastRect instead
        /// of stacking. The angle comes from the same corner choice and cleanAngle.
        /// </summary>
        private double slideAlongNode(double rho, double radius, double w, double h,
            Rect lastRect, bool cw,
            out Rect posRect, double halfPad)
        {
            posRect = new Rect(0, 0, w, h);
            
            var newRho = 0.0;
            
            double opp = 1;
            double adj = 1;
            var quadrant = getQuadrant(rho, lastRect, cw);

            if (!cw)
            {
                throw new NotImplementedException("Counter-Clockwise not implemented!");
            }
            if ((quadrant == 0) && cw)
            {
                var fixedX = lastRect.Right;
                var newHeight = lastRect.Bottom;
                if (Math.Abs(fixedX) <= radius)
                {
                    newHeight = Math.Sqrt(radius*radius - fixedX*fixedX);
                }
                else
                {
                    newHeight = 0;
                }
                
                if (Math.Abs(fixedX) > radius)
                {
                    posRect.X = radius;
                    posRect.Y = lastRect.Bottom;
                }
                else
                {
                    posRect.X = fixedX;
                    posRect.Y = -newHeight - h;
                }
            }
            else if ((quadrant == 1) && cw)
            {
                var fixedY = lastRect.Right + w;
                double newWidthy = lastRect.Top - h;
                if (fixedY < 0)
                {
                    newWidthy = Math.Sqrt(radius * radius - fixedY * fixedY);
                }
                else
                {
                    newWidthy = radius;
                }
                
                if (fixedY >= 0)
                {
                    posRect.X = lastRect.Right;
                    posRect.Y = radius - h;
                }
                else
                {
                    posRect.X = fixedY - w;
                    posRect.Y = -newWidthy - h;
                }
            }
            else if ((quadrant == 2) && cw)
            {
                var newHeight = lastRect.Left;
                var fixedWidth = lastRect.Top - h;
                if (newHeight > -radius)
                {
                    fixedWidth = Math.Sqrt(radius*radius - newHeight*newHeight);
                }
                else
                {
                    fixedWidth = 0;
                }
                if (newHeight <= -radius)
                {
                    posRect.X = -radius - w;
                    posRect.Y = lastRect.Top - h;
                }
                else
                {
                    posRect.X = newHeight - w;
                    posRect.Y = fixedWidth;
                }
            }
            else if (quadrant == 3)
            {
                if (cw)
                {
                    var fixedY = lastRect.Left - w;
                    var newWidth = lastRect.Bottom;
                    if (fixedY > 0)
                    {
                        newWidth = Math.Sqrt(radius*radius - fixedY*fixedY);
                    }
                    else
                    {
                        newWidth = radius;
                    }
                    if (fixedY <= 0)
                    {
                        posRect.X = fixedY;
                        posRect.Y = newWidth;
                    }
                    else
                    {
                        posRect.X = fixedY;
                        posRect.Y = newWidth;
                    }
                }
            }

            switch (quadrant)
            {
                case 0:
                    adj = posRect.X;
                    opp = posRect.Bottom;
                    break;
                case 1:
                    adj = posRect.Right;
                    opp = posRect.Bottom;
                    break;
                case 2:
                    adj = posRect.Right;
                    opp = posRect.Y;
                    break;
                case 3:
                    adj = posRect.X;
                    opp = posRect.Y;
                    break;
            }

            newRho = cleanAngle(rho, opp, adj, quadrant, cw);

            return newRho;
        }

        /// <summary>
        /// Turns the corner (adj, opp) back into an angle, undoing the flipped y, then shifts it a
        /// full turn when needed to stay on oldRho's winding. E.g. corner (80, 60) from oldRho
        /// -0.5: the arctangent gives 0.64, which is negated to -0.64, below the axis.
        /// </summary>
        private double cleanAngle(double oldRho, double opp, double adj, int quadrant, bool cw)
        {
            var newRho = Math.Atan(opp/adj);
            if (adj < 0)
            {
                newRho = Math.PI - newRho;
            }
            else if (opp < 0)
            {
                newRho = -newRho;
            }
            else if (oldRho > Math.PI)
            {
                newRho = circ - newRho;
            }
            else
            {
                newRho = -newRho;
            }

            // A sign change is kept only when moving clockwise out of quadrant 0 into another
            // quadrant, or counterclockwise out of quadrant 3; otherwise the angle is moved a full
            // turn to oldRho's side.
            if (Math.Sign(oldRho) != Math.Sign(newRho))
            {
                if ((cw && (quadrant != 0 || getQuadrant(newRho) == 0)) ||
                    (!cw && (quadrant != 3 || getQuadrant(newRho) == 3)))
                {
                    if (oldRho < 0)
                    {
                        newRho -= circ;
                    }
                    else
                    {
                        newRho += circ;
                    }
                }
            }
            return newRho;
        }

        /// <summary>
        /// Each link runs from the ring center to the middle of its target node, using the
        /// locations set by placeLeaves; a link with either end hidden is hidden too. Visible links
        /// are measured against the full arrange size.
        /// </summary>
        private void layoutLinks(List<ISimpleLinkVisual> linkVisuals, Size arrangeSize)
        {
            foreach (var link in linkVisuals)
            {
                if (link.SourceNode.Hidden || link.TargetNode.Hidden)
                {
                    link.Hidden = true;
                    continue;
                }
                link.Hidden = false;
                link.setStart(CenterPoint.X, CenterPoint.Y);
                link.setEnd(
                    link.TargetNode.getLocation().X + link.TargetNode.getNodeSize().Width / 2,
                    link.TargetNode.getLocation().Y + link.TargetNode.getNodeSize().Height / 2);
                link.getVisual().Measure(arrangeSize);
            }
        }

        /// <summary>
        /// Fallback that handles only the first two leaves, starting both hidden, and places the
        /// first centred above the circle and the second centred below it. The radius is half the
        /// square less the tallest node, capped at twice minRadius. Leaves are tried in order and
        /// the loop ends at the first one not kept; the method returns false once a leaf is kept.
        /// </summary>
        private bool emergencyTwoLayout(ILayoutLeafProvider leafProvider,
                                        double minRadius, Rect arrangeArea)
        {
            var ok = true;
            _leaves.Clear();
            bool failed;
            var emergencyLeaves = new ISimpleNodeVisual[2];
            leafProvider.ResetProvider();
            int i;
            for (i = 0; i < 2; i++)
            {
                emergencyLeaves[i] = leafProvider.GetNextLeaf(true, out failed);
                if (emergencyLeaves[i] != null)
                {
                    emergencyLeaves[i].Hidden = true;
                }
            }
            var radius = arrangeArea.Width / 2 - leafProvider.MaxNodeSize.Height;
            radius = Math.Min(radius, 2 * minRadius);

            var ind = 0;
            // With a radius not above minRadius, nothing is kept and true is returned.
            var okayToLayout = radius > minRadius;
            var p = 1;

            while ((ind < emergencyLeaves.Length) && (okayToLayout))
            {
                var leaf = emergencyLeaves[ind];
                if (leaf == null)
                {
                    break;
                }
                Size size1 = leaf.getNodeSize();
                var nodeWidth = size1.Width;
                var nodeHeight = leaf.getNodeSize().Height;
                var placement = new Rect(0, 0, nodeWidth, nodeHeight);
                if (p == 1)
                {
                    placement.X = -nodeWidth / 2;
                    placement.Y = -radius - nodeHeight;
                }
                else
                {
                    placement.X = -nodeWidth / 2;
                    placement.Y = radius;
                }

                if (!arrangeArea.Contains(placement))
                {
                    var leafInfo = new LeafInfo();
                    leafInfo.Hidden = false;
                    // The top leaf is recorded at π/2 and the bottom one at -π/2.
                    leafInfo.rho = p == 1 ? rightAngle : -rightAngle;
                    leafInfo.placement = placement;
                    leafInfo.node = leaf;
                    _leaves.Add(leafInfo);
                    ok = false;
                    ind++;
                    p++;
                }
                else
                {
                    leaf.Hidden = true;
                    okayToLayout = false;
                }
            }

            placeLeaves(leafProvider);
            return ok;
        }

        /// <summary>
        /// Hides each leaf the provider still returns until it returns null. It then recounts
        /// VisibleNodeCount and moves each recorded placement from center-relative to canvas
        /// coordinates.
        /// </summary>
        private void placeLeaves(ILayoutLeafProvider leafProvider)
        {
            /* hide remaining leaves */
            bool failed;
            var leaf = leafProvider.GetNextLeaf(false, out failed);
            while (leaf != null)
            {
                leaf.Hidden = true;
                leaf = leafProvider.GetNextLeaf(false, out failed);
            }
            VisibleNodeCount = 0;
            foreach (var i in _leaves)
            {
                if (i.Hidden)
                {
                    i.node.Hidden = true;
                    continue;
                }
                VisibleNodeCount++;
                i.node.setLocation(i.placement.X + CenterPoint.X,
                                   i.placement.Y + CenterPoint.Y);
                i.node.Hidden = false;
            }
        }

        /// <summary>
        /// One recorded placement: rho is the angle in radians and placement the rect relative to
        /// CenterPoint; OffCircle marks leaves put beside a neighbour by moveOffCircle.
        /// </summary>
        private class LeafInfo
        {
            /// <summary>
            /// Defaults to true, so a record shows its node only once this is set to false.
            /// </summary>
            public bool Hidden = true;
            public bool OffCircle;
            public double rho;
            public Rect placement;
            public ISimpleNodeVisual node;
        }
    }
}
