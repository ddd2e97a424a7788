using System;
using System.Xml;

namespace ProfileEditorDLL.Models
{
    internal class Profile
    {
        /// <summary>
        /// Constructor receiving a profile xml
        /// </summary>
        /// <param name="profile">Profile as xml doc</param>
        internal Profile(XmlDocument profile)
        {
            ProfileXml = profile;
            Solution = ParseGuid(ProfileXml);
        }

        /// <summary>
        /// Reads the component id of the first managed element as a guid
        /// </summary>
        private Guid ParseGuid(XmlDocument profile)
        {
            // Searches the whole document at any depth, and only the first ManagedElement in
            // document order is read.
            var managedElemsList = profile.GetElementsByTagName("ManagedElement");
            var componentIDParent = managedElemsList.Item(0); //first one should be the component id

            if (componentIDParent == null)
            {
                throw new Exception("Invalid Profile!");
            }
            var componentIDAttr = componentIDParent.Attributes["component-id"];

            // Surrounding double quotes are trimmed before parsing. A missing component-id
            // attribute or a non-GUID value throws.
            return new Guid(componentIDAttr.Value.Trim('"'));
        }

        /// <summary>
        /// The profile as xml doc
        /// </summary>
        internal XmlDocument ProfileXml { get; private set; }
        /// <summary>
        /// Guid of the profile
        /// </summary>
        internal Guid Solution { get; private set; }
    }
}
