/*
 * A user control bound to one MappingViewModel; it keeps the owning ActionMapDrivesViewModel so
 * that deleting removes this control from that model's MappingLines.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Melreren.AlvaDex;
using Melreren.WPF.Controls;

namespace Melreren.ActionMapDrives
{
	/// <summary>
	/// Interaction logic for MappingLine.xaml
	/// </summary>
	public partial class MappingLine : UserControl
	{
		public string Description { get { return txtDescription.Text; } }

		public MappingViewModel Mvm { get; set; }
		public ActionMapDrivesViewModel Avm { get; set; }

		public MappingLine(ActionMapDrivesViewModel avm, MappingViewModel mvm)
		{
			InitializeComponent();
			Mvm = mvm;
			Avm = avm;
			DataContext = Mvm;
		}

		private void btnSettingDelete_Click(object sender, RoutedEventArgs e)
		{
			Avm.MappingLines.Remove(this);
		}
		private void btnSettingEdit_Click(object sender, RoutedEventArgs e)
		{
			// The editor gets a new MappingViewModel built from Mvm, and the description is
			// refreshed after the dialog closes, whatever its outcome.
			MappingEditor editor = new MappingEditor(new MappingViewModel(Mvm), false);
			editor.ShowDialog();
			Mvm.SetDescription();
		}
	}
}
