/*
 * Shows a cluster chart's legend as a stack panel holding at most one continuous color ramp and
 * one categorical ramp. Setting either dependency property goes through onCRMChanged, which builds
 * the matching control the first time. After that, it only gives the existing control the new
 * model. Each update removes the control and adds it back, so the most recently updated legend
 * sits last in the stack. ForegroundOverride is pushed to every Control child when it changes, and
 * to a legend whenever that legend is added.
 */
using Common.models;
using CommonWPF.Visuals;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NodeLinkChart.Visual.ClusterChart
{
   public class ClusterLegend:StackPanel
   {
      public ClusterLegend()
      {
         HorizontalAlignment = HorizontalAlignment.Stretch;
      }
      public ColorRampLegendModel ColorRampModel
      {
         get { return (ColorRampLegendModel)GetValue(ColorRampModelProperty); }
         set { SetValue(ColorRampModelProperty, value); }
      }

      public CategoricalRampLegendModel CategoricalRampModel
      {
         get { return (CategoricalRampLegendModel)GetValue(CategoricalRampModelProperty); }
         set { SetValue(CategoricalRampModelProperty, value); }
      }


      /// <summary>
      /// Both properties share onCRMChanged, which picks its branch by the new value's type;
      /// setting either to null matches neither branch and leaves the current legend in place.
      /// </summary>
      public static readonly DependencyProperty ColorRampModelProperty =
              DependencyProperty.Register("ColorRampModel",
              typeof(ColorRampLegendModel),
              typeof(ClusterLegend),
              new PropertyMetadata(null, onCRMChanged));

      public static readonly DependencyProperty CategoricalRampModelProperty =
            DependencyProperty.Register("CategoricalRampModel",
            typeof(CategoricalRampLegendModel),
            typeof(ClusterLegend),
            new PropertyMetadata(null, onCRMChanged));


      public static void onCRMChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
         ClusterLegend leg = o as ClusterLegend;
         if (leg != null)
         {
            if (e.NewValue is ColorRampLegendModel)
            {
               // Removing first keeps the control from being added twice and moves it to the end
               // of the stack.
               leg.Children.Remove(leg._colorRampLegend);
               // The generate methods return the control only when they create it; otherwise the
               // existing control is added back. Later calls only replace its Model and return null.
               ColorRampVisualizationHorz crv = leg.generateColorRampFromBNV(e.NewValue as ColorRampLegendModel) ?? leg._colorRampLegend;

               if (crv != null)
               {
                  leg.Children.Add(crv);
                  // A null override leaves the control's own foreground untouched.
                  if (leg.ForegroundOverride != null)
                  {
                     crv.Foreground = leg.ForegroundOverride;
                  }
               }
            }
            else if (e.NewValue is CategoricalRampLegendModel)
            {
               leg.Children.Remove(leg._categoricalRampLegend);
               CategoricalRampVisual crv = leg.generateCategoricalRampFromBNV(e.NewValue as CategoricalRampLegendModel) ?? leg._categoricalRampLegend;

               if (crv != null)
               {
                  leg.Children.Add(crv);
                  if (leg.ForegroundOverride != null)
                  {
                     crv.Foreground = leg.ForegroundOverride;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Created once by the generate methods and reused for every later model.
      /// </summary>
      private ColorRampVisualizationHorz _colorRampLegend;
      private CategoricalRampVisual _categoricalRampLegend;

      private Brush _foregroundOverride;
      public Brush ForegroundOverride
      {
         get { return _foregroundOverride; }
         set
         {
            // Only a changed value is applied, and it is written to every Control child, a null
            // value included.
            if (_foregroundOverride != value)
            {
               _foregroundOverride = value;
               foreach (var child in Children)
               {
                  if (child is Control)
                  {
                     (child as Control).Foreground = _foregroundOverride;
                  }
               }
            }
         }
      }

      

      private ColorRampVisualizationHorz generateColorRampFromBNV(ColorRampLegendModel model)
      {
         if (_colorRampLegend == null)
         {
            _colorRampLegend = new ColorRampVisualizationHorz();
            _colorRampLegend.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _colorRampLegend.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            _colorRampLegend.Padding = new Thickness(0);
            _colorRampLegend.Model = model;
            return _colorRampLegend;
         }
         else
         {
            _colorRampLegend.Model = model;
            return null;
         }
      }

      /// <summary>
      /// Column count and ShowValues are read from the first model only; later models change just
      /// Model on the existing control.
      /// </summary>
      private CategoricalRampVisual generateCategoricalRampFromBNV(CategoricalRampLegendModel model)
      {
         if(_categoricalRampLegend == null)
         {
            _categoricalRampLegend = new CategoricalRampVisual();
            _categoricalRampLegend.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _categoricalRampLegend.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            _categoricalRampLegend.Padding = new Thickness(0);
            _categoricalRampLegend.NumberOfColumns = model.NumColumns;
            _categoricalRampLegend.ShowValues = model.ShowValues;
            _categoricalRampLegend.Model = model;

            return _categoricalRampLegend;
         }
         else
         {
            _categoricalRampLegend.Model = model;
            return null;
         }
      }
   }
}
