/*
 * Base class for detectors: the public Initialize stores the host's statistics and action
 * callbacks, settings and game-mode flag, then hands the trigger-to-action map to the derived
 * Initialize, after which derived code reports triggers through FireActionEvent.
 */
using System;
using System.Collections.Generic;

namespace PluginAbstract
{
   public abstract class DetectorAbstract : IDisposable, ISSPlugin.ISSDetector
    {
       protected ISSPlugin.OnStatisticsEvent onStatisticsCallback;
       protected ISSPlugin.OnActionEvent onActionCallback;

        protected PluginSettings settings;
        protected bool isInGameMode;

        /// <summary>
        /// Off by default, so FireStatisticsEvent forwards nothing until SetStatisticsMode(true) is
        /// called.
        /// </summary>
        private bool statisticsModeState = false;

        protected DetectorAbstract()
        { }



        public abstract void Dispose();

        /// <summary>
        /// HardwareID is not among the values passed on to the callback.
        /// </summary>
        public void FireStatisticsEvent(StatisticsEvent data)
        {
            if (statisticsModeState && onStatisticsCallback != null)
            { onStatisticsCallback(this, data.TimeStamp, data.HID, data.Page, data.GenericName, data.CustomTriggerName, data.IsPress); }
        }

        protected void FireActionEvent(int actionId, object trigger)
        {
            onActionCallback(this, trigger, actionId);
        }

        public void SetStatisticsMode(bool statisticsModeState)
        {
            this.statisticsModeState = statisticsModeState;
        }

        protected abstract void Initialize(Dictionary<object, int> triggers2ActionIDs);

        public void Initialize(Dictionary<object, int> triggers2ActionIDs, ISSPlugin.OnStatisticsEvent onStatisticsCallback, ISSPlugin.OnActionEvent onActionCallback, object settings, bool isInGameMode)
        {
            this.onStatisticsCallback = onStatisticsCallback;
            this.onActionCallback = onActionCallback;
            // A null settings argument keeps any earlier value; any other object must be a
            // PluginSettings or the cast throws.
            if (settings != null)
                this.settings = (PluginSettings)settings;
            this.isInGameMode = isInGameMode;
            this.Initialize(triggers2ActionIDs);
        }


    }
}
