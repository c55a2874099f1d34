using System;
using System.IO;

namespace Melreren.AlvaDex
{
    /// <summary>
    /// Fixed base files that define the MelrerenCompany and DCM categories the generated policies
    /// attach to. They are written unchanged on every export.
    /// </summary>
    static class BaseADMX
    {
        // This file contains the parent category that all Melreren settings are in.
        const string ADMX = @"<?xml version=""1.0"" encoding=""utf-8""?>
<policyDefinitions xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
  xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
  revision=""1.0"" schemaVersion=""1.0"" 
  xmlns=
  ""http://schemas.microsoft.com/GroupPolicy/2006/07/PolicyDefinitions"">
	<policyNamespaces>
		<target prefix=""melreren"" namespace=""Melreren.Policies.Melreren"" />
		<using prefix=""windows"" namespace=""Microsoft.Policies.Windows"" />
	</policyNamespaces>
	<resources minRequiredRevision=""1.0"" />
	<categories>
		<category name=""MelrerenCompany""
              displayName=""$(string.MelrerenCompany)""
              explainText=""$(string.MelrerenCompany_Help)"" />
		<category name=""DCM""
              displayName=""$(string.DCM)""
              explainText=""$(string.DCM_Help)"">
			<parentCategory ref=""melreren:MelrerenCompany"" />
		</category>
	</categories>
	<policies>
		<policy name=""ActiveProfile"" displayName=""$(string.ActiveProfile)"" explainText=""$(string.ActiveProfile_Help)"" key=""SOFTWARE\Policies\Melreren\DCM"" class=""Machine"" presentation=""$(presentation.ActiveProfile)"">
			<parentCategory ref=""melreren:DCM"" />
			<supportedOn ref=""windows:SUPPORTED_WindowsXP"" />
			<elements>
				<text id=""TXTActiveProfile"" valueName=""ActiveProfile"" />
			</elements>
		</policy>
	</policies>
</policyDefinitions>";

        // This file contains the strings for the policies in the above ADMX file.
        const string ADML = @"<?xml version=""1.0"" encoding=""utf-8""?>
<policyDefinitionResources xmlns:xsd=""http://www.w3.org/2001/XMLSchema""
   xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
   xmlns=
   ""http://schemas.microsoft.com/GroupPolicy/2006/07/PolicyDefinitions""
   revision=""1.0"" schemaVersion=""1.0"">
	<displayName>Melreren Company base file</displayName>
	<description>This file contains the Melreren parent category.
	</description>
	<resources>
		<stringTable>
			<string id=""MelrerenCompany"">Melreren</string>
			<string id=""MelrerenCompany_Help"">Contains Melreren company specific configuration settings.</string>
			<string id=""DCM"">DCM</string>
			<string id=""DCM_Help"">Contains the settings for any loaded Melreren DCM profiles.</string>
			<string id=""ActiveProfile"">Active Profile</string>
			<string id=""ActiveProfile_Help"">The profile to be set used by the DCM add-in</string>

		</stringTable>
		<presentationTable>
			<presentation id=""ActiveProfile"">
				<textBox refId=""TXTActiveProfile"">
					<label>ActiveProfile</label>
					<defaultValue></defaultValue>
				</textBox>
			</presentation>
		</presentationTable>
	</resources>
</policyDefinitionResources>
";


        /// <summary>
        /// Writes the base ADMX file to the given path.
        /// </summary>
        public static bool WriteAdmxToFile(string path)
        {
            return WriteStringToFile(path, ADMX);
        }

        /// <summary>
        /// Writes the base ADML file to the given path.
        /// </summary>
        public static bool WriteAdmlToFile(string path)
        {
            return WriteStringToFile(path, ADML);
        }

        /// <summary>
        /// Never throws; any write failure is turned into a false return value. File.WriteAllText
        /// replaces an existing file.
        /// </summary>
        private static bool WriteStringToFile(string path, string text)
        {
            bool successful = true;

            try
            {
                File.WriteAllText(path, text);
            }
            catch (Exception )
            {
                
                successful = false;
            }

            return successful;
        }

    }
}
