namespace RENLEREN.Common
{
    /// <summary>
    /// Informs whether the Question must have Yes, No and Cancel options to be answered.
    /// </summary>
    public enum AnswerOptions
    {
        /// <summary>
        /// The question are (Yes)
        /// </summary>
        Yes,

        /// <summary>
        /// The question are (Yes / No)
        /// </summary>
        YesNo,

        /// <summary>
        /// The question are (Yes / No / Cancel)
        /// </summary>
        YesNoCancel,
    }

    /// <summary>
    /// Informs the value responded to the Question
    /// </summary>
    public enum AnswerValues
    {
        /// <summary>
        /// No value specified
        /// </summary>
        None,

        /// <summary>
        /// Yes answer
        /// </summary>
        Yes,

        /// <summary>
        /// No answer
        /// </summary>
        No,

        /// <summary>
        /// Cancel the operation
        /// </summary>
        Cancel,
    }

    /// <summary>
    /// A handler replies by setting e.Answer, which the raiser reads back once the handlers return.
    /// </summary>
    public delegate void NeedAnswerEventHandler(object sender, NeedAnswerEventArgs e);

    /// <summary>
    /// Pergunta que precisa de resposta, com as opções de resposta permitidas.
    /// </summary>
    public class NeedAnswerEventArgs : System.EventArgs
    {
        /// <summary>
        /// Question and Options are fixed at construction; Answer starts as None, the enum default,
        /// until a handler sets it.
        /// </summary>
        public NeedAnswerEventArgs(string question, AnswerOptions options)
        {
            Question = question;
            Options = options;
        }

        public string Question { get; private set; }
        public AnswerOptions Options { get; private set; }
        public AnswerValues Answer { get; set; }
    }
}
