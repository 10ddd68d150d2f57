/*
 * A display model for one expanded node in a cluster chart, holding brushes, flags and the node it
 * shows. Setting any of the five color inputs recomputes BackgroundBrush, taking the color from
 * BareNodeVisual.chooseColor with the ramp and either the numeric or the text value. Each set uses
 * whatever the other inputs hold at that moment, so the last assignment decides the final brush.
 * UseDynamicBorderColor takes effect only if it is set before a color input. The model also
 * gathers the DataGridColumnDefinitions created through it.
 */
namespace NodeLinkChart.Model.ClusterChart
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;
    using Common.models;
    using NodeLinkChart.Visual;
    using CommonWPF;

    internal class ExpandedNodeModel : JalvoRa.IColumnDefinitionProvider
    {
        private int _originalOrderID;
        private string _news;
        private Color _backgroundColor;
        private IColorRampModel _crm;
        private string _colorRampColumn;
        private double? _colorRampDblValue;
        private string _colorRampStrValue;
        /// <summary>
        /// Nodes start on the left unless told otherwise.
        /// </summary>
        private bool _isOnLeft = true;
        /// <summary>
        /// Because the setter skips values equal to the current one, assigning Transparent first
        /// creates no brush, and BorderBrush stays null until a different color is assigned.
        /// </summary>
        private Color _borderColor = Colors.Transparent; 

        public int ID { get; set; }

        public NodeModel Element { get; set; }

        public BaseVisualModel VModel { get; set; }

        public string ParentKey { get; set; }

        public string TooltipString { get; set; }

        public Brush BackgroundBrush { get; set; }

        public Brush TitleForegroundBrush { get; set; }

        public Brush SubtitleForegroundBrush { get; set; }

        public Brush BorderBrush { get; set; }

        public Thickness BorderThickness { get; set; }

        public bool UseDynamicBorderColor { get; set; }

        public int OriginalOrderID
        {
            get { return _originalOrderID; }
            set { _originalOrderID = value; }
        }

        public string News
        {
            get { return _news; }
            set { _news = value; }
        }

        public bool IsOnLeft
        {
            get { return _isOnLeft; }
            set { _isOnLeft = value; }
        }

        public bool Clickable { get; set; }

        public bool AllowHighlight { get; set; }

        public Brush HighlightBrush { get; set; }

        public Effect AlertGlowEffect { get; set; }

        public Brush AlertGlowBrush { get; set; }

        public bool HasAlertGlow { get; set; }

        #region COLORMAP BACKGROUND PROPS

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set 
            { 
                _backgroundColor = value;
                // Color setters pass no ColorManager, so the chosen color is used as is.
                this.chooseBackgroundColor(null);
            }
        }

        public IColorRampModel ColorRamp
        {
            get { return _crm; }
            set 
            { 
                _crm = value;
                this.chooseBackgroundColor(null); 
            }
        }

        public string ColorRampColumn
        {
            get { return _colorRampColumn; }
            set 
            { 
                _colorRampColumn = value;
                this.chooseBackgroundColor(null);
            }
        }

        public double? ColorRampDblValue
        {
            get { return _colorRampDblValue; }
            set 
            {
                _colorRampDblValue = value;
                this.chooseBackgroundColor(null);
            }
        }

        public string ColorRampStrValue
        {
            get { return _colorRampStrValue; }
            set 
            {
                _colorRampStrValue = value;
                this.chooseBackgroundColor(null);
            }
        }

        private void chooseBackgroundColor(ColorManager colorManager)
        {
            // The numeric value wins whenever it is non-null; otherwise the text value is used,
            // even when it is null. A null result falls back to Transparent.
            Color color = ((this.ColorRampDblValue != null) ?
                BareNodeVisual.chooseColor<double>(this.ColorRamp, this.BackgroundColor, ((double) this.ColorRampDblValue)) :
                BareNodeVisual.chooseColor<string>(this.ColorRamp, this.BackgroundColor, this.ColorRampStrValue)) ?? Colors.Transparent;

            if (colorManager != null)
            {
                // With a ColorManager, the brush uses that manager's mid-foreground variant of the
                // chosen color instead.
                this.BackgroundBrush = new SolidColorBrush(colorManager.GetMidForegroundColor(color));
            }
            else
            {
                this.BackgroundBrush = new SolidColorBrush(color);
            }

            if (this.UseDynamicBorderColor)
            {
                // The border is derived from the new background color and replaces any brush set
                // through BorderColor; a later BorderColor change replaces it again.
                this.BorderBrush = new SolidColorBrush(BareNodeVisual.findDynamicColor(color));
            }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                if (_borderColor != value)
                {
                    _borderColor = value;
                    this.BorderBrush = new SolidColorBrush(_borderColor);
                }
            }
        }

        #endregion

        /// <summary>
        /// Text brushes start white and the node starts clickable; BackgroundBrush stays null until
        /// a color input is set.
        /// </summary>
        public ExpandedNodeModel()
        {
            this.TitleForegroundBrush = new SolidColorBrush(Colors.White);
            this.SubtitleForegroundBrush = new SolidColorBrush(Colors.White);
            this.Clickable = true;
            this.UseDynamicBorderColor = false;
            this.HasAlertGlow = false;
            this.ColumnDefs = new List<JalvoRa.DataGridColumnDefinition>();
        }

        #region IColumnDefinitionProvider Members

        public IList<JalvoRa.DataGridColumnDefinition> ColumnDefs
        {
            get;
            private set;
        }

        /// <summary>
        /// A null header falls back to the column id. Each call appends a new definition with no
        /// check for duplicate ids.
        /// </summary>
        public JalvoRa.DataGridColumnDefinition CreateColumnDef(string columnId, string headerName)
        {
            JalvoRa.DataGridColumnDefinition col = new JalvoRa.DataGridColumnDefinition(columnId, headerName ?? columnId);
            this.ColumnDefs.Add(col);
            return col;
        }
        #endregion
    }

}
