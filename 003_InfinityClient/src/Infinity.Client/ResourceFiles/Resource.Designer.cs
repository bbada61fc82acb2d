namespace Infinity.Client.ResourceFiles {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]    
    public class Resource {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Infinity.Client.ResourceFiles.Resource", typeof(Resource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string _new {
            get {
                return ResourceManager.GetString("new", resourceCulture);
            }
        }
        
        public static string active {
            get {
                return ResourceManager.GetString("active", resourceCulture);
            }
        }
        
        public static string add {
            get {
                return ResourceManager.GetString("add", resourceCulture);
            }
        }
        
        public static string addsource {
            get {
                return ResourceManager.GetString("addsource", resourceCulture);
            }
        }
        
        public static string admin {
            get {
                return ResourceManager.GetString("admin", resourceCulture);
            }
        }
        
        public static string all {
            get {
                return ResourceManager.GetString("all", resourceCulture);
            }
        }
        
        public static string areyousuredelete {
            get {
                return ResourceManager.GetString("areyousuredelete", resourceCulture);
            }
        }
        
        public static string assign {
            get {
                return ResourceManager.GetString("assign", resourceCulture);
            }
        }
        
        public static string assigntoscene {
            get {
                return ResourceManager.GetString("assigntoscene", resourceCulture);
            }
        }
        
        public static string attached {
            get {
                return ResourceManager.GetString("attached", resourceCulture);
            }
        }
        
        public static string automoverenderers {
            get {
                return ResourceManager.GetString("automoverenderers", resourceCulture);
            }
        }
        
        public static string available {
            get {
                return ResourceManager.GetString("available", resourceCulture);
            }
        }
        
        public static string bindsrenderers {
            get {
                return ResourceManager.GetString("bindsrenderers", resourceCulture);
            }
        }
        
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }
        
        public static string delete {
            get {
                return ResourceManager.GetString("delete", resourceCulture);
            }
        }
        
        public static string destination {
            get {
                return ResourceManager.GetString("destination", resourceCulture);
            }
        }
        
        public static string devices {
            get {
                return ResourceManager.GetString("devices", resourceCulture);
            }
        }
        
        public static string dragitemshere {
            get {
                return ResourceManager.GetString("dragitemshere", resourceCulture);
            }
        }
        
        public static string edit {
            get {
                return ResourceManager.GetString("edit", resourceCulture);
            }
        }
        
        public static string editintercom {
            get {
                return ResourceManager.GetString("editintercom", resourceCulture);
            }
        }
        
        public static string editnode {
            get {
                return ResourceManager.GetString("editnode", resourceCulture);
            }
        }
        
        public static string editscene {
            get {
                return ResourceManager.GetString("editscene", resourceCulture);
            }
        }
        
        public static string editzone {
            get {
                return ResourceManager.GetString("editzone", resourceCulture);
            }
        }
        
        public static string expansion {
            get {
                return ResourceManager.GetString("expansion", resourceCulture);
            }
        }
        
        public static string expansions {
            get {
                return ResourceManager.GetString("expansions", resourceCulture);
            }
        }
        
        public static string firmware {
            get {
                return ResourceManager.GetString("firmware", resourceCulture);
            }
        }
        
        public static string gpi {
            get {
                return ResourceManager.GetString("gpi", resourceCulture);
            }
        }
        
        public static string gpo {
            get {
                return ResourceManager.GetString("gpo", resourceCulture);
            }
        }
        
        public static string group {
            get {
                return ResourceManager.GetString("group", resourceCulture);
            }
        }
        
        public static string groups {
            get {
                return ResourceManager.GetString("groups", resourceCulture);
            }
        }
        
        public static string id {
            get {
                return ResourceManager.GetString("id", resourceCulture);
            }
        }
        
        public static string ifb {
            get {
                return ResourceManager.GetString("ifb", resourceCulture);
            }
        }
        
        public static string ifbs {
            get {
                return ResourceManager.GetString("ifbs", resourceCulture);
            }
        }
        
        public static string input {
            get {
                return ResourceManager.GetString("input", resourceCulture);
            }
        }
        
        public static string inputs {
            get {
                return ResourceManager.GetString("inputs", resourceCulture);
            }
        }
        
        public static string intercom {
            get {
                return ResourceManager.GetString("intercom", resourceCulture);
            }
        }
        
        public static string ipaddress {
            get {
                return ResourceManager.GetString("ipaddress", resourceCulture);
            }
        }
        
        public static string key {
            get {
                return ResourceManager.GetString("key", resourceCulture);
            }
        }
        
        public static string keycolour {
            get {
                return ResourceManager.GetString("keycolour", resourceCulture);
            }
        }
        
        public static string keys {
            get {
                return ResourceManager.GetString("keys", resourceCulture);
            }
        }
        
        public static string level1 {
            get {
                return ResourceManager.GetString("level1", resourceCulture);
            }
        }
        
        public static string level2 {
            get {
                return ResourceManager.GetString("level2", resourceCulture);
            }
        }
        
        public static string level3 {
            get {
                return ResourceManager.GetString("level3", resourceCulture);
            }
        }
        
        public static string level4 {
            get {
                return ResourceManager.GetString("level4", resourceCulture);
            }
        }
        
        public static string live {
            get {
                return ResourceManager.GetString("live", resourceCulture);
            }
        }
        
        public static string logout {
            get {
                return ResourceManager.GetString("logout", resourceCulture);
            }
        }
        
        public static string lowpriorityrenderer {
            get {
                return ResourceManager.GetString("lowpriorityrenderer", resourceCulture);
            }
        }
        
        public static string members {
            get {
                return ResourceManager.GetString("members", resourceCulture);
            }
        }
        
        public static string name {
            get {
                return ResourceManager.GetString("name", resourceCulture);
            }
        }
        
        public static string no {
            get {
                return ResourceManager.GetString("no", resourceCulture);
            }
        }
        
        public static string ok {
            get {
                return ResourceManager.GetString("ok", resourceCulture);
            }
        }
        
        public static string options {
            get {
                return ResourceManager.GetString("options", resourceCulture);
            }
        }
        
        public static string outputs {
            get {
                return ResourceManager.GetString("outputs", resourceCulture);
            }
        }
        
        public static string partyline {
            get {
                return ResourceManager.GetString("partyline", resourceCulture);
            }
        }
        
        public static string partylines {
            get {
                return ResourceManager.GetString("partylines", resourceCulture);
            }
        }
        
        public static string password {
            get {
                return ResourceManager.GetString("password", resourceCulture);
            }
        }
        
        public static string renderers {
            get {
                return ResourceManager.GetString("renderers", resourceCulture);
            }
        }
        
        public static string reverse {
            get {
                return ResourceManager.GetString("reverse", resourceCulture);
            }
        }
        
        public static string scene {
            get {
                return ResourceManager.GetString("scene", resourceCulture);
            }
        }
        
        public static string scenes {
            get {
                return ResourceManager.GetString("scenes", resourceCulture);
            }
        }
        
        public static string search {
            get {
                return ResourceManager.GetString("search", resourceCulture);
            }
        }
        
        public static string select {
            get {
                return ResourceManager.GetString("select", resourceCulture);
            }
        }
        
        public static string selectscene {
            get {
                return ResourceManager.GetString("selectscene", resourceCulture);
            }
        }
        
        public static string set {
            get {
                return ResourceManager.GetString("set", resourceCulture);
            }
        }
        
        public static string settings {
            get {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }
        
        public static string snapshot {
            get {
                return ResourceManager.GetString("snapshot", resourceCulture);
            }
        }
        
        public static string source {
            get {
                return ResourceManager.GetString("source", resourceCulture);
            }
        }
        
        public static string sure {
            get {
                return ResourceManager.GetString("sure", resourceCulture);
            }
        }
        
        public static string system {
            get {
                return ResourceManager.GetString("system", resourceCulture);
            }
        }
        
        public static string test {
            get {
                return ResourceManager.GetString("test", resourceCulture);
            }
        }
        
        public static string textcolour {
            get {
                return ResourceManager.GetString("textcolour", resourceCulture);
            }
        }
        
        public static string update {
            get {
                return ResourceManager.GetString("update", resourceCulture);
            }
        }
        
        public static string usergroups {
            get {
                return ResourceManager.GetString("usergroups", resourceCulture);
            }
        }
        
        public static string username {
            get {
                return ResourceManager.GetString("username", resourceCulture);
            }
        }
        
        public static string users {
            get {
                return ResourceManager.GetString("users", resourceCulture);
            }
        }
        
        public static string yes {
            get {
                return ResourceManager.GetString("yes", resourceCulture);
            }
        }
        
        public static string zone {
            get {
                return ResourceManager.GetString("zone", resourceCulture);
            }
        }
        
        public static string zones {
            get {
                return ResourceManager.GetString("zones", resourceCulture);
            }
        }
    }
}
