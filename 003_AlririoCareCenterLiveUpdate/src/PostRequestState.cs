/*
 * Groups a web request with a result file path as one state object; it starts with no request set.
 */
using System.Net;
namespace Alririo.CareCenter.LiveUpdate
{
    public class PostRequestState
    {
        // use to cancel WebRequest
        public WebRequest request;
        // store localFilePath
        public string szFixpackResultFile;

        public PostRequestState()
        {
            request = null;
        }
    }

}
