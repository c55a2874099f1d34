namespace Melreren.ActionCustomSettings
{
   /// <summary>
   /// A value editor of the custom setting dialog. Validate checks the entered value and, when it
   /// is valid, writes it into the view model's SettingValue.
   /// </summary>
   public interface IEditControl
   {
      bool Validate();
   }
}
