/*
 * Entry points for the host: CreateRootElement builds a new chart hosting control on each call,
 * and CreateBlpApplication returns null.
 */
using System.Collections;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace NodeLinkChart {
    public static class Program {
     
        public static object CreateBlpApplication( string args, IDictionary input, IDictionary output ) {
            return null;
        }

        public static UIElement CreateRootElement( string[] args ) {
            return new ChartHostingControl();
        }
    }
}
