/*
 * Builds an in-memory ADMX policy-definition XmlDocument. The constructor records the prefix and
 * namespace to import and makes a fresh guid. It then builds the root policyDefinitions element
 * with its namespaces, supersededAdm, resources, and empty categories and policies containers.
 * Those containers are kept in fields so that AddADMXCategory and AddPolicyNode can append to them
 * afterwards. Each category or policy points at its text through $(string.name),
 * $(string.name_HELP) and $(presentation.name) tokens, which the matching ADML document has to
 * define under the same names.
 */
using System;
using System.Linq;
using System.Xml;

namespace Melreren.AlvaDex
{
    // ADMX Policy Definition XML parent class

    class ADMXDocument : ConfigXMLDocument
    {
        /// <summary>
        /// Imported under the "windows" prefix so that SupportedOn's windows:SUPPORTED_Windows7
        /// reference can resolve.
        /// </summary>
        const string MicrosoftPoliciesNamespace = "Microsoft.Policies.Windows";


        XmlNode _PolicyDefinitions;
        XmlNode _Policies;
        /// <summary>
        /// _Policies and _Categories hold the container nodes already placed in the tree, so
        /// anything AddPolicyNode and AddADMXCategory append to them lands in the document; they
        /// are null until PolicyDefinitions has run.
        /// </summary>
        XmlNode _Categories;
        string MelrerenPrefix;
        string MelrerenNamespace;

        /// <summary>
        /// A new guid per instance that only feeds the target namespace, so two documents built in
        /// one run get different target namespaces.
        /// </summary>
        string ProfileGuid;


        #region "Constructors"

        /// <summary>
        /// This constructs the ADMX XML structure based on the contents of the nodeinfo tree.
        /// No objects are persisted between calls to this routine - everything is rebuilt each time..
        /// </summary>
        public ADMXDocument(string melrerenPrefix, string usingNamespace)
        {
            MelrerenPrefix = melrerenPrefix;
            MelrerenNamespace = usingNamespace;
            ProfileGuid = Guid.NewGuid().ToString();

            Initialize();
        }

        #endregion

        private void Initialize()
        {

            // doc must exist before PolicyDefinitions runs, because every element and attribute is
            // created from it through CreateAttribute and doc.CreateElement.
            doc = new XmlDocument();

            // PolicyDefinitions already assigns _PolicyDefinitions itself, so this stores the same
            // node again.
            _PolicyDefinitions = PolicyDefinitions();
            doc.AppendChild(_PolicyDefinitions);

        }

        /// <summary>
        /// PolicyDefinitions is the root data object in every ADMX office policies definition and requires certain attributes
        /// </summary>
        /// <returns>new <PolicyDefinitions> XmlNode</returns>
        public XmlNode PolicyDefinitions()
        {
            _PolicyDefinitions = doc.CreateElement("policyDefinitions");
            _PolicyDefinitions.Attributes.Append(CreateAttribute("revision", "1.0")); // file revision count
            _PolicyDefinitions.Attributes.Append(CreateAttribute("schemaVersion", "1.0"));

            _PolicyDefinitions.Attributes.Append(CreateAttribute("xmls:xsd", "http://www.w3.org/2001/XMLSchema"));
            _PolicyDefinitions.Attributes.Append(CreateAttribute("xmls:xsi", "http://www.w3.org/2001/XMLSchema-instance"));
            // Populate it with the required Data
            _PolicyDefinitions.AppendChild(PolicyNamespaces());
            _PolicyDefinitions.AppendChild(SupersededAdm());
            // Policy definitions will be elements with this element
            _PolicyDefinitions.AppendChild(Resources());

            // categories and policies are appended empty here and filled later in place, since the
            // stored nodes are the ones inside the tree.
            _PolicyDefinitions.AppendChild(Categories());
            _PolicyDefinitions.AppendChild(Policies());


            return _PolicyDefinitions;
        }

        // policyNamespaces
        public XmlNode PolicyNamespaces()
        {
            XmlNode policyNamespaces = doc.CreateElement("policyNamespaces");
            policyNamespaces.AppendChild(TargetElement());
            policyNamespaces.AppendChild(UsingElement("windows", MicrosoftPoliciesNamespace));
            // The caller's prefix and namespace are imported so that references such as
            // melreren:MelrerenCompany resolve; ADSerializer passes "melreren" and
            // "Melreren.Policies.Melreren", which is the target the base ADMX file declares.
            policyNamespaces.AppendChild(UsingElement(MelrerenPrefix, MelrerenNamespace));

            return policyNamespaces;
        }

        // supersededAdm
        public XmlNode SupersededAdm()
        {
            XmlNode supersededAdm = doc.CreateElement("supersededAdm");
            supersededAdm.Attributes.Append(CreateAttribute("fileName", ""));
            return supersededAdm;
        }

        // resources
        public XmlNode Resources()
        {
            XmlNode resources = doc.CreateElement("resources");
            resources.Attributes.Append(CreateAttribute("minRequiredRevision", "1.0"));
            resources.Attributes.Append(CreateAttribute("fallbackCulture", "en-us"));
            return resources;
        }

        // target
        public XmlNode TargetElement()
        {

            // The target namespace becomes "MSC.Policies." plus the upper-cased profile guid. It
            // does not use MelrerenNamespace or the "melreren" prefix, which are written as a
            // separate using element.
            IDs ids = new IDs(this.ProfileGuid);
            XmlNode target = doc.CreateElement("target");
            target.Attributes.Append(CreateAttribute("prefix", "Melrerenxx"));
            // The string overload of IDs is used, which adds "MSC.Policies." in front of
            // ProfileGuid exactly as Guid.ToString produced it, with no case change of its own.
            target.Attributes.Append(CreateAttribute("namespace", ids.NameSpace));
            return target;
        }
        // using
        public XmlNode UsingElement(string prefix, string usingNamespace)
        {
            XmlNode usingElement = doc.CreateElement("using");
            usingElement.Attributes.Append(CreateAttribute("prefix", prefix));
            usingElement.Attributes.Append(CreateAttribute("namespace", usingNamespace));
            return usingElement;
        }

        // categories node containing <category> elements
        public XmlNode Categories()
        {
            _Categories = doc.CreateElement("categories");
            return _Categories;
        }

        // policies node containing <policy> elements
        public XmlNode Policies()
        {
            _Policies = doc.CreateElement("policies");
            return _Policies;
        }



        #region "Category"
        // <category>
        public XmlNode Category(string categoryName, string parentCategoryName = null)
        {
            XmlNode category = doc.CreateElement("category");

            category.Attributes.Append(CreateAttribute("name", categoryName));
            // For categoryName "CAT_X" these attributes read $(string.CAT_X) and
            // $(string.CAT_X_HELP).
            category.Attributes.Append(CreateAttribute("displayName", "$(string." + categoryName + ")"));
            category.Attributes.Append(CreateAttribute("explainText", "$(string." + categoryName + "_HELP)"));
            // A null parent leaves the category at the top level, with no parentCategory child.
            if (parentCategoryName != null)
            {
                category.AppendChild(this.ParentCategory(parentCategoryName));
            }

            return category;
        }

        // <parentCategory>
        //<parentCategory> attribute
        public XmlNode ParentCategory(string categoryName)
        {
            XmlNode parentCategory = doc.CreateElement("parentCategory");
            parentCategory.Attributes.Append(CreateAttribute("ref", categoryName));
            return parentCategory;
        }

        #endregion

        #region "Definition"
        // <policy>
        internal void AddPolicyNode(string policyName, string categoryName, string registryName, string registryValue, string registryPath)
        {
            
            // Builds one policy and appends it to the policies container. For policyName "POL_ABC"
            // the attributes are name POL_ABC, displayName $(string.POL_ABC), explainText
            // $(string.POL_ABC_HELP) and presentation $(presentation.POL_ABC). The key is the
            // registry path and the class is fixed to Machine.
            XmlNode policy = doc.CreateElement("policy");

            policy.Attributes.Append(CreateAttribute("name", policyName));
            policy.Attributes.Append(CreateAttribute("displayName", this.CreateVariableNameFromName("string", policyName)));
            policy.Attributes.Append(CreateAttribute("explainText", this.CreateVariableNameFromName("string", policyName, true)));
            policy.Attributes.Append(CreateAttribute("key", registryPath));
            policy.Attributes.Append(CreateAttribute("class", "Machine"));
            policy.Attributes.Append(CreateAttribute("presentation", this.CreateVariableNameFromName("presentation", policyName)));

            // categoryName has to match a category added through AddADMXCategory or one defined in
            // an imported file, or the reference won't resolve.
            policy.AppendChild(this.ParentCategory(categoryName));
            policy.AppendChild(this.SupportedOn());
            // Substring(4) strips the four-character "POL_" prefix, so "POL_ABC" gives text id
            // "TXT_ABC". ADMLDocument.TextBox builds "TXT" plus Substring(3) of the same name,
            // which is also "TXT_ABC", so the textBox refId matches this id. A name shorter than
            // four characters throws ArgumentOutOfRangeException.
            policy.AppendChild(this.Elements(policyName.Substring(4), registryName));

            _Policies.AppendChild(policy);
        }

        internal void AddADMXCategory(string admxCategoryName, string admxParentCategoryName, string keyname)
        {

            // Appends the category straight into the categories container, rather than returning
            // it as Category does.
            XmlNode category = doc.CreateElement("category");

            category.Attributes.Append(CreateAttribute("name", admxCategoryName));
            category.Attributes.Append(CreateAttribute("displayName", this.CreateVariableNameFromName("string", admxCategoryName)));
            category.Attributes.Append(CreateAttribute("explainText", this.CreateVariableNameFromName("string", admxCategoryName, true)));
            if (admxParentCategoryName != null)
            {
                category.AppendChild(this.ParentCategory(admxParentCategoryName));
            }

            _Categories.AppendChild(category);
        }

        // <supportedOn>
        /// <summary>
        /// Always returns Windows 7 or later as the supported OS.
        /// </summary>
        /// <returns>new <supportedOn> XmlNode</returns>
        public XmlNode SupportedOn()
        {
            XmlNode supportedOn = doc.CreateElement("supportedOn");
            supportedOn.Attributes.Append(CreateAttribute("ref", "windows:SUPPORTED_Windows7")); // Supports Windows 7 or later
            return supportedOn;
        }

        // <element>
        // namespace.policyName
        // registyValue (like a port number)
        public XmlNode Elements(string rawId, string registryValue)
        {
            XmlNode elements = doc.CreateElement("elements");
            // The text id is "TXT_" plus rawId, and valueName is the registry value name that the
            // policy writes under its key.
            elements.AppendChild(this.Text("TXT_" + rawId, registryValue));
            return elements;
        }

        // <text>
        public XmlNode Text(string textString, string registryValue)
        {
            XmlNode text = doc.CreateElement("text");
            text.Attributes.Append(CreateAttribute("id", textString));
            text.Attributes.Append(CreateAttribute("valueName", registryValue));
            return text;
        }




        /// <summary>
        /// Wraps name in a $(class.name) token; with appendHelp, "_HELP" goes before the closing
        /// parenthesis, so ("string", "CAT_X", true) gives $(string.CAT_X_HELP).
        /// </summary>
        private string CreateVariableNameFromName(string variableClass, string name, bool appendHelp = false)
        {
            string result;

            result = "$(" + variableClass + "." + name;
            if (appendHelp)
            {
                result += "_HELP";
            }
            result += ")";

            return result;
        }
        #endregion




    }
}
