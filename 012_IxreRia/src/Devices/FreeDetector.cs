using ISSPlugin;
using System;
using System.Collections.Generic;
using DriverCommunication;

namespace IxreRia.Devices
{
    public class FreeDetector : ISSDetector,IDisposable
    {
        public static event MesureFreeEventHandler FreeJoystickMoved;

        static public FreeDetector CreateInstance()
        {
            return new FreeDetector();
        }

        public FreeDetector()
        {
        }

        public void Initialize(Dictionary<object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback,
            OnActionEvent onActionCallback, Object settings, bool isInGameMode)
        {
            FREESettings freeSettings = settings as FREESettings;

            if(freeSettings == null)
                freeSettings = new FREESettings();

            //So that we can generate the free touch event
            BusDriverWrapper.BusDriverInstance.MesureFree += BusDriverInstance_MesureFree;

            BusDriverWrapper.BusDriverInstance.FreeControllerSetParams(freeSettings.LeftJoystickType,
                                                                       freeSettings.LeftDeadZone, 0,
                                                                       freeSettings.LeftSpeedMin,
                                                                       freeSettings.LeftSpeedMax,
                                                                       freeSettings.LeftAccelerationMode, false,
                                                                       freeSettings.LeftYInvert,
                                                                       FreeConstants.DEFAULT_CORNER_ANGLE,
                                                                       FreeConstants.DEFAULT_CORNER_SIZE,
                                                                       freeSettings.LeftJoystickAutoCorners,
                                                                       freeSettings.RightJoystickType,
                                                                       freeSettings.RightDeadZone, 0,
                                                                       freeSettings.RightSpeedMin,
                                                                       freeSettings.RightSpeedMax,
                                                                       freeSettings.RightAccelerationMode, false,
                                                                       freeSettings.RightYInvert,
                                                                       FreeConstants.DEFAULT_CORNER_ANGLE,
                                                                       FreeConstants.DEFAULT_CORNER_SIZE,
                                                                       freeSettings.RightJoystickAutoCorners,
                                                                       freeSettings.SSEMode,
                                                                       FreeConstants.MouseSpeedDictionary);
        }

        public void SetStatisticsMode(bool mode)
        {

        }

        public static void SetMesureMode(bool isMesureMode)
        {
            BusDriverWrapper.BusDriverInstance.FreeControllerSetMesureMode(isMesureMode);
        }


        private static void OnFreeJoystickMoved(uint ID, int MoveX1, int MoveY1, int MoveX2, int MoveY2)
        {
            if(FreeJoystickMoved != null)
                FreeJoystickMoved.Invoke(ID, MoveX1, MoveY1, MoveX2, MoveY2);
        }

        void BusDriverInstance_MesureFree(uint ID, int MoveX1, int MoveY1, int MoveX2, int MoveY2)
        {
            OnFreeJoystickMoved(ID, MoveX1, MoveY1, MoveX2, MoveY2);
        }

        public void Dispose()
        {
            BusDriverWrapper.BusDriverInstance.MesureFree -= BusDriverInstance_MesureFree;
        }
    }
}
