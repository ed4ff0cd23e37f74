/*
 * Holds a result status and message, and also exposes the status as its enum name.
 */
namespace RENLEREN.Common.Results
{
    public class ServiceResult
    {
        public ResultStatus StatusCode { get; set; }
        public string Status { get { return this.StatusCode.ToString(); } }
        public string Message { get; set; }
    }
}
