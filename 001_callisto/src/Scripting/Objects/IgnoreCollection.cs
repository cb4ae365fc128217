/*
 * Builds an array-like script object of the users named in an ignore list. Each non-empty name is
 * looked up first among the named script's local users and then among its linked users. Names with
 * no match, and all names when the script is not found, are skipped, so length can be smaller than
 * the input array.
 */
using Jurassic;
using Jurassic.Library;
using callisto.Scripting.Objects;

namespace callisto.Scripting.Objects {
    class IgnoreCollection:ObjectInstance {
        public IgnoreCollection(ObjectInstance prototype, string[] ignores, string scriptName):base(prototype) {
            PopulateFunctions();
            count = 0;

            CallistoScript script = ScriptManager.Scripts.Find(x => x.ScriptName == scriptName);
            if (script != null) {
                foreach (string str in ignores) {
                    if (!string.IsNullOrEmpty(str)) {
                        User u=script.local_users.Find(x => x.Name==str);
                        if(u==null) u=script.linked_users.Find(x => x.Name==str);
                        // Because count increments only on a match, indices stay dense from 0 even
                        // when names are skipped.
                        if(u!=null) SetPropertyValue((uint)count++, u, true);
                    }
                }
            }
        }

        int count { get; set; }

        [JSProperty(Name = "length")]
        public int Length {get {return count;} set {}}

        public override string ToString() {return "[object IgnoreCollection]";}
    }
}
