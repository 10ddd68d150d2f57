/*
 * Builds a node visual as a rounded border around a grid, adding a subtitle label to the inherited
 * title label, border colour and thickness control, a hover highlight for clickable nodes, an
 * alert glow and colour-manager theming. The constructor creates the border, subtitle label and
 * grid, then calls the virtual initializeVisual, which puts the grid inside the border; subclasses
 * then fill the grid. The borderBrush field holds the resting border brush. resetBorder,
 * updateColors and onBackgroundColorChanged all read or replace it, while _inHilight records
 * whether the highlight brush is showing. applyProperties pushes model values through the public
 * setters, and cleanUp detaches the handlers and bindings added here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Data;

using System.Windows.Input;

namespace NodeLinkChart.Visual
{
	/// <summary>
	/// base Visual for all types of standard node links
	/// </summary>
	public class BaseNodeVisual:TitledBareNodeVisual
	{
		public static Brush MouseOverColorBrush = Brushes.PaleGoldenrod;
		/// <summary>
		/// Registered without metadata, so its default is 0 until the constructor sets 11. The
		/// subtitle label binds its FontSize to this property.
		/// </summary>
		public static readonly DependencyProperty SubTitleFontSizeProperty = DependencyProperty.Register("SubTitleFontSize", typeof(double), typeof(BaseNodeVisual) );







		private Border _border;
		private Grid _grid;
		/// <summary>
		/// Holds the border's child while setContentsVisible has hidden it, and is null while the
		/// contents are shown.
		/// </summary>
		private UIElement _hiddenContents;
		


        protected System.Windows.Controls.Border border
		{
			get
			{
				return _border;
			}
		}
		protected System.Windows.Controls.Grid grid
		{
			get
			{
				return _grid;
			}
		}
		private ParsingRichTextBlock _subtitleLabel;
        protected ParsingRichTextBlock subtitleLabel
		{
			get
			{
				return _subtitleLabel;
			}
		}

        private Color _subtitleColor = Colors.White;
        private string subtitle;
        public Color SubtitleColor
        {
            get
            {
                return _subtitleColor;
            }
            set
            {
				// A new brush is built only when the colour really changes. The label check covers
				// a createSubtitleLabel override that returns null.
				if(_subtitleColor!=value)
				{
					_subtitleColor = value;
					if(_subtitleLabel!=null)
					{
						_subtitleLabel.Foreground = new SolidColorBrush(_subtitleColor);
					}
				}
            }
        }
        public string Subtitle
        {
            get
            {
                return subtitle;
            }
        }

        /// <summary>
        /// sets the subtitle text
        /// </summary>
        /// <param name="value">subtitle text</param>
        /// <param name="formatting">text formatting</param>
        public void setSubtitle(string value, List<Common.utilities.TextFormat> formatting)
        {
            // Unchanged text returns early, so a call that changes only the formatting has no
            // effect. The label gets the element's key, or null when the visual has no element.
            if (subtitle != value)
            {
                subtitle = value;
                if (subtitleLabel != null)
                {
                    if (getElement() == null)
                    {
                        subtitleLabel.setText(subtitle, formatting, null);
                    }
                    else
                    {
                        subtitleLabel.setText(subtitle, formatting, getElement().getKey());
                    }
                }
            }
        }




        private Color borderColor;
        public Color BorderColor
        {
			get
            {
                return borderColor;
            }
            set
            {
                // With UseDynamicBorderColor only the field is stored, because the brush is
                // derived from the background in onBackgroundColorChanged. Otherwise borderBrush
                // is replaced as well, so resetBorder restores the new colour after a hover.
                if (borderColor != value)
                {
                    borderColor = value;
                    if (border != null && !UseDynamicBorderColor)
                    {
                        borderBrush = new SolidColorBrush(borderColor);
                        border.BorderBrush = borderBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Brush shown on the border while the pointer is over a clickable node. It starts as
        /// PaleGoldenrod and applyProperties can replace it.
        /// </summary>
        protected Brush ClickableHighlightColor { get; private set; }

        private Thickness borderThickness;
        public Thickness BorderThickness
        {
            get
            {
                return borderThickness;
            }
            set
            {
				// Unlike BorderColor, this writes to the border without a null check, so it
				// requires createBorder to have returned a border.
				if(borderThickness!=value)
				{
					borderThickness = value;
					border.BorderThickness = borderThickness;
				}
            }
        }


        public bool TooltipEnabled
        {
			get
			{
				// Wraps the ToolTipService.IsEnabled attached property on this node.
				return (bool)this.GetValue(ToolTipService.IsEnabledProperty);
			}
			set
			{
				this.SetValue(ToolTipService.IsEnabledProperty, value);
			}
		}


        public double SubTitleFontSize
        {
			get
			{
				return (double)this.GetValue(SubTitleFontSizeProperty);
			}
			// Only the constructor assigns it, to 11.
			private set
			{
				this.SetValue(SubTitleFontSizeProperty, (double)value);
			}
		}



        /// <summary>
        /// Resting border brush, restored by resetBorder and by updateColors when no colour manager
        /// is given; it starts as the created border's brush and is replaced when BorderColor changes
        /// or a dynamic colour is computed.
        /// </summary>
        private Brush borderBrush;

		#region Constructor
		/// <summary>
		/// new node visual created
		/// </summary>
		/// <param name="element">element with which this node is associated</param>
		/// <param name="parentNodeKey">key of parent node element</param>
		/// <param name="nodeRenderProvider">provider to retrieve images and colors for this node</param>
		public BaseNodeVisual( Model.INodeLinkElement element, string parentNodeKey, INodeRenderProvider nodeRenderProvider):base(element, parentNodeKey, nodeRenderProvider)
		{
			// The title label, created in the base constructor, follows FontSize through its
			// binding. The subtitle label created below follows SubTitleFontSize.
			FontSize=14;
			SubTitleFontSize=11;
			// The order matters: initializeVisual needs both _border and _grid. These virtual
			// calls run subclass overrides before the subclass constructor bodies have run.
			_border = createBorder();
			_subtitleLabel = createSubtitleLabel();
			_grid = createGrid();
			this.Background = new SolidColorBrush(Colors.Transparent);
			initializeVisual();
			if(_border!=null)
			{
				_border.MouseEnter+=border_mouseEnter;
				_border.MouseLeave+=border_mouseLeave;
				// borderBrush may already be set if an initializeVisual override changed
				// BorderColor or the background. Otherwise the created border's own brush becomes
				// the resting brush.
				if(borderBrush==null)
				{
					borderBrush = _border.BorderBrush;
				}
			}
			this.ClickableHighlightColor = Brushes.PaleGoldenrod;
		}

		/// <summary>
		/// Set while the highlight brush is showing. Entering or leaving twice then does nothing,
		/// and leaving never overwrites a border brush that was set some other way.
		/// </summary>
		private bool _inHilight;
        private void border_mouseLeave(object sender, MouseEventArgs e)
        {
            // Hover effects apply only when highlighting is allowed and the node is clickable.
            if (!AllowHilight || !Clickable)
                return;
            resetBorder();

        }
        private void border_mouseEnter(object sender, MouseEventArgs e)
        {
            if (!AllowHilight || !Clickable)
                return;
            hilightBorder();
        }







        /// <summary>
        /// Restores the resting brush only if the highlight is on. It is protected so subclasses
        /// can clear the highlight themselves.
        /// </summary>
        protected void resetBorder()
        {
            if (!_inHilight)
            {
                return;
            }
            _inHilight = false;
            border.BorderBrush = borderBrush;
        }

        private void hilightBorder()
        {
            if (_inHilight)
            {
                return;
            }
            _inHilight = true;
            border.BorderBrush = this.ClickableHighlightColor;
        }


        /// <summary>
        /// intialize visual after creation
        /// </summary>
        protected virtual void initializeVisual()
        {
			// The border becomes the control's whole content, and its child is the grid that
			// subclasses fill.
			Content = border;



			//won't always have a title/subtitle ...
			_grid.Width = double.NaN;
			_grid.Height = double.NaN;
			//add graphics... fully stretched
			border.Child = _grid;
		}

        protected virtual Grid createGrid()
        {
            return new Grid();
        }


		/// <summary>
		/// on fontSize change, we don't want the node to resize, so we set the width to NaN
		/// therefore, node will resize to content
		/// </summary>
		/// <param name="sender">node</param>
		protected void onFontSizeChange(Object sender)
		{
			// NaN width and height mean automatic size in WPF, so the node sizes to its content.
			this.Width=double.NaN;
			this.Height=double.NaN;
		}



		/// <summary>
		/// creates the subtitle label
		/// </summary>
		/// <returns>the new subtitle label</returns>
		protected virtual ParsingRichTextBlock createSubtitleLabel()
		{
			// The label takes the node's FontFamily and Language, and takes its size from
			// SubTitleFontSize. Its link clicks go through s_LinkClicked and are raised again as
			// this node's LinkClicked event.
			ParsingRichTextBlock uiHUD = new ParsingRichTextBlock(this, NodeRenderProvider.ImageProvider);
			Binding titleFontFamilyBinding = new Binding("FontFamily");
			titleFontFamilyBinding.Source = this;
			Binding titleFontLanguageBinding = new Binding("Language");
			titleFontLanguageBinding.Source = this;
			Binding titleFontSizeBinding = new Binding("SubTitleFontSize");
			titleFontSizeBinding.Source = this;
			uiHUD.Foreground = new SolidColorBrush(_subtitleColor);
			uiHUD.SetBinding(Control.FontFamilyProperty, titleFontFamilyBinding);
			uiHUD.SetBinding(Control.LanguageProperty, titleFontLanguageBinding);
			uiHUD.SetBinding(Control.FontSizeProperty, titleFontSizeBinding);
			uiHUD.LinkClicked += new EventHandler<LinkClickedEventArgs>(s_LinkClicked);
			return uiHUD;
		}
        #endregion

        /// <summary>
        /// used to make visual invisible, handling removal and re-insertion to visual tree
        /// </summary>
        /// <param name="vis"></param>
        public void setContentsVisible(bool vis)
        {
			// Hiding detaches the border's child and keeps it in _hiddenContents, and showing puts
			// it back. For example, hiding sets _hiddenContents to the grid and border.Child to
			// null; a second hide returns at the guard below because the border has no child;
			// showing then restores the grid and clears _hiddenContents.
			if(_grid==null)
			{
				return;
			}
			if((_hiddenContents==null && vis!=false) || (border.Child == null && vis == false))
			{
				return;
			}

            if (vis == false)
            {
				_hiddenContents = border.Child;
            }
            border.Child = vis ? _hiddenContents : null;

            if (vis == true)
            {
                _hiddenContents = null;
            }

        }


        /// <summary>
        /// creates our border 
        /// </summary>
        /// <returns>border</returns>
        protected virtual Border createBorder()
        {
            // Define our border used in the control
            return new Border()
            {
                BorderThickness = new Thickness(2.0),
                BorderBrush = new SolidColorBrush(Colors.PaleGreen),
                CornerRadius = new CornerRadius(6.0),
                Background = new SolidColorBrush(Colors.DarkGreen),

            };
        }

       /// <summary>
        /// Updates the visual with respect to any changes to the given ColorManager
        /// </summary>
        /// <param name="colorManager">colorManager with updates</param>
        public override void updateColors(CommonWPF.ColorManager colorManager)
        {
            // With a colour manager, the subtitle and the static border colour are mapped through
            // it, and a dynamic border is left as it is. With null, the raw SubtitleColor and the
            // resting borderBrush come back. The subtitle label is refreshed in both cases.
            base.updateColors(colorManager); // updates _titleLabel if necessary
            if(colorManager!=null)
            {
                if(_subtitleLabel!=null)
                {
                    _subtitleLabel.Foreground = new SolidColorBrush(colorManager.GetForegroundColor(SubtitleColor));
                }
                if(_border!=null)
                {
                    if(!UseDynamicBorderColor)
                    {
	                    // Uses the mid-foreground mapping of borderColor rather than the
	                    // foreground mapping used for text.
	                    _border.BorderBrush = new SolidColorBrush(colorManager.GetMidForegroundColor(borderColor));
                    }
                }
             }
             else
             {
                if(_subtitleLabel!=null)
                {
                    _subtitleLabel.Foreground = new SolidColorBrush(SubtitleColor);
                }
                if(_border!=null)
                {
	                _border.BorderBrush = borderBrush;
                }
            }
			if(_subtitleLabel!=null)
			{
				_subtitleLabel.updateColors(colorManager);
			}
        }

        protected override void onBackgroundColorChanged()
        {
			base.onBackgroundColorChanged();
            if (border == null)
            {
                return;
            }
            // The border shows the node background. With UseDynamicBorderColor the border colour
            // is derived from that background and also becomes the resting brush.
            border.Background = BackgroundColorBrush;
            if (UseDynamicBorderColor)
            {
                borderBrush = new SolidColorBrush(BareNodeVisual.findDynamicColor(BackgroundColor));
                border.BorderBrush = borderBrush;
            }
            else
            {
                border.BorderBrush = new SolidColorBrush(BorderColor);
            }
        }
              

		#region IElement3DVisual members


		public override bool IsSimple
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// apply new properties from model
		/// </summary>
		/// <param name="model">node model</param>
		public override void applyProperties(Model.BaseVisualModel model)
		{
			// Each property is applied only when the model supplies it, so anything missing keeps
			// its current value.
			base.applyProperties(model);

            object val;

            // border color
            if (model.getPropertyValue("bordercolor", out val))
            {
                // The bordercolor value is ignored while the border colour comes from the
                // background.
                if (!UseDynamicBorderColor)
                {
					BorderColor = (Color)val;
				}
			}

            // border ramp color
            model.getPropertyValue("borderramp", out val);
            model.getPropertyValue("borderrampvalue", out val);


            // border thickness
            if(model.getPropertyValue("borderthickness", out val))
            {
	            // The model value is a single double, applied to all four sides.
	            BorderThickness = new Thickness((double)val);
            }


            // node subtitle
            if (model.getPropertyValue("nodesubtitle", out val))
            {
                List<Common.utilities.TextFormat> stf = new List<Common.utilities.TextFormat>();
                // ReplaceText is given the element and LookupTable and fills stf, which is handed
                // to setSubtitle as the formatting for the returned text.
                string subt = model.Model.MainModel.ReplaceText(val.ToString(), getElement(), LookupTable, true, stf);
                setSubtitle(subt, stf);
			}

            // node title
            if (model.getPropertyValue("nodetitle", out val))
            {
                List<Common.utilities.TextFormat> stf = new List<Common.utilities.TextFormat>();
                string ttl = model.Model.MainModel.ReplaceText(val.ToString(), getElement(), LookupTable, true, stf);
                setTitle(ttl, stf);
            }

            // title text color
            Color color;
            if (model.getPropertyValue<Color>("titletextcolor", out color))
            {
                TitleColor = color;
            }
            // subtitle text color
            if (model.getPropertyValue<Color>("subtitletextcolor", out color))
            {
                SubtitleColor = color;
            }

            bool clk;
            if (model.getPropertyValue<bool>("nodeclickable", out clk))
            {
                this.Clickable = clk;
            }


            if (model.getPropertyValue<Color>("clickablehighlightcolor", out color ))
            {
				// A border already highlighted keeps the old brush; the new one shows on the next
				// hover.
				ClickableHighlightColor = new SolidColorBrush(color);
            }
		}
		#endregion

		/// <summary>
		/// Bindings and the link handler are removed from the subtitle label before the base
		/// cleanup runs. The border's mouse handlers are removed afterwards.
		/// </summary>
		public override void cleanUp()
		{
			if(_subtitleLabel!=null)
			{
				BindingOperations.ClearAllBindings(_subtitleLabel);
                _subtitleLabel.LinkClicked -= this.s_LinkClicked;
            }
			base.cleanUp();
			if(_border!=null)
			{
				_border.MouseEnter-=border_mouseEnter;
				_border.MouseLeave-=border_mouseLeave;
			}
        }

        protected override void onClickableChanged(bool newValue)
        {
            if (_border != null)
            {
                // A hand cursor on the border and title marks a clickable node.
                this._border.Cursor = newValue ? Cursors.Hand : Cursors.Arrow;
            }
            if (titleLabel != null)
            {
                this.titleLabel.Cursor = newValue? Cursors.Hand : Cursors.Arrow;
            }
        }


        protected override void updateAlertVisuals()
        {
            if(_border==null)
            {
                return;
            }
            // A null alert colour removes the glow; any other colour gives the border a glow
            // effect in that colour.
            if(this.ActiveAlertColor == null)
            {
                _border.Effect = null;
            }
            else
            {
                _border.Effect = BareNodeVisual.createGlow(this.ActiveAlertColor ?? Colors.White, 15, 4, this);
            }
        }



	}
}
