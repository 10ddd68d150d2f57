/*
 * Draws a horizontal legend for a color ramp taken from a ColorRampLegendModel. Setting Model or
 * ShowPercentage rebuilds the whole display through rebuildRamp. The control is hidden when there
 * is no model or its Show flag is off. Otherwise rebuildRamp colors the start and end caps, sets
 * the labels and builds a left-to-right LinearGradientBrush from the ramp's splits. It stores
 * _model and _modelRange first, because getDistance reads both to turn each split location into a
 * 0-to-1 offset, and addSplit then adds that split's stops.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.models;

namespace CommonWPF.Visuals {
    /// <summary>
    /// Interaction logic for ColorRampVisualizationHorz.xaml
    /// </summary>
    public partial class ColorRampVisualizationHorz : UserControl {
        /// <summary>
        /// The ramp read from the legend model on each rebuild; set to null when the legend is
        /// hidden.
        /// </summary>
        ITypedColorRampModel<double> _model;
        ColorRampLegendModel _legendModel;
        bool _showPrecentage;

        /// <summary>
        /// Any assignment rebuilds at once, and assigning null hides the control.
        /// </summary>
        public ColorRampLegendModel Model {
            get {
                return _legendModel;
            } set {
                _legendModel = value;
                rebuildRamp();
            }
        }

        /// <summary>
        /// Only the start and end labels in the case with more than one split use this flag.
        /// </summary>
        public bool ShowPercentage {
            get {
                return _showPrecentage;
            }
            set {
                _showPrecentage = value;
                rebuildRamp();
            }
        }

        public string RampId { get; private set; }

        /// <summary>
        /// EndValue minus StartValue, set in rebuildRamp before getDistance is called; zero makes
        /// every split land at offset 0.
        /// </summary>
        double _modelRange;

        public ColorRampVisualizationHorz() {
            InitializeComponent();
            // Stays hidden until a Model with Show set to true is assigned.
            this.Visibility = Visibility.Hidden;
        }

        private void rebuildRamp() {
            if (_legendModel == null || !_legendModel.Show) {
                _model = null;
                this.Visibility = Visibility.Hidden;
                return;
            }
            this.Visibility = Visibility.Visible;
            Title.Content = _legendModel.Title;

            System.Windows.Data.Binding bind = new System.Windows.Data.Binding("Content");
            bind.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self);
            bind.Converter = new VisibilityConverter();
            Title.SetBinding(Label.VisibilityProperty, bind);

            this._model = _legendModel.Model;

            this.RampId = this._model != null ? this._model.RampId : null;
            
            GradientStopCollection grads = new GradientStopCollection();
            // Reset on every rebuild so a previous ramp's range is not reused.
            this._modelRange = 0;

            if (_model != null)
                this._modelRange = (_model.EndValue - _model.StartValue);

            // With no ramp or no splits, the caps become transparent, and grads is set to null so
            // the main Ramp also turns transparent at the end.
            if (_model == null || _model.Splits.Count == 0) {
                StartLabel.Visibility = Visibility.Hidden;
                EndLabel.Visibility = Visibility.Hidden;
                CenterLabel.Visibility = Visibility.Hidden;

                grads = null;
                StartRamp.Fill = new SolidColorBrush(Colors.Transparent);
                EndRamp.Fill = new SolidColorBrush(Colors.Transparent);
            }
            else if (_model.Splits.Count == 1) {
                // With a single split, its value is ignored for placement: the down color sits at
                // 0, the split's stops at 0.5 and the up color at 1, and only the center label
                // shows its location.
                StartLabel.Visibility = Visibility.Hidden;
                EndLabel.Visibility = Visibility.Hidden;
                CenterLabel.Visibility = Visibility.Visible;
                CenterLabel.Content = _model.Splits[0].Location.ToString();

                // Only a Split carries DownColor and UpColor; any other ISplit contributes just
                // its center-color stop.
                Split split = _model.Splits[0] as Split;
                if (split != null) {
                    StartRamp.Fill = new SolidColorBrush(split.DownColor);
                    EndRamp.Fill = new SolidColorBrush(split.UpColor);

                    GradientStop downStop = new GradientStop(split.DownColor, 0);
                    downStop.Freeze();
                    grads.Add(downStop);
                }

                addSplit(grads, _model.Splits[0], 0.5);

                if (split != null) {
                    GradientStop upStop = new GradientStop(split.UpColor, 1.0);
                    upStop.Freeze();
                    grads.Add(upStop);
                }
            }
            else { //values.Count > 1
                StartLabel.Visibility = Visibility.Visible;
                EndLabel.Visibility = Visibility.Visible;
                CenterLabel.Visibility = Visibility.Hidden;

                // For example, StartValue 0 and EndValue 100 with ShowPercentage give "0%" and
                // "100%"; a non-empty Name on the first or last split replaces this text below.
                StartLabel.Content = _model.StartValue.ToString() + (ShowPercentage ? "%": "");
                EndLabel.Content = _model.EndValue.ToString() + (ShowPercentage ? "%" : "");

                Split split = _model.Splits[0] as Split;
                Split nextSplit = _model.Splits[_model.Splits.Count - 1] as Split;
                if (split != null) {
                    StartRamp.Fill = new SolidColorBrush(split.DownColor);
                    if (split.Name != null && split.Name.Length > 0)
                        StartLabel.Content = split.Name;
                }
                if (nextSplit !=  null) {
                    EndRamp.Fill = new SolidColorBrush(nextSplit.UpColor);
                    if (nextSplit.Name != null && nextSplit.Name.Length > 0)
                        EndLabel.Content = nextSplit.Name;
                }

                // The gradient opens at offset 0 with the first split's UpColor and closes at
                // offset 1 with the last split's DownColor.
                if (split != null) {
                    GradientStop upStop = new GradientStop(split.UpColor, 0);
                    upStop.Freeze();
                    grads.Add(upStop);
                }


                // Each split is placed by its value, for example StartValue 0, EndValue 200 and
                // Location 100 give offset 0.5.
                for (int i = 0; i < _model.Splits.Count; i++) {
                    ISplit<double> scout = _model.Splits[i];
                    double center = getDistance(scout.Location);
                    addSplit(grads, scout, center);
                    // Only the first split whose offset falls between 0.475 and 0.525 labels the
                    // center, because the label must still be hidden.
                    if (CenterLabel.Visibility == Visibility.Hidden && center > 0.475 && center < 0.525) {
                        CenterLabel.Visibility = Visibility.Visible;
                        CenterLabel.Content = scout.Location;
                    }
                }

                if (nextSplit != null) {
                    GradientStop downStop = new GradientStop(nextSplit.DownColor, 1);
                    downStop.Freeze();
                    grads.Add(downStop);
                }
            }

            // grads is null only in the case with no splits.
            if (grads == null) {
                Ramp.Fill = new SolidColorBrush(Colors.Transparent);
                return;
            }

            LinearGradientBrush brush = new LinearGradientBrush(grads);
            brush.StartPoint = new Point(0, 0.5);
            brush.EndPoint = new Point(1, 0.5);

            Ramp.Fill = brush;
        }

        /// <summary>
        /// Values outside StartValue..EndValue give offsets below 0 or above 1; nothing clamps
        /// them.
        /// </summary>
        private double getDistance(double location) {
            if (_modelRange == 0)
                return 0;
            return (location - this._model.StartValue) / _modelRange;
        }

        /// <summary>
        /// Adds up to three stops at one offset: down color, center color, then up color.
        /// Double.Epsilon is so small that for any nonzero dist the shifted offsets round back to
        /// dist, so the order in which the stops are added is what separates them.
        /// </summary>
        private void addSplit(GradientStopCollection grads, ISplit<double> splitRoot, double dist) {
            Split split = splitRoot as Split;
            if (split != null) {
                GradientStop down = new GradientStop(split.DownColor, dist - Double.Epsilon);
                down.Freeze();
                grads.Add( down);
            }

            GradientStop gscout = new GradientStop(splitRoot.CenterColor, dist);
            gscout.Freeze();
            grads.Add(gscout);

            if (split != null) {
                GradientStop up = new GradientStop(split.UpColor, dist + Double.Epsilon);
                up.Freeze();
                grads.Add(up);
            }
        }
    }
}
