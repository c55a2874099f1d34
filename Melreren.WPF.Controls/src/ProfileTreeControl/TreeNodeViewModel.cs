using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Melreren.WPF.Controls.ProfileTreeControl
{
    /// <summary>
    /// The look of a tree node or the tree itself, as dependency properties the XAML binds.
    /// </summary>
    public class UIElementViewModel : DependencyObject
    {
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register(nameof(FontSize), typeof(double), typeof(UIElementViewModel), new PropertyMetadata(12.0));
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(UIElementViewModel), new PropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register(nameof(FontWeight), typeof(FontWeight), typeof(UIElementViewModel), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register(nameof(BorderThickness), typeof(Thickness), typeof(UIElementViewModel));

        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
    }

    /// <summary>
    /// A node of the profile tree: its name, image, state and the tab body it shows.
    /// </summary>
    public class TreeNodeViewModel : UIElementViewModel
    {
        public static readonly DependencyProperty NodeNameProperty =
            DependencyProperty.Register("NodeName", typeof(string), typeof(TreeNodeViewModel));
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register(nameof(IsEnabled), typeof(bool), typeof(TreeNodeViewModel), new PropertyMetadata(true));
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(TreeNodeViewModel));
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(TreeNodeViewModel));
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(string), typeof(TreeNodeViewModel));

        public virtual string Name { get { return (string)GetValue(NodeNameProperty); } set { SetValue(NodeNameProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public bool IsExpanded { get { return (bool)GetValue(IsExpandedProperty); } set { SetValue(IsExpandedProperty, value); } }
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        public string ImageSource { get { return (string)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }

        public TabBodyControl TabBody { get; set; }

        /// <summary>
        /// Item1: the index of the tab to show; Item2: the tab bodies of the tab area.
        /// </summary>
        public virtual Tuple<int, IList<TabBodyControl>> GetTabBodies()
        {
            return new Tuple<int, IList<TabBodyControl>>(0, new List<TabBodyControl> { TabBody });
        }
    }

    /// <summary>
    /// A top node of the tree (the Wi-Fi options or a profiles collection).
    /// </summary>
    public class RootTreeNodeViewModel : TreeNodeViewModel
    {
        public IEnumerable Children { get; set; }

        public RootTreeNodeViewModel(bool enabled)
        {
            IsEnabled = enabled;
            IsExpanded = true;
            Foreground = enabled ? Brushes.Black : Brushes.Gray;
        }
    }

    /// <summary>
    /// The corporate or the user profiles: editable in design mode for the corporate ones,
    /// otherwise for the user's own.
    /// </summary>
    public class ProfilesCollectionViewModel : RootTreeNodeViewModel
    {
        public static readonly DependencyProperty ExplanationTextProperty =
            DependencyProperty.Register(nameof(ExplanationText), typeof(string), typeof(ProfilesCollectionViewModel));
        public static readonly DependencyProperty LogoImageNameProperty =
            DependencyProperty.Register(nameof(LogoImageName), typeof(string), typeof(ProfilesCollectionViewModel),
                new PropertyMetadata((d, e) => ((ProfilesCollectionViewModel)d).LogoImage = LoadLogo((string)e.NewValue)));
        public static readonly DependencyProperty LogoImageProperty =
            DependencyProperty.Register(nameof(LogoImage), typeof(ImageSource), typeof(ProfilesCollectionViewModel));

        public string ExplanationText { get { return (string)GetValue(ExplanationTextProperty); } set { SetValue(ExplanationTextProperty, value); } }

        /// <summary>
        /// The file name of the logo; the image must be in the executable directory.
        /// </summary>
        public string LogoImageName { get { return (string)GetValue(LogoImageNameProperty); } set { SetValue(LogoImageNameProperty, value); } }

        /// <summary>
        /// The logo that the tab body shows, loaded from LogoImageName; null when there is none.
        /// </summary>
        public ImageSource LogoImage { get { return (ImageSource)GetValue(LogoImageProperty); } set { SetValue(LogoImageProperty, value); } }

        public ProfilesCollectionViewModel(string name, ObservableCollection<ProfileViewModel> profiles, bool isCorporate,
                                           bool designMode, bool liteMode, string explanationText, string logoImageName)
            : base(isCorporate == designMode)
        {
            Name = name;
            Children = profiles;
            ExplanationText = explanationText;
            LogoImageName = logoImageName;
            TabBody = new TabBodyProfilesCollection(this, designMode && IsEnabled);
        }

        /// <summary>
        /// Asks for an image file and keeps its name.
        /// </summary>
        public void PickNewLogoFile()
        {
            if (!IsEnabled) return;
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp", InitialDirectory = AppDomain.CurrentDomain.BaseDirectory };
            if (dialog.ShowDialog() == true)
                LogoImageName = Path.GetFileName(dialog.FileName);
        }

        private static ImageSource LoadLogo(string fileName)
        {
            string path = string.IsNullOrEmpty(fileName) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            return path != null && File.Exists(path) ? new BitmapImage(new Uri(path)) : null;
        }
    }

    /// <summary>
    /// An item of the "Add Action" menu: Tag holds the action name.
    /// </summary>
    public class MenuItemViewModel : DependencyObject
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register(nameof(IsEnabled), typeof(bool), typeof(MenuItemViewModel), new PropertyMetadata(true));

        public string Tag { get; set; }
        public string Header { get; set; }
        public string ImageSource { get; set; }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
    }
}
