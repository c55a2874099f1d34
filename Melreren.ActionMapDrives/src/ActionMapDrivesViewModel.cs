/*
 * Backs the editing tab for one map-drives action. It loads the action's name and mappings from
 * ActionInfo into bindable MappingLine objects, each wrapping a MappingViewModel, and writes them
 * back into a fresh ActionInfo when properties are saved. Name is a dependency property so the WPF
 * view can bind to it, and lines are removed through RemoveSetting.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;

namespace Melreren.ActionMapDrives
{
    public class ActionMapDrivesViewModel : ActionViewModel
    {
        public const string NewCollectionName = "<New Mapping>";

        public string[] RefreshOptions { get; set; }

        public TabBodyActionMapDrives tabBody;

        public override bool AllowMultiple { get { return true; } }

        const string blank = "";

        public ActionMapDrivesViewModel(ProfileViewModel pvm, ActionInfo actionInfo)
            : base(pvm, actionInfo)
        {
            // The tab body gets a reference back to this view model and is kept both in the typed
            // field and in the base TabBody property.
            tabBody = new TabBodyActionMapDrives(this);
            TabBody = tabBody;
        }

        public override string ActionName
        {
            get { return ActionMapDrives.actionName; }
            // The setter ignores its value, so the action name stays "ACTION.MapDrives".
            set { }
        }

        public static readonly DependencyProperty NameProperty = DependencyProperty.Register(
            "Name", typeof(string), typeof(ActionMapDrivesViewModel));

        public override string Name
        {
            get
            {
                return (string)GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        public ObservableCollection<MappingLine> MappingLines { get; set; }

        protected override void UpdateActionInfoFromProperties()
        {
            // Starting from a fresh ActionInfo that keeps only the profile GUID drops the keys of
            // removed mappings, which would otherwise survive under their old ordinals.
            ActionInfo = new ActionInfo(ActionInfo.ProfileGuid);
            ActionInfo.ActionName = ActionMapDrives.actionName;
            ActionInfo[ActionMapDrives.MappingsNameKeyName] = Name;
            IList<Mapping> mappings = new List<Mapping>();
            // Ordinals are reassigned from 0 in list order, so three lines previously numbered 2,
            // 5 and 10 are saved as 0, 1 and 2, and the mapping order follows the on-screen order.
            int ordinal = 0;
            foreach (MappingLine line in MappingLines)
            {
                mappings.Add(line.Mvm.ToMapping(ordinal++));
            }
            Mapping.UpdateInfoFromMappingCollection(ActionInfo, mappings);
        }

        protected override void SetPropertiesFromActionInfo()
        {
            MappingLines = new ObservableCollection<MappingLine>();
            Name = ActionInfo[ActionMapDrives.MappingsNameKeyName];
            foreach (Mapping mapping in Mapping.CreateMappingsList(ActionInfo))
            {
                MappingLines.Add(new MappingLine(this, new MappingViewModel(mapping, this)));
            }
        }

        protected override void SetDefaults()
        {
            MappingLines = new ObservableCollection<MappingLine>();
            // A new action starts with no lines and the placeholder name "<New Mapping>".
            Name = NewCollectionName;
        }

        internal void RemoveSetting(MappingLine line)
        {
            MappingLines.Remove(line);
        }
    }
}
