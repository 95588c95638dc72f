/*
 * Describes a placed layout: each LayoutItem has a position, a script, named sub-items, an object
 * type and free-form string fields. LayoutAsset stores items by key, and Initialize copies each
 * key into that item's name.
 */
namespace aldeTor.Assets {
    using System.Collections.Generic;
    using aldeTor.Mathematics;

    public class LayoutSubItem {
        public Vec3 trans;
        public string script;
    }

	/// <summary>
	/// ObjectType defaults to "Layout". Neither template nor LayoutAsset.templates is read by
	/// the engine.
	/// </summary>
	public class LayoutItem {
        public string name;
		public Vec3 trans;
		public string script;
		public Dictionary<string, LayoutSubItem> subitems;

        public string ObjectType;
        public Dictionary<string, string> ObjectFields;

        public string template;

        public LayoutItem() {
            ObjectFields = new Dictionary<string, string>();
            subitems = new Dictionary<string, LayoutSubItem>();
            // Items that don't set ObjectType keep "Layout".
            ObjectType = "Layout";
        }

    }

    public class LayoutAsset : Asset {
        public Dictionary<string, LayoutItem> templates;
        public Dictionary<string, LayoutItem> items;

        public LayoutAsset() {
            templates = new Dictionary<string, LayoutItem>();
            items = new Dictionary<string, LayoutItem>();
        }

        /// <summary>
        /// Only items are named from their keys. Entries in templates keep whatever name they were
        /// given.
        /// </summary>
        public override bool Initialize() {
            foreach (KeyValuePair<string, LayoutItem> kvp in items)
                kvp.Value.name = kvp.Key;
            return true;
        }

    }
}
