/*
 * Adds named threshold events to a progress bar. Each ProgressBarEvent names a receiver, a method
 * and parameters, which are dispatched by name when the fill crosses FillThreshold during a cycle,
 * or when the fill finishes. OnProgressFillCycle gets the current and previous fill, and
 * OnProgressFillFinish gets an overfill flag. Both walk Events and call TriggerEvent for matching
 * entries. They then drain RemoveQueue, so entries marked DestroyOnTrigger are removed after the
 * loop rather than while Events is being enumerated.
 */
namespace SelviTor.UI
{
    #region usings
    using System;
    using System.Collections.Generic;

    using SelviTor.Client;
    using SelviTor.Utility;

    using UnityEngine;
    #endregion

    public class EventProgressBar : ProgressBar
    {
        #region nested types
        [Serializable]
        public class ProgressBarEvent
        {
            #region fields
            public string Name;

            /// <summary>
            /// Compared against both the previous and the current fill with inclusive bounds, so a
            /// fill that lands exactly on the threshold counts as a crossing.
            /// </summary>
            public float FillThreshold;

            public FillDirection FillThresholdDirection;

            public Trigger TriggerTime;

            /// <summary>
            /// Receiver handed to TryDispatch together with Method and Parameters.
            /// </summary>
            public object Object;

            public string Method;

            public object[] Parameters;

            public bool DestroyOnTrigger;
            #endregion

            #region properties

            #region non-public properties

            private ClientHandler clientHandler
            {
                get
                {
                    return ClientHandler.Instance;
                }
            }
            #endregion

            #endregion

            #region other methods
            /// <summary>
            /// Name takes the method name; this overload leaves FillThresholdDirection and
            /// TriggerTime unchanged, which on a new instance are Fill and Cycle, the zero values.
            /// </summary>
            public void Init(float fillThreshold, object obj, string method, object[] parameters)
            {
                this.Name = method;
                this.FillThreshold = fillThreshold;
                this.Object = obj;
                this.Method = method;
                this.Parameters = parameters;
            }

            public void Init(float fillThreshold, object obj, string method, object[] parameters, FillDirection fillDirection)
            {
                this.Init(fillThreshold, obj, method, parameters);
                this.FillThresholdDirection = fillDirection;
            }

            public void Init(float fillThreshold, object obj, string method, object[] parameters, Trigger triggerTime)
            {
                this.Init(fillThreshold, obj, method, parameters);
                this.TriggerTime = triggerTime;
            }
            #endregion

            /// <summary>
            /// Cycle entries fire only from OnProgressFillCycle, Finish entries only from
            /// OnProgressFillFinish, and Both entries from either.
            /// </summary>
            public enum Trigger
            {
                Cycle,

                Finish,

                Both
            }

            public enum FillDirection
            {
                Fill,

                Deplete,

                Both
            }
        }
        #endregion

        #region properties

        #region non-public properties

        private ClientHandler clientHandler
        {
            get
            {
                return ClientHandler.Instance;
            }
        }
        #endregion

        #endregion

        #region methods

        #region event handling methods
        protected override void OnProgressFillCycle(float currentFill, float prevFill)
        {
            foreach (ProgressBarEvent pEvent in this.Events)
            {
                if (pEvent.TriggerTime == ProgressBarEvent.Trigger.Finish)
                {
                    continue;
                }

                // Example with threshold 0.5: a Fill entry fires for prevFill 0.4 to currentFill
                // 0.6, a Deplete entry for 0.6 to 0.4, a Both entry for either; a step from 0.5 to
                // 0.5 passes both tests.
                switch (pEvent.FillThresholdDirection)
                {
                    case ProgressBarEvent.FillDirection.Fill:
                        if (prevFill <= pEvent.FillThreshold && currentFill >= pEvent.FillThreshold)
                        {
                            this.TriggerEvent(pEvent);
                        }

                        break;
                    case ProgressBarEvent.FillDirection.Deplete:
                        if (prevFill >= pEvent.FillThreshold && currentFill <= pEvent.FillThreshold)
                        {
                            this.TriggerEvent(pEvent);
                        }

                        break;
                    case ProgressBarEvent.FillDirection.Both:
                        if (prevFill <= pEvent.FillThreshold && currentFill >= pEvent.FillThreshold
                            || prevFill >= pEvent.FillThreshold && currentFill <= pEvent.FillThreshold)
                        {
                            this.TriggerEvent(pEvent);
                        }
                        break;
                }
            }

            // Removal waits until after the loop because changing Events inside the foreach would
            // throw.
            this.CheckRemoveQueue();
        }

        protected override void OnProgressFillFinish(bool overfill)
        {
            foreach (ProgressBarEvent pEvent in this.Events)
            {
                if (pEvent.TriggerTime == ProgressBarEvent.Trigger.Cycle)
                {
                    continue;
                }

                // A parameter whose string form is "overfill" is swapped for the overfill flag for
                // this one dispatch, and the placeholder string is then put back so it works again
                // on the next finish.
                int index = -1;
                for (int i = 0; i < pEvent.Parameters.Length; i++)
                {
                    if (pEvent.Parameters[i].ToString() == "overfill")
                    {
                        pEvent.Parameters[i] = overfill;
                        index = i;
                    }
                }

                this.TriggerEvent(pEvent);
                if (index != -1)
                {
                    pEvent.Parameters[index] = "overfill";
                }
            }

            this.CheckRemoveQueue();
        }
        #endregion

        protected virtual void TriggerEvent(ProgressBarEvent pEvent)
        {
            ClientHandler.DebugSetting settings = this.clientHandler.DebugSettings;
            if (settings.Events)
            {
                ClientHandler.Log(
                    this,
                    "Trigger Event. Object: {0}, Method: {1}, Parameters: {2}",
                    pEvent.Object,
                    pEvent.Method,
                    pEvent.Parameters.Length);
            }

            // A failed dispatch is only logged, and only when event debugging is on; a
            // DestroyOnTrigger entry is still queued for removal.
            if (!pEvent.Object.TryDispatch(pEvent.Method, pEvent.Parameters) && settings.Events)
            {
                ClientHandler.Log("Failed");
            }

            if (pEvent.DestroyOnTrigger)
            {
                this.RemoveQueue.Enqueue(pEvent);
            }
        }
        #endregion

        #region non-public methods

        /// <summary>
        /// Moves every queued entry out of Events; an entry queued more than once is simply not
        /// found on the later removals.
        /// </summary>
        protected virtual void CheckRemoveQueue()
        {
            if (this.RemoveQueue.Count == 0)
            {
                return;
            }

            while (this.RemoveQueue.Count > 0)
            {
                ProgressBarEvent pEvent = this.RemoveQueue.Dequeue();
                this.Events.Remove(pEvent);
            }
        }
        #endregion

        #region other fields
        public List<ProgressBarEvent> Events = new List<ProgressBarEvent>();

        /// <summary>
        /// Entries to drop once the current pass over Events has ended.
        /// </summary>
        private Queue<ProgressBarEvent> RemoveQueue = new Queue<ProgressBarEvent>();
        #endregion
    }
}
