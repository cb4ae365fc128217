/*
 * Declares a contract for items that carry a settable script name.
 */
namespace callisto.Scripting {
    interface ISyncListItem {
        string ScriptName {get;set;}
    }
}
