/*
 * Tab body for one ActionMapDrivesViewModel: it adds mappings through a modal MappingEditor and
 * keeps the model's name and the tab header matched to the name text box. The handlers use avm,
 * which only the one-argument constructor sets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Win32;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Utilities = Melreren.AlvaDex.Utilities;
using UserControl = System.Windows.Controls.UserControl;

namespace Melreren.ActionMapDrives
{
	/// <summary>
	/// Interaction logic for TabBodyActionMapDrives.xaml
	/// </summary>
	public partial class TabBodyActionMapDrives : TabBodyControl
	{
		public const string FromRegistryString = "From registry";
		#region private fields
		private ActionMapDrivesViewModel avm;
		#endregion

		#region public fields
		public override string TabTitle { get { return GetTabTitle(); } }
		#endregion

		#region constructor(s)
		public TabBodyActionMapDrives(ActionMapDrivesViewModel avm)
			: this()
		{
			this.avm = avm;
			DataContext = avm;
			TabTitle = avm.Name;
		}

		public TabBodyActionMapDrives()
		{
			InitializeComponent();
		}
		#endregion

		#region private methods
		private void addButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Mapping mapping = new Mapping();
				MappingViewModel mvm = new MappingViewModel(mapping, avm);
				MappingEditor editor = new MappingEditor(mvm, true);
				editor.ShowDialog();
				// A mapping line is added only when the editor reports it validated, so a
				// cancelled add leaves the collection unchanged.
				if (editor.Validated)
				{
					avm.MappingLines.Add(new MappingLine(avm, mvm));
					mvm.SetDescription();
				}
			}
			catch (Exception exc)
			{
				Utilities.LogError("ActionMapDrives error on clicking the \"Add\" button", exc);
				throw;
			}
		}
		private string GetTabTitle()
		{
			// Falls back to NewMappingsName while there is no view model or its name is empty.
			string title = ActionMapDrives.NewMappingsName;
			if (avm != null && !Utilities.IsEmpty(avm.Name))
				title = avm.Name;
			return title;
		}
		
		private void txtName_GotFocus(object sender, RoutedEventArgs e)
		{
			if (txtName.Text == ActionMapDrivesViewModel.NewCollectionName)
				txtName.SelectAll();
		}

		private void txtName_TextChanged(object sender, TextChangedEventArgs e)
		{
			avm.Name = txtName.Text;
			// TabItem may be null before the control sits in a tab, so the header is only updated
			// when it exists.
			if (TabItem != null)
				TabItem.Header = txtName.Text;
		}

		private void TabBodyControl_Loaded(object sender, RoutedEventArgs e)
		{
			// A collection still holding the default name gets focus in the name box, and the
			// GotFocus handler then selects that text for overwriting.
			if (avm.Name == ActionMapDrivesViewModel.NewCollectionName)
				txtName.Focus();
		}
		#endregion
	}
}
