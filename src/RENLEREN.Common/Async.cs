using System;
using System.ComponentModel;
using System.Threading;

namespace RENLEREN.Common
{
    /// <summary>Manage async events from a ISynchronizeInvoke source</summary>
    /// <typeparam name="TStartEventArgs">The type of the start event args.</typeparam>
    /// <typeparam name="TProgressEventArgs">The type of the progress event args.</typeparam>
    /// <typeparam name="TCompleteEventArgs">The type of the complete event args.</typeparam>
    /// <remarks>
    /// Initializes a new instance of the <see cref="AsyncNotificationProcess{TStartEventArgs,TProgressEventArgs,TCompleteEventArgs}"/> class.
    /// </remarks>
    /// <param name="synchronizationContext">The <see cref="SynchronizationContext"/> to manage async events.</param>
    public class AsyncNotificationProcess<TStartEventArgs, TProgressEventArgs, TCompleteEventArgs>
    {
        /// <summary>
        /// The handler to invoke the start events
        /// </summary>
        private readonly SendOrPostCallback _invokeStartHandler;


        /// <summary>
        /// The handler to invoke the progress events
        /// </summary>
        private readonly SendOrPostCallback _invokeProgressHandler;


        /// <summary>
        /// The handler to invoke the complete events
        /// </summary>
        private readonly SendOrPostCallback _invokeCompleteHandler;

        /// <summary>Gets or sets the synchronization context.</summary>
        /// <value>The synchronization context.</value>
        public SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>Performs progress events</summary>
        public event EventHandler<TProgressEventArgs> Progress;

        /// <summary>Performs start events</summary>
        public event EventHandler<TStartEventArgs> Start;

        /// <summary>Performs complete events</summary>
        public event EventHandler<TCompleteEventArgs> Complete;

        /// <summary>
        /// The handler delegates are created once here and reused by every Post, so raising an
        /// event does not build a new delegate each time.
        /// </summary>
        public AsyncNotificationProcess() {
            this._invokeStartHandler = this.InvokeStartHandler;
            this._invokeProgressHandler = this.InvokeProgressHandler;
            this._invokeCompleteHandler = this.InvokeCompleteHandler;
        }
        /// <summary>
        /// With a null context every Raise call runs subscribers synchronously on the calling
        /// thread.
        /// </summary>
        public AsyncNotificationProcess(SynchronizationContext synchronizationContext) : this() {
            this.SynchronizationContext = synchronizationContext;
        }

 

        /// <summary>Raise the Start event</summary>
        /// <param name="value">The value to send in the event.</param>
        public void RaiseStart(TStartEventArgs value) {
            // The Raise methods only forward to the virtual On methods, so a subclass can
            // intercept or replace the dispatch.
            this.OnStart(value);
        }

        /// <summary>Raise the Progress event</summary>
        /// <param name="value">The value to send in the event.</param>
        public void RaiseProgress(TProgressEventArgs value) {
            this.OnProgress(value);
        }

        /// <summary>Raise the Complete event</summary>
        /// <param name="value">The value to send in the event.</param>
        public void RaiseComplete(TCompleteEventArgs value) {
            this.OnComplete(value);
        }


        /// <summary>Raises the Start event</summary>
        /// <param name="value">The value to send in the event.</param>
        protected virtual void OnStart(TStartEventArgs value) {
            // With no subscribers nothing is posted or invoked and the value is dropped.
            if (Start != null) {
                if (this.SynchronizationContext != null){
                    // Post returns before subscribers run; they run wherever the context
                    // dispatches its work, e.g. a UI thread.
                    this.SynchronizationContext.Post(this._invokeStartHandler, value);
                }else{
                    this.InvokeStartHandler(value);
                }
            }
        }

        /// <summary>Raises the Progress event</summary>
        /// <param name="value">The value to send in the event.</param>
        protected virtual void OnProgress(TProgressEventArgs value) {
            if (Progress != null) {
                if (this.SynchronizationContext != null){
                    this.SynchronizationContext.Post(this._invokeProgressHandler, value);
                }else{
                    this.InvokeProgressHandler(value);
                }
            }
        }

        /// <summary>Raises the Complete event</summary>
        /// <param name="value">The value to send in the event.</param>
        protected virtual void OnComplete(TCompleteEventArgs value) {
            if (Complete != null) {
                if (this.SynchronizationContext != null) {
                    this.SynchronizationContext.Post(this._invokeCompleteHandler, value);
                } else {
                    this.InvokeCompleteHandler(value);
                }
            }
        }


        /// <summary>Invokes StartArgs</summary>
        /// <param name="state">The state to send.</param>
        private void InvokeStartHandler(object state) {
            // State is the value handed to Post, boxed as object. The event is read again here
            // because subscribers may have detached between Post and dispatch.
            var args = (TStartEventArgs)state;
            Start?.Invoke(this, args);
        }

        /// <summary>Invokes ProgressArgs</summary>
        /// <param name="state">The state to send.</param>
        private void InvokeProgressHandler(object state) {
            var args = (TProgressEventArgs)state;
            Progress?.Invoke(this, args);
        }

        /// <summary>Invokes CompleteArgs</summary>
        /// <param name="state">The state to send.</param>
        private void InvokeCompleteHandler(object state) {
            var args = (TCompleteEventArgs)state;
            Complete?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Non-generic shortcut that fixes the argument types to the start, progress and complete
    /// classes below.
    /// </summary>
    public class AsyncNotificationProcess : AsyncNotificationProcess<StartEventArgs, ProgressEventArgs, CompleteEventArgs> {
        public AsyncNotificationProcess() { }
        public AsyncNotificationProcess(SynchronizationContext synchronizationContext) : base(synchronizationContext) { }
    }

    /// <summary>Gets the data used to notify the progress</summary>
    public class StartEventArgs : EventArgs {
        /// <summary>Gets or sets the start message</summary>
        public string Message { get; set; }

        /// <summary>Initializes a new instance of the <see cref="StartEventArgs"/> class.</summary>
        public StartEventArgs() {}

        /// <summary>Initializes a new instance of the <see cref="StartEventArgs"/> class.</summary>
        /// <param name="message">The start message.</param>
        public StartEventArgs(string message) {
            this.Message = message;
        }
    }

    /// <summary>Gets the data used to notify the progress</summary>
    public class ProgressEventArgs : EventArgs {
        /// <summary>Gets the percentage</summary>
        public int Percent { get; internal set; }

        /// <summary>Gets the status</summary>
        public string Status { get; internal set; }

        /// <summary>Prevents a default instance of the <see cref="ProgressEventArgs"/> class from being created.</summary>
        internal ProgressEventArgs() {}

        /// <summary>Initializes a new instance of the <see cref="ProgressEventArgs"/> class.</summary>
        /// <param name="percent">The progress percentage.</param>
        /// <param name="status">The current status.</param>
        public ProgressEventArgs(int percent, string status) {
            // Setters are internal, so outside this assembly Percent and Status keep their
            // constructed values; Percent is stored as given with no range check.
            this.Percent = percent;
            this.Status = status;
        }
    }

    /// <summary>Gets the data used to notify the completion</summary>
    public class CompleteEventArgs : EventArgs {
        /// <summary>Gets or sets the complete message</summary>
        public string Message { get; set; }

        /// <summary>Gets or sets a value indicating whether this <see cref="CompleteEventArgs"/> is failed.</summary>
        /// <value>True, if fail. Default is <c>false</c>.</value>
        public bool Failed { get; set; }

        /// <summary>Gets or sets a value indicating whether this <see cref="CompleteEventArgs"/> is cancelled.</summary>
        /// <value>True, if cancel. Default is <c>false</c>.</value>
        public bool Cancelled { get; set; }

        /// <summary>Initializes a new instance of the <see cref="CompleteEventArgs"/> class.</summary>
        public CompleteEventArgs() {
            // The parameterless form reports a normal completion, with Failed and Cancelled both
            // false.
            this.Message = "Concluído";
        }

        /// <summary>Initializes a new instance of the <see cref="CompleteEventArgs"/> class.</summary>
        /// <param name="message">The complete message</param>
        public CompleteEventArgs(string message) {
            this.Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompleteEventArgs"/> class.
        /// </summary>
        /// <param name="cancelled">if set to <c>true</c> [cancelled].</param>
        public CompleteEventArgs(bool cancelled) {
            // The message is "Cancelado" whatever the flag, so passing false still yields that
            // text.
            this.Cancelled = cancelled;
            this.Message = "Cancelado";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompleteEventArgs"/> class.
        /// </summary>
        /// <param name="failed">if set to <c>true</c> [failed].</param>
        /// <param name="message">The message.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="message" /> is <c>null</c>.</exception>
        public CompleteEventArgs(bool failed, string message) {
            // Unlike the single-string overload, this one rejects a null message.
            if (message == null){
                throw new ArgumentNullException("message");
            }

            this.Failed = failed;
            this.Message = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompleteEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="exception"/> is <c>null</c>.</exception>
        public CompleteEventArgs(Exception exception) {
            if (exception == null){
                throw new ArgumentNullException("exception");
            }

            // An exception always marks failure; Cancelled stays false and only the exception's
            // Message is kept.
            this.Failed = true;
            this.Message = exception.Message;
        }
    }
}
