/*
 * Provides the abstract WPF base control for a chart node. It holds the node's element and parent
 * key, tracks its canvas position, and exposes clickable, hidden and collapsed state.
 * applyProperties reads named settings from a visual model to set the background colour (a fixed
 * colour or a colour ramp looked up from a data column), the tooltip, an embedded legend and an
 * alert glow. Alerts flow up a tree: a node listens to children added with attachAlertChild, keeps
 * as its active alert the one with the smallest priority number among itself and them, and raises
 * NotifyActiveAlertColorChanged so its own parent can react. Subclasses draw through the empty
 * virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Common.models;
using Common.utilities;
using CommonWPF;
using Diag = System.Diagnostics;
using NodeLinkChart.Model;
using Colours = System.Windows.Media.Colors;
using System.Windows.Threading;
using NodeLinkChart.Model.ClusterChart;

namespace NodeLinkChart.Visual
{
    public abstract class BareNodeVisual : UserControl, ISimpleNodeVisual, ISimpleNodeLinkElementVisual, ICollapsibleNode
    {
        /// <summary>
        /// A dependency property, so it can be bound or styled; OnClickableChanged switches the
        /// cursor on each change.
        /// </summary>
        public static readonly DependencyProperty ClickableProperty = DependencyProperty.Register("Clickable", typeof(bool), typeof(BareNodeVisual), new PropertyMetadata(false, OnClickableChanged));
        public static readonly DependencyProperty IsCollapsibleProperty = DependencyProperty.Register("IsCollapsible", typeof(bool), typeof(BareNodeVisual), new PropertyMetadata(false));
        /// <summary>
        /// Changes go through OnCollapsedChange, which orders the subclass hook around the
        /// OnSubtreeCollapse event.
        /// </summary>
        public static readonly DependencyProperty CollapsedProperty = DependencyProperty.Register("Collapsed", typeof(bool), typeof(BareNodeVisual), new PropertyMetadata(false, new PropertyChangedCallback(OnCollapsedChange)));

        private INodeLinkElement element;
        private string parentNodeKey;
        /// <summary>
        /// Holds the last position given to setLocation; it stays null until then, or until
        /// getLocation reads it from the Canvas.
        /// </summary>
        private Point? _location;
        protected ToolTip _tooltip;
        /// <summary>
        /// Exists only during the 250 ms after a tooltip closes; while it is set, another close
        /// starts no second timer.
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// True from the moment a tooltip opens until 250 ms after it closes.
        /// </summary>
        public bool TooltipNeedsToFade { get; private set; }
        public string LookupTable { get; private set; }
        public INodeRenderProvider NodeRenderProvider { get; private set; }

        /// <summary>
        /// Colour and alert state starts empty and the tooltip starts hidden; applyProperties shows
        /// the tooltip only when a tooltip setting yields non-empty text.
        /// </summary>
        public BareNodeVisual(INodeLinkElement element, string parentNodeKey, INodeRenderProvider nodeRenderProvider)
        {
            Clickable = false;
            AllowHilight = true;
            UseDynamicBorderColor = false;
            ShowNodeControls = true;
            VModel = null;
            NodeRenderProvider = nodeRenderProvider;
            AlertGlowColorRamp = null;
            AlertGlowValue = null;
            AlertColor = null;
            AlertPriority = null;
            ActiveAlertColor = null;
            ActiveAlertPriority = null;
            AlertGlowColorOverride = null;
            this.element = element;
            this.parentNodeKey = parentNodeKey;
            TooltipNeedsToFade = false;

            _tooltip = new ToolTip();
            _tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            _tooltip.Opened += OnTooltipOpened;
            _tooltip.Closed += OnTooltipClosed;
            _tooltip.Visibility = Visibility.Hidden;
            ToolTip = _tooltip;

            // 3,600,000 ms is one hour, so the tooltip stays up while the pointer rests on the
            // node.
            ToolTipService.SetShowDuration(this, (int)(3600000));
        }

        #region ITooltipElement

        /// <summary>
        /// Starts the timer only if none is running, so several closes within 250 ms share one
        /// reset of TooltipNeedsToFade.
        /// </summary>
        protected void OnTooltipClosed(object sender, RoutedEventArgs e)
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(250);
                _timer.Tick += _tooltipNeedsToFade_Tick;

                _timer.Start();
            }
        }

        /// <summary>
        /// Fires once: the timer is stopped, unhooked and dropped, so the next close creates a
        /// fresh one.
        /// </summary>
        void _tooltipNeedsToFade_Tick(object sender, EventArgs args)
        {
            _timer.Stop();
            _timer.Tick -= _tooltipNeedsToFade_Tick;
            _timer = null;
            TooltipNeedsToFade = false;
        }

        protected virtual void OnTooltipOpened(object sender, RoutedEventArgs e)
        {
            TooltipNeedsToFade = true;
        }

        /// <summary>
        /// Frozen before it is returned, so the effect can no longer be changed and may be shared
        /// between elements.
        /// </summary>
        protected static Effect createGlow(Color glowColor, double glowSize, double xAspect, FrameworkElement item)
        {
            var effect = new GlowEffect();
            effect.GlowColor = glowColor;
            effect.GlowSize = glowSize;
            effect.AspectXPower = xAspect;
            effect.Freeze();
            return effect;
        }
        #endregion

        public BaseVisualModel VModel { get; private set; }

        private bool _hidden = false;
        /// <summary>
        /// Uses Visibility.Hidden rather than Collapsed, so the node keeps its layout space;
        /// setting the same value again does nothing.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return _hidden;
            }
            set
            {
                if (_hidden != value)
                {
                    _hidden = value;
                    if (_hidden)
                        Visibility = Visibility.Hidden;
                    else
                        Visibility = Visibility.Visible;
                }
            }
        }

        #region ISimpleNodeInterface

        public abstract bool IsSimple { get; }

        public bool Clickable
        {
            get { return (bool)GetValue(ClickableProperty); }
            set { SetValue(ClickableProperty, value); }
        }

        public static void OnClickableChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var node = o as BareNodeVisual;
            if (node != null) node.onClickableChanged((bool)e.NewValue);
        }

        protected virtual void onClickableChanged(bool newValue)
        {
            if (newValue)
                Cursor = Cursors.Hand;
            else
                Cursor = Cursors.Arrow;
        }

        public bool AllowHilight { get; set; }
        /// <summary>
        /// A visual with no element gives a null key instead of failing.
        /// </summary>
        public string getKey()
        {
            if (element == null)
                return null;
            return element.getKey();
        }

        public INodeLinkElement getElement()
        {
            return element;
        }

        public string getParentNodeKey()
        {
            return parentNodeKey;
        }

        public FrameworkElement getVisual()
        {
            return this;
        }

        public bool isNode()
        {
            return true;
        }

        /// <summary>
        /// DesiredSize is only filled in after WPF has measured the control.
        /// </summary>
        public virtual Size getNodeSize()
        {
            return DesiredSize;
        }

        /// <summary>
        /// Writes Canvas.Left and Canvas.Top and caches the point, so getLocation need not read the
        /// attached properties again.
        /// </summary>
        public void setLocation(double x, double y)
        {
            Canvas.SetLeft(this, x);
            Canvas.SetTop(this, y);
            _location = new Point(x, y);
        }

        /// <summary>
        /// With no cached point it reads Canvas.Left and Canvas.Top and caches them; if they were
        /// never set, WPF returns NaN and the cached point holds NaN.
        /// </summary>
        public Point getLocation()
        {
            if (!_location.HasValue)
                _location = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            if (_location.HasValue)
                return _location.Value;
            return new Point(0, 0);
        }

        #endregion ISimpleNodeInterface

        /// <summary>
        /// Gives a brighter variant of a colour: if its HSV value is below 0.9, the value is
        /// interpolated toward 1.0 by lerp with factor 0.5; otherwise lighter is applied with 0.5.
        /// </summary>
        public static Color findDynamicColor(Color c)
        {
            var hsv = new HSVColor(c);

            if (hsv.Value < 0.9)
            {
                hsv.Value = ColourUtilities.lerp(hsv.Value, 1.0, 0.5);
                return (Color)hsv;
            }
            else
            {
                return ColourUtilities.lighter(c, 0.5);
            }
        }

        /// <summary>
        /// Returns defaultColor when the ramp or value is null, when the ramp is not the typed kind
        /// its IsCategorical flag calls for, or when HasPoint finds no colour. Categorical ramps
        /// look up value.ToString(); continuous ramps need value to be a double, so an int value,
        /// for example, falls back to the default.
        /// </summary>
        public static Color? chooseColor<T>(IColorRampModel ramp, Color? defaultColor, T value)
        {
            if (ramp == null || value == null)
                return defaultColor;

            var targetColor = Colours.Transparent;
            if (ramp.IsCategorical)
            {
                var categoricalRamp = ramp as ITypedColorRampModel<string>;
                if (categoricalRamp == null)
                    return defaultColor;

                string str = value.ToString();
                if (str == null || !categoricalRamp.HasPoint(str, out targetColor))
                    return defaultColor;
            }
            else
            {
                var continuousRamp = ramp as ITypedColorRampModel<double>;
                if (continuousRamp == null)
                    return defaultColor;

                double? dblValue = value as double?;
                if (dblValue == null || !continuousRamp.HasPoint(dblValue ?? default(double), out targetColor))
                    return defaultColor;
            }

            return targetColor;
        }

        /// <summary>
        /// A numeric column value takes precedence over a string one, and no match gives
        /// transparent. A ColorManager, when given, maps the colour through GetMidForegroundColor
        /// before the brush is built.
        /// </summary>
        protected void chooseBackgroundColor(ColorManager colorManager)
        {
            Color targetColor;

            if (BackgroundRampDblValue != null)
            {
                Color? dbl = chooseColor(BackgroundColorRamp, BackgroundDefaultColor,
                    BackgroundRampDblValue ?? default(double));
                targetColor = dbl ?? Colours.Transparent;
            }
            else
            {
                Color? str = chooseColor(BackgroundColorRamp, BackgroundDefaultColor, BackgroundRampStrValue);
                targetColor = str ?? Colours.Transparent;
            }

            if (colorManager != null)
            {
                BackgroundColor = colorManager.GetMidForegroundColor(targetColor);
                // A new brush object always differs by reference from the old one, so
                // onBackgroundColorChanged fires on every call.
                BackgroundColorBrush = new SolidColorBrush(BackgroundColor);
            }
            else
            {
                BackgroundColor = targetColor;
                BackgroundColorBrush = new SolidColorBrush(targetColor);
            }
        }

        public virtual void clearAdorners()
        {
        }

        Brush _backgroundColorBrush = Brushes.Transparent;
        #region IColorable Members

        public IColorRampModel BackgroundColorRamp { get; private set; }
        protected Color BackgroundDefaultColor { get; set; }
        protected string BackgroundRampStrValue { get; set; }
        protected double? BackgroundRampDblValue { get; set; }
        public ClusterChart.ClusterLegend Legends { get; protected set; }

        /// <summary>
        /// The hook runs only when a different brush object is assigned.
        /// </summary>
        public Brush BackgroundColorBrush {
            get { return _backgroundColorBrush; }
            set
            {
                if (_backgroundColorBrush != value)
                {
                    _backgroundColorBrush = value;
                    this.onBackgroundColorChanged();
                }
            }
        }

        public Color BackgroundColor { get; private set; }
        protected virtual void onBackgroundColorChanged() { }
        protected bool UseDynamicBorderColor { get; private set; }
        protected bool ShowNodeControls { get; private set; }
        protected IColorRampModel AlertGlowColorRamp { get; private set; }
        protected string AlertGlowValue { get; private set; }
        public Color? AlertColor { get; set; }
        public int? AlertPriority { get; set; }
        /// <summary>
        /// Children whose alert events this node listens to; cleanUp unhooks and clears them.
        /// </summary>
        private List<ISimpleNodeVisual> _childAlertNodes = new List<ISimpleNodeVisual>();           
        public Color? ActiveAlertColor { get; set; }
        public int? ActiveAlertPriority { get; set; }
        public Color? AlertGlowColorOverride { get; set; }
        protected Brush TooltipBackground { get; private set; }
        protected Brush TooltipTextColor { get; private set; }

        /// <summary>
        /// Virtual so subclasses can add to it; the base recomputes only the background.
        /// </summary>
        public virtual void updateColors(ColorManager colorManager = null)
        {
            chooseBackgroundColor(colorManager);
        }

        protected NLElementDataProvider LookupTableProvider { get; private set; }

        /// <summary>
        /// Each setting is read by name, and a property is left as it was when its setting is
        /// absent, except LookupTable, which is reset to null first. The data provider is rebuilt
        /// from the current table name on each call. Background and alert updates wait until the
        /// end and run only when a related setting was found.
        /// </summary>
        public virtual void applyProperties(BaseVisualModel model)
        {
            this.VModel = model;
            LookupTable = null;

            string tableNameTemp;
            if (model.getPropertyValue<string>("nodetable", out tableNameTemp))
                LookupTable = tableNameTemp.ToString();

            var mainModel = model.Model.MainModel;
            var nodeLinkElement = getElement();

            LookupTableProvider = new NLElementDataProvider(LookupTable, mainModel);

            bool temp;
            if (model.getPropertyValue<bool>("dynamicbordercolor", out temp))
                UseDynamicBorderColor = temp;

            bool backgroundValueExists = false;

            Color colorTemp;
            if (model.getPropertyValue<Color>("background", out colorTemp))
            {
                BackgroundDefaultColor = colorTemp;
                backgroundValueExists = true;
            }

            ColorRampModels ramps;
            IColorRampModel ramp;
            // A ramp name that is not in the main model's ColorRamps leaves the earlier ramp in
            // place.
            if (model.getPropertyValue<string>("backgroundramp", out tableNameTemp))
            {
                ramps = mainModel.ColorRamps;
                if (ramps.ColorRamps.TryGetValue(tableNameTemp, out ramp))
                {
                    BackgroundColorRamp = ramp;
                    backgroundValueExists = true;
                }
            }

            string columnName;
            double dbl;
            string str;
            // The value is read only when the column exists for this element. Its data type picks
            // the numeric or the string ramp value and clears the other; a column of neither type
            // still marks the background for recomputing.
            if (model.getPropertyValue<string>("backgroundrampvalue", out columnName) && LookupTableProvider != null && LookupTableProvider.ColumnExists(nodeLinkElement, columnName))
            {
                // dbl starts at 0.0 and is stored as whatever GetDataValue leaves in it.
                const double invalidVal = 0.0;
                if (LookupTableProvider.ColumnDataType(nodeLinkElement, columnName).IsAssignableFrom(typeof(double)))
                {
                    dbl = invalidVal;
                    LookupTableProvider.GetDataValue<double>(nodeLinkElement, columnName, ref dbl);
                    BackgroundRampDblValue = dbl;
                    BackgroundRampStrValue = null;
                }
                else if (LookupTableProvider.ColumnDataType(nodeLinkElement, columnName).IsAssignableFrom(typeof(string)))
                {
                    str = null;
                    LookupTableProvider.GetDataValue<string>(nodeLinkElement, columnName, ref str);
                    BackgroundRampDblValue = null;
                    BackgroundRampStrValue = str;
                }
                backgroundValueExists = true;
            }

            if (model.getPropertyValue<bool>("allowclickablehighlight", out temp))
                AllowHilight = temp;


            bool alertsChanged = false;
            if (model.getPropertyValue<string>("alertglowcolorramp", out tableNameTemp))
            {
                ramps = model.Model.MainModel.ColorRamps;
                // Only a categorical ramp is accepted, because chooseAlert looks up the alert
                // value as a string, which a continuous ramp cannot match.
                if (ramps.ColorRamps.TryGetValue(tableNameTemp, out ramp) && ramp.IsCategorical)
                {
                    AlertGlowColorRamp = ramp;
                    alertsChanged = true;
                }
            }

            string alert;
            // alertsChanged is set only when the string read differs from the current
            // AlertGlowValue, so an unchanged value does not redo the alert.
            if (model.getPropertyValue<string>("alertglowcolorvalue", out columnName) && LookupTableProvider != null && LookupTableProvider.ColumnExists(nodeLinkElement, columnName))
            {
                alert = "";
                LookupTableProvider.GetDataValue<string>(getElement(), columnName, ref alert);
                if (AlertGlowValue != alert)
                {
                    AlertGlowValue = alert;
                    alertsChanged = true;
                }
            }

            // An override with alpha 0 clears the override, so the ramp chooses the colour again.
            if (model.getPropertyValue<Color>("alertglowcoloroverride", out colorTemp))
            {
                if (AlertGlowColorOverride != colorTemp)
                {
                    if (colorTemp.A == 0)
                        AlertGlowColorOverride = null;
                    else
                        AlertGlowColorOverride = colorTemp;
                    alertsChanged = true;
                }
            }
            Brush brush;
            // Ends up as the explicit tooltip text colour, else the model's default tooltip text
            // colour, else the tooltip's current Foreground, and is handed to the embedded legend.
            Brush tooltipForegroundOverride = null;
            if (model.getPropertyValue<Color>("tooltipbackground", out colorTemp))
            {
                brush = new SolidColorBrush(colorTemp);
                brush.Freeze();
                _tooltip.Background = brush;
                TooltipBackground = brush;
            }

            if (model.getPropertyValue<Color>("tooltiptextcolor", out colorTemp))
            {
                var brTooltip = new SolidColorBrush(colorTemp);
                brTooltip.Freeze();
                _tooltip.Foreground = brTooltip;
                TooltipTextColor = brTooltip;
                tooltipForegroundOverride = brTooltip;
            }
            else
            {
                if (model.Model.DefaultTooltipTextColor.HasValue)
                    tooltipForegroundOverride = new SolidColorBrush(model.Model.DefaultTooltipTextColor ?? Colours.Black);
                else
                    tooltipForegroundOverride = _tooltip.Foreground;
            }

            // The text goes through the main model's ReplaceText with this element and lookup
            // table before it is trimmed and shown; empty text keeps the tooltip hidden.
            if (model.getPropertyValue<string>("tooltip", out tableNameTemp))
            {
                string text = model.Model.MainModel.ReplaceText(tableNameTemp.ToString(), this.getElement(), LookupTable);
                _tooltip.Content = text.Trim();
                if (text.Length > 0)
                    _tooltip.Visibility = Visibility.Visible;
                else
                    _tooltip.Visibility = Visibility.Hidden;
            }

            EmbeddedLegendDefinition legendDefinition;
            if (model.getPropertyValue("embeddedlegendconfig", out legendDefinition))
            {
                buildEmbeddedLegend(legendDefinition, tooltipForegroundOverride);
            }

            // chooseAlert must run first, so the rescan starts from this node's new own alert.
            if (alertsChanged)
            {
                chooseAlert();
                // Works the active alert out again from this node's own alert and its children, so
                // it can go down or be cleared as well as go up.
                updateActiveAlertFromChildren();
            }

            // Passing null skips the ColorManager mapping and uses the ramp or default colour as
            // it is.
            if (backgroundValueExists)
                chooseBackgroundColor(null);

            if (model.getPropertyValue<bool>("shownodecontrols", out temp))
                ShowNodeControls = temp;
        }

        /// <summary>
        /// The legend is created once and reused. Entries whose RampId is not in the main model's
        /// ramps are skipped, and a later entry of the same type replaces an earlier one. A
        /// continuous entry needs a double ramp and a categorical entry a string ramp; a ramp of
        /// the other kind reaches the legend model as null.
        /// </summary>
        protected virtual void buildEmbeddedLegend(EmbeddedLegendDefinition legendDef, Brush tooltipForegroundOverride)
        {
            if (Legends == null)
                Legends = new ClusterChart.ClusterLegend();

            var ramps = VModel.Model.MainModel.ColorRamps;
            foreach (var entry in legendDef.EmbeddedLegendEntries)
            {
                IColorRampModel rampDef;
                if (! ramps.ColorRamps.TryGetValue(entry.RampId, out rampDef))
                    continue;

                switch (entry.Type)
                {
                    case EmbeddedLegendEntryType.ColorLegend:
                        var ctsLegend = new ColorRampLegendModel(entry.Title, true, rampDef as ITypedColorRampModel<double>);
                        Legends.ColorRampModel = ctsLegend;
                        Legends.Visibility = Visibility.Visible;
                        break;
                    case EmbeddedLegendEntryType.CategoricalLegend:
                        var catDefs = entry as EmbeddedCategoricalLegendEntryDefinition;
                        var catLegend = new CategoricalRampLegendModel(catDefs.Title, true, rampDef as ITypedColorRampModel<string>, catDefs.ShowValues, catDefs.NumberOfColumns);
                        Legends.CategoricalRampModel = catLegend;
                        Legends.Visibility = Visibility.Visible;
                        break;
                }
            }

            if (tooltipForegroundOverride != null)
                Legends.ForegroundOverride = tooltipForegroundOverride;
        }

        /// <summary>
        /// Call this when the visual is discarded: it removes the tooltip handlers, stops listening
        /// to every alert child, drops all subscribers to this node's alert event and clears its
        /// bindings.
        /// </summary>
        public virtual void cleanUp()
        {
            _tooltip.Opened -= OnTooltipOpened;
            _tooltip.Closed -= OnTooltipClosed;

            foreach (ISimpleNodeVisual visual in _childAlertNodes)            
                visual.NotifyActiveAlertColorChanged -= onChildActiveAlertColorChanged;
            
        
            _childAlertNodes.Clear();

            NotifyActiveAlertColorChanged = null;

            BindingOperations.ClearAllBindings(this);
        }

        /// <summary>
        /// An override takes precedence over the ramp, and AlertColor is null when neither gives a
        /// colour. Priority comes only from a CategoricalColorRampModel and is looked up even when
        /// an override set the colour.
        /// </summary>
        void chooseAlert()
        {
            if (AlertGlowColorOverride == null)
                AlertColor = chooseColor(AlertGlowColorRamp, null, AlertGlowValue);
            else
                AlertColor = AlertGlowColorOverride;

            int? pri = null;
            var colorRampModel = AlertGlowColorRamp as CategoricalColorRampModel;
            if (colorRampModel != null)
                pri = colorRampModel.GetPointPriority(AlertGlowValue);
            AlertPriority = pri;
        }

        
        /// <summary>
        /// Stores the new active alert, lets the subclass redraw through updateAlertVisuals, then
        /// notifies listeners such as a parent that attached this node, which repeat the same steps
        /// up the tree.
        /// </summary>
        protected virtual void updateActiveAlertColor(Color? alertCol, int? priority)
        {
            ActiveAlertColor = alertCol;
            ActiveAlertPriority = priority;

            updateAlertVisuals();

            // Copied to a local so the null check and the call use the same delegate.
            var tmpEvent = NotifyActiveAlertColorChanged;

            if (tmpEvent != null)
                tmpEvent(this, new AlertColorChangedEvents(alertCol, priority));
        }

        protected virtual void updateAlertVisuals() { }

        #endregion

        #region IAlertNode

        public event EventHandler<AlertColorChangedEvents> NotifyActiveAlertColorChanged;

        /// <summary>
        /// Subscribes first, then adopts the child's alert at once if this node has none, or if the
        /// child has a priority and this node has none or a larger one. Example: with active
        /// priority 3, a child at 1 takes over and a child at 5 does not. Attaching the same child
        /// twice subscribes twice.
        /// </summary>
        public void attachAlertChild(ISimpleNodeVisual childNode)
        {
            _childAlertNodes.Add(childNode);
            childNode.NotifyActiveAlertColorChanged += onChildActiveAlertColorChanged;            
            if (childNode.ActiveAlertColor != null && (ActiveAlertColor == null || (childNode.ActiveAlertPriority != null && (ActiveAlertPriority == null || childNode.ActiveAlertPriority < ActiveAlertPriority))))                            
                updateActiveAlertColor(childNode.ActiveAlertColor, childNode.ActiveAlertPriority);
        }

        /// <summary>
        /// A raised child alert is adopted only if this node has no priority or the child's number
        /// is smaller. A cleared child alert forces a full rescan, because the cleared alert may be
        /// the one shown.
        /// </summary>
        void onChildActiveAlertColorChanged(object sender, AlertColorChangedEvents args)
        {
            if (args.AlertColor != null)
            {
                if (ActiveAlertPriority == null || (args.Priority != null && args.Priority < ActiveAlertPriority))
                    updateActiveAlertColor(args.AlertColor, args.Priority);
            }
            else if (ActiveAlertColor != null)
            {
                updateActiveAlertFromChildren();
            }
        }

        /// <summary>
        /// Starts from this node's own alert and keeps the child with the smallest priority number;
        /// a child with a priority beats a null one, and any child alert is taken while no colour
        /// is chosen. Example: own priority 2 with children at 4 and 1 gives 1. Subclasses may
        /// adjust the result, and listeners hear only when colour or priority changed.
        /// </summary>
        protected void updateActiveAlertFromChildren()
        {
            var highestPriority = AlertPriority;
            var newColor = AlertColor;
            int alertChildIdx = 0;
            foreach (var child in _childAlertNodes)
            {
                ++alertChildIdx;
                if (child.ActiveAlertColor == null || (newColor != null && (child.ActiveAlertPriority == null || (highestPriority != null && child.ActiveAlertPriority >= highestPriority))))
                    continue;

                highestPriority = child.ActiveAlertPriority;
                newColor= child.ActiveAlertColor;
            }

            furtherActiveAlertConsiderations(ref newColor, ref highestPriority, _childAlertNodes);

            if (ActiveAlertColor != newColor || ActiveAlertPriority != highestPriority)
                updateActiveAlertColor(newColor, highestPriority);
        }

        /// <summary>
        /// Empty hook that gets the chosen colour and priority by ref before they are applied.
        /// </summary>
        protected virtual void furtherActiveAlertConsiderations(ref Color? newColor, ref int? highestPriority, List<ISimpleNodeVisual> attachedAlertChildren) { }

        #endregion IAlertNode
 
        #region ICollapsableNode

        public bool IsCollapsible
        {
            get { return (bool)GetValue(IsCollapsibleProperty); }
            set { SetValue(IsCollapsibleProperty, value); }
        }

        public bool Collapsed
        {
            get { return (bool)GetValue(CollapsedProperty); }
            set { SetValue(CollapsedProperty, value); }
        }

        /// <summary>
        /// On collapse the subclass hook runs before OnSubtreeCollapse is raised; on expand the
        /// event is raised first and the hook runs after.
        /// </summary>
        public static void OnCollapsedChange(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var node = o as BareNodeVisual;
            if (node != null)
            {
                bool newValue = (bool)e.NewValue;
                if (newValue)
                    node.onCollapsedChanged(newValue);
                if (node.OnSubtreeCollapse != null)
                    node.OnSubtreeCollapse(node, new SubtreeCollapseEventArgs(newValue));
                if (!newValue)
                    node.onCollapsedChanged(newValue);
            }
        }

        /// <summary>
        /// Zero unless a subclass overrides it.
        /// </summary>
        public virtual Size CollapsedSize
        {
            get
            {
                return new Size(0.0, 0.0);
            }
        }

        /// <summary>
        /// Empty by default; timeToCompleteSec is passed by ref so an override can change it for
        /// the caller.
        /// </summary>
        public virtual void prelayoutCollapseAnimate(System.Windows.Media.Animation.Storyboard collapseBoard, Duration mainAnimTime, double zoneDim, bool collapseAll, ref double timeToCompleteSec)
        {

        }

        /// <summary>
        /// Returns false unless a subclass overrides it.
        /// </summary>
        public virtual bool postlayoutCollapseAnimate(System.Windows.Media.Animation.Storyboard postCollapse)
        {
            return false;
        }

        public event EventHandler<SubtreeCollapseEventArgs> OnSubtreeCollapse;

        /// <summary>
        /// Empty hook called from OnCollapsedChange in the order described there.
        /// </summary>
        protected virtual void onCollapsedChanged(bool isCollapsed)
        {

        }

        #endregion ICollapsableNode
    }
}
