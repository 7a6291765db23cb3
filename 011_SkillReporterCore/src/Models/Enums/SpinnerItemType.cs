/*
 * Spinner item kinds: None, Info, Edit, Update or Cross.
 */
namespace SkillReporter.Core.Models.Enums {
    public enum SpinnerItemType {

        None,
        Info, 
        Edit,        
        Update,
        Cross
    }
}
