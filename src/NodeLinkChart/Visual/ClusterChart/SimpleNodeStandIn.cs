/*
 * Implements ISimpleNodeVisual for a node with no WPF element: getVisual returns null, and size
 * and location are only stored for the caller that sets and reads them. Alert, click and
 * simplicity queries return fixed answers. updateColors and applyProperties do nothing, so VModel
 * stays the model given to the constructor.
 */
using Common.utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NodeLinkChart.Model;

namespace NodeLinkChart.Visual.ClusterChart
{
   class SimpleNodeStandIn:ISimpleNodeVisual
   {
      private string _parentKey;
      private Size _nodeSize;
      private Point _location;
      private INodeLinkElement _element;
      public SimpleNodeStandIn(NodeModel element, string parentKey, BaseVisualModel vModel)
      {
         _element = element;
         _parentKey = parentKey;
         VModel = vModel;
      }

      /// <summary>
      /// Whatever size is set here is returned unchanged by getNodeSize; nothing else in this class
      /// reads it.
      /// </summary>
      public void setNodeSize(Size nodeSize)
      {
         _nodeSize = nodeSize;
      }
      public Size getNodeSize()
      {
         return _nodeSize;
      }

      public void setLocation(double x, double y)
      {
         _location = new Point(x, y);
      }
      public Point getLocation()
      {
         return _location;
      }
      public bool IsSimple
      {
         get { return true; }
      }



      public event EventHandler<AlertColorChangedEvents> NotifyActiveAlertColorChanged;
      public Color? ActiveAlertColor
      {
         get { return null; }
      }
      public int? ActiveAlertPriority
      {
         get { return null; }
      }
      public bool Clickable
      {
         get { return true; }
      }

      public bool Hidden { get; set; }
      /// <summary>
      /// Key and element both come from the NodeModel passed to the constructor.
      /// </summary>
      public string getKey() { return _element.getKey();}
      public INodeLinkElement getElement() { return _element;}
      public FrameworkElement getVisual() { return null;}
      public string getParentNodeKey() { return _parentKey; }
      public bool isNode() { return true; }

      public void updateColors(CommonWPF.ColorManager colorManager)
      {}

      public void applyProperties(BaseVisualModel model)
      {}


      public BaseVisualModel VModel { get; protected set; }
      public void cleanUp()
      {
         // Dropping the handlers releases any subscribers the event still holds.
         NotifyActiveAlertColorChanged = null;
      
      }
   }





}
