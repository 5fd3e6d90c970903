/*
 * An empty view model with only a parameterless constructor and no state.
 */
namespace RalleRa
{
    internal class StartupViewModel
    {
        #region  

        public StartupViewModel() { }

        #endregion
    }
}
