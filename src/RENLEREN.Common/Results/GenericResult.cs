/*
 * Records the outcome of an operation as a status, a message and, for failures, the exception.
 * ToString puts a label for success, abort or failure in front of the message.
 */
using System;

namespace RENLEREN.Common.Results
{
    public class GenericResult
    {
        public ResultStatus Status { get; set; }
        public string Message { get; set; }
        public Exception Exception { get; set; }

        /// <summary>
        /// A new result starts as ResultStatus.None, which ToString shows without a label.
        /// </summary>
        public GenericResult()
        {
            Status = ResultStatus.None;
        }

        public GenericResult(string message, ResultStatus status)
        {
            Message = message;
            Status = status;
        }

        public GenericResult(string prefix, Exception ex)
        {
            SetException(prefix, ex);
        }

        /// <summary>
        /// Marks the result as failed and takes its message from the exception's GetMessage
        /// extension, using a space as the separator.
        /// </summary>
        public void SetException(string prefix, Exception ex)
        {
            Status = ResultStatus.Failed;
            Message = ex.GetMessage(" ");
            Exception = ex;
        }

        public override string ToString()
        {
            string txt = string.Empty;

            switch(this.Status)
            {
                case ResultStatus.Sucess:
                    txt = "SUCESSO: ";
                    break;
                case ResultStatus.Aborted:
                    txt = "ABORTADO: ";
                    break;
                case ResultStatus.Failed:
                    txt = "ERRO: ";
                    break;
            }

            return txt + Message;
        }
    }
}
