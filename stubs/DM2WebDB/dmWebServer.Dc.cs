// Stand-in for DM2WebDB.dmWebServer: the web server's repository-browse folder setting.
namespace DM2WebDB
{
    public partial class dmWebServer
    {
        /// <summary>
        /// Moves the client's repository-browse folder into the CommServe's settings. Here that setting
        /// ("WebServerRepositoryBrowsePath") is already kept in the store's settings rows, so there is nothing to move.
        /// </summary>
        public void MigrateWebServerRepositoryBrowsePath(int clientId)
        {
        }
    }
}
