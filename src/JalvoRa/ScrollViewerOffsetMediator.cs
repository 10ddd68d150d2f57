using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows;

namespace JalvoRa
{
    //http://www.codeproject.com/Articles/33022/Scrolling-Content-in-WPF
    //http://www.codeproject.com/Articles/170353/Animated-Scrolling-in-WPF
    // Used to replace the scrollviewer scroll wheel handling with a custom scrollviewer that dramatically shortens the scroll delta.
    public class ScrollViewerOffsetMediator : FrameworkElement
    {

        public static readonly DependencyProperty ScrollViewerProperty =
            DependencyProperty.Register("ScrollViewer", typeof(ScrollViewer), typeof(ScrollViewerOffsetMediator),
            new PropertyMetadata(OnScrollViewerChanged));

        public ScrollViewer ScrollViewer
        {
            get { return (ScrollViewer)GetValue(ScrollViewerProperty); }
            set { SetValue(ScrollViewerProperty, value); }
        } // end ScrollViewer

        /// <summary>
        /// Only non-null assignments subscribe, and the old viewer is unsubscribed only when the
        /// new value is null, so swapping one viewer directly for another leaves the old wheel
        /// handler attached.
        /// </summary>
        private static void OnScrollViewerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewerOffsetMediator mediator = (ScrollViewerOffsetMediator)o;
            ScrollViewer newValue = (ScrollViewer)e.NewValue;

            if (newValue != null)
            {
                newValue.PreviewMouseWheel += new MouseWheelEventHandler(mediator.CustomPreviewMouseWheel);
                // Applies the current target to a new viewer right away, so it starts at the
                // stored offset.
                newValue.ScrollToVerticalOffset(mediator.VerticalOffsetTarget);
            } // end if
            else
            {
                ScrollViewer oldValue = e.OldValue as ScrollViewer;

                if (oldValue != null)
                {
                    // A new delegate over the same method and target still removes the earlier
                    // subscription.
                    oldValue.PreviewMouseWheel -= new MouseWheelEventHandler(mediator.CustomPreviewMouseWheel);
                } // end if
            } // end else
        } // end OnScrollViewerChanged

        private void CustomPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double delta = e.Delta;

            ScrollViewer scrollViewer = (ScrollViewer)sender;

            /// make positive or negative scroll delta
            delta = delta / Math.Abs(delta);

            /// manually adjust this for appropriate scroll speed.
            double customTarget = scrollViewer.VerticalOffset - delta * 8;

            // Set gets animated value (so far) for scroll offset.
            if (VerticalScrollOffset != scrollViewer.VerticalOffset)
            {
                // This assures continuous animation to the target, 
                // before the last animation has been over.
                VerticalScrollOffset = scrollViewer.VerticalOffset;
            } // end if
            
            // Keep the horizontal target at the viewer's current position so the wheel only moves vertically.
            SetCurrentValue(HorizontalOffsetTargetProperty, scrollViewer.HorizontalOffset);

            // Use dampened Target to update apparent Target
            if (customTarget < 0)
            {
                VerticalOffsetTarget = 0;
            } // end if
            else if (customTarget > scrollViewer.ScrollableHeight)
            {
                VerticalOffsetTarget = scrollViewer.ScrollableHeight;
            } // end else if
            else
            {
                VerticalOffsetTarget = customTarget;
            } // end else

            /// we need to handle mouse wheel event
            /// otherwise default behavior will scroll
            /// with delta rate of 120.
            e.Handled = true;
        } // end customPreviewMouseWheel
        
        public static readonly DependencyProperty VerticalOffsetTargetProperty =
            DependencyProperty.Register("VerticalOffsetTarget", typeof(double), typeof(ScrollViewerOffsetMediator),
            new PropertyMetadata(OnVerticalOffsetChanged));

        public double VerticalOffsetTarget
        {
            get { return (double)GetValue(VerticalOffsetTargetProperty); }
            set { SetValue(VerticalOffsetTargetProperty, value); }
        } // end VerticalOffsetTarget

        public static readonly DependencyProperty HorizontalOffsetTargetProperty =
            DependencyProperty.Register("HorizontalOffsetTarget", typeof(double), typeof(ScrollViewerOffsetMediator),
            new PropertyMetadata(OnHorizontalOffsetChanged));
        
        public double HorizontalOffsetTarget
        {
            get { return (double)GetValue(HorizontalOffsetTargetProperty); }
            set { SetValue(HorizontalOffsetTargetProperty, value); }
        } // end HorizontalOffsetTarget

        /// <summary>
        /// Animates both axes toward their targets, even when only one target changed.
        /// </summary>
        private void animateScroller(ScrollViewerOffsetMediator mediator)
        {
            ScrollViewer scroller = mediator.ScrollViewer;

            // Animation duration.
            Duration duration = new Duration(ScrollingTime);
            
            // Calculate keyframe.
            KeyTime keyTime = ScrollingTime;

            // Chosed keyspline for exponential smoothing.
            KeySpline keyspline = ScrollingSpline;

            // Create a key framed-animation.
            DoubleAnimationUsingKeyFrames horizontalAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames verticalAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();

            // Create keyframe for target, using spline and keytime.
            SplineDoubleKeyFrame provokedHorizontalKeyFrame = new SplineDoubleKeyFrame(HorizontalOffsetTarget, keyTime, keyspline);
            SplineDoubleKeyFrame provokedVerticalKeyFrame = new SplineDoubleKeyFrame(VerticalOffsetTarget, keyTime, keyspline);


            // Assure continuous animation, by feeding the scroll viewers value to animations' starting value.
            if (mediator.HorizontalScrollOffset != scroller.HorizontalOffset)
            {
                horizontalAnimationUsingKeyFrames.KeyFrames.Add(new SplineDoubleKeyFrame(mediator.ScrollViewer.HorizontalOffset, KeyTime.FromTimeSpan(new TimeSpan(0)), keyspline));
            }

            // Add keyframe.
            horizontalAnimationUsingKeyFrames.KeyFrames.Add(provokedHorizontalKeyFrame);

            // Assure continuous animation, by feeding the scroll viewers value to animations' starting value.
            if (mediator.VerticalScrollOffset != scroller.VerticalOffset)
            {
                verticalAnimationUsingKeyFrames.KeyFrames.Add(new SplineDoubleKeyFrame(mediator.ScrollViewer.VerticalOffset, KeyTime.FromTimeSpan(new TimeSpan(0)), keyspline));
            }

            // Add keyframe.
            verticalAnimationUsingKeyFrames.KeyFrames.Add(provokedVerticalKeyFrame);

            // Begin animation.
            mediator.BeginAnimation(HorizontalScrollOffsetProperty, horizontalAnimationUsingKeyFrames);
            mediator.BeginAnimation(VerticalScrollOffsetProperty, verticalAnimationUsingKeyFrames);
        } // end animateScroller()

        public static readonly DependencyProperty ScrollableHeightMultiplierProperty =
            DependencyProperty.Register("ScrollableHeightMultiplier", typeof(double), typeof(ScrollViewerOffsetMediator),
            new PropertyMetadata(OnScrollableHeightMultiplierChanged));
        
        public double ScrollableHeightMultiplier
        {
            get { return (double)GetValue(ScrollableHeightMultiplierProperty); }
            set { SetValue(ScrollableHeightMultiplierProperty, value); }
        } // end ScrollableHeightMultiplier
        
        // animates the scroller towards the new vertical target
        public static void OnVerticalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {

            ScrollViewerOffsetMediator mediator = (ScrollViewerOffsetMediator)o;

            if (mediator.ScrollViewer != null)
            {
                mediator.animateScroller(mediator);
            } // end if
        } // end OnVerticalOffsetChanged

        // animates the scroller towards the new horizontal target
        public static void OnHorizontalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {

            ScrollViewerOffsetMediator mediator = (ScrollViewerOffsetMediator)o;

            if (mediator.ScrollViewer != null)
            {
                mediator.animateScroller(mediator);
            } // end if
        } // end OnHorizontalOffsetChanged

        // converts multiplier into real vertical offset
        public static void OnScrollableHeightMultiplierChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewerOffsetMediator mediator = (ScrollViewerOffsetMediator)o;
            ScrollViewer scrollViewer = mediator.ScrollViewer;

            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue * scrollViewer.ScrollableHeight);
            } // end if
        } // end OnScrollableHeightMultiplierChanged
        
        public static readonly DependencyProperty VerticalScrollOffsetProperty =
            DependencyProperty.Register("VerticalScrollOffset", typeof(double), typeof(ScrollViewerOffsetMediator),
            new PropertyMetadata(0.0, OnVerticalScrollOffsetChanged));

        public double VerticalScrollOffset
        {
            get { return (double)GetValue(VerticalScrollOffsetProperty); }
            set { SetValue(VerticalScrollOffsetProperty, value); }
        } // end VerticalScrollOffsetProperty

        public static readonly DependencyProperty HorizontalScrollOffsetProperty =
            DependencyProperty.Register("HorizontalScrollOffset", typeof(double), typeof(ScrollViewerOffsetMediator),
            new PropertyMetadata(0.0, OnHorizontalScrollOffsetChanged));

        public double HorizontalScrollOffset
        {
            get { return (double)GetValue(HorizontalScrollOffsetProperty); }
            set { SetValue(HorizontalScrollOffsetProperty, value); }
        } // end HorizontalScrollOffsetProperty

        /// <summary>
        /// The animated value is pushed into the viewer on every frame, since the viewer's own
        /// offsets cannot be animated directly.
        /// </summary>
        public static void OnVerticalScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewerOffsetMediator mediator = (ScrollViewerOffsetMediator)d;
            if (mediator.ScrollViewer != null)
            {
                mediator.ScrollViewer.ScrollToVerticalOffset((double)e.NewValue);
            }
        } // end OnVerticalScrollOffsetChanged

        private static void OnHorizontalScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewerOffsetMediator mediator = (ScrollViewerOffsetMediator)d;
            if (mediator.ScrollViewer != null)
            {
                mediator.ScrollViewer.ScrollToHorizontalOffset((double)e.NewValue);
            }
        } // end OnHorizontalScrollOffsetChanged
        
        public static readonly DependencyProperty ScrollingTimeProperty =
            DependencyProperty.Register("ScrollingTime", typeof(TimeSpan), typeof(ScrollViewerOffsetMediator),
            new PropertyMetadata(new TimeSpan(0, 0, 0, 1, 0)));
        
        public TimeSpan ScrollingTime
        {
            get { return (TimeSpan)GetValue(ScrollingTimeProperty); }
            set { SetValue(ScrollingTimeProperty, value); }
        } // end ScrollingTime
        
        public static readonly DependencyProperty ScrollingSplineProperty =
            DependencyProperty.Register("ScrollingSpline", typeof(KeySpline), typeof(ScrollViewerOffsetMediator),
            new PropertyMetadata(new KeySpline(0.0, 0.65, 1.0, 1.0)));

        public KeySpline ScrollingSpline
        {
            get { return (KeySpline)GetValue(ScrollingSplineProperty); }
            set { SetValue(ScrollingSplineProperty, value); }
        } // end ScrollingSpline
    } // end ScrollViewerOffsetMediator
} // end namespace JalvoRa
