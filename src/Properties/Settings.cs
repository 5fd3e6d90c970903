/*
 * Extends the partial Settings class with an empty constructor and two empty event handlers, which
 * nothing here subscribes to.
 */
namespace RalleRa.Properties {
    
    
    internal sealed partial class Settings {
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
    }
}
