/*
 * Carries the outcome of RestWebServiceHelper.Consume: status, response text and message.
 */
namespace RENLEREN.Common
{

    public class RestWebServiceResult
    {
        public ResquestStatus Status { get; set; }
        public string ContentData { get; set; }
        public string Message { get; set; }
    }
}
