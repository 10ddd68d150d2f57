/*
 * Adds a title label and text colours to a bare node visual. The constructor builds the label
 * through the virtual createTitleLabel, which binds the label's font to the node and forwards its
 * link clicks. setTitle passes text through convertTitle before comparing and displaying it.
 * getTextColor answers per-change text colours from the visual model's properties. cleanUp removes
 * the label's handler and bindings before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Data;


namespace NodeLinkChart.Visual
{
	/// <summary>
	/// A Node with a title
	/// </summary>
	public class TitledBareNodeVisual:BareNodeVisual,ITextColorProvider
	{
		public override bool IsSimple
		{
			get
			{
				return true;
			}
		}
		private ParsingRichTextBlock _titleLabel;
		public TitledBareNodeVisual( Model.INodeLinkElement element, string parentNodeKey, INodeRenderProvider nodeRenderProvider):base(element, parentNodeKey, nodeRenderProvider)
		{
			_titleLabel = createTitleLabel();
		}




        /// <summary>
        /// color to use for displaying text
        /// </summary>
        /// <param name="changeType"></param>
        /// <returns></returns>
        public Color getTextColor(Common.utilities.TextFormat.Changes changeType)
        {
            // Falls back to white when there is no visual model or the matching property is
            // missing, and uses black for any change type without a case. For example, Positive
            // with no positivetextcolor returns white.
            Color tc = Colors.White;
            if (VModel == null)
            {
                return tc;
            }
            else
            {
                object val;
                switch (changeType)
                {
                    case Common.utilities.TextFormat.Changes.Negative:
                        if (VModel.getPropertyValue("negativetextcolor", out val))
                        {
                            tc=(Color)val;
                        }
                        break;

                    case Common.utilities.TextFormat.Changes.Positive:
                        if (VModel.getPropertyValue("positivetextcolor", out val))
                        {
                            tc = (Color)val;
                        }
                        break;

                    case Common.utilities.TextFormat.Changes.Unchanged:
                        if (VModel.getPropertyValue("unchangedtextcolor", out val))
                        {
                            tc = (Color)val;
                        }
                        break;

                    case Common.utilities.TextFormat.Changes.NoVal:
                        if (VModel.getPropertyValue("novaltextcolor", out val))
                        {
                            tc = (Color)val;
                        }
                        break;

                    default:
                        tc = Colors.Black;
                        break;
                }
            }
            return tc;
        }





		/// <summary>
		/// Raised with this node as sender whenever a link in one of its labels is clicked.
		/// </summary>
		public event EventHandler<LinkClickedEventArgs> LinkClicked;


        /// <summary>
        /// Hook applied by setTitle before the comparison; by default it returns the text
        /// unchanged.
        /// </summary>
        protected virtual string convertTitle(string titleStr)
        {
            return titleStr;
        }
		protected ParsingRichTextBlock titleLabel
		{
			get
			{
				return _titleLabel;
			}
		}
		/// <summary>
		/// Read-only view of the title label's visibility.
		/// </summary>
		public Visibility TitleLabelVisibility
		{
			get
			{
				return titleLabel.Visibility;
			}
		}

        private Color _titleColor = Colors.White;
        public Color TitleColor
        {
			get
            {
                return _titleColor;
            }
            set
            {
                // A new brush is built only when the colour changes, and only if the label exists.
                if (_titleColor != value)
                {
                    _titleColor = value;
                    if (titleLabel != null)
                    {
                        titleLabel.Foreground = new SolidColorBrush(_titleColor);
                    }
                }
            }
        }

        private string title;
        public string Title
        {
            get
            {
                return title;
            }
        }

        public void setTitle(string value, List<Common.utilities.TextFormat> formatting)
		{
            // The comparison uses the converted text, so repeating the same title returns early
            // even if the formatting differs.
            string cvtd = convertTitle(value);
            if (title != cvtd)
            {
                title = cvtd;
                if (titleLabel != null)
                {
                    if (getElement() == null)
                    {
                        titleLabel.setText(title, formatting, null);
                    }
                    else
                    {
                        titleLabel.setText(title, formatting, getElement().getKey());
                    }
                }
            }
		}


        /// <summary>
        /// Creates the titleLabel
        /// </summary>
        /// <returns>The new titleLabel</returns>
        protected virtual ParsingRichTextBlock createTitleLabel()
        {
			// The label follows the node's FontFamily, Language and FontSize through bindings, and
			// starts with the current title colour.
			ParsingRichTextBlock uiHUD = new ParsingRichTextBlock(this, NodeRenderProvider.ImageProvider);
			Binding titleFontFamilyBinding = new Binding("FontFamily");
			titleFontFamilyBinding.Source = this;
			Binding titleFontLanguageBinding = new Binding("Language");
			titleFontLanguageBinding.Source = this;
			Binding titleFontSizeBinding = new Binding("FontSize");
			titleFontSizeBinding.Source = this;
			uiHUD.Foreground = new SolidColorBrush(_titleColor);
			uiHUD.SetBinding(Control.FontFamilyProperty, titleFontFamilyBinding);
			uiHUD.SetBinding(Control.LanguageProperty, titleFontLanguageBinding);
			uiHUD.SetBinding(Control.FontSizeProperty, titleFontSizeBinding);
			uiHUD.LinkClicked += new EventHandler<LinkClickedEventArgs>(s_LinkClicked);
            return uiHUD;
        }



        /// <summary>
        /// Updates the visual with respect to any changes to the given ColorManager
        /// </summary>
        /// <param name="colorManager">colorManager with updates</param>
        public override void updateColors(CommonWPF.ColorManager colorManager)
        {
            // With a colour manager, the title colour is mapped through GetForegroundColor; with
            // null, the raw TitleColor is restored.
            if (colorManager != null)
            {
                if (_titleLabel != null)
                {
                    _titleLabel.Foreground = new SolidColorBrush(colorManager.GetForegroundColor(TitleColor));
                }
            }
            else
            {
                if (_titleLabel != null)
                {
                    _titleLabel.Foreground = new SolidColorBrush(TitleColor);
                }
            }
        }


        /// <summary>
        /// Subscribers receive the node rather than the label as sender, with the original event
        /// arguments.
        /// </summary>
        protected void s_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            if (LinkClicked != null)
            {
                LinkClicked(this, e);
            }
        }

        public override void cleanUp()
        {
            // Detaching the handler and clearing the bindings stops the label from raising events
            // into this node or tracking its properties after cleanup.
            if (_titleLabel != null)
            {
                _titleLabel.LinkClicked -= s_LinkClicked;
                BindingOperations.ClearAllBindings(_titleLabel);
            }
            base.cleanUp();
        }


    }
}
