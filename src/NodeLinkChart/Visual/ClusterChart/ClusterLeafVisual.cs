/*
 * Draws one sized tile of a cluster chart as a rounded border. The border's only content is a
 * Viewbox, which scales the title text to whatever size the tile takes. applyProperties reads the
 * short title, a cap on the size factor and the name of a column holding a normalized size. It
 * then calls updateSize, which turns that value into Width and Height and decides whether the
 * border and title show. The title is a LeafTextBlock, which limits its box by text length and
 * aspect, and alert colors appear as a glow on the border.
 */
using System;
using System.Collections.Generic;
using NodeLinkChart.Model;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common.utilities;
using System.Windows.Media.Effects;

namespace NodeLinkChart.Visual.ClusterChart
{
   /// <summary>
   /// Leaf like what you see on a tree map.
   /// 
   /// The size of the leaf is driven by properties
   /// </summary>
   public class ClusterLeafVisual:BaseNodeVisual
   {
      /// <summary>
      /// Base tile size before scaling in updateSize; MaxSizeWide replaces it when WideAspectRatio
      /// is set.
      /// </summary>
      public static System.Windows.Size MaxSize = new Size(30, 20);

      public static System.Windows.Size MaxSizeWide = new Size(45, 20);
      public string ShortTitle { get; set; }
      public string SizeValueColumn { get; private set; }
      bool _wideAspectRatio = false;

      private Viewbox _viewBox;

      public double NormalizedSize { get; private set; }
      public double SizeFactor { get; set; }
      public double MaxSizeFactor { get; set; }
      /// <summary>
      /// Chooses the base size in updateSize and the text limits in LeafTextBlock; the setter
      /// forwards the value to the title, so the cast relies on createTitleLabel returning a
      /// LeafTextBlock.
      /// </summary>
      public bool WideAspectRatio 
      {
         get { return _wideAspectRatio; }
         set 
         {
            _wideAspectRatio = value;
            (titleLabel as LeafTextBlock).WideAspectRatio = value;
         }
      }

      public ClusterLeafVisual(INodeLinkElement element, string parentNodeKey, INodeRenderProvider nodeRenderProvider)
         : base(element, parentNodeKey, nodeRenderProvider)
      {
         NormalizedSize = 1;
         WideAspectRatio = false;
         SizeFactor = 1;
         MaxSizeFactor = 1.75;

         Width = MaxSize.Width;
         Height = MaxSize.Height;

         // The Viewbox scales the title to the tile, so the text grows and shrinks with the tile's
         // size.
         _viewBox = new Viewbox();
         _viewBox.VerticalAlignment = VerticalAlignment.Stretch;
         _viewBox.Height = double.NaN;

         _viewBox.Child = titleLabel;

         titleLabel.Margin = new Thickness(0);
         _viewBox.Margin = new Thickness(0);

         border.Child = _viewBox;

       
         FontSize = 12;

         AllowHilight = true;
         Clickable = true;
      }

      /// <summary>
      /// A leaf has only a title, so no subtitle label is created.
      /// </summary>
      protected override ParsingRichTextBlock createSubtitleLabel()
      {
         return null;
      }

      protected override Border createBorder()
      {
         var b = base.createBorder();
         b.BorderThickness = new Thickness(1);

         b.CornerRadius = new CornerRadius(3);
         b.Tag = typeof(ClusterLeafVisual);
         return b;
      }

      /// <summary>
      /// No grid is built; initializeVisual makes the border the whole content.
      /// </summary>
      protected override Grid createGrid()
      {
         return null;
      }

      protected override void initializeVisual()
      {
        
         this.Content = border;
      }

      public override void applyProperties(BaseVisualModel model)
      {
         base.applyProperties(model);

         INodeLinkElement nle = this.getElement();
         string val;
         if (model.getPropertyValue<string>("nodeshorttitle", out val))
         {
            ShortTitle = val;
         }

         // Read before the size value, so that updateSize caps the tile with it.
         double maxLeafsizeFactor = 1;
         // A zero factor is ignored and a negative one is taken as its magnitude, e.g. -2 becomes
         // a cap of 2.
         if (model.getPropertyValue<double>("maxleafsizefactor", out maxLeafsizeFactor))
         {
            if (maxLeafsizeFactor != 0)
               MaxSizeFactor = Math.Abs(maxLeafsizeFactor);
         }

         double normalizedSize;
         // nodesizevalue names a lookup column; the tile is resized only when that column exists
         // for this element, otherwise its size stays as it was.
         if (model.getPropertyValue<string>("nodesizevalue", out val))
         {
            SizeValueColumn = val;

            if (LookupTableProvider.ColumnExists(nle, SizeValueColumn))
            {
               normalizedSize = 0;
               LookupTableProvider.GetDataValue<double>(nle, SizeValueColumn, ref normalizedSize);
               NormalizedSize = normalizedSize;
               updateSize();
            }
         }

      }

      public void updateSize()
      {
         if (WideAspectRatio)
         {
            Height = MaxSizeWide.Height;
            Width = MaxSizeWide.Width;
         }
         else
         {
            Height = MaxSize.Height;
            Width = MaxSize.Width;
         }

         // Values outside 0..1, NaN or infinity fall back to full size.
         if (Double.IsInfinity(NormalizedSize) || double.IsNaN(NormalizedSize) || NormalizedSize < 0 || NormalizedSize > 1)
         {
            NormalizedSize = 1;
         }

         // Example: not wide, NormalizedSize 0.5, SizeFactor 2, MaxSizeFactor 1.75 gives a factor
         // of 0.5 × 1.75 = 0.875, so the tile becomes 26.25 wide and 8.75 high.
         this.Height = this.Height * NormalizedSize * Math.Min(SizeFactor, MaxSizeFactor);
         this.Width = this.Width * NormalizedSize * Math.Min(SizeFactor, MaxSizeFactor);

         // The border is dropped on tiles 6 or less high; this is decided before the minimum
         // below, so a tile clamped up to 6 is drawn without a border.
         if (this.Height <= 6)
         {
            if(border.BorderThickness.Bottom != 0)
               border.BorderThickness = new Thickness(0);
         }
         else if (this.Height > 6)
         {
            if (border.BorderThickness.Bottom == 0)
               border.BorderThickness = new Thickness(1);
         }

         // Tiles never go below 6 by 6, so even a zero size stays visible.
         if (this.Height < 6)
            this.Height = 6;

         if (this.Width < 6)
            this.Width = 6;

         // The title shows only on tiles taller than 10, so in the 8.75 example it is hidden;
         // Visibility is only written when it has to change.
         if (this.Height <= 10 && titleLabel.Visibility == Visibility.Visible)
            titleLabel.Visibility = Visibility.Hidden;
         else if (this.Height > 10 && titleLabel.Visibility != Visibility.Visible)
            titleLabel.Visibility = Visibility.Visible;

         Measure(new Size(Width, Height));
      }

      protected override ParsingRichTextBlock createTitleLabel()
      {
         // This visual supplies the title's colors, and FontFamily, Language and FontSize are
         // bound to it so later changes on the leaf reach the label; Foreground is set once from
         // TitleColor.
         var titleTB = new LeafTextBlock(this, NodeRenderProvider.ImageProvider);

         var fontFamilyBinding = new Binding("FontFamily");
         fontFamilyBinding.Source = this;

         var langBinding = new Binding("Language");
         langBinding.Source = this;

         var fontSizeBinding = new Binding("FontSize");
         fontSizeBinding.Source = this;

         titleTB.Foreground = new SolidColorBrush(TitleColor);
         titleTB.SetBinding(TextBlock.FontFamilyProperty, fontFamilyBinding);
         titleTB.SetBinding(LanguageProperty, langBinding);
         titleTB.SetBinding(TextBlock.FontSizeProperty, fontSizeBinding);


         titleTB.LinkClicked += new EventHandler<LinkClickedEventArgs>(s_LinkClicked);
         return titleTB;
      }

      protected override void updateAlertVisuals()
      {
         if (border != null)
         {
            // Without an alert color any glow is removed; otherwise the border glows in that
            // color, with a larger last argument for wide tiles.
            if(ActiveAlertColor == null)
            {
               border.Effect = null;
               return;
            }

            border.Effect = createGlow(ActiveAlertColor ?? Colors.White, 15, WideAspectRatio ? 6 : 4, this);
         }

      }





      
   }

   public class LeafTextBlock : ParsingRichTextBlock
   {
      public LeafTextBlock(ITextColorProvider colorProvider, ITextImageProvider imageProvider): base(colorProvider, imageProvider)
      {
         WideAspectRatio = false;
      }

      public bool WideAspectRatio { get; set; }

      /// <summary>
      /// The sizing string's length picks the box: more than 9 characters when wide, or 6
      /// otherwise, stops fitting width to content and caps the box at 80 or 60 by 32, while
      /// shorter text fits its content uncapped. Example: an 8-character title fits its content on
      /// a wide leaf but is capped at 60 by 32 on a normal one.
      /// </summary>
      public override void setText(string text, List<Common.utilities.TextFormat> formats, string elementId)
      {
         base.setText(text, formats, elementId);
         string displayedText = createSizingString(text, formats);
         if (WideAspectRatio)
         {
            if (displayedText.Length > 9)
            {
               setWidthToContent(false);
               MaxWidth = 80;
               MaxHeight = 32;
            }
            else
            {
               setWidthToContent(true);
               MaxWidth = Double.PositiveInfinity;
               MaxHeight = Double.PositiveInfinity;
            }
         }
         else
         {
            if (displayedText.Length > 6)
            {
               setWidthToContent(false);
               MaxWidth = 60;
               MaxHeight = 32;
            }
            else
            {
               setWidthToContent(true);
               MaxWidth = Double.PositiveInfinity;
               MaxHeight = Double.PositiveInfinity;
            }
         }
      }

   }



}
