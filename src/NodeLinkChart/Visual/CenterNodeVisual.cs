/*
 * Draws the central node of a node-link chart as a title and subtitle above up to three text areas
 * (left, right and bottom), each filled from rows of a model table or from one text template.
 * applyProperties reads the settings, rebuilds each area's ParsingRichTextBlock labels and records
 * their counts. When any Fade area has more than one label it starts a shared DispatcherTimer,
 * then calls updateGrid to place everything in a four-row, two-column grid. In Fade layout each
 * tick cross-fades one label out and the next in, and the fade-out completion collapses the old
 * one; in List layout labels stack under a divider, with an expander that raises ExpandList.
 * CurrentVolumn hides labels and pauses the timer when the node shrinks, and cleanUp detaches
 * handlers and bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Data;
using System.Windows.Threading;
using System.Windows.Data;
using System.Windows.Media.Animation;

using Common.utilities;
using NodeLinkChart.Model;
using NodeLinkChart.configuration;
using NodeLinkChart.Layout;
using CommonWPF;

namespace NodeLinkChart.Visual 
{
    /// <summary>
    /// Node visual for the center of the chart; it meets IVolumable through CurrentVolumn, Shrink
    /// and Grow.
    /// </summary>
    public class CenterNodeVisual : BaseNodeVisual, IVolumable
    {
        /// <summary>
        /// Expander visuals created by populateArea only when a List area reaches MaxItemsInList;
        /// they stay null otherwise. CenterNodeVisual_MouseUp compares the click sender against
        /// these three fields to tell which side was clicked.
        /// </summary>
        ClusterIntermediateNodeVisual _expLeft;
        ClusterIntermediateNodeVisual _expRight;
        ClusterIntermediateNodeVisual _expBottom;
        /// <summary>
        /// Labels of the left area, replaced as a whole by configureAreaFromTable or
        /// configureAreaFromText; the same pattern holds for the right and bottom lists.
        /// </summary>
        List<ParsingRichTextBlock> _leftTextLabels = new List<ParsingRichTextBlock>();
        Color _leftTextColor = Colors.White;
        public Color LeftTextColor
        {
            get
            {
                return _leftTextColor;
            }
            set
            {
                // One new brush is shared by every existing left label; labels built later get the
                // color through createTextBlock instead. updateColors may later replace these
                // brushes with ColorManager-adjusted ones.
                if (_leftTextColor != value)
                {
                    _leftTextColor = value;
                    SolidColorBrush scb = new SolidColorBrush(_leftTextColor);
                    foreach (ParsingRichTextBlock prtb in _leftTextLabels)
                    {
                        prtb.Foreground = scb;
                    }
                }
            }
        }
        /// <summary>
        /// Default is Fade. Changing the layout only stores the value; the grid uses it on the next
        /// updateGrid, and doTick checks it on every tick.
        /// </summary>
        CenterNodeLayout _leftTextLayout = CenterNodeLayout.Fade;
        public CenterNodeLayout LeftTextLayout
        {
            get
            {
                return _leftTextLayout;
            }
            set
            {
                if (_leftTextLayout != value)
                {
                    _leftTextLayout = value;
                }
            }
        }
        List<ParsingRichTextBlock> _rightTextLabels = new List<ParsingRichTextBlock>();
        Color _rightTextColor = Colors.White;
        public Color RightTextColor
        {
            get
            {
                return _rightTextColor;
            }
            set
            {
                if (_rightTextColor != value)
                {
                    _rightTextColor = value;
                    SolidColorBrush scb = new SolidColorBrush(_rightTextColor);
                    foreach (ParsingRichTextBlock prtb in _rightTextLabels)
                    {
                        prtb.Foreground = scb;
                    }
                }
            }
        }
        CenterNodeLayout _rightTextLayout = CenterNodeLayout.Fade;
        public CenterNodeLayout RightTextLayout
        {
            get
            {
                return _rightTextLayout;
            }
            set
            {
                if (_rightTextLayout != value)
                {
                    _rightTextLayout = value;
                }
            }
        }
        List<ParsingRichTextBlock> _bottomTextLabels = new List<ParsingRichTextBlock>();
        Color _bottomTextColor = Colors.White;
        public Color BottomTextColor
        {
            get
            {
                return _bottomTextColor;
            }
            set
            {
                if (_bottomTextColor != value)
                {
                    _bottomTextColor = value;
                    SolidColorBrush scb = new SolidColorBrush(_bottomTextColor);
                    foreach (ParsingRichTextBlock prtb in _bottomTextLabels)
                    {
                        prtb.Foreground = scb;
                    }
                }
            }
        }
        CenterNodeLayout _bottomTextLayout = CenterNodeLayout.Fade;
        public CenterNodeLayout BottomTextLayout
        {
            get
            {
                return _bottomTextLayout;
            }
            set
            {
                if (_bottomTextLayout != value)
                {
                    _bottomTextLayout = value;
                }
            }
        }
        /// <summary>
        /// Shared divider border. DividerLineColor updates only this border, and extra borders made
        /// in populateArea copy its brush when they are created.
        /// </summary>
        Border _dividerLine;
        Color _dividerLineColor = Colors.White;
        public Color DividerLineColor
        {
            get
            {
                return _dividerLineColor;
            }
            set
            {
                if (_dividerLineColor != value)
                {
                    _dividerLineColor = value;
                    SolidColorBrush scb = new SolidColorBrush(_dividerLineColor);
                    _dividerLine.BorderBrush = scb;
                }
            }
        }
        /// <summary>
        /// Read by populateArea for List areas: true gives the divider a 1-unit top edge, false
        /// gives zero thickness.
        /// </summary>
        public bool ShowDividerLine { get; set; }
        /// <summary>
        /// One timer drives all three areas. It stays null until applyProperties finds a Fade area
        /// holding more than one label.
        /// </summary>
        DispatcherTimer _timer;
        /// <summary>
        /// Per area, cur is the label now shown, prev is the one fading out, and num is the label
        /// count taken right after the area is configured.
        /// </summary>
        int _curLeftHeadline;
        int _numLeftHeadlines;
        int _prevLeftHeadline;
        int _curRightHeadline;
        int _numRightHeadlines;
        int _prevRightHeadline;
        int _curBottomHeadline;
        int _numBottomHeadlines;
        int _prevBottomHeadline;

        /// <summary>
        /// Fraction of the width given to the left column; the two star proportions below are
        /// derived from it and applied only in the constructor and updateGrid.
        /// </summary>
        double _leftToWholeRatio = 0.5;
        double _leftStarProportion = 1;
        double _rightStarProportion = 1;
        public double LeftTextRatio
        {
            get { return _leftToWholeRatio; }
            // The larger side is fixed at 1 star and the other is scaled. For 0.25: left = 0.25 /
            // 0.75 ≈ 0.333 and right = 1, so the left column gets a quarter. For 0.8: left = 1 and
            // right = 0.2 / 0.8 = 0.25, so the left gets 80%. An input of 0.5 gives 1 and 1;
            // negative values are ignored.
            set
            {
                if (_leftToWholeRatio != value && value >= 0)
                {
                    _leftToWholeRatio = value;
                    if (value < 0.5)
                    {
                        _rightStarProportion = 1;
                        _leftStarProportion = _leftToWholeRatio / (1 - _leftToWholeRatio);
                    }
                    else
                    {
                        _leftStarProportion = 1;
                        _rightStarProportion = (1 - _leftToWholeRatio) / _leftToWholeRatio;
                    }
                }
            }
        }
        int _maxItemsInList = 3;
        public int MaxItemsInList
        {
            get { return _maxItemsInList; }
            // Values of zero or below are ignored. populateArea stops adding items once the count
            // reaches this value and then adds an expander, so with the default of 3 a list of
            // exactly 3 items also gets one.
            set
            {
                if (_maxItemsInList != value && value > 0)
                {
                    _maxItemsInList = value;
                }
            }
        }

        /// <summary>
        /// Prefix put before each table-built item in List layout; an empty string turns the prefix
        /// off.
        /// </summary>
        string _tableItemStartString = "•";
        public string TableItemStartString
        {
            get
            {
                return _tableItemStartString;
            }
            set
            {
                _tableItemStartString = value;
            }
        }

        /// <summary>
        /// Raised when an area's expander is clicked, carrying the side (Left, Right or Bottom) the
        /// expander belongs to.
        /// </summary>
        public event EventHandler<ExpandNodeEventArgs> ExpandList;

        /// <summary>
        /// Minimum width restored when the volume returns to Normal; the constructor replaces it
        /// with its minWidth argument.
        /// </summary>
        double _defaultMinWidthForWidest = 100;
        
        public CenterNodeVisual(INodeLinkElement element, string parentNodeKey, INodeRenderProvider nodeRenderProvider, double minWidth)
            : base(element, parentNodeKey, nodeRenderProvider)
        {
            TitleColor = Colors.White;
            SubtitleColor = Colors.Black;
            // Four auto-height rows: title, subtitle, the left and right areas side by side, then
            // the bottom area. Empty rows collapse to zero height.
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Auto);
            grid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Auto);
            grid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Auto);
            grid.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Auto);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Margin = new Thickness(1, 1, 0, 0);
            grid.ColumnDefinitions[0].Width = new GridLength(_leftStarProportion, GridUnitType.Star);
            grid.ColumnDefinitions[1].Width = new GridLength(_rightStarProportion, GridUnitType.Star);
            _defaultMinWidthForWidest = minWidth;
            this.MinWidth = _defaultMinWidthForWidest;
            this.MaxWidth = 360;
            this.MaxHeight = 500;
            titleLabel.FontWeight = FontWeights.Bold;
            subtitleLabel.FontWeight = FontWeights.Bold;
            // These bindings point at this node and are shared by every label made in
            // createTextBlock, so labels follow the node's FontFamily, Language and
            // SubTitleFontSize. They must exist before any label is created.
            _fontFamilyBinding = new Binding("FontFamily");
            _fontFamilyBinding.Source = this;
            _languageBinding = new Binding("Language");
            _languageBinding.Source = this;
            _fontSizeBinding = new Binding("SubTitleFontSize");
            _fontSizeBinding.Source = this;
            AllowHilight = false;

            double duration = 0.5;
            // Both fades last 0.5 s. HoldEnd keeps the label at its end opacity until another
            // animation on that property replaces it.
            _fadeInAnimation = new DoubleAnimation()
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(duration)),
                FillBehavior = FillBehavior.HoldEnd
            };
            _fadeOutAnimation = new DoubleAnimation()
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(duration)),
                FillBehavior = FillBehavior.HoldEnd
            };
            // A single fade-out timeline is shared by every label. Its completion handler works on
            // all three areas at once rather than on the sender.
            _fadeOutAnimation.Completed += new EventHandler(fadeOutAnimation_Completed);
            // Created with no thickness; populateArea sets the thickness each time it places the
            // border.
            _dividerLine = new Border();
            _dividerLine.BorderBrush = Brushes.White;
            Clickable = false;
        }

        ~CenterNodeVisual()
        {
            // Stops the timer and drops the handlers if cleanUp has not already cleared them; the
            // null checks let both paths run.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= new EventHandler(doTick);
                _timer = null;
            }
            if (titleLabel != null)
            {
                titleLabel.LinkClicked -= new EventHandler<LinkClickedEventArgs>(s_LinkClicked);
                titleLabel.LinkTooltipVisible -= new EventHandler<LinkTooltipVisibleEventArgs>(news_LinkTooltipVisible);
            }
        }

        /// <summary>
        /// Detaches the link handler and clears the font and language bindings on each label of the
        /// three areas. It then unhooks and cleans the expanders, runs the base cleanup, stops the
        /// timer and detaches the title's tooltip handler.
        /// </summary>
        public override void cleanUp()
        {
            foreach (ParsingRichTextBlock item in _leftTextLabels)
            {
                item.LinkClicked -= new EventHandler<LinkClickedEventArgs>(s_LinkClicked);
                BindingOperations.ClearAllBindings(item);
            }
            foreach (ParsingRichTextBlock item in _rightTextLabels)
            {
                item.LinkClicked -= new EventHandler<LinkClickedEventArgs>(s_LinkClicked);
                BindingOperations.ClearAllBindings(item);
            }
            foreach (ParsingRichTextBlock item in _bottomTextLabels)
            {
                item.LinkClicked -= new EventHandler<LinkClickedEventArgs>(s_LinkClicked);
                BindingOperations.ClearAllBindings(item);
            }
            if (_expLeft != null)
            {
                _expLeft.MouseUp -= new MouseButtonEventHandler(CenterNodeVisual_MouseUp);
                _expLeft.cleanUp();
            }
            if (_expRight != null)
            {
                _expRight.MouseUp -= new MouseButtonEventHandler(CenterNodeVisual_MouseUp);
                _expRight.cleanUp();
            }
            if (_expBottom != null)
            {
                _expBottom.MouseUp -= new MouseButtonEventHandler(CenterNodeVisual_MouseUp);
                _expBottom.cleanUp();
            }
            base.cleanUp();
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= new EventHandler(doTick);
                _timer = null;
            }
            if (titleLabel != null)
            {
                titleLabel.LinkTooltipVisible -= new EventHandler<LinkTooltipVisibleEventArgs>(news_LinkTooltipVisible);
            }
        }

        private Binding _fontFamilyBinding;
        private Binding _languageBinding;
        private Binding _fontSizeBinding;

        private DoubleAnimation _fadeInAnimation;
        private DoubleAnimation _fadeOutAnimation;
        /// <summary>
        /// Builds a transparent, borderless label that stretches across its cell and is
        /// top-aligned, with the given color and padding. It is wired to s_LinkClicked and to the
        /// shared font and language bindings. The left area passes a right padding of 6 to keep a
        /// gap before the right column.
        /// </summary>
        private ParsingRichTextBlock createTextBlock(Color fgColor, Thickness thickness)
        {
            ParsingRichTextBlock prtb = new ParsingRichTextBlock(this, NodeRenderProvider.ImageProvider);
            prtb.Background = new SolidColorBrush(Colors.Transparent);
            prtb.Foreground = new SolidColorBrush(fgColor);
            prtb.BorderBrush = new SolidColorBrush(Colors.Transparent);
            prtb.BorderThickness = new Thickness(0);
            prtb.HorizontalAlignment = HorizontalAlignment.Stretch;
            prtb.VerticalAlignment = VerticalAlignment.Top;
            prtb.LinkClicked += new EventHandler<LinkClickedEventArgs>(s_LinkClicked);
            prtb.SetBinding(ParsingRichTextBlock.FontFamilyProperty, _fontFamilyBinding);
            prtb.SetBinding(ParsingRichTextBlock.LanguageProperty, _languageBinding);
            prtb.SetBinding(ParsingRichTextBlock.FontSizeProperty, _fontSizeBinding);
            prtb.Padding = thickness;
            return prtb;
        }

        /// <summary>
        /// With a ColorManager, each stored color is mapped through GetForegroundColor; without
        /// one, the raw stored colors are used. Afterwards the subtitle and every area label also
        /// get updateColors with the same manager, which may be null.
        /// </summary>
        public override void updateColors(ColorManager colorManager)
        {
            base.updateColors(colorManager);
            if (colorManager != null)
            {
                titleLabel.Foreground = new SolidColorBrush(colorManager.GetForegroundColor(TitleColor));
                subtitleLabel.Foreground = new SolidColorBrush(colorManager.GetForegroundColor(SubtitleColor));
                foreach (ParsingRichTextBlock prtb in _leftTextLabels)
                {
                    prtb.Foreground = new SolidColorBrush(colorManager.GetForegroundColor(LeftTextColor));
                }
                foreach (ParsingRichTextBlock prtb in _rightTextLabels)
                {
                    prtb.Foreground = new SolidColorBrush(colorManager.GetForegroundColor(RightTextColor));
                }
                foreach (ParsingRichTextBlock prtb in _bottomTextLabels)
                {
                    prtb.Foreground = new SolidColorBrush(colorManager.GetForegroundColor(BottomTextColor));
                }
            }
            else
            {
                titleLabel.Foreground = new SolidColorBrush(TitleColor);
                subtitleLabel.Foreground = new SolidColorBrush(SubtitleColor);
                foreach (ParsingRichTextBlock prtb in _leftTextLabels)
                {
                    prtb.Foreground = new SolidColorBrush(LeftTextColor);
                }
                foreach (ParsingRichTextBlock prtb in _rightTextLabels)
                {
                    prtb.Foreground = new SolidColorBrush(RightTextColor);
                }
                foreach (ParsingRichTextBlock prtb in _bottomTextLabels)
                {
                    prtb.Foreground = new SolidColorBrush(BottomTextColor);
                }
            }
            subtitleLabel.updateColors(colorManager);
            foreach (ParsingRichTextBlock prtb in _leftTextLabels)
            {
                prtb.updateColors(colorManager);
            }
            foreach (ParsingRichTextBlock prtb in _rightTextLabels)
            {
                prtb.updateColors(colorManager);
            }
            foreach (ParsingRichTextBlock prtb in _bottomTextLabels)
            {
                prtb.updateColors(colorManager);
            }
        }

        /// <summary>
        /// Each tick advances every area that is in Fade layout and has more than one label. Areas
        /// with zero or one label, and List areas, stay as they are even while the timer runs.
        /// </summary>
        private void doTick(object sender, EventArgs e)
        {
            if (LeftTextLayout == CenterNodeLayout.Fade && _numLeftHeadlines > 1)
            {
                scrollArea(_numLeftHeadlines, _leftTextLabels, ref _prevLeftHeadline, ref _curLeftHeadline);
            }
            if (RightTextLayout == CenterNodeLayout.Fade && _numRightHeadlines > 1)
            {
                scrollArea(_numRightHeadlines, _rightTextLabels, ref _prevRightHeadline, ref _curRightHeadline);
            }
            if (BottomTextLayout == CenterNodeLayout.Fade && _numBottomHeadlines > 1)
            {
                scrollArea(_numBottomHeadlines, _bottomTextLabels, ref _prevBottomHeadline, ref _curBottomHeadline);
            }
        }

        /// <summary>
        /// Moves to the next label with wrap-around. For num = 3 and cur = 2: prev becomes 2 and
        /// cur becomes (2 + 1) % 3 = 0, so label 2 fades out while label 0 is made visible and
        /// fades in.
        /// </summary>
        private void scrollArea(int num, List<ParsingRichTextBlock> labels, ref int prev, ref int cur)
        {
            if (num <= 0) return;
            // Resets an index left beyond the end after an area was rebuilt with fewer labels, so
            // labels[prev] stays in range.
            if (cur >= num) cur = 0;
            prev = cur;
            cur = (cur + 1) % num;
            labels[prev].BeginAnimation(UIElement.OpacityProperty, _fadeOutAnimation);
            labels[cur].BeginAnimation(UIElement.OpacityProperty, _fadeInAnimation);
            labels[cur].Visibility = Visibility.Visible;
        }

        /// <summary>
        /// After a fade-out ends, the label that faded is collapsed so it no longer takes layout
        /// space. This is skipped while an existing timer is stopped, for example when it is paused
        /// for a link tooltip or a Small or Tiny volume.
        /// </summary>
        private void fadeOutAnimation_Completed(object sender, EventArgs e)
        {
            if (_timer == null || _timer.IsEnabled)
            {
                if (LeftTextLayout == CenterNodeLayout.Fade && _numLeftHeadlines > 1)
                {
                    _leftTextLabels[_prevLeftHeadline].Visibility = Visibility.Collapsed;
                }
                if (RightTextLayout == CenterNodeLayout.Fade && _numRightHeadlines > 1)
                {
                    _rightTextLabels[_prevRightHeadline].Visibility = Visibility.Collapsed;
                }
                if (BottomTextLayout == CenterNodeLayout.Fade && _numBottomHeadlines > 1)
                {
                    _bottomTextLabels[_prevBottomHeadline].Visibility = Visibility.Collapsed;
                }
            }
        }

        public override void applyProperties(BaseVisualModel model)
        {
            // Colors and layouts are applied before the areas are configured, because new labels
            // take the current color and the layout decides whether table items get the prefix.
            base.applyProperties(model);
            bool fade = false;
            Color c;
            if (model.getPropertyValue<Color>("lefttextcolor", out c))
            {
                LeftTextColor = c;
            }
            if (model.getPropertyValue<Color>("righttextcolor", out c))
            {
                RightTextColor = c;
            }
            if (model.getPropertyValue<Color>("bottomtextcolor", out c))
            {
                BottomTextColor = c;
            }
            if (model.getPropertyValue<Color>("dividerlinecolor", out c))
            {
                DividerLineColor = c;
            }
            CenterNodeLayout cnl;
            if (model.getPropertyValue<CenterNodeLayout>("leftlayout", out cnl))
            {
                LeftTextLayout = cnl;
            }
            if (model.getPropertyValue<CenterNodeLayout>("rightlayout", out cnl))
            {
                RightTextLayout = cnl;
            }
            if (model.getPropertyValue<CenterNodeLayout>("bottomlayout", out cnl))
            {
                BottomTextLayout = cnl;
            }
            // Fade is decided from the layouts alone; whether a timer is needed also depends on
            // the label counts worked out below.
            if (LeftTextLayout == CenterNodeLayout.Fade ||
                RightTextLayout == CenterNodeLayout.Fade ||
                BottomTextLayout == CenterNodeLayout.Fade)
            {
                fade = true;
            }
            double dub;
            if (model.getPropertyValue<double>("lefttextratio", out dub))
            {
                LeftTextRatio = dub;
            }
            int integer;
            if (model.getPropertyValue<int>("maxitemsinlist", out integer))
            {
                MaxItemsInList = integer;
            }
            string str;
            if (model.getPropertyValue<string>("tablelistitemstartstring", out str))
            {
                TableItemStartString = str;
            }
            bool boolVal;
            if (model.getPropertyValue<bool>("showdividerline", out boolVal))
            {
                ShowDividerLine = boolVal;
            }
            string leftTable;
            string leftItem;
            string text;
            // A table-and-item pair takes precedence over plain column text. If an area has
            // neither, its list is not cleared and its earlier labels stay.
            if (model.getPropertyValue<string>("lefttable", out leftTable) &&
                model.getPropertyValue<string>("leftitem", out leftItem))
            {
                configureAreaFromTable(model, leftTable, leftItem, LeftTextColor, _leftTextLabels, new Thickness(0, 0, 6, 0), LeftTextLayout);
            }
            else if (model.getPropertyValue<string>("leftcolumntext", out text))
            {
                configureAreaFromText(model, text, LeftTextColor, _leftTextLabels, new Thickness(0, 0, 6, 0));
            }
            // Counts are recorded here and used by doTick, fadeOutAnimation_Completed and
            // CurrentVolumn.
            _numLeftHeadlines = _leftTextLabels.Count;
            string rightTable;
            string rightItem;
            // The right area reads its table settings from the "newstable" and "newsitem" keys.
            if (model.getPropertyValue<string>("newstable", out rightTable) &&
                model.getPropertyValue<string>("newsitem", out rightItem))
            {
                configureAreaFromTable(model, rightTable, rightItem, RightTextColor, _rightTextLabels, new Thickness(0), RightTextLayout);
            }
            else if (model.getPropertyValue<string>("rightcolumntext", out text))
            {
                configureAreaFromText(model, text, RightTextColor, _rightTextLabels, new Thickness(0));
            }
            _numRightHeadlines = _rightTextLabels.Count;
            string bottomTable;
            string bottomItem;
            if (model.getPropertyValue<string>("bottomtable", out bottomTable) &&
                model.getPropertyValue<string>("bottomitem", out bottomItem))
            {
                configureAreaFromTable(model, bottomTable, bottomItem, BottomTextColor, _bottomTextLabels, new Thickness(0), BottomTextLayout);
            }
            else if (model.getPropertyValue<string>("bottomtext", out text))
            {
                configureAreaFromText(model, text, BottomTextColor, _bottomTextLabels, new Thickness(0));
            }
            _numBottomHeadlines = _bottomTextLabels.Count;
            if (fade)
            {
                if (_numBottomHeadlines > 1 ||
                    _numLeftHeadlines > 1 ||
                    _numRightHeadlines > 1)
                {
                    // The timer is created only once. Later calls reuse it without changing its
                    // interval or resetting the indices, and the indices start at 0 to match
                    // populateArea showing the first label.
                    if (_timer == null)
                    {
                        _timer = new DispatcherTimer();
                        _timer.Tick += new EventHandler(doTick);
                        double newsPeriod;
                        // newsperiod is read as seconds between rotations; without it a label
                        // changes every 5 seconds.
                        if (model.getPropertyValue<double>("newsperiod", out newsPeriod))
                        {
                            _timer.Interval = TimeSpan.FromSeconds(newsPeriod);
                        }
                        else
                        {
                            _timer.Interval = TimeSpan.FromSeconds(5);
                        }
                        _timer.Start();
                        _curLeftHeadline = 0;
                        _curRightHeadline = 0;
                        _curBottomHeadline = 0;
                    }
                }
            }
            HorizontalAlignment ha;
            if (model.getPropertyValue<HorizontalAlignment>("titlehorizontalalignment", out ha))
            {
                titleLabel.HorizontalAlignment = ha;
            }
            if (model.getPropertyValue<HorizontalAlignment>("subtitlehorizontalalignment", out ha))
            {
                subtitleLabel.HorizontalAlignment = ha;
            }
            // Runs last so the grid reflects the labels, star proportions and layouts set above.
            updateGrid();
        }

        /// <summary>
        /// Table-built labels report when a link tooltip opens or closes. The timer stops while a
        /// tooltip is open so rotation pauses, and starts again when it closes.
        /// </summary>
        private void news_LinkTooltipVisible(object sender, LinkTooltipVisibleEventArgs e)
        {
            if (_timer != null)
            {
                if (e.Visible)
                {
                    _timer.Stop();
                }
                else
                {
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole grid from scratch. Title and subtitle span both columns in rows 0 and
        /// 1, the left and right areas share row 2, and the bottom area spans row 3.
        /// </summary>
        private void updateGrid()
        {
            bool hasLeft = (_leftTextLabels.Count > 0);
            bool hasRight = (_rightTextLabels.Count > 0);
            // Clearing the children also frees the shared divider border, so populateArea can
            // place it again on this rebuild.
            grid.Children.Clear();
            grid.ColumnDefinitions[0].Width = new GridLength(_leftStarProportion, GridUnitType.Star);
            grid.ColumnDefinitions[1].Width = new GridLength(_rightStarProportion, GridUnitType.Star);
            grid.Children.Add(titleLabel);
            grid.Children.Add(subtitleLabel);
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumnSpan(titleLabel, 2);
            Grid.SetRow(subtitleLabel, 1);
            Grid.SetColumnSpan(subtitleLabel, 2);
            int rowStart = 2;
            int leftColStart = 0;
            int rightColStart = 1;
            int bottomColStart = 0;
            int leftColSpan = 1;
            int rightColSpan = 1;
            int bottomColSpan = 2;
            // Only left: it spans both columns (rightColSpan is reused as 2). Both: one column
            // each. Only right: it moves to column 0 and spans 2. Neither: row 2 stays empty.
            if (hasLeft && !hasRight)
            {
                rightColSpan = 2;
                populateArea(LeftTextLayout, _leftTextLabels, rowStart, leftColStart, rightColSpan, ref _expLeft);
            }
            else if (hasLeft && hasRight)
            {
                populateArea(LeftTextLayout, _leftTextLabels, rowStart, leftColStart, leftColSpan, ref _expLeft);
                populateArea(RightTextLayout, _rightTextLabels, rowStart, rightColStart, rightColSpan, ref _expRight);
            }
            else if (!hasLeft && hasRight)
            {
                rightColStart = 0;
                rightColSpan = 2;
                populateArea(RightTextLayout, _rightTextLabels, rowStart, rightColStart, rightColSpan, ref _expRight);
            }
            // The bottom area is always populated. An empty Fade list adds nothing, while an empty
            // List layout still adds its divider holding an empty stack panel.
            populateArea(BottomTextLayout, _bottomTextLabels, rowStart + 1, bottomColStart, bottomColSpan, ref _expBottom);
            InvalidateMeasure();
        }

        /// <summary>
        /// Fade stacks every label of the area in one cell and shows only the first. List stacks
        /// labels vertically in a border and, when the count limit is reached, puts an expander
        /// beside them. exp is assigned only when an expander is created; otherwise the caller's
        /// field keeps its earlier value.
        /// </summary>
        private void populateArea(CenterNodeLayout layout, List<ParsingRichTextBlock> list, int rowStart, int colStart, int colSpan, ref ClusterIntermediateNodeVisual exp)
        {
            if (layout == CenterNodeLayout.Fade)
            {
                foreach (ParsingRichTextBlock prtb in list)
                {
                    // Hidden labels are both transparent and collapsed, so only the visible one
                    // takes space. The timer's current index starts at 0, matching the label shown
                    // here.
                    prtb.Opacity = 0;
                    prtb.Visibility = Visibility.Collapsed;
                    grid.Children.Add(prtb);
                    Grid.SetRow(prtb, rowStart);
                    Grid.SetColumn(prtb, colStart);
                    Grid.SetColumnSpan(prtb, colSpan);
                }
                if (list.Count > 0)
                {
                    list[0].Opacity = 1;
                    list[0].Visibility = Visibility.Visible;
                }
            }
            else if (layout == CenterNodeLayout.List)
            {
                // The first area using Table takes the shared divider border; any further Table
                // area gets its own border with the same brush.
                Border divider = _dividerLine;
                if (divider.Parent != null)
                {
                    divider = new Border();
                    divider.BorderBrush = _dividerLine.BorderBrush;
                }
                divider.BorderThickness = ShowDividerLine ? new Thickness(0, 1, 0, 0) : new Thickness(0);
                StackPanel sp = new StackPanel();
                int num = 0;
                bool hasExpander = false;
                foreach (ParsingRichTextBlock prtb in list)
                {
                    sp.Children.Add(prtb);
                    // Stops adding after MaxItemsInList labels. For example, with a limit of 3 and
                    // 10 labels, labels 0 to 2 are added and hasExpander is set, so the other
                    // seven are not placed.
                    if (++num >= MaxItemsInList)
                    {
                        hasExpander = true;
                        break;
                    }
                }
                if (hasExpander)
                {
                    // The expander sits to the left of the item stack in a horizontal panel, which
                    // becomes the divider's child.
                    StackPanel holder = new StackPanel();
                    holder.Orientation = Orientation.Horizontal;
                    exp = new ClusterIntermediateNodeVisual(getElement(), null, NodeRenderProvider);
                    exp.JointSize = 12;
                    // The expander starts collapsed; its MouseUp raises ExpandList through
                    // CenterNodeVisual_MouseUp.
                    exp.Collapsed = true;
                    exp.Fill = Color.FromArgb(255, 83, 178, 245);
                    exp.MouseUp += new MouseButtonEventHandler(CenterNodeVisual_MouseUp);
                    holder.Children.Add(exp);
                    holder.Children.Add(sp);
                    divider.Child = holder;
                    grid.Children.Add(divider);
                    Grid.SetRow(divider, rowStart);
                    Grid.SetColumn(divider, colStart);
                    Grid.SetColumnSpan(divider, colSpan);
                }
                else
                {
                    divider.Child = sp;
                    grid.Children.Add(divider);
                    Grid.SetRow(divider, rowStart);
                    Grid.SetColumn(divider, colStart);
                    Grid.SetColumnSpan(divider, colSpan);
                }
            }
        }

        /// <summary>
        /// Maps the clicked expander to its side and raises ExpandList for this node. A sender
        /// matching none of the three fields falls back to Left.
        /// </summary>
        private void CenterNodeVisual_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ExpandList != null)
            {
                OutCodes side = OutCodes.Left;
                if (sender == _expBottom)
                {
                    side = OutCodes.Bottom;
                }
                else if (sender == _expLeft)
                {
                    side = OutCodes.Left;
                }
                else if (sender == _expRight)
                {
                    side = OutCodes.Right;
                }
                ExpandList(this, new ExpandNodeEventArgs(this, side, true));
            }
        }

        /// <summary>
        /// Builds one label per row of the named table, sorted by its "sortby" column, and stops at
        /// 100 labels. The item template is filled from each row, and formatting runs are collected
        /// in tfs for setText. A null or empty view leaves the area empty, because the list is
        /// cleared first.
        /// </summary>
        private void configureAreaFromTable(BaseVisualModel model, string tableVal, string itemVal, Color fgColor, List<ParsingRichTextBlock> textLabels, Thickness thickness, CenterNodeLayout layout)
        {
            textLabels.Clear();
            string txt;
            // In List layout a non-empty prefix is joined to the template with a space; for
            // example, prefix "•" and item "X" give "• X". Fade labels use the template unchanged.
            if (layout == CenterNodeLayout.List &&
                TableItemStartString.Length > 0)
            {
                txt = string.Format("{0} {1}",
                    TableItemStartString,
                    itemVal);
            }
            else
            {
                txt = itemVal;
            }
            DataView dv = model.Model.MainModel.GetDefaultSortedTable(tableVal, true, new string[] { "sortby" });
            if (dv != null && dv.Count > 0)
            {
                int num = 0;
                foreach (DataRowView row in dv)
                {
                    List<TextFormat> tfs = new List<TextFormat>();
                    string text = StringUtils.ReplaceColumnText(txt,
                        new DataRowProviderHelper(row.Row),
                        tfs,
                        model.Model.MainModel.LinkStrings.LinkStrings,
                        100);
                    ParsingRichTextBlock prtb = createTextBlock(fgColor, thickness);
                    prtb.setText(text, tfs, getElement().getKey());
                    // Table labels are not sized to their content, so they fill the cell; the
                    // single text label below is sized to its content. Only table labels get the
                    // tooltip handler that pauses the timer.
                    prtb.setWidthToContent(false);
                    textLabels.Add(prtb);
                    prtb.LinkTooltipVisible += new EventHandler<LinkTooltipVisibleEventArgs>(news_LinkTooltipVisible);
                    num++;
                    if (num >= 100) break;
                }
            }
        }

        /// <summary>
        /// Builds a single label from a text template filled by MainModel.ReplaceText for this
        /// element and its LookupTable. With a count of one, the area never rotates.
        /// </summary>
        private void configureAreaFromText(BaseVisualModel model, string textVal, Color fgColor, List<ParsingRichTextBlock> textLabels, Thickness thickness)
        {
            textLabels.Clear();
            List<TextFormat> replaceTFS = new List<TextFormat>();
            string text = model.Model.MainModel.ReplaceText(textVal, getElement(), LookupTable, true, replaceTFS);
            ParsingRichTextBlock prtb = createTextBlock(fgColor, thickness);
            prtb.setText(text, replaceTFS, getElement().getKey());
            prtb.setWidthToContent(true);
            textLabels.Add(prtb);
        }
    
        Volume _curVol;
        public Volume CurrentVolumn
        {
            get
            {
                return _curVol;
            }
            set
            {
                // Setting the current value again does nothing, so repeated calls do not restart
                // the timer.
                if (_curVol == value)
                {
                    return;
                }
				_curVol = value;
                // Normal restores the size limits and the subtitle, makes every label of each
                // non-empty area visible, and restarts the timer if one exists and is stopped.
                if (_curVol == Volume.Normal)
				{
					this.MinWidth = _defaultMinWidthForWidest;
					this.MaxWidth = 360;
					this.MaxHeight = 500;
					subtitleLabel.Visibility = Visibility.Visible;
					if (_leftTextLabels.Count > 0)
					{
						foreach (ParsingRichTextBlock item in _leftTextLabels)
						{
							item.Visibility = Visibility.Visible;
						}
					}
					if (_numRightHeadlines > 0)
					{
						foreach (ParsingRichTextBlock item in _rightTextLabels)
						{
							item.Visibility = Visibility.Visible;
						}
					}
					if (_numBottomHeadlines > 0)
					{
						foreach (ParsingRichTextBlock item in _bottomTextLabels)
						{
							item.Visibility = Visibility.Visible;
						}
					}
					if (_timer != null && !_timer.IsEnabled)
					{
						_timer.Start();
					}
				}
				// Small keeps the title and subtitle, collapses all area labels and stops the
				// rotation. MaxWidth is left as it was.
				if (_curVol == Volume.Small)
				{
					this.MinWidth = 100;
					this.MaxHeight = 100;
					subtitleLabel.Visibility = Visibility.Visible;
                    foreach (ParsingRichTextBlock item in _leftTextLabels)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                    foreach (ParsingRichTextBlock item in _rightTextLabels)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                    foreach (ParsingRichTextBlock item in _bottomTextLabels)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
					if (_timer != null && _timer.IsEnabled)
					{
						_timer.Stop();
					}
				}
				else if (_curVol == Volume.Tiny)
				{
					this.MinWidth = 20;
					this.MaxHeight = 50;
					subtitleLabel.Visibility = Visibility.Collapsed;
                    foreach (ParsingRichTextBlock item in _leftTextLabels)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                    foreach (ParsingRichTextBlock item in _rightTextLabels)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                    foreach (ParsingRichTextBlock item in _bottomTextLabels)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
					if (_timer != null && _timer.IsEnabled)
					{
						_timer.Stop();
					}
				}
            }
        }

        /// <summary>
        /// Shrink and Grow pass this node to VolumableHelper and return its result.
        /// </summary>
        public bool Shrink()
        {
            return VolumableHelper.Shrink(this);
        }

        public bool Grow()
        {
            return VolumableHelper.Grow(this);
        }

        /// <summary>
        /// Adds a glow in the active alert color around the border while an alert color is set, and
        /// removes the effect when it is null.
        /// </summary>
        protected override void updateAlertVisuals()
        {
            if (border != null)
            {
                if (ActiveAlertColor == null)
                {
                    border.Effect = null;
                }
                else
                {
                    border.Effect = BareNodeVisual.createGlow(ActiveAlertColor.GetValueOrDefault(Colors.White), 20, 6, this);
                }
            }
        }
    }
}
