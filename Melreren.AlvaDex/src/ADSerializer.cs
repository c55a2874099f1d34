/*
 * Exports a PsMetadata tree as Group Policy templates. CreateOutput makes fresh ADMX and ADML
 * documents and walks the tree with ParseInfoTree to fill both in step. It then writes the
 * generated ADMX at the chosen path, its ADML in an en-US subfolder, and the fixed base ADMX and
 * ADML from BaseADMX beside them. It returns "Unable ..." at the first failing step, or otherwise
 * a success text starting with "0".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace Melreren.AlvaDex
{
    // ADMX Policy Definition XML serializer
    class ADSerializer
    {
        const string cultureString = "en-US";
        internal const string TargetPrefix = "melreren";
        /// <summary>
        /// Passed to ADMXDocument as the using prefix and namespace; they equal the target in the
        /// base ADMX, so melreren: references resolve.
        /// </summary>
        internal const string Namespace = "Melreren.Policies.Melreren";

        ADMXDocument admxDocumentObject;
        ADMLDocument admlDocumentObject;

        #region CreateOutput
        public string CreateOutput(PsMetadata metadata, string admxFilename)
        {

            // Both documents are rebuilt on every call, so nothing from an earlier export carries
            // over.
            this.admxDocumentObject = new ADMXDocument(TargetPrefix, Namespace);
            this.admlDocumentObject = new ADMLDocument();

            // The tree root is placed under the base file's MelrerenCompany category, which is why
            // the base files are written too.
            this.ParseInfoTree(metadata, "SOFTWARE\\Policies\\Melreren\\AlvaDex", "melreren:MelrerenCompany");

            XmlDocument xmlDocAdmx = admxDocumentObject.GetXml();
            XmlDocument xmlDocAdml = admlDocumentObject.GetXml();


            // An empty stored path is seeded from the user directory, then replaced by the chosen
            // file's directory just below.
            if (Utilities.IsEmpty(Configuration.OnlyConfiguration.LastADMXExportPath))
            {
                Configuration.OnlyConfiguration.LastADMXExportPath = Configuration.OnlyConfiguration.UserDir;
            }

            string admxFullpath = "";
            string fullPathAdmlCommon = "";

            string newPath = Path.GetDirectoryName(admxFilename);
            Configuration.OnlyConfiguration.LastADMXExportPath = newPath;

            
            // For admxFilename C:\out\Net.admx this gives C:\out\en-US, and the base files land at
            // C:\out\ and C:\out\en-US\ under Constants.BaseADMXFileName.
            string pathAdmlCommon = newPath + "\\" + cultureString;
            admxFullpath = newPath + "\\" + Constants.BaseADMXFileName + ".admx";
            fullPathAdmlCommon = pathAdmlCommon + "\\" + Constants.BaseADMXFileName + ".adml";

            string admxFileNameOnly = Path.GetFileName(admxFilename);

            // Drops the last four characters and appends "adml": "Net.admx" (8 characters) keeps
            // "Net." and gives "Net.adml". A name shorter than four characters throws.
            string admlFileNameOnlyMachine = pathAdmlCommon + "\\" + admxFileNameOnly.Substring(0, admxFileNameOnly.Length - 4) + "adml";


             if(!File.Exists(pathAdmlCommon))
            {
                try
                {
                    // Any failure creating the folder ends the export before a single file is
                    // written.
                    Directory.CreateDirectory(pathAdmlCommon);
                }
                catch (Exception)
                {
                    return string.Format("Unable to create directory {0} for the .adml file", pathAdmlCommon);
                }
            }

             // Files are written in a fixed order, and the first failure returns its message,
             // leaving files already written on disk.
             try
             {
                 xmlDocAdmx.Save(admxFilename);
             }
             catch (Exception)
             {
                 return string.Format("Unable to write the file {0}.", admxFilename);
             }
             try
             {
                 BaseADMX.WriteAdmxToFile(admxFullpath);

             }
             catch (Exception )
             {
                 return string.Format("Unable to write the file {0}.", admxFullpath);
             }

             try
             {

                 xmlDocAdml.Save(admlFileNameOnlyMachine);
             }
             catch (Exception)
             {
                 return string.Format("Unable to write the file {0}.", admlFileNameOnlyMachine);
             }

             try
             {

                 BaseADMX.WriteAdmlToFile(fullPathAdmlCommon);
             }
             catch (Exception)
             {
                 return string.Format("Unable to write the file {0}.", fullPathAdmlCommon);
             }

            Configuration.OnlyConfiguration.LastADMXExportPath = Path.GetDirectoryName(admxFilename);
            Configuration.OnlyConfiguration.SaveLocalSettingsToRegistry();

            // The leading "0" sets success apart from the "Unable" messages; the four paths
            // follow, separated by carriage returns.
            return "0" + "Four files created: \r" + admxFilename + "\r" + admlFileNameOnlyMachine + "\r" + admxFullpath + "\r" + fullPathAdmlCommon + "\r.";
        }

        #endregion

        /// <summary>
        /// This is a recursive function that scans through the PsMetadata tree and creates ADMX and ADML elements for all Nodes and their data values.
        /// </summary>
        private void ParseInfoTree(PsMetadata info, string keyPath, string admxParentCategoryName)
        {

            string admxCategoryName;
            string admxPolicyName;

            // An empty parent makes this node the MelrerenCompany category itself; CreateOutput
            // always passes a parent, so its root instead gets a generated CAT_ name beneath
            // melreren:MelrerenCompany.
            if (Utilities.IsEmpty(admxParentCategoryName))
            {
                 admxCategoryName = "MelrerenCompany";
                 admxParentCategoryName = "melreren:MelrerenCompany";
            }
            else
            {
                 // CAT_ plus an upper-cased new guid, so category names differ on every export.
                 admxCategoryName = "CAT_" + ConfigXMLDocument.GetGuidString();
            }

            // The ADMX category and its ADML name and help strings share one name, which keeps the
            // $(string.X) and $(string.X_HELP) tokens resolvable.
            this.admxDocumentObject.AddADMXCategory(
                admxCategoryName,
                admxParentCategoryName,
                info.Name);

            this.admlDocumentObject.AddADMXCategoryStrings(
                admxCategoryName,
                info.Name,
                keyPath,
                info.HelpString);

            // Each pair becomes one policy in this category: Key is the registry value name, Item1
            // the default value and Item2 the help text. The policy and its ADML strings share one
            // POL_ name.
            foreach (KeyValuePair<string, Tuple<string, string>> nvPairHelpPair in info.GetNameValuePairsWithHelp())
            {

                admxPolicyName = "POL_" + ConfigXMLDocument.GetGuidString();
                this.admxDocumentObject.AddPolicyNode(
                    admxPolicyName,
                    admxCategoryName,
                    nvPairHelpPair.Key,
                    nvPairHelpPair.Value.Item1,
                    keyPath);
                this.admlDocumentObject.AddPolicyStrings(
                    admxPolicyName,
                    nvPairHelpPair.Key,
                    nvPairHelpPair.Value.Item1,
                    keyPath,
                    admxCategoryName,
                    nvPairHelpPair.Value.Item2);
            }

            foreach (KeyValuePair<string, PsMetadata> child in info.GetChildren())
            {
                // Children recurse with the key path extended by their key, e.g. "...\AlvaDex" and
                // child "Net" give "...\AlvaDex\Net", and their categories nest under this one.
                ParseInfoTree(child.Value, keyPath + "\\" + child.Key, admxCategoryName);
            }
        }

    }
}
