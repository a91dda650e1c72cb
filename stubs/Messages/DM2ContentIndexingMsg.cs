// Stand-in for the product's DM2ContentIndexingMsg message classes.
namespace DM2ContentIndexingMsg
{
    public class Error
    {
        public int errorCode;
        public string errLogMessage;
    }
}
