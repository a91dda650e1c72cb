// Stand-in for DM2WebDB.dmGlobalParam: the CommServe's global parameters, read from the store's settings rows.
namespace DM2WebDB
{
    public partial class dmGlobalParam
    {
        /// <summary>The value of the parameter, or null when it is not set.</summary>
        public object GetGlobalParam(string name)
        {
            return CommServe.Store.Setting(name);
        }
    }
}
