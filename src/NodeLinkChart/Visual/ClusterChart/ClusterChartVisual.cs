/*
 * Builds and drives a WPF cluster chart that places a center node, the nodes reachable from it and
 * the links between them on one canvas, and reacts to hovering, clicks, expansion and subtree
 * collapse. updateNLStructure walks the model breadth first from the center node and fills
 * nodeLinkVisuals, a list of levels where even indices hold node visuals and odd indices hold link
 * visuals. updateNLAppearance, updateNLLayoutStructure and updateNLLayout then style, place and
 * resize those same lists. Collapsing and expanding go through ZoneClusterLayoutStrategy while
 * InAnimation and _animationCoverRect block other input until its OnCollapseAnimationDone fires.
 * Only one cluster can be shown as expanded at a time; it is held in _lastCluster.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using CommonWPF;

using NodeLinkChart.Adorners;
using NodeLinkChart.Layout;
using NodeLinkChart.Layout.ClusterChart;

using NodeLinkChart.Model;
using NodeLinkChart.Model.ClusterChart;

namespace NodeLinkChart.Visual.ClusterChart
{
  /////////////////////////////////////////////////////////////////////////////
  public class ClusterChartVisual : BaseChartVisual, INodeExpansionSource
  {
    // data
    private ClusterChartVisualModel vm
    {
      // Casts the base VisualModel on every access, so the chart assumes it was given a
      // ClusterChartVisualModel.
      get { return (ClusterChartVisualModel) VisualModel; }
    }

    // view
    private SizeAwareCanvas _baseCanvas =
      new SizeAwareCanvas(baseCanvasRelayoutFilter);

    /// <summary>
    /// Caps the breadth-first build at levels 0 to 9, so node levels are 0, 2, 4, 6 and 8 and link
    /// levels are 1 to 9.
    /// </summary>
    private const int MaxNumLevels = 10;
    /// <summary>
    /// Visual for level 0; it is rebuilt by updateNLStructure and cleared, with its bindings, by
    /// clearNLStructure.
    /// </summary>
    private CenterNodeVisual _centerNode = null;

    /// <summary>
    /// Relayout filter for _baseCanvas: only node visuals cause a relayout, while links and other
    /// children do not.
    /// </summary>
    private static bool baseCanvasRelayoutFilter(UIElement child)
    {
      if (child is ISimpleNodeVisual) { return true; }
      return false;
    }
    /// <summary>
    /// The cluster currently shown as expanded; it is faded out together with its incoming link and
    /// is set back to null whenever the expansion is folded back.
    /// </summary>
    private ClusterNodeVisual _lastCluster = null;

    ////////////////////////////////////////////////////////////////////
    // nodeLinkVisuals contains only alternating layers of nodes and 
    // links with nodes first layer
    private List<List<ISimpleNodeLinkElementVisual>> nodeLinkVisuals =
      new List<List<ISimpleNodeLinkElementVisual>>(MaxNumLevels);

    /// <summary>
    /// Emptied along with the level lists in clearNLStructure, which also detaches each visual's
    /// handlers first.
    /// </summary>
    private Dictionary<string, ISimpleNodeVisual> _collapsedNodes =
      new Dictionary<string, ISimpleNodeVisual>();

    // events
    public event EventHandler IntermediateCollapsed;
    /// <summary>
    /// Raised when collapsing a node also folds back the expanded cluster that hangs under it.
    /// </summary>
    public event EventHandler ExpandedNodeIntermediateCollapsed;

    /**
     * Constructor
     */
    public ClusterChartVisual(string name, IRenderContextProvider renderProvider,
      INodeRenderProvider nodeRenderProvider)
      : base(name, LayoutTypes.ClusterChart, renderProvider, nodeRenderProvider)
    {
      // Protected field of the base chart that turns on centering of the animation text.
      _centerAnimationText = true;

      // 'addNodeLinkElementVisual' calls assume that _baseCanvas has been 
      // added to children 
      Children.Add(_baseCanvas);

      // Both handlers are removed again in the finalizer; removal by a new delegate works because
      // delegates compare equal when their target and method match.
      this.MouseLeave += new MouseEventHandler(ClusterChartVisual_MouseLeave);
      this.MouseMove += new MouseEventHandler(ClusterChartVisual_MouseMove);
    }

    /// <summary>
    /// Keeps adorners only on the node under the mouse and clears them on every other node,
    /// scanning only the even (node) levels.
    /// </summary>
    void ClusterChartVisual_MouseMove(object sender, MouseEventArgs e)
    {
      for (int i = 0; i < nodeLinkVisuals.Count; i += 2)
      {
        for (int j = (nodeLinkVisuals[i].Count - 1); j >= 0; j--)
        {
          // A node that is not the event source always loses its adorners, so moving from one node
          // to another drops the old highlight.
          if (nodeLinkVisuals[i][j] != e.Source)
          {
            BareNodeVisual bareNodeVisual = nodeLinkVisuals[i][j] as BareNodeVisual;
            if (bareNodeVisual != null)
            {
              bareNodeVisual.clearAdorners();
            }
          }
          else if (!(e.OriginalSource is ClusterControlsVisual))
          {
            // don't clear adorners if hovering over subtree collapsing button or the node
            Border border = e.OriginalSource as Border;
            // The subtree toggle button is marked by a Border whose Tag is the ClusterNodeVisual
            // type, so hovering it keeps the node's adorners.
            if ((border != null) && (border.Tag == typeof(ClusterNodeVisual)))
            {
              // it is the subtree expansion toggle button which is 
              // turn into a ClusterNodeVisual. Don't clear adorners 
            }
            else
            {
              FrameworkElement fe = e.OriginalSource as FrameworkElement;
              if (fe != null)
              {
                //is it part of cluster controls, if not it has been mouse over an empty part
                ClusterControlsVisual parent = WPFUtils.TryFindParent<ClusterControlsVisual>(fe);

                // The pointer is over the source node but not inside any ClusterControlsVisual,
                // meaning it is on an empty area of the node.
                if (parent == null)
                {
                  // not over any part of the node, so clear the ddorners
                  BareNodeVisual bareNodeVisual = nodeLinkVisuals[i][j] as BareNodeVisual;
                  if (bareNodeVisual != null)
                  {
                    bareNodeVisual.clearAdorners();
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears adorners on every ClusterNodeVisual and PlotNodeVisual when the pointer leaves the
    /// chart; other node types keep theirs.
    /// </summary>
    void ClusterChartVisual_MouseLeave(object sender, MouseEventArgs e)
    {
      for (int i = 0; i < nodeLinkVisuals.Count; i += 2)
      {
        for (int j = (nodeLinkVisuals[i].Count - 1); j >= 0; j--)
        { 
          if (nodeLinkVisuals[i][j] is ClusterNodeVisual)
          {
            ClusterNodeVisual clusterNodeVisual = nodeLinkVisuals[i][j] as ClusterNodeVisual;
            clusterNodeVisual.clearAdorners();
          }
          else if (nodeLinkVisuals[i][j] is PlotNodeVisual)
          {
            PlotNodeVisual plotNodeVisual = nodeLinkVisuals[i][j] as PlotNodeVisual;
            plotNodeVisual.clearAdorners();
          }
        }
      }
    }

    /// <summary>
    /// Detaches the center node's LinkClicked handler and this control's mouse handlers.
    /// </summary>
    ~ClusterChartVisual()
    {
      if (_centerNode != null)
      {
        _centerNode.LinkClicked -= new EventHandler<LinkClickedEventArgs>(Node_LinkClicked);
      }
      _centerNode = null;
      this.MouseLeave -= new MouseEventHandler(ClusterChartVisual_MouseLeave);
      this.MouseMove -= new MouseEventHandler(ClusterChartVisual_MouseMove);
    }

    /// <summary>
    /// Sizes the chart to the full finite constraint and ignores infinite or NaN constraints by
    /// keeping the previous DesiredSize.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
      Size ret; //renderSize

      // For example, a constraint of (Infinity, 400) returns the last DesiredSize unchanged, and
      // children are not measured in that pass.
      if (double.IsInfinity(constraint.Width) || double.IsInfinity(constraint.Height)
        || double.IsNaN(constraint.Width) || double.IsNaN(constraint.Height))
      {
        // going from infinity to very small then to normal makes nodes look small
        ret = DesiredSize;
      }
      else
      {
        ret = constraint;

        // Called only so the children are measured; its result is discarded and the constraint
        // itself is returned.
        base.MeasureOverride(constraint);
      }

      return ret;
    }

    protected override void updateNLLayoutStrategy()
    { }

    /// <summary>
    /// No data refresh is done here; the structure is rebuilt in updateNLStructure.
    /// </summary>
    protected override void updateNLData()
    {
      if (InAnimation) { return; }
    }



    public override void cleanUp()
    {
      base.cleanUp();

      clearNLStructure();
    }

    /// <summary>
    /// Removes all visuals from the canvas and detaches their handlers, but keeps the level list
    /// objects so they are reused by the next build.
    /// </summary>
    protected override void clearNLStructure()
    {
      _baseCanvas.Children.Clear();

      foreach (List<ISimpleNodeLinkElementVisual> vlist in nodeLinkVisuals)
      {
        foreach (ISimpleNodeLinkElementVisual vis in vlist)
        {
          clearElementVisual(vis);
        }
        // The list is emptied, not removed, so nodeLinkVisuals.Count may stay larger than the next
        // build needs.
        vlist.Clear();
      }
      foreach (ISimpleNodeVisual vis in _collapsedNodes.Values)
      {
        clearElementVisual(vis);
      }
      _collapsedNodes.Clear();
      // Guarantees that level 0 exists, because updateNLStructure adds the center node to
      // nodeLinkVisuals[0] without checking.
      if (nodeLinkVisuals.Count == 0)
      {
        nodeLinkVisuals.Add(new List<ISimpleNodeLinkElementVisual>());
      }
      _lastCluster = null;

      if (_centerNode != null)
      {
        BindingOperations.ClearAllBindings(_centerNode);
        _centerNode = null;
      }
    }
    /// <summary>
    /// Undoes the event wiring made in updateNLStructure for the concrete visual type, then cleans
    /// up the element and clears its bindings.
    /// </summary>
    private void clearElementVisual(ISimpleNodeLinkElementVisual element)
    {
      // The type tests form an else-if chain, so only the first matching type has its own handlers
      // removed.
      if (element is ClusterNodeVisual)
      {
        ClusterNodeVisual cluster = (ClusterNodeVisual)element;
        cluster.ExpandNode -= new EventHandler<ExpandNodeEventArgs>(cluster_ExpandNode);
        cluster.LeafNodeClicked -= new EventHandler<LeafNodeClickedEventArgs>(cluster_LeafNodeClicked);
        cluster.LeafNodeShowContextMenu -=new EventHandler<LeafNodeClickedEventArgs>(cluster_LeafNodeShowContextMenu);
      }
      else if (element is MatrixNodeVisual)
      {
        ((MatrixNodeVisual)element).LeafNodeShowContextMenu -= new EventHandler<LeafNodeClickedEventArgs>(matrix_ShowContextMenu);
      }
      else if (element is PlotNodeVisual)
      {
        ((PlotNodeVisual)element).LeafNodeShowContextMenu -= new EventHandler<LeafNodeClickedEventArgs>(matrix_ShowContextMenu);
      }
      else if (element is CenterNodeVisual)
      {
        element.getVisual().PreviewMouseRightButtonDown -= new MouseButtonEventHandler(CenterNode_PreviewMouseRightButtonDown);
        ((CenterNodeVisual)element).LinkClicked -= new EventHandler<LinkClickedEventArgs>(Node_LinkClicked);
      }
      else if (element is IntermediateNodeVisual)
      {
        element.getVisual().MouseLeftButtonUp -= new MouseButtonEventHandler(IntermediateNodeVisual_MouseLeftButtonUp);
      }
      // Checked separately from the chain above, so any BareNodeVisual also loses its
      // subtree-collapse handler.
      if (element is BareNodeVisual)
      {
        ((BareNodeVisual)element).OnSubtreeCollapse -= new EventHandler<SubtreeCollapseEventArgs>(OnSubtreeCollapsed);
      }

      // Cleanup and binding removal run for every element, whatever its type.
      element.cleanUp();

      BindingOperations.ClearAllBindings(element.getVisual());
    }

    /**
     * Main function for creating NodeLink visuals
     */
    protected override void updateNLStructure()
    {
      // The structure is not rebuilt while a collapse or center-transition animation runs, because
      // the layout strategy is still moving the current visuals.
      if (InAnimation) { return; }

      clearNLStructure();

      // Get center element
      INodeLinkElement center = NLModel.getElement(vm.CenterNodeId, true);
      // With no center node the chart stays empty after the clear above.
      if (center == null)
      {
        Trace.WriteLine("Center Node Id not found '" + vm.CenterNodeId + "'", "INFO");
        return;
      }

      // Construct full visual tree following links and breadth first
      // 1) obtain next element from queue [possibly link]
      //   a) transform looking up end node [only [for] nodes]
      //   b) add   adjacent nodes to queue 
      LinkedList<INodeLinkElement> queue = new LinkedList<INodeLinkElement>();
      // The queue holds nodes and links mixed; since it is first in, first out, all items of one
      // level come off before any item of the next.
      queue.AddLast(center); // root element

      // Node visuals built so far, keyed by model key; it removes duplicates and lets links find
      // their source and target visuals.
      Dictionary<string, ISimpleNodeVisual> fullNodeDict =
        new Dictionary<string, ISimpleNodeVisual>();
      // Links whose target node visual does not exist yet; each is completed when that node is
      // built, and those still unresolved after the loop keep a null TargetNode.
      Dictionary<string, ISimpleLinkVisual> unassignedLinks =
        new Dictionary<string, ISimpleLinkVisual>();


      // first element is a node level [nodes connected by links]
      bool isNode = true;
      // last element of queue that should be added
      int lastLevel = 0;
      // Stops when the level cap is reached or no items remain to visit.
      while (lastLevel < MaxNumLevels && queue.Count > 0)
      {
        INodeLinkElement next = queue.First.Value;
        queue.RemoveFirst();

        // for every level increment
        if (isNode != next.isNode())
        {
          // Each switch between node and link starts a new level. For example, popping the center
          // gives level 0 and queues its out-links; the first link popped flips to level 1 and
          // queues its target; the first target popped flips to level 2.
          isNode = !isNode;
          lastLevel++; // this seems backwards but [is] correct...
          // Items that would land on level 10 or beyond are dropped, so the targets of links at
          // level 9 are never built.
          if (lastLevel >= MaxNumLevels) { break; }
          // Grows nodeLinkVisuals only when a build goes deeper than any earlier build did.
          if (lastLevel >= nodeLinkVisuals.Count)
          {
            nodeLinkVisuals.Add(new List<ISimpleNodeLinkElementVisual>());
          }
        }

        // A node reached a second time, for example through a cross link or a cycle, is skipped;
        // its level switch still counts.
        if (isNode && fullNodeDict.ContainsKey(next.getKey())) { continue; }

        // node with children have sub layout algorithm and should not
        // have the regular process done on them
        bool recurseChildren = true;

        ISimpleNodeLinkElementVisual vis = null;
        // Only the first queue item can be at level 0, because every item after it follows at
        // least one link.
        if (lastLevel == 0)
        {
          // Built from the center element found above; the last argument is a number handed
          // straight to the CenterNodeVisual constructor.
          _centerNode = new CenterNodeVisual(center, null,
            _nodeRenderProvider, 100);
          _centerNode.CurrentVolumn = Volume.Normal;
          bindRenderProvider(_centerNode, Control.FontFamilyProperty,
            FrameworkElement.LanguageProperty,
            new KeyValuePair<DependencyProperty, string>
            (Control.FontSizeProperty, "Font12pt"),
           new KeyValuePair<DependencyProperty, string>
            (BaseNodeVisual.SubTitleFontSizeProperty, "Font10pt")
            );

          _centerNode.PreviewMouseRightButtonDown += new
            MouseButtonEventHandler(CenterNode_PreviewMouseRightButtonDown);
          _centerNode.LinkClicked +=
            new EventHandler<LinkClickedEventArgs>(Node_LinkClicked);
          _centerNode.ExpandList +=
            new EventHandler<ExpandNodeEventArgs>(CenterNode_ListExpanded);


          vis = (_centerNode);
        }
        else if (!isNode)
        {
          string src = ((ILinkModel)next).getSourceNode().getKey();
          string dst = ((ILinkModel)next).getTargetNode().getKey();
          ISimpleNodeVisual srcVis;
          // A link is drawn only if its source node visual exists; otherwise it is skipped and its
          // target is not queued.
          if (!fullNodeDict.TryGetValue(src, out srcVis)) { continue; }
          ISimpleNodeVisual dstVis;
          // dstVis is set at once when the target was already built, which happens with cross
          // links.
          fullNodeDict.TryGetValue(dst, out dstVis); // null if don't locate it
          vis = (new BaseLinkVisual(next, src, srcVis, dstVis));
          // The target is still pending, so the link is stored and connected later in the node
          // branch.
          if (dstVis == null)
          {
            unassignedLinks.Add(next.getKey(), (BaseLinkVisual)vis);
          }
        }
        else
        {
          ChildLayoutStrategies childLayoutStrategy =
            ChildLayoutStrategies.intermediate;

          object oChildLayout;
          // The node type decides how its children are shown; it falls back to intermediate when
          // the visual model has no nodechildstrategy property for that type.
          if (vm.getProperty(ClusterChartNodeConfigClass.Intermediate,
                "nodechildstrategy", next.Type, out oChildLayout))
          {
            childLayoutStrategy = (ChildLayoutStrategies)oChildLayout;
          }
          // Grid, plot, histo and cluster nodes draw their own children, so their out-links are
          // not followed; only intermediate nodes pass their children on to the breadth-first
          // walk.
          switch (childLayoutStrategy)
          {
            case ChildLayoutStrategies.grid:
              // The constructor reads getInLinks()[0], so this branch expects the node to have at
              // least one in-link.
              recurseChildren = false;
              MatrixNodeVisual mvis = new MatrixNodeVisual((INodeModel)next, ((INodeModel)next).getInLinks()[0].getKey(), RenderProvider, _nodeRenderProvider);
              mvis.LeafNodeShowContextMenu += new EventHandler<LeafNodeClickedEventArgs>(matrix_ShowContextMenu);
              mvis.LinkClicked += new EventHandler<LinkClickedEventArgs>(Node_LinkClicked);
              // Only nodes at level 2, the first node level after the center, can collapse their
              // subtree.
              if (lastLevel == 2)
              {
                mvis.IsCollapsible = true;
                mvis.OnSubtreeCollapse += new EventHandler<SubtreeCollapseEventArgs>(OnSubtreeCollapsed);
              }

              vis = (mvis);
              break;
            case ChildLayoutStrategies.plot:
            case ChildLayoutStrategies.histo:
              recurseChildren = false;
              PlotNodeVisual pvis = new PlotNodeVisual(childLayoutStrategy, (INodeModel)next, ((INodeModel)next).getInLinks()[0].getKey(), RenderProvider, _nodeRenderProvider);
              pvis.LinkClicked += new EventHandler<LinkClickedEventArgs>(Node_LinkClicked);
              pvis.LeafNodeShowContextMenu += new EventHandler<LeafNodeClickedEventArgs>(matrix_ShowContextMenu);
              if (lastLevel == 2)
              {
                pvis.IsCollapsible = true;
                pvis.OnSubtreeCollapse += new EventHandler<SubtreeCollapseEventArgs>(OnSubtreeCollapsed);
              }
              vis = (pvis);
              break;
            case ChildLayoutStrategies.cluster:
            case ChildLayoutStrategies.cluster_wide:
              recurseChildren = false;
              // Unlike the matrix and plot visuals, the cluster receives the key of its parent
              // node, the source of its first in-link; getParentNodeKey compares that key with the
              // intermediate node being collapsed.
              ClusterNodeVisual cvis = new ClusterNodeVisual((INodeModel)next, ((INodeModel)next).getInLinks()[0].getSourceNode().getKey(), RenderProvider, _nodeRenderProvider);
              cvis.ExpandNode += new EventHandler<ExpandNodeEventArgs>(cluster_ExpandNode);
              cvis.LeafNodeClicked += new EventHandler<LeafNodeClickedEventArgs>(cluster_LeafNodeClicked);
              cvis.LeafNodeShowContextMenu +=
                new EventHandler<LeafNodeClickedEventArgs>(cluster_LeafNodeShowContextMenu);
              cvis.LinkClicked += new EventHandler<LinkClickedEventArgs>(Node_LinkClicked);
              if (lastLevel == 2)
              {
                cvis.IsCollapsible = true;
                cvis.OnSubtreeCollapse += new EventHandler<SubtreeCollapseEventArgs>(OnSubtreeCollapsed);

              }
              vis = (cvis);
              break;
            case ChildLayoutStrategies.intermediate:
            default:
              // Intermediate nodes toggle collapse on left button up; see
              // IntermediateNodeVisual_MouseLeftButtonUp.
              vis = (new ClusterIntermediateNodeVisual(next, ((INodeModel)next).getInLinks()[0].getKey(), _nodeRenderProvider));
              vis.getVisual().MouseLeftButtonUp += new MouseButtonEventHandler(IntermediateNodeVisual_MouseLeftButtonUp);
              break;
          }
          // we don't go any further down the tree on custom visual nodes
          this.bindRenderProvider(vis.getVisual(),
            Control.FontFamilyProperty,
            FrameworkElement.LanguageProperty,
            new KeyValuePair<DependencyProperty, string>
              (Control.FontSizeProperty, "Font11pt"));
        }

        // Relies on the level list having been created by the level switch above or kept from an
        // earlier build.
        nodeLinkVisuals[lastLevel].Add(vis);
        // attach intermediate nodes to alert nodes
        if (lastLevel > 2)
        {
          if (isNode)
          {
            // From level 4 on, each node is attached to every already-built IntermediateNodeVisual
            // that links into it.
            foreach (ILinkModel edgeItem in ((INodeModel)next).getInLinks())
            {
              ISimpleNodeVisual otherNode;
              if (fullNodeDict.TryGetValue(edgeItem.getSourceNode().getKey(), out otherNode))
              {
                IntermediateNodeVisual inter = otherNode as IntermediateNodeVisual;
                if (inter != null)
                {
                  inter.attachAlertChild((ISimpleNodeVisual)vis);
                }
              }
            }
          }
        }

        if (isNode)
        {
          // Queues out-links only for intermediate nodes; the center node also passes here because
          // recurseChildren stays true for it.
          if (recurseChildren)
          {
            foreach (ILinkModel edgeItem in ((INodeModel)next).getOutLinks())
            {
              queue.AddLast(edgeItem);
            }
          }
          // if it hasn't already been added add it
          fullNodeDict.Add(next.getKey(), (ISimpleNodeVisual)vis);

          // AND set link to node
          ISimpleLinkVisual link = null;
          // Completes any pending link that ends at this node and removes it from unassignedLinks.
          foreach (ILinkModel l in ((INodeModel)next).getInLinks())
          {
            if (unassignedLinks.TryGetValue(l.getKey(), out link))
            {
              link.TargetNode = (ISimpleNodeVisual)vis;
              unassignedLinks.Remove(l.getKey()); // no longer unassigned
            }
          }
        }
        else
        {
          // A link always queues its target; a target that was already built is skipped when it is
          // popped.
          queue.AddLast(((ILinkModel)next).getTargetNode());
        }
      }

      // Done with algorithm.  Set visual objects in canvas
      for (int i = 1; i < nodeLinkVisuals.Count; i += 2) // just add links
      {
        // Links go on the canvas first with ZIndex 0 so that nodes, added next with ZIndex 1, are
        // drawn over them.
        for (int j = (nodeLinkVisuals[i].Count - 1); j >= 0; j--) // just add links
        {
          _baseCanvas.Children.Add(nodeLinkVisuals[i][j].getVisual());
          Panel.SetZIndex(nodeLinkVisuals[i][j].getVisual(), 0);
        }
      }
      // Each level is walked from its last item to its first, the same order used by the mouse
      // handlers.
      for (int i = 0; i < nodeLinkVisuals.Count; i += 2) // add all nodes 
      {
        for (int j = (nodeLinkVisuals[i].Count - 1); j >= 0; j--)
        {
          _baseCanvas.Children.Add(nodeLinkVisuals[i][j].getVisual());
          Panel.SetZIndex(nodeLinkVisuals[i][j].getVisual(), 1);
        }
      }
    }


    /// <summary>
    /// Toggles the collapse state of an intermediate node and asks the zone layout to animate its
    /// subtree closed or open.
    /// </summary>
    private void IntermediateNodeVisual_MouseLeftButtonUp(
      object sender, MouseButtonEventArgs e)
    {
      // The cover rectangle is present while an animation runs, so clicks during it are ignored.
      if (Children.Contains(_animationCoverRect)) { return; }

      ClusterIntermediateNodeVisual ciVis = sender as ClusterIntermediateNodeVisual;
      if (ciVis == null) { return; }

      // Only a click on the node's Rectangle toggles it; clicks on labels and other parts do
      // nothing.
      if (!(e.OriginalSource is Rectangle))
      {   
        // don't expand when clicking on things like sublabel
        return; 
      }

      // The flag is flipped before the layout call so collapseExpandNode receives the new state.
      ciVis.Collapsed = !ciVis.Collapsed;

      NodeModel parentNode = ciVis.getElement () as NodeModel;
      if (parentNode == null) { return; }

      // Cleared again in ClusterChartVisual_OnCollapseAnimationDone, which also removes the cover
      // rectangle.
      InAnimation = true;
      Children.Add(_animationCoverRect);

      // If the expanded cluster hangs under this intermediate node, the expansion is folded back
      // first and listeners are told.
      if ((_lastCluster != null) && _lastCluster.getParentNodeKey ().Equals (ciVis.getKey ()))
      {
        OnCollapseExpansion ();
        if (ExpandedNodeIntermediateCollapsed != null)
        {
          ExpandedNodeIntermediateCollapsed.Invoke(this, new EventArgs());
        }
      }

      (layout as ZoneClusterLayoutStrategy).collapseExpandNode
      (
        nodeLinkVisuals, parentNode.getKey(), ciVis.Collapsed
      );
      (layout as ZoneClusterLayoutStrategy).OnCollapseAnimationDone +=
        new EventHandler(ClusterChartVisual_OnCollapseAnimationDone);

    }

    /// <summary>
    /// Ends the collapse animation: clears the animation flag, removes the cover and detaches
    /// itself so that each collapse gets exactly one callback.
    /// </summary>
    void ClusterChartVisual_OnCollapseAnimationDone(object sender, EventArgs e)
    {
      InAnimation = false;
      Children.Remove(_animationCoverRect);

      (layout as ZoneClusterLayoutStrategy).OnCollapseAnimationDone -=
        new EventHandler(ClusterChartVisual_OnCollapseAnimationDone);

      if (IntermediateCollapsed != null)
      {
        IntermediateCollapsed.Invoke(this, new EventArgs());
      }
    }

    /// <summary>
    /// Applies visual-model properties and colors to the center node and then to every visual at
    /// level 1 and deeper.
    /// </summary>
    protected override void updateNLAppearance()
    {
      if (InAnimation) { return; }
      // Nothing is styled before a structure has been built.
      if (_centerNode == null) { return; }

      applyProperties(_centerNode, 
        ClusterChartNodeConfigClass.Center);

      if (RenderProvider != null)
      {
        _centerNode.updateColors(RenderProvider.ColorManager);
      }

      // Do only this part of the algorithm.  Modifies only links and nodes
      int level = 0;
      foreach (List<ISimpleNodeLinkElementVisual> l in nodeLinkVisuals)
      {
        // Level 0 holds only the center node, which is already styled above, so its list is
        // skipped.
        if (level == 0) // center
        {
          level++;
          continue;
        }
        foreach (ISimpleNodeLinkElementVisual vis in l)
        {
          if (vis.isNode())
          {
            ISimpleNodeVisual nodeVis = vis as ISimpleNodeVisual;
            if (nodeVis == null)
            {
              Trace.WriteLine("ClusterChartVisual::updateNLAppearance vis.isNode() is not ISimpleNodeVisual", "ERROR");
              continue;
            }

            // Simple and complex nodes both get the Intermediate properties; complex nodes also
            // get properties for the children they draw themselves.
            if (nodeVis.IsSimple)
            {
              applyProperties(vis, ClusterChartNodeConfigClass.Intermediate);
            }
            else
            {
              applyProperties(vis, ClusterChartNodeConfigClass.Intermediate);

              IComplexNodeVisual compVis = nodeVis as IComplexNodeVisual;
              if (compVis == null)
              {
                Trace.WriteLine("ClusterChartVisual::updateNLAppearance "
                  + "!nodeVis.IsSimple is not IComplexNodeVisual", "ERROR");
                continue;
              }

              // use the type of the node to lookup child layout behavior
              ChildLayoutStrategies childLayoutStrategy =
                ChildLayoutStrategies.intermediate;

              BaseVisualModel nodeModel;
              Dictionary<string, BaseVisualModel> nodeModelList;
              BaseVisualModel childNodeModel;
              Dictionary<string, BaseVisualModel> childNodeModelList;

              object oChildLayout;
              if (vm.getProperty(ClusterChartNodeConfigClass.Intermediate,
                    "nodechildstrategy", compVis.getElement().Type, out oChildLayout))
              {
                childLayoutStrategy = (ChildLayoutStrategies)oChildLayout;
              }


              // The Link model list and its default are passed to applySubProperties together with
              // the child list chosen below.
              nodeModelList =
                vm.getModelList(ClusterChartNodeConfigClass.Link,
                  out nodeModel);
              // Grid, plot and histo children use PositionedLeaf settings, cluster children use
              // ClusterLeaf, and any other strategy uses Intermediate.
              switch (childLayoutStrategy)
              {
                case ChildLayoutStrategies.grid:
                case ChildLayoutStrategies.plot:
                case ChildLayoutStrategies.histo:
                  childNodeModelList =
                    vm.getModelList(
                      ClusterChartNodeConfigClass.PositionedLeaf,
                      out childNodeModel);
                  break;
                case ChildLayoutStrategies.cluster:
                case ChildLayoutStrategies.cluster_wide:
                  childNodeModelList =
                    vm.getModelList(
                      ClusterChartNodeConfigClass.ClusterLeaf,
                      out childNodeModel);
                  break;
                case ChildLayoutStrategies.intermediate:
                default:
                  childNodeModelList =
                    vm.getModelList(
                      ClusterChartNodeConfigClass.Intermediate,
                      out childNodeModel);
                  break;

              }
              compVis.applySubProperties(childNodeModelList,
                nodeModelList,
                childNodeModel,
                nodeModel);
            }
          }
          else
          {
            applyProperties(vis, ClusterChartNodeConfigClass.Link);
          }

          // Colors are refreshed only for visuals that implement ITextColorProvider, and only when
          // a render provider is set.
          ITextColorProvider textColorProvider = vis as ITextColorProvider;
          if (textColorProvider != null && this.RenderProvider != null)
          {
            vis.updateColors(this.RenderProvider.ColorManager);
          }
        }

        level++;
      }
    }

    /// <summary>
    /// Looks up the model list and default for the config class and applies the model that matches
    /// this element.
    /// </summary>
    protected void applyProperties(ISimpleNodeLinkElementVisual element,
      ClusterChartNodeConfigClass configClass)
    {
      BaseVisualModel defaultModel;
      Dictionary<string, BaseVisualModel> modelList =
        vm.getModelList(configClass, out defaultModel);
      // getVisualModel chooses from modelList for the element and falls back to defaultModel.
      BaseVisualModel model =
        BaseChartVisualModel.getVisualModel(element.getElement(),
          modelList, defaultModel);
      element.applyProperties(model);
    }

    protected override
      void updateNLLayout(System.Windows.Size arrangeSize)
    {
      if (InAnimation) { return; }
      // Resizes the existing placement to the new size and then raises LayoutChanged; it does
      // nothing during an animation.
      layout.resizeElements(nodeLinkVisuals, null, null, arrangeSize);

      if (LayoutChanged != null)
      {
        LayoutChanged.Invoke(this, new EventArgs());
      }
    }

    protected override void updateNLLayoutStructure(System.Windows.Size arrangeSize)
    {
      if (InAnimation) { return; }
      // Does a full placement of every level, unlike updateNLLayout, which only resizes; it does
      // not raise LayoutChanged.
      layout.layoutElements(nodeLinkVisuals, null, null, arrangeSize);
    }

    ///----- INodeExpansionSource required functions -----//
    public event EventHandler<ExpandNodeEventArgs> ExpandNode;
    public event EventHandler<EventArgs> LayoutChanged;

    public void OnExternalNodeClicked(ISimpleNodeVisual nodeStandIn)
    {
      if (InAnimation) { return; }

      // Callers pass null to close the expanded cluster without choosing a new center.
      if (nodeStandIn == null)
      {
        OnCollapseExpansion();
        return;
      }

      INodeModel model = nodeStandIn.getElement() as INodeModel;
      if (model == null)
      {
        return;
      }

      // The transition starts only when hasNodeClicked() returns true.
      if (hasNodeClicked())
      {
        beginCenterTransitionAnimation(model, nodeStandIn, _centerNode);
      }
    }

    /// <summary>
    /// Forwards link clicks from the center node and the complex nodes to the chart's own
    /// link-click notification.
    /// </summary>
    private void Node_LinkClicked(object sender, LinkClickedEventArgs e)
    {
      fireLinkClicked(sender, e);
    }

    void CenterNode_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      ISimpleNodeLinkElementVisual vis = sender as ISimpleNodeLinkElementVisual;
      if (vis == null) { return; }

      fireChangeContextMenu(vis, ClusterChartNodeConfigClass.Center);
    }

    /// <summary>
    /// Raises a context-menu change for a node, using the nodetable and contextmenu properties set
    /// for the config class and the node's type.
    /// </summary>
    private void fireChangeContextMenu(ISimpleNodeLinkElementVisual nv,
      ClusterChartNodeConfigClass type)
    {
      INodeModel model = nv.getElement() as INodeModel;
      if (model == null) { return; }

      string nodeTableName = null;
      object oNodeTableName;
      // The node table name is optional; when it is absent, null goes to the RootTextReplacer.
      if (vm.getProperty(type, "nodetable",
            model.Type, out oNodeTableName))
      {
        nodeTableName = oNodeTableName.ToString();
      }


      object oContextMenu;
      // Without a contextmenu property for this type, no event is raised.
      if (vm.getProperty(type, "contextmenu", model.Type, out oContextMenu))
      {
        fireChangeContextMenu(this, new ContextMenuChangeEventArgs(
          oContextMenu.ToString(), model.getKey(),
          new RootTextReplacer(model, nodeTableName,
            VisualModel.MainModel), VisualModel.MainModel.TalkbackConstructor));
      }

    }

    /// <summary>
    /// Fades the expanded cluster and its incoming link back in over one third of 0.5 s.
    /// </summary>
    private void OnCollapseExpansion()
    {
      double animTime = 0.5;

      if (_lastCluster != null)
      {
        // fadeLink looks up the link through _lastCluster, so the field may be cleared only after
        // both fades have started.
        _lastCluster.FadeIn(animTime / 3);
        fadeLink(animTime / 3, true);
        _lastCluster = null;
      }
    }

    /// <summary>
    /// Handles a cluster's expand toggle: only one cluster stays faded out as expanded, and the
    /// request is then passed on through ExpandNode.
    /// </summary>
    private void cluster_ExpandNode(object sender, ExpandNodeEventArgs e)
    {
      if (InAnimation) { return; }

      IComplexNodeVisual vis = sender as IComplexNodeVisual;
      if (vis == null) { return; }

      INodeModel model = vis.getElement() as INodeModel;
      // Nodes with no out-links have nothing to expand, so the request ends here and ExpandNode is
      // not raised.
      if (model == null || model.getOutLinks().Count == 0) { return; }
      double animTime = 0.5;

      // toggle off previous if there is one

      if ((_lastCluster != null) && (_lastCluster != vis))
      {
        // Expanding a different cluster first brings the previously expanded one and its link
        // back, each fade taking 0.5 / 3 s.
        _lastCluster.FadeIn(animTime / 3);
        fadeLink(animTime / 3, true);
        _lastCluster = null;
      }
      // can only expand on IComplexNodeVisual since simple
      // nodes have no children
      if (e.Expand)
      {
        // Only a ClusterNodeVisual is remembered and faded; another IComplexNodeVisual is still
        // passed on below but not faded.
        _lastCluster = vis as ClusterNodeVisual;
        if (_lastCluster != null)
        {
          _lastCluster.FadeOut(animTime / 3);
          fadeLink(animTime / 3, false);
        }
      }
      else if (_lastCluster != null)
      {
        _lastCluster.FadeIn(animTime / 3);
        fadeLink(animTime / 3, true);
        _lastCluster = null;
      }

      // Listeners receive the original sender and arguments, including collapse requests.
      if (ExpandNode != null) { ExpandNode.Invoke(sender, e); }
    }

    /// <summary>
    /// Returns the first link, scanning the odd levels from the top, whose TargetNode is the given
    /// node, or null.
    /// </summary>
    private ISimpleLinkVisual findLink(ISimpleNodeLinkElementVisual node)
    {
      // With fewer than two levels no link level exists.
      if (nodeLinkVisuals == null || nodeLinkVisuals.Count < 2) { return null; }

      // find the link whose target is the subject node
      for (int level = 1; level < nodeLinkVisuals.Count; level += 2)
      {
        List<ISimpleNodeLinkElementVisual> llist = nodeLinkVisuals[level];
        foreach (ISimpleNodeLinkElementVisual vis in llist)
        {
          // Odd levels only ever hold link visuals, so this cast is expected to succeed.
          ISimpleLinkVisual link = vis as ISimpleLinkVisual;
          if (link.TargetNode == node)
          {
            return link;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Searches the even levels for the node visual whose key equals parentNodeKey and returns null
    /// when none matches or fewer than two levels exist.
    /// </summary>
    public ISimpleNodeVisual findParent(string parentNodeKey)
    {
      if (nodeLinkVisuals == null || nodeLinkVisuals.Count < 2) { return null; }

      for (int index = 0; index < nodeLinkVisuals.Count; index += 2)
      {
        List<ISimpleNodeLinkElementVisual> nlist = nodeLinkVisuals[index];

        for (int j = (nlist.Count - 1); j >= 0; j--)
        {
          // Nodes whose getVisual() is not an ISimpleNodeVisual are passed over.
          ISimpleNodeVisual nodeVis = (nlist[j]).getVisual() as ISimpleNodeVisual;
          if (nodeVis == null) continue;
          if ((nodeVis.getKey() != null) && parentNodeKey.Equals(nodeVis.getKey()))
            return nodeVis;
        }
      }
      return null;
    }

    /// <summary>
    /// Fades the incoming link of _lastCluster in or out, doing nothing when no link targets it.
    /// </summary>
    private void fadeLink(double animTime, bool fadeIn)
    {
      ISimpleLinkVisual vis = findLink(_lastCluster);

      if (vis != null)
      {
        DoubleAnimation anim;
        // The base opacity is set to the final value because FillBehavior.Stop drops the animated
        // value at the end; the link then stays at that value.
        if (fadeIn)
        {
          anim = new DoubleAnimation()
          {
            From = 0.0,
            To = 1.0,
            Duration = new Duration(TimeSpan.FromSeconds(animTime)),
            FillBehavior = FillBehavior.Stop
          };
          // Fade-in ends fully visible, 0.0 to 1.0.
          vis.getVisual().Opacity = 1.0;
        }
        else
        {
          anim = new DoubleAnimation()
          {
            From = 1.0,
            To = 0.0,
            Duration = new Duration(TimeSpan.FromSeconds(animTime)),
            FillBehavior = FillBehavior.Stop
          };
          vis.getVisual().Opacity = 0.0;
        }
        // Replaces any opacity animation already running on the link.
        vis.getVisual().BeginAnimation(UIElement.OpacityProperty, anim);
      }
    }

    /// <summary>
    /// Shared by matrix and plot nodes; context menus for their leaves use the PositionedLeaf
    /// settings.
    /// </summary>
    private void matrix_ShowContextMenu(object sender, LeafNodeClickedEventArgs e)
    {
      ISimpleNodeLinkElementVisual nodeVis = e.NodeVisual;
      if (nodeVis == null) { return; }

      fireChangeContextMenu(nodeVis, ClusterChartNodeConfigClass.PositionedLeaf);
    }

    /// <summary>
    /// Context menus for cluster leaves use the ClusterLeaf settings.
    /// </summary>
    void cluster_LeafNodeShowContextMenu(object sender, LeafNodeClickedEventArgs e)
    {
      ISimpleNodeLinkElementVisual nodeVis = e.NodeVisual;
      if (nodeVis == null) { return; }

      fireChangeContextMenu(nodeVis, ClusterChartNodeConfigClass.ClusterLeaf);
    }

    /// <summary>
    /// Starts a center transition to the clicked cluster leaf, using the cluster leaf visual models
    /// for its look.
    /// </summary>
    private void cluster_LeafNodeClicked(object sender, LeafNodeClickedEventArgs e)
    {
      if (InAnimation) { return; }

      // Leaves marked as not clickable are ignored.
      if (!e.NodeVisual.Clickable) { return; }
      INodeModel model = e.NodeVisual.getElement () as INodeModel;
      if (model == null) { return; }

      if (hasNodeClicked())
      {
        // Runs only when hasNodeClicked() returns true, with the current center node as the origin
        // of the transition.
        handleCenterTransitionStart(model, e.NodeVisual,
          _centerNode, BaseChartVisualModel.getVisualModel(
            model, vm.clusterLeafModels, vm.defaultNodeModel), vm.MainModel);
      }
    }

    /// <summary>
    /// Handles the subtree toggle on the level-2 matrix, plot and cluster nodes.
    /// </summary>
    private void OnSubtreeCollapsed(object sender, SubtreeCollapseEventArgs args)
    {
      var vis = sender as BareNodeVisual;
      if (vis == null) { return; }

      collapseNode(vis);
    }

    /// <summary>
    /// Collapses or expands the subtree under a level-2 node in the same way as an intermediate
    /// node click.
    /// </summary>
    private void collapseNode(BareNodeVisual node)
    {
      // A second request during a running animation is dropped.
      if (Children.Contains(_animationCoverRect)) { return; }

      InAnimation = true;
      Children.Add(_animationCoverRect);

      // The expanded cluster is folded back when its parent node is the one being collapsed.
      bool updateLastCluster = ((_lastCluster != null) && (_lastCluster.getParentNodeKey().Equals(node.getKey())));
      
      if ( updateLastCluster )
      {
        OnCollapseExpansion();
        if (ExpandedNodeIntermediateCollapsed != null)
        {
          // The layout call follows, passing the node's current Collapsed state, and the done
          // handler again clears the cover.
          ExpandedNodeIntermediateCollapsed(this, new EventArgs());
        }
      }

      (layout as ZoneClusterLayoutStrategy).collapseExpandNode(nodeLinkVisuals,
        node.getKey(), node.Collapsed);

      (layout as ZoneClusterLayoutStrategy).OnCollapseAnimationDone += 
        new EventHandler(ClusterChartVisual_OnCollapseAnimationDone);
    }
  }
}
