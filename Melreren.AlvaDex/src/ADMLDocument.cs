using System.Linq;
using System.Xml;

namespace Melreren.AlvaDex
{
    // ADMX Policy Definition XML parent class

    class ADMLDocument : ConfigXMLDocument
    {
        XmlNode _PolicyDefinitionResources;
        XmlNode _PresentationTable;
        XmlNode _StringTable;

        #region "Constructors"

        /// <summary>
        /// This constructs the ADML XML structure based on the contents of the nodeinfo tree.
        /// No objects are persisted between calls to this routine - everything is rebuilt each time..
        /// </summary>

        public ADMLDocument()
        {
            // Builds the full empty skeleton so the Add methods can append into the string and
            // presentation tables straight away.
            Initialize();
        }
        #endregion

        private void Initialize()
        {
            XmlNode PolicyDefinitionResources;

            // A new document is created for each instance, so nothing carries over between
            // exports.
            doc = new XmlDocument();

            // Don't ask me why, but we have to leave whitespace in to get the XML generated the way that
            // PolicyDefintionEditor expects it.
            doc.PreserveWhitespace = true;

            // add an xml declaration to the top of the document
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));

            // adding the root branch <PolicyDefinitionResources>
            PolicyDefinitionResources = this.PolicyDefinitionResources();
            // The root must be appended after the XML declaration, because an XmlDocument accepts
            // a declaration only as its first child.
            doc.AppendChild(PolicyDefinitionResources);

        }

        /// <summary>
        /// PolicyDefinitionResources is the root data object in every ADML Policies definition and requires certain attributes
        /// </summary>
        /// <returns>new <PolicyDefinitionResources> XmlNode</returns>
        public XmlNode PolicyDefinitionResources()
        {
            // This call also sets _StringTable and _PresentationTable through Resources(), and
            // those fields stay null until it has run.
            _PolicyDefinitionResources = doc.CreateElement("policyDefinitionResources");
            _PolicyDefinitionResources.Attributes.Append(CreateAttribute("revision", "1.0")); // file revision count
            _PolicyDefinitionResources.Attributes.Append(CreateAttribute("schemaVersion", "1.0"));
            // The attribute names read "xmls:" rather than "xmlns:", so they are written as
            // ordinary prefixed attributes and not as namespace declarations.
            _PolicyDefinitionResources.Attributes.Append(CreateAttribute("xmls:xsd", "http://www.w3.org/2001/XMLSchema"));
            _PolicyDefinitionResources.Attributes.Append(CreateAttribute("xmls:xsi", "http://www.w3.org/2001/XMLSchema-instance"));
            // Populate it with the required Data
            _PolicyDefinitionResources.AppendChild(DisplayName());
            _PolicyDefinitionResources.AppendChild(Description());
            // Policy definitions will be elements with this element
            _PolicyDefinitionResources.AppendChild(Resources());

            return _PolicyDefinitionResources;
        }

        // displayName
        public XmlNode DisplayName()
        {
            XmlNode displayName = doc.CreateElement("displayName");
            displayName.InnerText = "Melreren Network Profile Manager";
            return displayName;
        }

        // resources
        public XmlNode Resources()
        {
            XmlNode resources = doc.CreateElement("resources");
            resources.AppendChild(StringTable());
            resources.AppendChild(PresentationTable());
            return resources;
        }

        // description
        public XmlNode Description()
        {
            XmlNode description = doc.CreateElement("description");
            description.InnerText = "This policy file was created by Melreren for AlvaDex Management";
            return description;
        }

        #region "StringTable"
        public XmlNode StringTable()
        {
            _StringTable = doc.CreateElement("stringTable");

            return _StringTable;
        }
        #endregion

        #region "PresentationTable"
        public XmlNode PresentationTable()
        {
            // <presentationTable>
            XmlNode presentationTable = doc.CreateElement("presentationTable");
            _PresentationTable = presentationTable;
            return presentationTable;
        }
        #endregion

        /// <summary>
        /// Each policy adds two strings, the name and the "_HELP" text, plus one presentation. The
        /// ids must match those AddPolicyNode writes into the ADMX file. registryPath and
        /// CategoryName are not used here.
        /// </summary>
        internal void AddPolicyStrings(string policyName, string registryName, string registryValue, string registryPath, string CategoryName, string helpText)
        {
            // Add Strings
            this.AddStringNode(policyName, registryName);
            this.AddStringNode(policyName + "_HELP", helpText);

            XmlNode presentation = doc.CreateElement("presentation");
            presentation.Attributes.Append(CreateAttribute("id", policyName));

            presentation.AppendChild(this.TextBox(policyName, registryName, registryValue));

            // Presentations are appended in call order, one per policy.
            _PresentationTable.AppendChild(presentation);
        }

        /// <summary>
        /// The ids must match the displayName and explainText references written by
        /// AddADMXCategory; keyPath is not used.
        /// </summary>
        internal void AddADMXCategoryStrings(string admxCategoryName, string keyname, string keyPath, string helpText)
        {
            // Add Strings
            this.AddStringNode(admxCategoryName, keyname);
            this.AddStringNode(admxCategoryName + "_HELP", helpText);
        }


        #region "presentation"

        public XmlNode DefaultValue(string registryValue)
        {
            XmlNode defaultValue = doc.CreateElement("defaultValue");
            defaultValue.InnerText = registryValue;
            return defaultValue;
        }

        public XmlNode Label(string registryName)
        {
            XmlNode label = doc.CreateElement("label");
            label.InnerText = registryName;
            return label;
        }
        #endregion


        public XmlNode TextBox(string policyName, string registryName, string registryValue)
        {
            // Turns "POL_<guid>" into "TXT_<guid>" by dropping the first three characters, which
            // matches the text id the ADMX writes as "TXT_" plus policyName.Substring(4).
            // policyName must be at least three characters long.
            string textId = "TXT" + policyName.Substring(3);

            XmlNode textBox = doc.CreateElement("textBox");
            textBox.Attributes.Append(CreateAttribute("refId", textId));


            textBox.AppendChild(this.Label(registryName));
            textBox.AppendChild(this.DefaultValue(registryValue));

            return textBox;
        }

        /// <summary>
        /// This method is used to align presentation strings with AdmxParser
        /// </summary>
        private void AddStringNode(string id, string innerText)
        {
            // Strings are appended in call order and ids are not checked for duplicates.
            XmlNode stringNode = doc.CreateElement("string");
            stringNode.Attributes.Append(CreateAttribute("id", id));
            stringNode.InnerText = innerText;
            _StringTable.AppendChild(stringNode);
        }


    }
}
