namespace CommonWPF.Visuals
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;

	using Common.models;

	public partial class CategoricalRampVisual : UserControl
	{
		public CategoricalRampLegendModel Model
		{
			get { return (CategoricalRampLegendModel)GetValue(ModelProperty); }
			set { SetValue(ModelProperty, value); }
		}

		/// <summary>
		/// The callback fires only when a different instance is assigned, so changes made inside
		/// the same legend model do not trigger a rebuild.
		/// </summary>
		public static readonly DependencyProperty ModelProperty =
			DependencyProperty.Register("Model", typeof(CategoricalRampLegendModel), typeof(CategoricalRampVisual), new PropertyMetadata(null, new PropertyChangedCallback(OnModelChange)));

		public static void OnModelChange(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// The callback is static, so the control instance has to be recovered from the sender.
			CategoricalRampVisual ramp = o as CategoricalRampVisual;
			if (ramp != null)
			{
				ramp.rebuildRamp();
			}
		}

		ITypedColorRampModel<string> _model;

		public int NumberOfColumns
		{
			get { return (int)GetValue(NumberOfColumnsProperty); }
			set { SetValue(NumberOfColumnsProperty, value); }
		}

		public static readonly DependencyProperty NumberOfColumnsProperty =
			DependencyProperty.Register("NumberOfColumns", typeof(int), typeof(CategoricalRampVisual));

		public bool ShowValues
		{
			get { return (bool)GetValue(ShowValuesProperty); }
			set { SetValue(ShowValuesProperty, value); }
		}

		public string RampId { get; private set; }

		public static readonly DependencyProperty ShowValuesProperty =
			DependencyProperty.Register("ShowValues", typeof(bool), typeof(CategoricalRampVisual));

		public CategoricalRampVisual() : base()
		{
			InitializeComponent();
			// The control stays hidden, keeping its layout space, until a model with Show set
			// arrives.
			Visibility = Visibility.Hidden;
		}

		private void rebuildRamp()
		{
			// Items are cleared first so that no stale legend entries remain, whichever way the
			// method exits.
			Legend.Children.Clear();

			// A missing model, or Show set to false, hides the control but keeps its layout space
			// (Hidden). A ramp with no splits, or no inner model, collapses it further down
			// instead, which frees the space.
			if (Model == null || !Model.Show)
			{
				_model = null;
				Visibility = Visibility.Hidden;
				return;
			}

			Visibility = Visibility.Visible;

			Title.Content = Model.Title;

			// The title's visibility is bound to its own Content through VisibilityConverter,
			// hence the Self relative source. The binding is set again on every rebuild, replacing
			// the previous one.
			Binding vb = new Binding("Content");
			vb.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
			vb.Converter = new VisibilityConverter();
			Title.SetBinding(Label.VisibilityProperty, vb);

			_model = Model.Model;
			// RampId is null when the legend model carries no ramp.
			RampId = _model != null ? _model.RampId : null;
			if (_model != null)
			{
				// One legend item is created per split, in list order, and the split's Location is
				// shown as the item's value.
				foreach (ISplit<string> cur in _model.Splits)
				{
					CategoricalLegendItemVisual item = new CategoricalLegendItemVisual();
					item.LegendItemTitle = cur.Name;
					item.LegendItemColor = cur.CenterColor;
					item.LegendItemValue = cur.Location;
					// This takes a snapshot of ShowValues, which has no change callback. Toggling
					// it later does not update existing items until the next rebuild.
					item.ShowSubtitle = this.ShowValues;
					Legend.Children.Add(item);
				}
				// Visible was set above, so the control ends up Visible only when at least one
				// split produced an item.
				if (Legend.Children.Count == 0)
				{
					Visibility = System.Windows.Visibility.Collapsed;
					return;
				}
			}
			else
			{
				Visibility = System.Windows.Visibility.Collapsed;
			}
		}
	}
}

namespace CommonWPF
{
	using System;

	internal class HSVColor
	{
		private const double scale = 360d;
		/// <summary>
		/// The default hue of 1 means 360 degrees. With saturation and value also at 1, a new
		/// HSVColor converts to red (255, 0, 0).
		/// </summary>
		private double _hue = 1;
		public double Hue
		{
			set
			{
				// Hue is stored as a fraction of a full turn, clamped to 0..1, and read back in
				// degrees. Angles are clamped, not wrapped: setting 450 stores 1 and reads back
				// 360, while setting -30 reads back 0.
				_hue = CheckRange(value / scale);
			}
			get
			{
				return _hue * scale;
			}
		}

		private double _saturation = 1;
		public double Saturation
		{
			set
			{
				// Unlike Hue, this is stored as given. An out-of-range value only surfaces when
				// the colour is converted to RGB.
				_saturation = value;
			}
			get
			{
				return _saturation;
			}
		}

		private double _value = 1;
		public double Value
		{
			set
			{
				_value = value;
			}
			get
			{
				return _value;
			}
		}

		private double CheckRange(double value)
		{
			if (value < 0.0d)
			{
				value = 0.0d;
			}
			else if (value > 1.0d)
			{
				value = 1.0d;
			}
			return value;
		}

		public override string ToString()
		{
			return string.Format("H: {0:#0.##} S: {1:#0.##} V: {2:#0.##}", Hue, Saturation, Value);
		}

		public string ToRGBString()
		{
			System.Drawing.Color color = (System.Drawing.Color)this;
			// The components are bytes, so this format prints whole numbers.
			return string.Format("R: {0:#0.##} G: {1:#0.##} B: {2:#0.##}", color.R, color.G, color.B);
		}

		public static implicit operator System.Drawing.Color(HSVColor hsvColor)
		{
			// Hue in degrees is split into six 60-degree sectors. The modulo folds 360 back into
			// sector 0, so a hue of 360 gives the same colour as 0.
			int hi = Convert.ToInt32(Math.Floor(hsvColor.Hue / 60)) % 6;
			// This is the position inside the sector, from 0 up to just under 1. Example: Hue 90,
			// Saturation 1, Value 1 gives sector 1, f 0.5, V 255, P 0 and Q 128 (Convert.ToInt32
			// rounds 127.5 to the even 128), so the colour is (128, 255, 0).
			double f = hsvColor.Hue / 60 - Math.Floor(hsvColor.Hue / 60);

			// Saturation and Value are never clamped. A Value above 1, or a Saturation outside 0
			// to 1, yields components outside 0 to 255, and Color.FromArgb then throws
			// ArgumentException.
			double v = hsvColor.Value * 255;
			int V = Convert.ToInt32(v);
			int P = Convert.ToInt32(v * (1 - hsvColor._saturation));
			int Q = Convert.ToInt32(v * (1 - f * hsvColor._saturation));
			int T = Convert.ToInt32(v * (1 - (1 - f) * hsvColor._saturation));

			// Alpha is always 255, so any transparency of a source colour is lost on a round trip
			// through HSVColor.
			if (hi == 0)
				return System.Drawing.Color.FromArgb(255, V, T, P);
			else if (hi == 1)
				return System.Drawing.Color.FromArgb(255, Q, V, P);
			else if (hi == 2)
				return System.Drawing.Color.FromArgb(255, P, V, T);
			else if (hi == 3)
				return System.Drawing.Color.FromArgb(255, P, Q, V);
			else if (hi == 4)
				return System.Drawing.Color.FromArgb(255, T, P, V);
			else
				return System.Drawing.Color.FromArgb(255, V, P, Q);
		}

		public static implicit operator System.Windows.Media.Color(HSVColor hsvColor)
		{
			System.Drawing.Color color = (System.Drawing.Color)hsvColor;
			// The alpha from the System.Drawing conversion is always 255.
			return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		public static implicit operator HSVColor(System.Drawing.Color color)
		{
			HSVColor hsvColor = new HSVColor();
			// GetHue returns degrees from 0 to 360, and 0 for greys. The Hue setter then scales
			// this down to the stored 0..1 range.
			hsvColor.Hue = color.GetHue();

			int max = Math.Max(color.R, Math.Max(color.G, color.B));
			int min = Math.Min(color.R, Math.Min(color.G, color.B));

			// Saturation and Value are computed here from max and min because Color.GetSaturation
			// and GetBrightness follow the HSL model, not HSV. Black has max 0 and would divide by
			// zero, so it gets saturation 0. Multiplying by 1d keeps the division out of integer
			// arithmetic. Example: (255, 128, 0) gives Saturation 1 and Value 1.
			hsvColor.Saturation = (max == 0) ? 0 : 1d - (1d * min / max);
			hsvColor.Value = max / 255d;

			return hsvColor;
		}

		public void SetRGB(int red, int green, int blue)
		{
			// FromArgb with three ints sets alpha to 255 and throws ArgumentException for any
			// component outside 0..255.
			HSVColor tmp = (HSVColor)System.Drawing.Color.FromArgb(red, green, blue);
			this.Hue = tmp.Hue;
			this.Saturation = tmp.Saturation;
			this.Value = tmp.Value;
		}

		public HSVColor()
		{ }

		public HSVColor(System.Drawing.Color color)
		{ SetRGB(color.R, color.G, color.B); }

		public HSVColor(System.Windows.Media.Color color)
		{ SetRGB(color.R, color.G, color.B); }

		public HSVColor(int red, int green, int blue)
		{ SetRGB(red, green, blue); }

		public HSVColor(double hue, double saturation, double value)
		{
			Hue = hue;
			Saturation = saturation;
			Value = value;
		}

	  /// <summary>
	  /// The amount multiplies Value only, so hue and saturation are kept. An amount of 0.5 halves
	  /// brightness and 1 leaves it unchanged. An amount above 1 can push Value past 1 and make the
	  /// conversion throw. The RGB round trip may shift components by rounding, and the result's
	  /// alpha is always 255.
	  /// </summary>
	  public static System.Windows.Media.Color darkerHSV(System.Windows.Media.Color colour, double amount)
	  {
	    HSVColor hsv = new HSVColor(colour);
	    hsv.Value *= amount;
	    return (System.Windows.Media.Color)hsv;
	  }
	}
}

namespace JalvoRa.DataGridView
{
	using System;

	internal class ColumnStateChangeEventArgs : EventArgs
	{
		private ColumnStateChangeAction _action;
		private DataGridViewColumn _changedColumn;

		public ColumnStateChangeEventArgs(DataGridViewColumn changedColumn, ColumnStateChangeAction action)
		{
			_action = action;
			_changedColumn = changedColumn;
		}

		public ColumnStateChangeAction Action { get { return _action; } set { _action = value; } }
		public DataGridViewColumn ChangedColumn { get { return _changedColumn; } set { _changedColumn = value; } }
	}
}

namespace Common.configuration
{
	using System.Collections.Generic;
	using System.Xml;
	using System.Windows.Media;
	using System;

	public interface IConfiguration
	{
		void loadConfiguration(string xml);
		void loadConfiguration(XmlTextReader xmlDoc);
		void updateConfiguration(string xml);
		void updateConfiguration(XmlTextReader xmlDoc);

		event EventHandler<ConfigUpdatedEventArgs> ConfigUpdated;

		void clearConfiguration();
		void clearUpdates();

		Dictionary<string, IConfigurationItem> getConfigurationItems();
	}

  public interface IConfigurationItem
  {
    void clearConfiguration();
    void clearUpdates();
    Dictionary<string, object> getProperties();
    List<string> getUpdates();
    bool hasUpdates();
    bool getConfigurationValue<T>(string propertyName, out T obj);
    bool getConfigurationValue<T>(string propertyName, out T obj, T def);
    bool getConfigurationValue<T>(out T obj, T def, params string[] properties);
    void setConfigurationValue<T>(string propertyName, T obj);
    void parseFrag(XmlTextReader xmlDoc);
  }

  /// <summary>A note for readers of a configuration element; metadata only.</summary>
  public class RuntimeConfigurationCommentAttribute : Attribute
  {
    public RuntimeConfigurationCommentAttribute(string comment) { Comment = comment; }
    public string Comment { get; private set; }
  }

  /// <summary>The item type of a configuration collection; metadata only.</summary>
  public class CollectionItemTypeAttribute : Attribute
  {
    public CollectionItemTypeAttribute(Type itemType) { ItemType = itemType; }
    public Type ItemType { get; private set; }
  }

  public interface IRampDefinition
  {
    string rampId { get; set; }
    bool IsCategorical { get; }
    void sortSplits();
  }

  public interface ISplitDefinition<T>
     where T : IComparable
  {
    T location { get; set; }
    string name { get; set; }
    Color colorOn { get; set; }
  }
}

namespace Common.controllers
{
	using System.Collections.Generic;

	public interface ITalkbackConstructor
	{
		void BuildTalkback(string talkback, object item, Dictionary<string, string> valuePairs);
	}

	public interface ITextReplacer
	{
		string ReplaceText(string text);
	}
}

namespace Common.models
{
	using System.Collections.Generic;
	using System.Windows.Media;

	public interface IColorRampModel
	{
		bool IsCategorical { get; }
		string RampId { get; }
	}

	public interface IRampLegendModel<T>
	{
		ITypedColorRampModel<T> Model { get; }
		string Title { get; }
		bool Show { get; }
	}

	public interface ISplit<T> : System.IComparable
	{
		T Location { get; }
		string Name { get; }
		Color CenterColor { get; }
	}

	public interface ITypedColorRampModel<T> : IColorRampModel
	{
		T StartValue { get; }
		T EndValue { get; }
		List<ISplit<T>> Splits { get; }

		Color GetPointColor(T point);
		bool HasPoint(T point, out Color color);
	}
}

namespace Common.utilities
{
  using System;

	public interface IDataItemProvider
	{
		bool ColumnExists(String columnName);
		Type ColumnDataType(String columnName);
		object GetDataValue(String columnName);
	}
}

namespace CommonWPF
{
	using System;

	/// <summary>
	/// This is a separate type from NodeLinkChart.Encoding, despite having the same members, and
	/// the two do not convert implicitly.
	/// </summary>
	public enum Encoding { Xml, Ber };
	
	public interface IOculusControl
	{
		string Configuration { get; set; }
		string TableData { get; set; }

		void onConfigurationChanged();
		void onTableDataChanged();
	}

	public interface IRenderContextProvider
	{
		FontManager FontManager { get; }
		ColorManager ColorManager { get; } 
	}
}

namespace NodeLinkChart
{
	using System;

	/// <summary>
	/// TalkbackHandler and SetData use this enum, not CommonWPF.Encoding.
	/// </summary>
	public enum Encoding { Xml, Ber };
	
	public delegate void TalkbackHandler(String schemaName, Version schemaVersion, Encoding encoding, Byte[] data);

	public interface INodeLinkChartControl
	{
		event TalkbackHandler Talkback;
		Boolean SetData(String schemaName, Version schemaVersion, Encoding encoding, Byte[] data);
	}
}

namespace NodeLinkChart.Adorners
{
	public enum ControlEventType { Undefined, Expand, Collapse }

	public enum AdornerPlacement { Unspecified, In, OutHorizontally, OutVertically};

	/// <summary>The cells of a 3x3 grid, numbered row by row from 1.</summary>
	public enum AdornerPosition { TopLeft = 1, TopCenter, TopRight, MiddleLeft, Center, MiddleRight, BottomLeft, BottomCenter, BottomRight }
}

namespace NodeLinkChart.Layout
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using NodeLinkChart.Model;
	using NodeLinkChart.Visual;

	public interface ILayoutLeafProvider
	{
		ISimpleNodeVisual CurrentLeaf { get; }
		void ResetProvider();
		ISimpleNodeVisual GetNextLeaf(bool createIfNeeded, out bool maxSizeChanged);
		Size MaxNodeSize { get; }
		int NodeCount { get; }
		List<ISimpleLinkVisual> Links { get; }
	}

	public interface INodeLinkLayoutStrategy
	{
		LayoutStrategies LayoutStrategy { get; }
		bool IsScrollingLayout { get; }
		List<ISimpleNodeVisual> HiddenNodes { get; }
		NLElementDataProvider NodeDataProvider { get; }

		string IntermediateNodePositionHintColumn { get; set; }

		void resizeElements(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize);
		void layoutElements(List<List<ISimpleNodeLinkElementVisual>> visuals, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals, Size arrangeSize);
		bool updateLeaves(List<List<ISimpleNodeLinkElementVisual>> visuals, Size arrangeSize);
		void applyStrategyModel(ILayoutStrategyModel strategyModel);
	}

	public interface IScrollingLayout
	{
		bool ScrollByPage { get; set; }
		event EventHandler<ScrollAnimationDoneEventArgs> OnScrollAnimationDone;

		void scrollChildren(String parentKey, List<List<ISimpleNodeLinkElementVisual>> visuals, ScrollDirection scrollTo, double animationMS, Dictionary<string, ISimpleNodeVisual> moreVisuals, Dictionary<string, ISimpleNodeVisual> premoreVisuals);
	}

	public enum LayoutStrategies { Clockwise, Zone, ZoneClusters }

	/// <summary>The levels of a pearl chart's visual lists.</summary>
	public enum ElementVisual { Node = 0, NodeToIntermediateLink = 1, IntermediateNode = 2, IntermediateToLeafLink = 3, LeafNode = 4 }

	public enum LayoutTypes { PearlChartLayout, ClusterChart}

	public enum OutCodes { Top, Right, Bottom, Left , None };
}

namespace NodeLinkChart.Layout.ClusterChart
{
	using System.Windows;
	using NodeLinkChart.Model;
	using NodeLinkChart.Visual;
	using System.Collections.Generic;

	public interface IAnnotationHandler
	{
		void addAnnotation(FrameworkElement annotation);
	}

	public interface IPlotLayoutStrategy
	{
		double MaxYPos { get; }
		double MinYPos { get; }
		double YRange { get; }
		double MaxXPos { get; }
		double MinXPos { get; }
		double XRange { get; }

		IAnnotationHandler AnnotationHandler { get; set; }
		void updateData(List<ISimpleNodeVisual> leafVisuals, XAxisVisual xAxis, YAxisVisual yAxis);
		void resizePlot(double minNormalizedLeafSize, XAxisVisual xAxis, YAxisVisual yAxis);
		void cleanUp();
	}
}

namespace NodeLinkChart.Model
{
	using System;
	using System.Collections.Generic;
	using Common.configuration;
	using Common.utilities;
	using NodeLinkChart.Layout;

	public interface ILayoutStrategyModel
	{
		LayoutStrategies LayoutStrategy { get; }
		void updateConfig(NodeLinkChart.configuration.LayoutStrategyConfig configItem, HashSet<ModelChangeTypes> changedAspects);
	}

	public interface ILinkModel : INodeLinkElement, IDataItemProvider, IComparable<ILinkModel>
	{
		int Order { get; }
		INodeModel getTargetNode();
		INodeModel getSourceNode();
	}

	public interface INodeLinkElement : IDataItemProvider
	{
		String Type { get; }
		String LookupId { get; }
		String Label { get; }

		/// <summary>
		/// This guarantees a unique key
		/// </summary>
		String getKey();
		Int32 getIndex();
		Boolean isNode();
	}

	public interface INodeLinkModel
	{
		INodeLinkElement getElement(String key, Boolean isNode);
	}

	public interface INodeModel : INodeLinkElement, IDataItemProvider
	{
		List<ILinkModel> getOutLinks();
		List<ILinkModel> getInLinks();
	}

	public interface IVisualModel
	{
		 string Name { get; }
		 ILayoutStrategyModel LayoutStrategyModel { get; }
		 LayoutTypes LayoutType { get; }
		 RootModel MainModel { get; }
		 string NodeHintColumn { get; }
		 void updateConfig(IConfigurationItem configItem, HashSet<ModelChangeTypes> changedAspects);
	}

	public enum ModelChangeTypes
	{
		Structure,
		Data,
		Appearance,
		Layout,
		NewLinks
	}
}

namespace NodeLinkChart.Model.ClusterChart
{
	using System;


	public enum ChildLayoutStrategies { intermediate, cluster, cluster_wide, grid, plot, histo }
	public enum ClusterChartNodeConfigClass { Intermediate, ClusterLeaf, PositionedLeaf, Center, Link }
	public enum EmbeddedLegendEntryType { ColorLegend, CategoricalLegend, SizeLegend }
}

namespace NodeLinkChart.Visual
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using System.Windows.Media.Animation;

	using Common.utilities;

	using NodeLinkChart.Layout;
	using NodeLinkChart.Model;

	using CommonWPF;

	using System;
	using System.Collections.Generic;

	public enum AxisType { Categorical, Linear }

	public interface ICollapsibleNode
	{
	   bool IsCollapsible { get; set; }
	   bool Collapsed { get; set; }
	   Size CollapsedSize { get; }

		/// <summary>
		/// This is called by the Node Link Chart Control when property CollapseNode is set to true.
		/// If the implementing node is collapsible collapse storyboard animation should be
		/// initialized here.
		/// This doesn't start animation or collapse the subtree itself - this is done by chart control
		/// when timeToCompleteSec (which is set by this method) is over. During collapsing nodes sizes can continue
		/// changing. If later they stop changing they may "snap" into their positions caused by changes
		/// triggered by more data.
		/// Note that collapse storyboard animation is started by control only for the top collapsed node - 
		/// so FromCode is always None for this strategy node. zoneDim is set accordingly.
		/// </summary>
		/// <param name="collapseBoard">Storyboard to collapse the node.</param>
		/// <param name="mainAnimTime">This is the time it will take to animate the collapse. Use it in the collapse storyboard.</param>
		/// <param name="zoneDim">This is the max zone height for the first child layer.</param>
		/// <param name="collapseAll">If false only first layer (children of this node) will get collapsed.</param>
		/// <param name="timeToCompleteSec">This is a return value: time in seconds to wait before starting collapse storyboard animation.
		/// All node, links and more nodes sizes, scales and locations should be stable at this point.
		/// </param>
		void prelayoutCollapseAnimate(Storyboard collapseBoard, Duration mainAnimTime, double zoneDim, Boolean collapseAll, ref double timeToCompleteSec);

		/// <summary>
		/// This is called by control when prelayoutCollapseAnimate TimeToComplete and collapse storyboard finished and layout is recomputing.
		/// This method must return true if the size of the node will change after the layout. Control can use this to set sequence handler on this parent.
		/// If this method returns false chart control will simply recompute the layout.
		/// If this method returns true chart control will recompute the layout after storyboard Completed event.
		/// This method also should create expanding storyboard - animation to be played after recomputed layout is done.
		/// The storyboard will be started by chart control when layout is recomputed.
		/// </summary>
		/// <param name="postCollapse">This is the storyboard animation to be played after recomputing the layout if method return value is true.</param>
		/// <returns>True if recomputation is required. False otherwise.</returns>
		Boolean postlayoutCollapseAnimate(Storyboard postCollapse);

		event EventHandler<SubtreeCollapseEventArgs> OnSubtreeCollapse;
	}

	public interface IComplexNodeVisual : ISimpleNodeVisual, ISimpleNodeLinkElementVisual
	{
	   bool NeedsRelativeLocation { get; }
	   bool HasLinkJoint { get; }
	   Point LinkJoint { get; }

	   void arrange(Size arrangeSize, OutCodes side, double distance, double angle);
	   void arrange(Size arrangeSize, OutCodes side);

	   OutCodes Side { get; }
	   void applySubProperties(Dictionary<string, BaseVisualModel> modelMap, Dictionary<string, BaseVisualModel> linkModelMap, BaseVisualModel defaultModel, BaseVisualModel defaultLinkModel);
	}

	public interface IModelChangeListener
	{
		void update(RootChangedEventArgs changedArgs);
	}

	public interface IMoreNodeVisual : ISimpleNodeVisual, ISimpleNodeLinkElementVisual
	{
	   PointDirection PointTo { get; set; }
	   ScrollDirection ScrollTo { get; set; }
	}

	public interface INodeExpansionSource
	{
		event EventHandler<ExpandNodeEventArgs> ExpandNode;
		event EventHandler<EventArgs> LayoutChanged;

		void OnExternalNodeClicked(ISimpleNodeVisual nodeStandIn);
	}

	public interface INodeExpandedChart
	{
		Point JoinPoint { get; }
		event EventHandler<ExternalNodeClickedEventArgs> ExternalNodeClicked;

	   /// <summary>
	   /// If user collapses an external expanded chart.
	   /// </summary>
		event EventHandler<EventArgs> CollapseChart;

	   /// <summary>
	   /// Perform actions before the node is actually sized to its expanded size.
	   /// Here the external chart should set up the connection size and prepare to any changes that happen with
	   /// sizing in mind.
	   /// </summary>
	   /// <param name="finalSize">The size the expanded chart should be expanded to.</param>
		void preNodeExpanding(OutCodes side, Size finalSize, Boolean expanding); 

	   /// <summary>
	   /// Perform actions after the node has completed its expantion.  This doesn't guarantee
	   /// that the animation is complete, it only guarantee the sizing of elements is complete.
	   /// </summary>
		void doneNodeExpanding();
	}

	public interface INodeLinkVisual
	{
		LayoutTypes LayoutType { get; }
		INodeLinkModel NLModel { get; set; }
		INodeLinkLayoutStrategy layout { get; set; }
		IVisualModel VisualModel { get; set; }
	   IRenderContextProvider RenderProvider { get; }

		event EventHandler<ContextMenuChangeEventArgs> ChangeContextMenu;
		event EventHandler<NodeClickedEventArgs> NodeClicked;
		event EventHandler<LinkClickedEventArgs> LinkClicked;
		event EventHandler<MoreDataEventArgs> MoreDataNeeded;
		event EventHandler FadeOutAnimationCompleted;

	   event EventHandler<EventArgs> DoneBeingBusy;
	   Boolean IsBusy { get; }

		void update(HashSet<ModelChangeTypes> changedAspects);
	   
	   void cleanUp(); // dispose.. clear.. reset.  make sure no data is left
	}

   public interface INodeRenderProvider 
   {
      ITextImageProvider ImageProvider { get; }
   }

   public interface ISimpleLinkVisual : ISimpleNodeLinkElementVisual
	{
      bool setStart(double x, double y);
      bool setEnd(double x, double y);

      ISimpleNodeVisual SourceNode { get; set; }
      ISimpleNodeVisual TargetNode { get; set; }
   }

	public interface ISimpleNodeLinkElementVisual
	{
      bool Clickable { get; }
      bool Hidden { get; set; }

		String getKey();
		INodeLinkElement getElement();
		FrameworkElement getVisual();

		/// <summary>
		/// Find the enclosing parent - not just the direct parent
		/// </summary>
		string getParentNodeKey();
		bool isNode();
	   void updateColors(ColorManager colorManager);
	   void applyProperties(BaseVisualModel model);
      void cleanUp();
      BaseVisualModel VModel { get; }
	}

   public interface ISimpleNodeVisual : ISimpleNodeLinkElementVisual
	{
		Size getNodeSize();
		void setLocation(double x, double y);
		Point getLocation();
		bool IsSimple { get; }

	   Color? ActiveAlertColor { get; }
	   int? ActiveAlertPriority { get; }
	   event EventHandler<AlertColorChangedEvents> NotifyActiveAlertColorChanged;
	}

	public interface ITextColorProvider
	{
	   Color getTextColor(TextFormat.Changes changeType);
	}

	public interface ITextImageProvider
	{
		Image getImage(string imageId);
	}

	public enum PointDirection { PointLeft, PointRight, PointUp, PointDown, PointNowhere }

	public enum ScrollDirection { ScrollTowardsBeginning, ScrollTowardsEnd }

    public enum Volume { Normal, Small, Tiny, Unshown }
    public interface IVolumable
    {
        Volume CurrentVolumn { get; set; }

        /// <summary>
        /// Is there another volume downwards??
        /// </summary>
        bool Shrink();

        /// <summary>
        /// Is there another volume upwards?
        /// </summary>
        bool Grow();
    }
}

namespace NodeLinkChart.configuration
{
	public enum WatermarkLocation { Quad1, Quad2, Quad3, Quad4, HalfLeft, HalfRight, HalfTop, HalfBottom, Center }
	public enum CenterNodeLayout { List, Fade }
}

namespace JalvoRa
{
	using System.Reflection;

	public delegate T CreateUiPresenter<T>(PropertyInfo propertyInfo);
}
