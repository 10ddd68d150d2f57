/*
 * A node drawn on a canvas as a rounded square joint, with an optional arrow glyph centred in it
 * and an optional title label placed above it. Its appearance comes from applyProperties, which
 * reads optional keys from the visual model and routes them through the property setters; each
 * setter stores its value and updates the joint, arrow or label at once. The arrow size and corner
 * radius scale with JointSize from fixed default ratios. Hovering over the joint swaps its border
 * to a highlight brush when highlighting and clicking are both enabled, and cleanUp detaches the
 * handlers the constructor attached.
 */
using CommonWPF;
using NodeLinkChart.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace NodeLinkChart.Visual
{
    /// <summary>
    /// Basic visual box, with text inside.
    /// </summary>
    public class IntermediateNodeVisual : BareNodeVisual
    {
        #region Fields

        protected Canvas _canvas = new Canvas();

	    protected Label _titleLabel;
		protected Rectangle _joint;
		private Shape _arrow;
        private Color _titleColor = Colors.White;
        private Color _arrowColor = Colors.White;
        private string title;
        private Color borderColor;
        private Brush borderBrush;
        private Color fill;
        /// <summary>
        /// Reference sizes: the arrow and corner radius are scaled by JointSize divided by 20, so a
        /// 20-pixel joint gets a 14-pixel arrow and a radius of 3.
        /// </summary>
        private double _defaultRectSize = 20;
        private double _defaultShapeSize = 14;
        private double _defaultRadiusSize = 3;
        private bool _inHilight;

        /// <summary>
        /// Starts as NaN, which never compares equal, so the constructor's first JointSize
        /// assignment always runs updateJointSize.
        /// </summary>
        double _jointSize = double.NaN;
        private double borderThickness;
        private bool showLabel;
        private bool showArrow;

        #endregion Fields

        #region Constructors
        public IntermediateNodeVisual(INodeLinkElement element, String parentNodeKey, INodeRenderProvider nodeRenderProvider)
            : base(element, parentNodeKey, nodeRenderProvider)
        {
            Content = _canvas;
            this.FontSize = 11;
            this.FontFamily = new FontFamily();

            _titleLabel = new Label();
            _titleLabel.Background = new SolidColorBrush(Color.FromArgb(100, 30, 30, 30));
            _titleLabel.BorderThickness = new Thickness(0);
            _titleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            _titleLabel.Foreground = new SolidColorBrush(TitleColor);
            // showLabel is still false at this point, so the label starts collapsed.
            _titleLabel.Visibility = this.showLabel ? Visibility.Visible : Visibility.Collapsed;

            // Bind the font settings of the label
            Binding binding = new Binding("FontFamily");
            binding.Source = this;
            _titleLabel.SetBinding(Control.FontFamilyProperty, binding);

            Binding binding1 = new Binding("Language");
            binding1.Source = this;
            _titleLabel.SetBinding(Label.LanguageProperty, binding1);

            Binding binding3 = new Binding("FontSize");
            binding3.Source = this;
            _titleLabel.SetBinding(Control.FontSizeProperty, binding3);

            _canvas.Children.Add(_titleLabel);
            _titleLabel.Content = null;

            _joint = new Rectangle();
            // These are set through the properties after the joint exists, because the setters
            // write brushes straight onto it. BorderColor also builds borderBrush, which
            // resetBorder later restores.
            this.Fill = Colors.DarkGray;
            this.BorderColor = Colors.Gray;
            _canvas.Children.Add(_joint);

            // The arrow must exist before JointSize is set, since updateJointSize resizes and
            // centres it.
            _arrow = createShape();
            _canvas.Children.Add(_arrow);



            Canvas.SetTop(_joint, 0);
            Canvas.SetLeft(_joint, 0);
            this.JointSize = _defaultRectSize;


            // A font size change resizes the label, so measure is re-run to place it again.
            // cleanUp removes this handler, because the descriptor keeps a reference to the node
            // while the handler is attached.
            DependencyPropertyDescriptor descr = DependencyPropertyDescriptor.FromProperty(Control.FontSizeProperty, typeof(IntermediateNodeVisual));

            if (descr != null)
                descr.AddValueChanged(this, invalidateMeasure_ValueChanged);

            _joint.MouseEnter += _joint_MouseEnter;
            _joint.MouseLeave += _joint_MouseLeave;

           // Don't allow the hilight
            AllowHilight = false;

        }

        /// <summary>
        /// Both hover handlers do nothing unless highlighting and clicking are both enabled.
        /// </summary>
        void _joint_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!AllowHilight || !Clickable)
                    return;
                 resetBorder();   

        }

        void _joint_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!AllowHilight || !Clickable)
                return;
            hilightBorder();
        }

        /// <summary>
        /// The _inHilight flag makes highlight and reset idempotent, so repeated enter or leave
        /// events do not reassign the stroke.
        /// </summary>
        private void hilightBorder()
        {
            if (_inHilight)
                return;
            _inHilight = true;
            _joint.Stroke = BaseNodeVisual.MouseOverColorBrush;
        }
        private void resetBorder()
        {
            if (!_inHilight)
                return;
            _inHilight = false;
            _joint.Stroke = borderBrush;
        }
        
        #endregion Constructors

        #region Properties

        public Color TitleColor
        {
            get { return _titleColor; }
            set
            {
                // Each colour setter builds a fresh brush only when the value actually changes.
                if (_titleColor != value)
                {
                    _titleColor = value;
                    if (_titleLabel != null)
                        _titleLabel.Foreground = new SolidColorBrush(_titleColor);

                }
            }
        }

        public Color ArrowColor
        {
            get { return _arrowColor; }
            set
            {
                if (_arrowColor != value)
                {
                    _arrowColor = value;

                    if(_arrow != null)
                       _arrow.Fill  =  new SolidColorBrush(_arrowColor);
                }
            }
        }


        /// <summary>
        /// Setting a title fills the label, which stays hidden unless ShowLabel is on.
        /// </summary>
        public String Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    _titleLabel.Content = title;
                }

            }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set 
            { 
                if(borderColor != value)
                { 
                    borderColor = value;
                    borderBrush = new SolidColorBrush(borderColor);
                    _joint.Stroke = borderBrush;

             
                }
                    
            }
        }

        public Color Fill
        {
            get { return fill; }
            set 
            {
                if (fill != value)
                {
                    fill = value;
                    _joint.Fill = new SolidColorBrush(fill);
                }
            }
        }

        /// <summary>
        /// A changed size re-runs updateJointSize, which subclasses extend to resize their own
        /// parts.
        /// </summary>
        public double JointSize
        {
            get { return _jointSize; }
            set
            {
                if (_jointSize != value)
                {
                    _jointSize = value;
                    updateJointSize();
                }
            }
        }

        public double BorderThickness 
        {
            get { return borderThickness; }
            set
            {
                // The thickness feeds into the arrow's centring offset, so the joint layout is
                // recomputed.
                if (borderThickness != value)
                {
                    borderThickness = value;
                    _joint.StrokeThickness = borderThickness;
                    updateJointSize();
                }
            }
        }

        public bool ShowLabel
        {
            get { return showLabel; }
            set
            {
                // Unlike the other setters, there is no change check here; the visibility is
                // reapplied every time.
                showLabel = value;
                if (showLabel)
                    _titleLabel.Visibility = Visibility.Visible;
                else
                    _titleLabel.Visibility = Visibility.Collapsed;
            }
        }
        public bool ShowArrow
        {
            get { return showArrow; }
            set
            {
                showArrow = value;
                if (showArrow)
                    _arrow.Visibility = Visibility.Visible;
                else
                    _arrow.Visibility = Visibility.Collapsed;
            }
        }


        #endregion Properties

        #region Methods

        /// <summary>
        /// Detaches what the constructor attached: the font size watcher and the joint's hover
        /// handlers.
        /// </summary>
        public override void cleanUp()
        {
            DependencyPropertyDescriptor descr = DependencyPropertyDescriptor.FromProperty(Control.FontSizeProperty, typeof(IntermediateNodeVisual));

            if (descr != null)
                descr.RemoveValueChanged(this, invalidateMeasure_ValueChanged);

            _joint.MouseLeave -= _joint_MouseLeave;
            _joint.MouseEnter -= _joint_MouseEnter;
        }
        
        private void invalidateMeasure_ValueChanged(object sender, EventArgs args)
        {
            InvalidateMeasure();
        }


        /// <summary>
        /// Example: a JointSize of 40 with a border of 2 gives a corner radius of 3 * 40 / 20 = 6,
        /// an arrow of 40 * 14 / 20 = 28, and an arrow offset of (40 - 28 - 4) / 2 = 4 on both
        /// axes.
        /// </summary>
        virtual protected void updateJointSize()
        {
            _joint.Height = this.JointSize;
            _joint.Width = this.JointSize;
            _joint.RadiusX = _defaultRadiusSize * (this.JointSize / _defaultRectSize);
            _joint.RadiusY = _joint.RadiusX;

            double arrowSize = this.JointSize * (_defaultShapeSize / _defaultRectSize);
            _arrow.Width = arrowSize;
            _arrow.Height = _arrow.Width;
            Canvas.SetTop(_arrow, ((this.JointSize - arrowSize - 2 * BorderThickness) / 2));
            Canvas.SetLeft(_arrow, ((this.JointSize - arrowSize - 2 * BorderThickness) / 2));
        }

        /// <summary>
        /// Right-pointing arrow spanning -3 to 3 on both axes; uniform stretch scales it into its
        /// width and height. The fixed 14-pixel size is replaced by updateJointSize once JointSize
        /// is set, and the arrow starts collapsed because showArrow is false during construction.
        /// </summary>
        private Shape createShape()
        {
            // Adjust the shape
            PointCollection polygonPoints = new PointCollection();
            polygonPoints.Add(new Point(3, 0));
            polygonPoints.Add(new Point(0, 3));
            polygonPoints.Add(new Point(0, 1));
            polygonPoints.Add(new Point(-3, 1));
            polygonPoints.Add(new Point(-3, -1));
            polygonPoints.Add(new Point(0, -1));
            polygonPoints.Add(new Point(0, -3));

            return new Polygon()
            {
                Points = polygonPoints,
                Fill = new SolidColorBrush(System.Windows.Media.Colors.White),
                Stretch = System.Windows.Media.Stretch.Uniform,
                Stroke = Brushes.Transparent,
                StrokeThickness = 2.0,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                Margin = new Thickness(2.0),
                Height = 14,
                Width = 14,
                Visibility = this.showArrow ?  Visibility.Visible : Visibility.Collapsed,
                
            };
            
        }

        override protected void OnTooltipOpened(object sender, RoutedEventArgs e)
        {
            base.OnTooltipOpened(sender,e);
            // Only a tooltip whose content is still a plain string is rewrapped. After the first
            // opening the content is the panel, so later openings leave it alone.
            if (_tooltip.Content is String && this.Legends != null)
            {
           
                TextBlock tb = new TextBlock();
                tb.Text = _tooltip.Content as String;

                Legends.HorizontalAlignment = HorizontalAlignment.Left;
                Legends.Orientation = Orientation.Vertical;

                StackPanel panel = new StackPanel();
                panel.Children.Add(tb);
                panel.Children.Add(Legends);
                    
                _tooltip.Content = panel;
            }
        }
        #endregion Methods

        /// <summary>
        /// Returns only the joint's desired size; the label is not included.
        /// </summary>
        public override System.Windows.Size getNodeSize()
        {
            return _joint.DesiredSize;
        }

        /// <summary>
        /// The stored colours are never overwritten, so calling this with null restores the
        /// original appearance after a colour-managed pass.
        /// </summary>
        override public void updateColors(CommonWPF.ColorManager colorManager)
        {
            if (colorManager != null)
            {
                _titleLabel.Foreground = new SolidColorBrush(colorManager.GetMidForegroundColor(TitleColor));
                _arrow.Fill = new SolidColorBrush(colorManager.GetForegroundColor(ArrowColor));
                _joint.Stroke = new SolidColorBrush(colorManager.GetMidForegroundColor(borderColor));
                _joint.Fill = new SolidColorBrush(colorManager.GetMidForegroundColor(fill));
            }
            else
            {
                _titleLabel.Foreground = new SolidColorBrush(TitleColor);
                _arrow.Fill = new SolidColorBrush(ArrowColor);
                _joint.Stroke = borderBrush;
                _joint.Fill = new SolidColorBrush(fill);
            }
        }


        override public Boolean IsSimple
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Every key is optional, and an absent key leaves the current value. Values are cast
        /// directly, so bordercolor and background must be Color, borderthickness and nodesize must
        /// be double, and showarrow must be a boolean. showlabel instead goes through its text form
        /// and is parsed as a boolean.
        /// </summary>
        override public void applyProperties(NodeLinkChart.Model.BaseVisualModel model)
        {
            base.applyProperties(model);
            object val;
            if (model.getPropertyValue("bordercolor", out val))
                this.BorderColor = (Color)val;
            if (model.getPropertyValue("borderthickness", out val))
                this.BorderThickness = (double)val;
            // The label text passes through the main model's ReplaceText, with this node's element
            // and lookup table, before it becomes the title.
            if (model.getPropertyValue("nodelabel", out val))
                this.Title = model.Model.MainModel.ReplaceText(val.ToString(), getElement(), LookupTable, true, null);
            if (model.getPropertyValue("nodesize", out val))
                this.JointSize = (double)val;
            if (model.getPropertyValue("showlabel", out val))
                this.ShowLabel = Boolean.Parse(val.ToString());
            if (model.getPropertyValue("background", out val))
                this.Fill = (Color)val;
            if (model.getPropertyValue("showarrow", out val))
                this.ShowArrow = (Boolean)val;
            Color col;
            if (model.getPropertyValue("titletextcolor", out col))
                this.TitleColor = col;
            Boolean b;
            if (model.getPropertyValue("nodeclickable", out b))
                this.Clickable = b;
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            System.Windows.Size retVal = base.MeasureOverride(constraint);

            // The label sits above the joint with a gap of a tenth of its height and is centred on
            // the joint's width. Example: a 40 by 15 label over a 20-pixel joint goes to top -16.5
            // and left -10.
            Canvas.SetTop(_titleLabel, -_titleLabel.DesiredSize.Height - _titleLabel.DesiredSize.Height / 10);
            Canvas.SetLeft(_titleLabel, (_joint.Width - _titleLabel.DesiredSize.Width) / 2 );

            return retVal;
        }


        /// <summary>
        /// The joint gets a glow in the active alert colour, or no effect when there is no alert
        /// colour.
        /// </summary>
        protected override void updateAlertVisuals()
        {
            if(_joint != null)
            {
                if(this.ActiveAlertColor == null)
                    _joint.Effect = null;
                else 
                     _joint.Effect = createGlow(ActiveAlertColor ?? Colors.White, 15, 2.0, this);
            }
        }
    }
}
