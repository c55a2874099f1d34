/*
 * Discovers action UI factories through MEF composition, keeps them in one static instance keyed
 * by action name, and answers lookups from that table. LoadFactories must run first: it builds the
 * instance once, fills factoryList from the configured catalog and copies the entries into
 * Factories. Every static helper then reads instance.Factories. Lookups by an unknown name give
 * null or false rather than throwing, while the menu builders walk the whole table, so only
 * actions that passed the lite-mode filter appear in menus.
 */
using System.Windows.Controls.Ribbon;
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows.Media;

namespace Melreren.WPF.Controls
{
    public class ActionUIFactory
    {
        /// <summary>
        /// Null until LoadFactories runs; every static member below dereferences it, so calling any
        /// of them earlier throws a NullReferenceException.
        /// </summary>
        public static ActionUIFactory instance;
        
        /// <summary>
        /// A detached snapshot of one factory's title and three flags, built by
        /// GetActionProperties.
        /// </summary>
        public class ActionProperties
        {
            public bool AllowMultiple { get; set; }
            public bool CanGoAnywhere { get; set; }
            public string ActionTitle { get; set; }
            public bool AvailableInUserProfiles { get; set; }

        }
        public static void LoadFactories()
        {
            // Later calls find a non-null instance and return at once, so the catalog is composed
            // only on the first call.
            if (instance == null)
            {
                instance = new ActionUIFactory();
                instance.LoadFactory();
               
            }
        }

        public IDictionary<string, IActionUIFactory> Factories ;

        /// <summary>
        /// MEF fills this list with every export of IActionUIFactory when ComposeParts runs.
        /// </summary>
        [ImportMany(typeof(IActionUIFactory))]
        private IList<IActionUIFactory> factoryList = new List<IActionUIFactory>();

        private ActionUIFactory()
        {
        }

        private void LoadFactory()
        {
            Factories = new Dictionary<string, IActionUIFactory>();
            AggregateCatalog aggregateCatalog = Configuration.GetAggregateCatalog();
            CompositionContainer container = new CompositionContainer(aggregateCatalog);

            try
            {
                // If composition fails, the error is written to the console and loading carries on
                // with whatever factoryList then holds.
                container.ComposeParts(this);
            }
            catch (CompositionException compositionException)
            {
                Console.WriteLine(compositionException.ToString());
            }

            if (factoryList != null)
            {
                foreach (IActionUIFactory actionFactory in factoryList)
                {
                    // if lite mode, only enable the lite ones.
                    if (!Constants.LiteMode || Constants.LiteActionNames.Contains(actionFactory.ActionName))
                    {
                        // Indexer assignment lets a later factory with the same ActionName replace
                        // an earlier one instead of throwing.
                        Factories[actionFactory.ActionName] = actionFactory;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no factory is registered for actionName, including actions dropped by
        /// the lite-mode filter.
        /// </summary>
        public static ActionViewModel NewActionViewModel(string actionName, ProfileViewModel pvm, ActionInfo actionInfo, bool isUserAction, bool designMode)
        {
            ActionViewModel actionViewModel = null;
            IActionUIFactory factory = null;
            if (instance.Factories.TryGetValue(actionName, out factory))
            {
                actionViewModel = factory.CreateViewModel(pvm, actionInfo);
                actionViewModel.ImageSource = factory.ImageSource;
                actionViewModel.IsUser = isUserAction;
                // Enabled when exactly one of the two flags is set: a user action outside design
                // mode, or a non-user action in design mode. For example, isUserAction true with
                // designMode true gives false, so the item is drawn gray.
                actionViewModel.IsEnabled = isUserAction != designMode;
                actionViewModel.Foreground = actionViewModel.IsEnabled ?
                    new SolidColorBrush(Colors.Black) : new SolidColorBrush(Colors.Gray);
            }
            return actionViewModel;
        }

        /// <summary>
        /// Builds one ribbon item per registered factory, taken from its AddActionButton, with Tag
        /// set to the action name and Header to its title, in the dictionary's enumeration order.
        /// </summary>
        public static IEnumerable<RibbonMenuItem> GetAddActionButtons()
        {
            IList<RibbonMenuItem> buttons = new List<RibbonMenuItem>();
            RibbonMenuItem button;
            foreach(KeyValuePair<string,IActionUIFactory> kvp in instance.Factories)
            {
                button = kvp.Value.AddActionButton;
                button.Tag = kvp.Key;
                button.Header = kvp.Value.ActionTitle;
                buttons.Add(button);
            }
            return buttons;
        }

        /// <summary>
        /// Walks the same table as GetAddActionButtons but builds a new MenuItemViewModel per
        /// factory and also carries the factory's ImageSource.
        /// </summary>
        public static IEnumerable<MenuItemViewModel> GetAddActionMenuItems()
        {
            IList<MenuItemViewModel> buttons = new List<MenuItemViewModel>();
            MenuItemViewModel button;
            foreach (KeyValuePair<string, IActionUIFactory> kvp in instance.Factories)
            {
                button = new MenuItemViewModel();
                button.Tag = kvp.Key;
                button.Header = kvp.Value.ActionTitle;
                button.ImageSource = kvp.Value.ImageSource;
                buttons.Add(button);
            }
            return buttons;
        }

        public static FrontEndAction GetFrontEndAction(ProfileInfo profileInfo, ActionInfo actionInfo)
        {
            FrontEndAction feAction = null;
            IActionUIFactory factory = GetActionFactoryByName(actionInfo.ActionName);
            if (factory != null)
            {
                feAction = factory.CreateFrontEndAction(profileInfo, actionInfo);
            }
            return feAction;
        }

        public static bool IsCanGoAnyWhere(string actionName)
        {
            bool ret = false;
            IActionUIFactory factory = GetActionFactoryByName(actionName);
            if (factory != null)
            {
                ret = factory.CanGoAnywhere;
            }
            return ret;
        }

        public static bool IsAllowMultiple(string actionName)
        {
            bool ret = false;
            IActionUIFactory factory = GetActionFactoryByName(actionName);
            if (factory != null)
            {
                ret = factory.AllowMultiple;
            }
            return ret;
        }

        /// <summary>
        /// TryGetValue leaves factory null on a miss; a null actionName makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        private static IActionUIFactory GetActionFactoryByName(string actionName)
        {
            IActionUIFactory factory = null;
            instance.Factories.TryGetValue(actionName, out factory);
            return factory;
        }

        /// <summary>
        /// Returns null for an unknown name, so callers must check before reading the flags.
        /// </summary>
        public static ActionProperties GetActionProperties(string actionName)
        {
            ActionProperties ap = null;
            IActionUIFactory factory = GetActionFactoryByName(actionName);
            if (factory != null)
            {
                ap = new ActionProperties
                {
                    AllowMultiple = factory.AllowMultiple,
                    CanGoAnywhere = factory.CanGoAnywhere,
                    ActionTitle = factory.ActionTitle,
                    AvailableInUserProfiles = factory.AvailableInUserProfiles
                };
            }
            return ap;
        }

        /// <summary>
        /// Null for an unknown name; otherwise the factory's AddActionImage, which is distinct from
        /// the ImageSource given to view models and menu items.
        /// </summary>
        public static ImageSource GetAddActionImage(string actionName)
        {
            ImageSource imageSrc = null;
            IActionUIFactory factory = GetActionFactoryByName(actionName);
            if (factory != null)
            {
                imageSrc = factory.AddActionImage;
            }
            return imageSrc;
        }

    }
}
