/*
 * Displays a string split into plain runs, colored runs, images and clickable links across three
 * TextBlocks: one docked left, one docked right, and a center one that fills the rest of the
 * panel. setText walks an ordered list of TextFormat ranges and adds plain Runs for the gaps
 * between them. It builds each link through parseColorsFromLink, whose child ranges are offsets
 * from the link's own start. Links aligned Left or Right go into the side boxes and everything
 * else goes into the center box; side boxes left empty are taken out of the panel until the next
 * setText puts them back. Each blinking link gets its own storyboard, which the Completed handler
 * restarts only while the link is listed in _blinkingLinks; both setText and detaching from the
 * visual tree clear that list. Link clicks are passed on as LinkClicked, carrying the link's
 * element id and callback string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.utilities;
using CommonWPF;
using System.Collections.Generic;

namespace NodeLinkChart.Visual
{
    public class ParsingRichTextBox : DockPanel
    {
        #region private Fields

        /// <summary>
        /// Supplies Image elements by image id, both for top-level Image formats and for images
        /// inside links.
        /// </summary>
        private ITextImageProvider tip;
        /// <summary>
        /// Maps a format's change type to the Color given to each ColoredRun.
        /// </summary>
        private ITextColorProvider tcp;
        private Storyboard _blinkStoryboard = new Storyboard();
        /// <summary>
        /// blinkStoryboard_Completed restarts a storyboard only while its target link is listed
        /// here, so clearing this list ends every blink cycle after its current pass.
        /// </summary>
        private List<CallbackHyperLink> _blinkingLinks = new List<CallbackHyperLink>();
        private TextBlock _leftBox = new TextBlock();
        private TextBlock _rightBox = new TextBlock();
        /// <summary>
        /// Kept as the last child so that, with DockPanel's default last-child fill, it takes
        /// whatever width the side boxes leave.
        /// </summary>
        private TextBlock _centerBox = new TextBlock();
        private DockPanel _dock = new DockPanel();
        /// <summary>
        /// The LinkClicked and LinkTooltipVisible delegates are held in these fields so
        /// OnVisualParentChanged can drop every subscriber at once by setting them to null.
        /// </summary>
        private EventHandler<LinkClickedEventArgs> linkClicked;
        private EventHandler<LinkTooltipVisibleEventArgs> linkTooltipVisible;
        


        #endregion //private Fields


        #region Events

        public event EventHandler<LinkClickedEventArgs> LinkClicked
        {
            add { linkClicked += value; }
            remove { linkClicked -= value; }
        }



        public event EventHandler<LinkTooltipVisibleEventArgs> LinkTooltipVisible
        {
            add { linkTooltipVisible += value; }
            remove { linkTooltipVisible -= value; }
        }

        #endregion // Events

        #region Properties

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        #endregion // Properties


        #region Dependency Property and Event Fields

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(ParsingRichTextBox));
        #endregion // Dependency Property and Event Fields


        /// <summary>
        /// Both providers are stored without checks: tcp is used for every ColoredRun format, and
        /// tip for every top-level Image format.
        /// </summary>
        public ParsingRichTextBox(ITextColorProvider colorProvider, ITextImageProvider imageProvider)
        {
            tcp = colorProvider;
            tip = imageProvider;

            Cursor = Cursors.Arrow;

            // The brush is static, so it is created only by the first constructor call and frozen.
            // Each link gets its own unfrozen clone, so that its opacity can be animated or set.
            if (_defaultBrush == null)
            {
                _defaultBrush = new SolidColorBrush(Colors.White);
                _defaultBrush.Freeze();
            }

            _leftBox.TextAlignment = TextAlignment.Left;
            _rightBox.TextAlignment = TextAlignment.Right;
            _centerBox.TextAlignment = TextAlignment.Center;
            // Order matters: the center box must stay the last child so that it fills the space
            // between the docked side boxes.
            Children.Add(_leftBox);
            Children.Add(_rightBox);
            Children.Add(_centerBox);
            DockPanel.SetDock(_leftBox, Dock.Left);
            DockPanel.SetDock(_rightBox, Dock.Right);
        }

        #region Methods

        /// <summary>
        /// True lets all three boxes grow to the natural single-line width of their text. False
        /// wraps the text and trims any overflow with an ellipsis.
        /// </summary>
        public void setWidthToContent(bool sizeToContent)
        {
            if (sizeToContent)
            {
                _leftBox.TextWrapping = TextWrapping.NoWrap;
                _leftBox.TextTrimming = TextTrimming.None;
                _rightBox.TextWrapping = TextWrapping.NoWrap;
                _rightBox.TextTrimming = TextTrimming.None;
                _centerBox.TextWrapping = TextWrapping.NoWrap;
                _centerBox.TextTrimming = TextTrimming.None;
            }
            else
            {
                _leftBox.TextWrapping = TextWrapping.Wrap;
                _leftBox.TextTrimming = TextTrimming.CharacterEllipsis;
                _rightBox.TextWrapping = TextWrapping.Wrap;
                _rightBox.TextTrimming = TextTrimming.CharacterEllipsis;
                _centerBox.TextWrapping = TextWrapping.Wrap;
                _centerBox.TextTrimming = TextTrimming.CharacterEllipsis;
            }
        }

        /// <summary>
        /// Rebuilds all three boxes from textToParse. formats must be sorted by StartChar, must not
        /// overlap, and must lie within the text with EndChar not before StartChar, because every
        /// gap and range is cut with Substring, which throws on a negative length or an
        /// out-of-range index. elementId is stamped on every link and returned in LinkClicked.
        /// Example: "Hello World!" with one ColoredRun from 6 to 11 gives Run "Hello ", a colored
        /// Span "World", then Run "!".
        /// </summary>
        public void setText(string textToParse, List<TextFormat> formats, string elementId)
        {
            // clean out the old elements
            _leftBox.Inlines.Clear();
            _rightBox.Inlines.Clear();
            _centerBox.Inlines.Clear();
            // Clearing this list stops storyboards from the previous text from restarting after
            // their current pass.
            _blinkingLinks.Clear();
            // Boxes removed by an earlier call are put back, with center kept last.
            if (!Children.Contains(_leftBox))
            {
                Children.Insert(0, _leftBox);
            }
            if (!Children.Contains(_rightBox))
            {
                Children.Insert(Children.IndexOf(_centerBox), _rightBox);
            }
            _centerBox.Text = "";
            // With no formats, the whole text goes into the center box as left-aligned plain text;
            // the side boxes stay in the panel but empty.
            if (formats == null || formats.Count == 0)
            {
                _centerBox.TextAlignment = TextAlignment.Left;
                _centerBox.Text = textToParse;
                return;
            }

            // initialize variables
            int startCharBeforeFormat = 0;
            // Plain text before the first format; if formats[0].StartChar is 0, this Run is empty.
            int nextFormatStart = textToParse.Length;
            if(formats != null && formats.Count > 0)
            {
                // ordered list so first one is first change
                nextFormatStart = formats[0].StartChar;
            }
            // create a run for text prior to link
            string runText = textToParse.Substring(startCharBeforeFormat, nextFormatStart - startCharBeforeFormat);
            _centerBox.Inlines.Add(new Run(runText));
            startCharBeforeFormat = nextFormatStart;
            if (formats != null)
            {
                int index = 0;
                // After each format, the gap up to the next format's StartChar goes into the
                // center box as a plain Run, even when the format itself went into a side box.
                foreach (TextFormat changeInfo in formats)
                {
                    switch (changeInfo.FormatType)
                    {
                        case TextFormat.Type.LinkString:
                            {
                                // create a link
                                CallbackHyperLink ch = new CallbackHyperLink();
                                // The tooltip appears with no delay and stays up for as long as
                                // 3,600,000 ms (one hour) while hovered.
                                ToolTipService.SetShowDuration(ch, 3600000);
                                ToolTipService.SetInitialShowDelay(ch, 0);
                                // The clone of the frozen shared brush means that animating or
                                // setting Foreground.Opacity changes only this link. Setting
                                // TextDecorations to null removes the Hyperlink's default
                                // underline until the mouse enters.
                                ch.Foreground = _defaultBrush.Clone();
                                ch.CallBack = changeInfo.Callback;
                                ch.ElementId = elementId;
                                ch.TextDecorations = null;
                                ch.ToolTip = changeInfo.Tooltip;
                                ch.Click += new System.Windows.RoutedEventHandler(ch_Click);
                                ch.MouseEnter += new System.Windows.Input.MouseEventHandler(ch_MouseEnter);
                                ch.MouseLeave += new System.Windows.Input.MouseEventHandler(ch_MouseLeave);


                                // Blinking for links
                                if (changeInfo.LinkModel.Blink)
                                {
                                    // The opacity keeps its normal value for BlinkDurationOn
                                    // seconds (the BeginTime), then is forced to 0 for
                                    // BlinkDurationOff seconds. FillBehavior.Stop drops the
                                    // animated value at the end, and the Completed handler
                                    // restarts the storyboard. With On 1 and Off 0.5, the link
                                    // shows for 1 s and hides for 0.5 s, a 1.5 s cycle.
                                    DoubleAnimation _off = new DoubleAnimation();
                                    _off.From = 0;
                                    _off.To = 0;
                                    _off.FillBehavior = FillBehavior.Stop;
                                    _off.Duration = new Duration(TimeSpan.FromSeconds(changeInfo.LinkModel.BlinkDurationOff));
                                    _off.BeginTime = TimeSpan.FromSeconds(changeInfo.LinkModel.BlinkDurationOn);

                                    Storyboard blinkStoryboard = new Storyboard();
                                    Timeline.SetDesiredFrameRate(blinkStoryboard, 10);

                                    // The storyboard's single child targets this link;
                                    // blinkStoryboard_Completed reads that target back to decide
                                    // whether to restart.
                                    Storyboard.SetTarget(_off, ch);
                                    Storyboard.SetTargetProperty(_off, new PropertyPath("Foreground.Opacity"));
                                    blinkStoryboard.Children.Add(_off);

                                    blinkStoryboard.Completed += new System.EventHandler(blinkStoryboard_Completed);

                                    _blinkingLinks.Add(ch);
                                    blinkStoryboard.Begin();
                                }

                                // get the string
                                parseColorsFromLink(changeInfo, ref textToParse, ch);

                                // parseColorsFromLink fills in the link's text, colored sub-runs
                                // and images before the link is placed. The alignment picks the
                                // box: anything other than Left or Right goes to the center.
                                if (changeInfo.LinkModel.LinkHAlignment == HorizontalAlignment.Left)
                                {
                                    _leftBox.Inlines.Add(ch);

                                }
                                else if (changeInfo.LinkModel.LinkHAlignment == HorizontalAlignment.Right)
                                {
                                    _rightBox.Inlines.Add(ch);
                                }
                                else
                                {
                                    _centerBox.Inlines.Add(ch);
                                }

                                break;
                            }
                        case TextFormat.Type.ColoredRun:
                            {
                                // Top-level colored ranges are wrapped in a Span, which is the
                                // shape updateColors looks for.
                                runText = textToParse.Substring(changeInfo.StartChar, changeInfo.EndChar - changeInfo.StartChar );
                                ColoredRun cr = new ColoredRun(runText);
                                cr.TextColor = tcp.getTextColor(changeInfo.ChangeType);
                                Span s = new Span(cr);
                                _centerBox.Inlines.Add(s);
                                break;
                            }
                        case TextFormat.Type.Image:
                            {
                                // A null image adds no inline, but the text range it covered is
                                // still skipped, because startCharBeforeFormat moves to its
                                // EndChar.
                                System.Windows.Controls.Image img = tip.getImage(changeInfo.ImageId);
                                if (img != null)
                                {
                                    _centerBox.Inlines.Add(img);
                                }
                                break;
                            }
                    }
                    // EndChar is exclusive, so the next plain text starts exactly here.
                    startCharBeforeFormat = changeInfo.EndChar;
                    if (index < formats.Count - 1)
                    {
                        // multiple changeInfos so add the text before the next one
                        nextFormatStart = formats[index + 1].StartChar;
                        runText = textToParse.Substring(startCharBeforeFormat, nextFormatStart - startCharBeforeFormat);
                        _centerBox.Inlines.Add(new Run(runText));
                        startCharBeforeFormat = nextFormatStart;

                    }
                    index++;
                }


            }



            // Text after the last format's EndChar goes into the center box.
            if (startCharBeforeFormat < textToParse.Length)
            {
                runText = textToParse.Substring(startCharBeforeFormat);
                _centerBox.Inlines.Add(new Run(runText));
            }


            // get rid of extra space available on 1 side
            if (_leftBox.Inlines.Count > 0 && _rightBox.Inlines.Count == 0)
            {
                // Only left links: the right box leaves the panel, so the center box reaches the
                // right edge and its text is aligned against that edge instead of leaving an empty
                // right column.
                _centerBox.TextAlignment = TextAlignment.Right;
                Children.Remove(_rightBox);
                BindingOperations.ClearAllBindings(_rightBox);
            }
            else if (_leftBox.Inlines.Count == 0 && _rightBox.Inlines.Count > 0)
            {
                // Only right links: the mirror case, so the center box reaches the left edge and
                // its text is aligned left.
                _centerBox.TextAlignment = TextAlignment.Left;
                Children.Remove(_leftBox);
                BindingOperations.ClearAllBindings(_leftBox);
            }
            else if (_leftBox.Inlines.Count > 0 && _rightBox.Inlines.Count > 0)
            {
                // Links on both sides: the center text is centered between them.
                _centerBox.TextAlignment = TextAlignment.Center;
            }
            else
            {
                // No side links: both side boxes leave the panel and the center box spans the full
                // width, left-aligned; the next setText inserts them again.
                _centerBox.TextAlignment = TextAlignment.Left;
                Children.Remove(_leftBox);
                Children.Remove(_rightBox);
                BindingOperations.ClearAllBindings(_leftBox);
                BindingOperations.ClearAllBindings(_rightBox);
            }
        }

        /// <summary>
        /// Recolors ColoredRuns through the given manager, or back to their stored colors when it
        /// is null. Only ColoredRuns directly inside a Span are reached. Top-level colored runs are
        /// wrapped in Spans, and links are Hyperlinks and therefore Spans too, so colored runs
        /// inside links are found in every box.
        /// </summary>
        public void updateColors(ColorManager colorManager)
        {
            foreach (Inline i in _leftBox.Inlines)
            {
                Span s = i as Span;
                if (s != null)
                {
                    foreach (Inline si in s.Inlines)
                    {
                        ColoredRun cr = si as ColoredRun;
                        if (cr != null)
                        {
                            cr.updateColors(colorManager);
                        }
                    }
                }
            }
            foreach (Inline i in _centerBox.Inlines)
            {
                Span s = i as Span;
                if (s != null)
                {
                    foreach (Inline si in s.Inlines)
                    {
                        ColoredRun cr = si as ColoredRun;
                        if (cr != null)
                        {
                            cr.updateColors(colorManager);
                        }
                    }
                }
            }
            foreach (Inline i in _rightBox.Inlines)
            {
                Span s = i as Span;
                if (s != null)
                {
                    foreach (Inline si in s.Inlines)
                    {
                        ColoredRun cr = si as ColoredRun;
                        if (cr != null)
                        {
                            cr.updateColors(colorManager);
                        }
                    }
                }
            }
        }

        #endregion // Methods
        /// <summary>
        /// Restores full opacity on every link in all boxes, then restarts the storyboard that
        /// raised the event while its link is still shown, keeping the blink cycle going.
        /// </summary>
        private void blinkStoryboard_Completed(object sender, System.EventArgs e)
        {
            foreach (Inline i in _leftBox.Inlines)
            {
                if (i is CallbackHyperLink)
                {
                    i.Foreground.Opacity = 1.0;
                }
            }
            foreach (Inline i in _rightBox.Inlines)
            {
                if (i is CallbackHyperLink)
                {
                    i.Foreground.Opacity = 1.0;
                }
            }
            foreach (Inline i in _centerBox.Inlines)
            {
                if (i is CallbackHyperLink)
                {
                    i.Foreground.Opacity = 1.0;
                }
            }
            // sender is the storyboard's ClockGroup; the storyboard is recovered from its
            // Timeline, and the target of its first child is the link it animates.
            Storyboard sb = (Storyboard)((ClockGroup)sender).Timeline;
            if (sb.Children.Count > 0 && _blinkingLinks.Contains(Storyboard.GetTarget(sb.Children[0]) as CallbackHyperLink))
            {
                sb.Begin();
            }
        }
        #region Overrides
        /// <summary>
        /// When the panel leaves the visual tree, subscribers are dropped, blink cycles stop after
        /// their current pass, and the link handlers are unhooked. Removing with new delegate
        /// instances works because delegates compare equal by target and method.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (VisualParent == null)
            {
                // node is removed from the tree so get rid of references
                linkClicked = null;
                linkTooltipVisible = null;
                _blinkingLinks.Clear();
                foreach (Inline l in _leftBox.Inlines)
                {
                    if (l is CallbackHyperLink)
                    {
                        CallbackHyperLink ch = (CallbackHyperLink)l;
                        ch.Click -= new System.Windows.RoutedEventHandler(ch_Click);
                        ch.MouseEnter -= new System.Windows.Input.MouseEventHandler(ch_MouseEnter);
                        ch.MouseLeave -= new System.Windows.Input.MouseEventHandler(ch_MouseLeave);
                    }
                }
                foreach (Inline l in _centerBox.Inlines)
                {
                    if (l is CallbackHyperLink)
                    {
                        CallbackHyperLink ch = (CallbackHyperLink)l;
                        ch.Click -= new System.Windows.RoutedEventHandler(ch_Click);
                        ch.MouseEnter -= new System.Windows.Input.MouseEventHandler(ch_MouseEnter);
                        ch.MouseLeave -= new System.Windows.Input.MouseEventHandler(ch_MouseLeave);
                    }
                }
                foreach (Inline l in _rightBox.Inlines)
                {
                    if (l is CallbackHyperLink)
                    {
                        CallbackHyperLink ch = (CallbackHyperLink)l;
                        ch.Click -= new System.Windows.RoutedEventHandler(ch_Click);
                        ch.MouseEnter -= new System.Windows.Input.MouseEventHandler(ch_MouseEnter);
                        ch.MouseLeave -= new System.Windows.Input.MouseEventHandler(ch_MouseLeave);
                    }
                }
            }
        }

        /// <summary>
        /// Empty override, so the base class's OnMouseDown is not called.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Fills link cs with its text. The ranges in f.Children are offsets from f.StartChar and
        /// must be sorted and lie within the link. Example: a link from 10 to 20 with a ColoredRun
        /// child from 2 to 5 gives Run 10..12, a colored run 12..15, then Run 15..20 of
        /// textToParse. Children of other types add nothing, but their ranges are still skipped.
        /// </summary>
        private void parseColorsFromLink(TextFormat f, ref string textToParse, CallbackHyperLink cs)
        {


            // create a link
            int startCharBeforeChange = f.StartChar;
            int nextChangeStart = f.EndChar;
            if (f.Children.Count > 0)
            {
                // Overall change had a subchange, first subchange will be index 0, so get the start of that to get the link
                nextChangeStart = f.Children[0].StartChar + f.StartChar;
            }
            // Link text before the first child, or the whole link when it has no children.
            string runText = textToParse.Substring(startCharBeforeChange, nextChangeStart - startCharBeforeChange);
            cs.Inlines.Add(runText);
            startCharBeforeChange = nextChangeStart;
            int index = 0;
            foreach (TextFormat changeInfo in f.Children)
            {
                switch (changeInfo.FormatType)
                {
                    case TextFormat.Type.ColoredRun:
                        {
                            
                            // The colored run is added to the link in its change type's color.
                            runText = textToParse.Substring(changeInfo.StartChar +f.StartChar , changeInfo.EndChar +f.StartChar - (changeInfo.StartChar + f.StartChar));
                            // Unlike top-level colored runs, these go straight into the link; the
                            // link is itself a Span, so updateColors still reaches them.
                            ColoredRun cr = new ColoredRun(runText);
                            cr.TextColor = tcp.getTextColor(changeInfo.ChangeType);
                            cs.Inlines.Add(cr);
                            break;
                        }
                    case TextFormat.Type.Image:
                        {
                            if (tip != null)
                            {
                                System.Windows.Controls.Image img = tip.getImage(changeInfo.ImageId);
                                if (img != null)
                                {
                                    cs.Inlines.Add(img);
                                    // Binding the image's opacity to the link's brush opacity
                                    // makes the image blink along with the link text.
                                    Binding b = new Binding("Foreground.Opacity");
                                    b.Source = cs;
                                    img.SetBinding(OpacityProperty, b);
                                }
                            }
                            break;
                        }
                }

                // The child's EndChar, shifted to an absolute position in the text.
                startCharBeforeChange = changeInfo.EndChar + f.StartChar;
                if (index < f.Children.Count - 1)
                {
                    // multiple changeInfos so add the text before the next one
                    nextChangeStart = f.Children[index + 1].StartChar + f.StartChar;
                    runText = textToParse.Substring(startCharBeforeChange, nextChangeStart - startCharBeforeChange);
                    Run r = new Run(runText);
                    cs.Inlines.Add(r);
                    startCharBeforeChange = nextChangeStart;

                }
                index++;
            }

            // Any link text left after the last child, up to the link's EndChar.
            if (startCharBeforeChange < f.EndChar)
            {
                runText = textToParse.Substring(startCharBeforeChange, f.EndChar - startCharBeforeChange);
                Run r = new Run(runText);
                cs.Inlines.Add(r);
            }
        }
        #endregion // Overrides

        /// <summary>
        /// Hyperlink that carries the callback string and element id which ch_Click passes on in
        /// LinkClicked.
        /// </summary>
        public class CallbackHyperLink : Hyperlink
        {
            public CallbackHyperLink() { }
            public CallbackHyperLink(Inline childInline) : base(childInline) { }
            public string CallBack
            {
                get { return (string)GetValue(CallBackProperty); }
                set { SetValue(CallBackProperty, value); }
            }

            public string ElementId
            {
                get { return (string)GetValue(ElementIdProperty); }
                set { SetValue(ElementIdProperty, value); }
            }

            public static readonly DependencyProperty CallBackProperty =
                DependencyProperty.Register("CallBack", typeof(string), typeof(CallbackHyperLink));
            public static readonly DependencyProperty ElementIdProperty =
                DependencyProperty.Register("ElementId", typeof(string), typeof(CallbackHyperLink));

        }
        // Colored run to actually display text with a color
        public class ColoredRun : Run
        {

            public ColoredRun()
                : base()
            {
                ;
            }
            public ColoredRun(string text)
                : base(text)
            {
                ;
            }
            public ColoredRun(string text, TextPointer insertionPosition)
                : base(text, insertionPosition)
            {
                ;
            }
            /// <summary>
            /// Only this setter also replaces Foreground; a value put on TextColorProperty by a
            /// binding or by SetValue leaves the brush unchanged.
            /// </summary>
            public Color TextColor
            {
                get { return (Color)GetValue(TextColorProperty); }
                set
                {
                    SetValue(TextColorProperty, value);
                    Foreground = new SolidColorBrush(value);
                }
            }

            /// <summary>
            /// TextColor itself is never changed here, so repeated calls always map from the same
            /// base color; passing null restores that base color.
            /// </summary>
            public void updateColors(ColorManager colorManager)
            {
                if (colorManager != null)
                {
                    Foreground = new SolidColorBrush(colorManager.GetForegroundColor(TextColor));
                }
                else
                {
                    Foreground = new SolidColorBrush(TextColor);
                }
            }

            public static readonly DependencyProperty TextColorProperty = DependencyProperty.Register("TextColor",
                typeof(Color),
                typeof(ColoredRun));

        }

        #region Event handlers

        /// <summary>
        /// Nothing is raised unless CallBack and ElementId are both set and LinkClicked has a
        /// subscriber.
        /// </summary>
        void ch_Click(object sender, System.EventArgs e)
        {
            CallbackHyperLink ch = sender as CallbackHyperLink;
            if (ch == null || ch.CallBack == null || ch.ElementId == null)
            {
                return;
            }
            if (linkClicked != null)
            {
                LinkClickedEventArgs args = new LinkClickedEventArgs(ch.ElementId, ch.CallBack);
                linkClicked(this, args);

            }

        }

        void ch_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CallbackHyperLink ch = sender as CallbackHyperLink;
            if (ch == null)
            {
                return;
            }
            ch.TextDecorations = null;
        }

        /// <summary>
        /// The underline is shown only while the mouse is over the link, since links are created
        /// without one.
        /// </summary>
        void ch_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CallbackHyperLink ch = sender as CallbackHyperLink;
            if (ch == null)
            {
                return;
            }
            ch.TextDecorations = TextDecorations.Underline;
        }
        #endregion
        #region Fields

        /// <summary>
        /// Shared by all instances; created and frozen by the first constructor call.
        /// </summary>
        static SolidColorBrush _defaultBrush = null;
        #endregion
    }
}
