/*
 * Presents one network drive mapping to WPF as bindable dependency properties. The (Mapping, avm)
 * constructor loads values from a Mapping model and its parent view model. The copy constructor
 * and CopyFromClone duplicate another instance's editable values. Edits go back into the source
 * Mapping through UpdateViewModel, or into a fresh Mapping through ToMapping. Description is never
 * written to a Mapping.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using Melreren.AlvaDex;
using Melreren.WPF.Controls.ProfileTreeControl;


namespace Melreren.ActionMapDrives
{
  public class MappingViewModel : DependencyObject
  {
    public ObservableCollection<Label> Drives { get; set; }

    public ActionMapDrivesViewModel Avm { get; private set; }

    public MappingViewModel ClonedFrom { get; private set; }

    /// <summary>
    /// Registered without metadata, so these properties default to false for bools and null for
    /// strings until a constructor assigns them, as the parameterless constructor never does.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
      DependencyProperty.Register("IsEnabled", typeof(bool), typeof(MappingViewModel));

    public static readonly DependencyProperty ShareNameProperty =
      DependencyProperty.Register("ShareName", typeof(string), typeof(MappingViewModel));

    public static readonly DependencyProperty DriveLetterProperty =
      DependencyProperty.Register("DriveLetter", typeof(string), typeof(MappingViewModel));

    public static readonly DependencyProperty PromptForCredentialsProperty =
      DependencyProperty.Register("PromptForCredentials", typeof(bool), typeof(MappingViewModel));

    public static readonly DependencyProperty ReplaceExistingMappingProperty =
      DependencyProperty.Register("ReplaceExistingMapping", typeof(bool), typeof(MappingViewModel));

    public static readonly DependencyProperty DescriptionProperty =
      DependencyProperty.Register("Description", typeof(string), typeof(MappingViewModel));

    public bool IsEnabled {
      get { return (bool)GetValue(IsEnabledProperty); }
      set { SetValue(IsEnabledProperty, value); }
    }

    public string ShareName {
      get { return (string)GetValue(ShareNameProperty); }
      set { SetValue(ShareNameProperty, value); }
    }

    public string DriveLetter {
      get { return (string)GetValue(DriveLetterProperty); }
      set { SetValue(DriveLetterProperty, value); }
    }

    public bool PromptForCredentials {
      get { return (bool)GetValue(PromptForCredentialsProperty); }
      set { SetValue(PromptForCredentialsProperty, value); }
    }

    public bool ReplaceExistingMapping {
      get { return (bool)GetValue(ReplaceExistingMappingProperty); }
      set { SetValue(ReplaceExistingMappingProperty, value); }
    }

    public string Description {
      get { return (string)GetValue(DescriptionProperty); }
      set { SetValue(DescriptionProperty, value); }
    }

    public void SetDescription()
    {
      // Recomputed only when called, not on property change. For example, ShareName "docs" and
      // DriveLetter "H:" give "docs mapped to H:".
      Description = String.Format("{0} mapped to {1}", ShareName, DriveLetter);
    }

    public Mapping Mapping { get; private set;}

    public MappingViewModel() {}

    public MappingViewModel(MappingViewModel clonedFrom)
    {
      CopyFromClone(clonedFrom);
      ClonedFrom = clonedFrom;
    }

    public MappingViewModel(Mapping mapping, ActionMapDrivesViewModel avm)
    {
      Mapping = mapping;
      Avm = avm;

      // IsEnabled is taken from the parent view model rather than the mapping, so every mapping
      // built from one parent starts with that parent's enabled state.
      IsEnabled = avm.IsEnabled;
      ShareName = mapping.ShareName;
      DriveLetter = mapping.DriveName;
      PromptForCredentials = mapping.PromptForCredentials;
      ReplaceExistingMapping = mapping.ReplaceExistingMapping;

      SetDescription();
    }

    public bool ShareNameIsValid()
    {
      return ! Utilities.IsEmpty(ShareName);
    }

    public bool DriveLetterIsValid()
    {
      return true;
    }

    public void CopyFromClone(MappingViewModel clone)
    {
      Avm = clone.Avm;
      // Mapping and Description are not carried over, and SetDescription is not called. The
      // cloning constructor records its source in ClonedFrom.
      IsEnabled = clone.IsEnabled;
      ShareName= clone.ShareName;
      DriveLetter= clone.DriveLetter;
      PromptForCredentials= clone.PromptForCredentials;
      ReplaceExistingMapping = clone.ReplaceExistingMapping;
    }

    /// <summary>
    /// Copies the current property values into the Mapping this instance was built from. Only the
    /// (Mapping, avm) constructor sets that Mapping, so an instance made another way has none to
    /// copy into.
    /// </summary>
    public void UpdateViewModel()
    {
      UpdateMappingFromViewModel(Mapping);
    }

    /// <summary>
    /// Builds a new Mapping and leaves the Mapping property untouched. The ordinal is assigned
    /// after the field copy because UpdateMappingFromViewModel does not set it.
    /// </summary>
    public Mapping ToMapping(int ordinal)
    {
      Mapping m = new Mapping();
      UpdateMappingFromViewModel(m);
      m.Ordinal = ordinal;
      return m;
    }

    /// <summary>
    /// Writes four fields. IsEnabled, Description and the ordinal are left unchanged on the target.
    /// </summary>
    void UpdateMappingFromViewModel(Mapping mapping)
    {
      mapping.ShareName = ShareName;
      mapping.DriveName = DriveLetter;
      mapping.PromptForCredentials = PromptForCredentials;
      mapping.ReplaceExistingMapping = ReplaceExistingMapping;
    }
  }
}
