/*
 * Shared base for the ADMX and ADML builders. Subclasses own the XmlDocument in doc and build
 * attributes through CreateAttribute. They form names with GetGuidString, and IDs derives related
 * names from one id. doc must be assigned before CreateAttribute is called.
 */
using System;
using System.Xml;

namespace Melreren.AlvaDex
{
    // ADMX Policy Definition XML parent class

    abstract class ConfigXMLDocument
    {


        internal const string Category0Name = "Melreren_NPM";
        /// <summary>
        /// Computed once, when the type is first used, so it stays the same for the whole process.
        /// </summary>
        internal static string Category1Name = ("CAT_" + Guid.NewGuid().ToString()).ToUpper();

        #region "BASE"

        protected XmlDocument doc; 
        
        internal XmlDocument GetXml()
        {
            // Returns the live document itself, so later Add calls still change what the caller
            // holds.
            return doc;
        }

        /// <summary>
        /// This helper method will prevent hardcoding of attribute names
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>new XmlAttribute</returns>
        public XmlAttribute CreateAttribute(string name, string value)
        {
            XmlAttribute newAttribute;
            newAttribute = doc.CreateAttribute(name);
            newAttribute.Value = value;
            return newAttribute;
        }
        #endregion

        #region "Support functions"

        static public string GetGuidString()
        {
            // An upper-cased new guid; ADSerializer puts it after the CAT_ and POL_ prefixes.
            return Guid.NewGuid().ToString().ToUpper();
        }
        /// <summary>
        /// Derives every related name from one id. For "ABC": PolicyName POL_ABC, PolicyDisplayName
        /// $(string.POL_ABC), PolicyExplainText $(string.POL_ABC_HELP), PolicyPresentation
        /// $(presentation.POL_ABC), NameSpace MSC.Policies.ABC, Text TXT_ABC, PolicyHelp
        /// POL_ABC_HELP, CatHelp ABC_HELP.
        /// </summary>
        internal class IDs
        {
            internal const string TxtPrefix = "TXT_";
            internal const string CategoryPrefix = "CAT_";
            internal const string HelpSuffix = "_HELP";
            internal const string StringPrefix = "$(string.";
            private const string NamespacePrefix = "MSC.Policies.";
            private const string PolicyPrefix = "POL_";
            private const string PolicyPresentationPrefix = "$(presentation.POL_";

            private string policyName;
            private string policyDisplayName;
            private string policyExplainText;
            private string policyPresentation;
            private string nameSpace;
            private string text;
            private string name;
            private string policyHelp;
            private string catHelp;

            internal string Name
            {
                get { return name; }
            }

            internal string PolicyName
            {
                get { return policyName; }
            }
            internal string PolicyDisplayName
            {
                // The stored value stops before the closing parenthesis and the getter adds it,
                // which lets the constructor append _HELP to the display name to form the explain
                // text.
                get { return policyDisplayName + ")"; }
            }
            internal string PolicyExplainText
            {
                get { return policyExplainText + ")"; }
            }

            internal string PolicyPresentation
            {
                get { return policyPresentation + ")"; }
            }
            internal string NameSpace
            {
                get { return nameSpace; }
            }
            internal string Text
            {
                get { return text; }
            }
            internal string PolicyHelp
            {
                get { return policyHelp; }
            }
            internal string CatHelp
            {
                get { return catHelp; }
            }

            internal IDs(string _name)
            {
                name = _name;
                catHelp = name + HelpSuffix;
                policyName = PolicyPrefix + name;
                policyDisplayName = StringPrefix + policyName;
                policyExplainText = policyDisplayName + HelpSuffix;
                policyPresentation = PolicyPresentationPrefix + name;
                nameSpace = NamespacePrefix + name;
                text = TxtPrefix + name;
                policyHelp = policyName + HelpSuffix;
            }

            /// <summary>
            /// The parameterless and Guid constructors upper-case a guid string, while the string
            /// constructor uses the name as given.
            /// </summary>
            internal IDs()
                : this(Guid.NewGuid())
            {
            }

            internal IDs(Guid guid)
                : this(guid.ToString().ToUpper())
            {
            }

        }

        #endregion

    }
}
