using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// AsyncValidationHelper allows to schedule the validation of an instance of an HMIDocument of derivate classes.
    /// 
    /// The validation is scheduled in another thread and once completed it generates a notification on the UI thread.
    /// </summary>
    /// <example>
    /// This examples shows how to launch the validation and receive the notification when the validation is completed:
    /// <code>
    /// 
    ///  List&lt;InputStream&gt; _inputStreams;
    ///  
    ///  void ValidateStreams()
    ///  {
    ///     AsyncValidationHelper.ScheduleValidation(_inputStreams, validator, this.ControlName, OnAllStreamsValidated);
    ///  }
    ///  
    ///  void OnAllStreamsValidated(IEnumerable&lt;ValidatableNode&gt; inputsStreamsValidated, bool result)
    ///  {
    ///      if(result)
    ///      {
    ///      
    ///      }
    ///      else
    ///      {
    ///      
    ///      }
    ///  }
    /// 
    /// </code>
    /// </example>
    public class AsyncValidationHelper
    {
        /// <summary>
        /// Delegate prototype of the callback which gets invoked when all the validations are completed and the validation result.
        /// </summary>
        /// <param name="list">The list of objects which were validated.</param>
        /// <param name="allValid">TRUE if all the validation where successful</param>
        public delegate void ValidationAccomplishedDelegate(IEnumerable<ValidatableNode> list, bool allValid);

        /// <summary>Schedules the validation of the object.</summary>
        /// <param name="obj">The ValidatableNode object which needs to be validated</param>
        /// <param name="validator">The validator which should be used for the validation</param>
        /// <param name="defaultControlName">The default Control Name which should be used during the validation</param>
        /// <param name="onAccomplished">the (optional) delegate to invoke when all the validations are completed</param>
        /// <remarks>While the validation gets started right away, the validation could complete at any time after this method returns.
        /// In order to receive the notification that validation has completed, the <paramref name="onAccomplished"/> delegate must be given.
        /// </remarks>
        public static void ScheduleValidation(ValidatableNode obj, IValidatorContext validator, string defaultControlName, ValidationAccomplishedDelegate onAccomplished = null)
        {
            // Only the validator is checked. A null obj schedules nothing, so onAccomplished is
            // never invoked for it.
            if(validator == null)
                throw new ArgumentNullException(null, Localizable.StrValidatorCannotBeNull);
            if(obj != null)
                 ScheduleValidation(new BatchValidation(validator, new [] { obj }, defaultControlName, onAccomplished));
        }

        /// <summary>Schedules the validation of a collection of objects.</summary>
        /// <param name="list">The list of ValidatableNode objects which need to be validated</param>
        /// <param name="validator">The validator which should be used for the validation</param>
        /// <param name="defaultControlName">The default Control Name which should be used during the validation</param>
        /// <param name="onAccomplished">the (optional) delegate to invoke when all the validations are completed</param>
        /// <remarks>While the validation gets started right away, the validation could complete at any time after this method returns.
        /// In order to receive the notification that validation has completed, the <paramref name="onAccomplished"/> delegate must be given.
        /// </remarks>
        public static void ScheduleValidation(IEnumerable<ValidatableNode> list, IValidatorContext validator, string defaultControlName, ValidationAccomplishedDelegate onAccomplished = null)
        {
            // A null or empty list schedules nothing and onAccomplished is never invoked, so a
            // caller that waits on the callback must handle the empty case itself.
            if (validator == null)
                throw new ArgumentNullException(null, Localizable.StrValidatorCannotBeNull);
            if (list != null && list.Any())
                ScheduleValidation(new BatchValidation(validator, list, defaultControlName, onAccomplished));
        }

        /// <summary>Schedules the validation of a collection of objects.</summary>
        /// <param name="batch">The BatchValidation as previously created and populated with <see cref="BatchValidation.Append(ValidatableNode, string)"/></param>
        public static void ScheduleValidation(BatchValidation batch)
        {
            // The batch goes to a thread-pool thread, and this method returns before any node is
            // validated. A null batch is ignored.
            if(batch != null)
                ThreadPool.QueueUserWorkItem(BatchValidation.AsyncValidation, batch);
        }

        /// <summary>
        /// BatchValidation contains the list of the objects to be validated along with resources to keep track of the outcome of the validation.
        /// 
        /// BatchValidation is typically created with only the validator and then filled with <see cref="BatchValidation.Append(ValidatableNode, string)"/>.
        /// </summary>
        public class BatchValidation
        {
            IValidatorContext _validator;
            ValidationAccomplishedDelegate _onAccomplished;
            /// <summary>
            /// Each entry pairs a node with the control name used to validate it, so one batch can
            /// mix control names.
            /// </summary>
            List<Tuple<ValidatableNode, string>> _toValidate = new List<Tuple<ValidatableNode, string>>();

            /// <summary>Initializes a BatchValidation without any object to validate. Objects to validate must be added using <see cref="BatchValidation.Append(ValidatableNode, string)"/>.</summary>
            /// <param name="validator">The validator which should be used for the validation</param>
            /// <param name="onAccomplished">the (optional) delegate to invoke when all the validations are completed</param>
            public BatchValidation(IValidatorContext validator, ValidationAccomplishedDelegate onAccomplished = null)
            {
                _validator = validator;
                _onAccomplished = onAccomplished;
            }

            /// <summary>Initializes a BatchValidation and populates it with objects to validate.</summary>
            /// <param name="validator">The validator which should be used for the validation</param>
            /// <param name="toValidate">The collection of ValidatableNode to validate</param>
            /// <param name="defaultControlName">The default Control Name which should be used during the validation</param>
            /// <param name="onAccomplished">the (optional) delegate to invoke when all the validations are completed</param>
            public BatchValidation(IValidatorContext validator, IEnumerable<ValidatableNode> toValidate, string defaultControlName, ValidationAccomplishedDelegate onAccomplished = null) 
                : this(validator, onAccomplished)
            {
                // toValidate is enumerated twice, once to size the list and once to copy it. A
                // null sequence throws from Count().
                _toValidate.Capacity = toValidate.Count();
                foreach (var vn in toValidate)
                    _toValidate.Add(new Tuple<ValidatableNode, string>(vn, defaultControlName));
            }

            /// <summary>Adds a ValidatableNode object to be validated</summary>
            /// <param name="toValidate">The ValidatableNode object which needs to be validated</param>
            /// <param name="defaultControlName">The default Control Name which should be used during the validation</param>
            public void Append(ValidatableNode toValidate, string defaultControlName)
            {
                // Duplicates are not filtered, so a node appended twice is validated twice.
                _toValidate.Add(new Tuple<ValidatableNode, string>(toValidate, defaultControlName));
            }

            /// <summary>TRUE if there are no ValidatableNode to be validated</summary>
            public bool IsEmpty => _toValidate.Count == 0;

            /// <summary>Does the validation in another thread</summary>
            /// <param name="obj">The BatchValidation object</param>
            public static void AsyncValidation(object obj)
            {
                // This runs on a thread-pool thread and needs Application.Current to exist. The UI
                // dispatcher is captured so that each validation runs on the UI thread.
                Dispatcher dispatcher = Application.Current.Dispatcher;
                BatchValidation batchValidation = (BatchValidation) obj;

                // All validations are queued first and then waited on. The UI thread works through
                // them at Background priority while this thread blocks.
                List<DispatcherOperation> tasks = new List<DispatcherOperation>(batchValidation._toValidate.Count);
                foreach (Tuple<ValidatableNode, string> vbAndRef in batchValidation._toValidate)
                    tasks.Add(ValidateInUI(dispatcher, vbAndRef.Item1, batchValidation._validator, vbAndRef.Item2));
                if (batchValidation._onAccomplished != null)
                {
                    // Waiting happens only when there is a callback. Without one, this thread
                    // returns as soon as everything is queued.
                    foreach (var task in tasks)
                        task.Wait();
                    // This is read after every wait, so IsValid reflects the finished validations.
                    // A node whose validation threw is judged by whatever IsValid it holds.
                    bool allValid = batchValidation._toValidate.All(x => x.Item1.IsValid);
                    // The callback runs on this thread-pool thread, not on the UI thread. The list
                    // passed to it is a deferred projection over the batch entries.
                    batchValidation._onAccomplished(batchValidation._toValidate.Select(v => v.Item1), allValid);
                }
            }
            
            /// <summary>Does the individual (in UI) validation of the ValidatableNode</summary>
            /// <param name="dispatcher">Thread dispatcher to use to invoke UI thread context</param>
            /// <param name="vb">The ValidatableNode object to validate</param>
            /// <param name="validator">The validator which should be used for the validation</param>
            /// <param name="defaultControlName">The default Control Name which should be used during the validation</param>
            /// <returns>The DispatcherOperation object which handles the validation in operation</returns>
            static DispatcherOperation ValidateInUI(Dispatcher dispatcher, ValidatableNode vb, IValidatorContext validator, string defaultControlName)
            {
                // Background priority lets input and rendering run ahead of validation.
                return dispatcher.BeginInvoke(DispatcherPriority.Background,
                    (Action)(() =>
                    {
                        // Exceptions are swallowed so that one failing node cannot stop the rest
                        // of the batch or fault the dispatcher. The outcome is read later from
                        // IsValid.
                        try
                        {
                            vb.ValidateAgainst(validator, defaultControlName, null);
                        }
                        catch (Exception)
                        {
                        }
                    }));
            }
        }
    }
}
