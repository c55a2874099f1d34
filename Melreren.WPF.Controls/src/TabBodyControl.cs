using System.Windows.Controls;


namespace Melreren.WPF.Controls
{
   //base class for Tab Bodies for Actions and Queries
   public abstract class TabBodyControl : UserControl
    {
        /// <summary>
        /// Only subclasses can set the title.
        /// </summary>
        public virtual string TabTitle { get; protected set; }

        /// <summary>
        /// The tab currently hosting this body, assigned by whoever places it.
        /// </summary>
        public TabItem TabItem { get; set; }

    }
}
