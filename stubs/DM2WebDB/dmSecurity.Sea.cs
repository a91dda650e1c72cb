// Stand-in for DM2WebDB.dmSecurity: the CommServe's GUID ("CommServGUID" setting).
namespace DM2WebDB
{
    public partial class dmSecurity
    {
        public static string GetCommServerGuid()
        {
            return CommServe.Store.Setting("CommServGUID");
        }
    }
}
