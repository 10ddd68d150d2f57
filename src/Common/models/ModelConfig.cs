/*
 * Holds legend settings for color ramps. ColorRampLegendModel pairs a ramp model keyed by double
 * with a title and a show flag. CategoricalRampLegendModel does the same for a ramp keyed by
 * string and adds whether values are shown and a column count. Every value is set once by a
 * constructor behind a private setter, so each instance is fixed after construction.
 */
using System.Xml.Serialization;
using Common.configuration;
using Common.models;
using Common.utilities;



namespace Common.models
{
    /// <summary>
    /// Legend settings for a continuous color ramp.
    /// </summary>
    public class ColorRampLegendModel : IRampLegendModel<double>
    {
        public ITypedColorRampModel<double> Model { get; private set; }

        public string Title
        {
            get;
            private set;
        }
        public bool Show
        {
            get;
            private set;
        }

        public ColorRampLegendModel(string title, bool show, ITypedColorRampModel<double> colorRamp)
        {
            Model = colorRamp;
            Title = title;
            Show = show;
        }
    }


    /// <summary>
    /// Legend settings for a categorical color ramp.
    /// </summary>
    public class CategoricalRampLegendModel : IRampLegendModel<string>
    {
        public ITypedColorRampModel<string> Model { get; private set; }


        public string Title
        {
            get;
            private set;
        }
        public bool Show { get; private set; }
        public bool ShowValues
        {
            get;
            private set;
        }
        public int NumColumns
        {
            get;
            private set;
        }

        /// <summary>
        /// All arguments are stored as given; numCols is not range-checked here.
        /// </summary>
        public CategoricalRampLegendModel(string title, bool show, ITypedColorRampModel<string> categoryRamp, bool showVals, int numCols)
        {
            Model = categoryRamp;
            Title = title;
            Show = show;
            ShowValues = showVals;
            NumColumns = numCols;
        }

    }

}
