// Stand-in for DM2WebDB.sea.dbSearchHandler: the kinds of search views the data-cube tables hold.
namespace DM2WebDB.sea
{
    public partial class dbSearchHandler
    {
        public enum SESearchViewStatusTypes
        {
            SEAH_Handler,
            SEAH_Report,
            SEAH_Search
        }
    }
}
