/*
 * Routed event data carrying a new ordinal for a tree item.
 */
using System.Windows;

namespace Melreren.WPF.Controls.ProfileTreeControl
{
    public class ProfileTreeEventArgs : RoutedEventArgs   // set ordinal
    {
        public int newOrdinal { get; set; }
    }
}
