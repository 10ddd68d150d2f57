using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Data;



namespace NodeLinkChart.Visual
{
	/// <summary>
	/// A Base node visual, has a border, a subtitle (optionally) and a title
	/// </summary>
	public class SimpleNodeVisual:BaseNodeVisual
    {
        /// <summary>
        /// new base node visual
        /// </summary>
        /// <param name="element">element (may be null for placeholder visual)</param>
        /// <param name="parentNodeKey">key to parent node (may be null)</param>
        /// <param name="nodeRenderProvider">graphics provider for styling node</param>
        public SimpleNodeVisual(Model.INodeLinkElement element, string parentNodeKey, INodeRenderProvider nodeRenderProvider)
            : base(element, parentNodeKey, nodeRenderProvider)
        {

            // Both labels are created by base constructors, so they exist here.
            grid.Children.Add(titleLabel);
            grid.Children.Add(subtitleLabel);

            grid.Margin = new Thickness(1.0, 0, 0, 0);

            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            grid.HorizontalAlignment = HorizontalAlignment.Stretch;

            titleLabel.HorizontalAlignment = HorizontalAlignment.Stretch;
            subtitleLabel.HorizontalAlignment = HorizontalAlignment.Stretch;

            Binding titleWidthBinding = new Binding("Width");
            titleWidthBinding.Source = this;
            titleWidthBinding.Mode = BindingMode.OneWay;
            // The labels follow the node's Width one way; with Width NaN they size to their
            // content.
            titleLabel.SetBinding(WidthProperty, titleWidthBinding);
            subtitleLabel.SetBinding(WidthProperty, titleWidthBinding);

            Binding titlePaddingBinding = new Binding("BorderThickness");
            titlePaddingBinding.Source = this.border;
            titlePaddingBinding.Mode = BindingMode.OneWay;
            // The border thickness feeds into label padding, so thicker borders move the text
            // inward.
            titleLabel.SetBinding(ParsingRichTextBlock.AdjustedPaddingProperty, titlePaddingBinding);
            subtitleLabel.SetBinding(ParsingRichTextBlock.AdjustedPaddingProperty, titlePaddingBinding);

            // Defaults to a tall layout, subtitle below the title, until the model sets
            // "leaftallaspect".
            SetAspectRatio(true);



            List<Common.utilities.TextFormat> stf = new List<Common.utilities.TextFormat>();
            // Placeholder title until applyProperties supplies "nodetitle".
            setTitle("Leaf", stf);
            Clickable=true;

        }


        /// <summary>
        /// Overridden as a no-op, so the base hand cursor is never set here.
        /// </summary>
        protected override void onClickableChanged(bool newValue)
        {
            // ignore - always clickable
        }
        /// <summary>
        /// Changes contained UI elements to be laid out for the indicate aspect ratio
        /// </summary>
        /// <param name="tall">when true sets layout for tall (vertical) otherwise for wide (horizontal)</param>
        public void SetAspectRatio(bool tall)
        {
            // Definitions are rebuilt from scratch so the method can be called again to switch
            // layout.
            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Auto);
            if (tall)
            {
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Auto);
            }
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Auto);
            if (tall == false)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Auto);
                // Only the wide layout right-aligns and centres the subtitle; switching back to
                // tall does not reset these alignments.
                subtitleLabel.VerticalAlignment = VerticalAlignment.Center;
                subtitleLabel.HorizontalAlignment = HorizontalAlignment.Right;
            }
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);

            Grid.SetRow(subtitleLabel, tall ? 1 : 0);
            Grid.SetColumn(subtitleLabel, tall ? 0 : 1);
        }

        /// <summary>
        /// rearranges elements in visual in order to support center animation
        /// </summary>
        /// <param name="centerAnimationText">indicate whether text is animated with bubble</param>
        public void prepForCenterAnimation(bool centerAnimationText)
        {
            // Leaves the grid empty and the subtitle out of the tree; only the title is moved into
            // the stack panel.
            grid.Children.Remove(subtitleLabel);
            grid.Children.Remove(titleLabel);
            border.Child = null;
            
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;
            sp.HorizontalAlignment = HorizontalAlignment.Center;
            sp.Children.Add(titleLabel);
            if (centerAnimationText)
            {
                titleLabel.HorizontalContentAlignment = HorizontalAlignment.Center;
                titleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            }

            border.Child = sp;
        }

        /// <summary>
        /// apply new properties
        /// </summary>
        /// <param name="model">new model values</param>
        public override void applyProperties(Model.BaseVisualModel model)
        {
            base.applyProperties(model);
            // The default is overwritten by the out parameter; the layout changes only when the
            // model has the property.
            bool tall = true;
            if (model.getPropertyValue<bool>("leaftallaspect", out tall))
            {
                this.SetAspectRatio(tall);
            }
        }
    }
}
