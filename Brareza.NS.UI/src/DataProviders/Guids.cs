/*
 * Holds fixed Guid values as static readonly fields: some at the top level, others grouped in the
 * nested Trees, Privileges and WebParts classes. Each value is parsed from its string once, when
 * its class is first accessed. Being internal, these fields are visible only inside this assembly.
 */
using System;

namespace Brareza.NS.UI.DataProviders
{
    /// <summary>
    /// This is internal so that it doesn't show up in IntelliSense.
    /// </summary>
    internal static class Guids
    {
        /// <summary>
        /// Guid cannot be a const, so static readonly is used. A malformed string here would make
        /// the first access to Guids throw a TypeInitializationException.
        /// </summary>
        public static readonly Guid Product = new Guid("5b33517a-5e2d-4c5a-a1c3-7bd16fbdbfe0");
        public static readonly Guid ProductInstall = new Guid("ea12293c-01b4-4d75-9353-5dc29b3435c7");

        /// <summary>
        /// Guid equality compares values, so any Guid parsed from the same string matches these
        /// fields.
        /// </summary>
        public static readonly Guid ConsoleGuid = new Guid("1b22db4e-a898-443f-9b99-855b1653d3f5");
        public static readonly Guid RootMenuFolder = new Guid("a2145b77-3df4-4b99-b36d-817d82b920a2");

        public static readonly Guid ConsoleSettingsFolder = new Guid("04cbbd6d-e005-471e-9d00-26ccd3c0751a");
        public static readonly Guid HiddenConsoleElementsFolder = new Guid("48ff3a07-9444-4bc8-b862-9b31ca208f2d");
        public static readonly Guid SetRootFolderContextMenuGuid = new Guid("077d7419-e9b8-4e80-b9c1-2fd9787937e5");
        public static readonly Guid MenuItem = new Guid("a6541e3f-fd41-4708-a861-ff61e13b6ef7");
        public static readonly Guid MenuSeparator = new Guid("1f3cd7ee-d994-478c-89f2-357e3c913faa");

        public static readonly Guid RootCustomViewFolder = new Guid("13962b47-66f4-4b09-906b-ce0ea85cb5d3");
        public static readonly Guid CustomViewFolder = new Guid("20c5e16c-8288-4a97-83ca-b306de3e9b6d");
        public static readonly Guid FolderViewItem = new Guid("afb0e275-145a-4b0d-8eb0-589d0fe91f3d");

        public static readonly Guid StartUpFolder = new Guid("da0b2d5b-974a-4bbb-99bc-eb543d6420a8");
        public static readonly Guid FavoritesFolder = new Guid("a10fe566-703d-4671-9c96-d6996639f79d");
        public static readonly Guid AddFavoriteItemAction = new Guid("726436f3-1755-4bc0-a185-77237d612a22");
        public static readonly Guid SetPropertiesActionGuid = new Guid("34b1d182-3466-4831-938d-67add31bdd52");
        public static readonly Guid EditCustomViewActionGuid = new Guid("c5991142-2832-48a6-9dc3-a059aae836c6");
        public static readonly Guid UrlItem = new Guid("b479d102-6ff8-4269-8fba-a1d31f60c360");
        public static readonly Guid WebPartsFolder = new Guid("1f33fb79-a963-42ca-a6f5-0f0b6274e5fc");
        public static readonly Guid WebPart = new Guid("122e2b93-3c09-4363-9ea1-070eaa9c0dea");
        public static readonly Guid PortalItem = new Guid("be46d4a9-4241-4149-9ed6-00b145524316");
        public static readonly Guid ShortcutItem = new Guid("3c7d5b15-24cc-4965-9eb1-5d47175abcbb");
        public static readonly Guid ItemLink = new Guid("690a3ffb-1c7f-4517-983d-ddfb0cc1ea4e");
        public static readonly Guid RefreshFavoritesActionGuid = new Guid("dc6cbf65-5229-40ee-bf74-87420ac2fbc7");

        public static readonly Guid BrarezaHomePortalGuid = new Guid("5182f4a7-e087-463e-b274-1a5d975bd1ec");
        public static readonly Guid WebPartsLayout = new Guid("950e0652-4e23-467a-971a-9f200ed2f031");

        /// <summary>
        /// Reached as Guids.Trees.Tasks and so on; this nested class is initialized separately from
        /// Guids.
        /// </summary>
        public static class Trees
        {
            public static readonly Guid Tasks = new Guid("e7d59624-359c-44c5-be2a-995ee4903800");
            public static readonly Guid Resources = new Guid("0136c3e7-1502-4c08-8d80-3f5c1787eb75");
            public static readonly Guid Reports = new Guid("8913a0c3-6408-41fd-9367-e179b8eaf8e3");
            public static readonly Guid Configuration = new Guid("a57fb0e9-0676-4e00-929a-6bb37dc1f888");
            public static readonly Guid Shortcuts = new Guid("bb095c12-8c5f-47ee-b558-060315c0f37c");
        }
        /// <summary>
        /// Grouped like Trees and reached as Guids.Privileges.EditMenu and so on.
        /// </summary>
        public static class Privileges
        {
            public static readonly Guid EditMenu = new Guid("7e0e6f38-b535-41ca-87d8-0bc9bfb2a2d4");
            public static readonly Guid EditViews = new Guid("14c84a8d-6f03-405f-86f1-08e65e6fa1f8");
            public static readonly Guid EditPortals = new Guid("1bc93e3e-39c7-4fa2-aa22-a12e81dcc49d");
            public static readonly Guid EditWebParts = new Guid("7683fa0f-1a90-47cc-b239-53df1a05e74b");
        }

        /// <summary>
        /// Holds a single value, reached as Guids.WebParts.AssetManagement.
        /// </summary>
        public static class WebParts
		{
			public static readonly Guid AssetManagement = new Guid("a87338ce-38d5-4c31-a06a-980d71b8987a");
		}
    }
}
